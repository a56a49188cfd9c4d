/*
 * Animates material icons flying into the base item icon, then hides itself and invokes a one-shot
 * end callback. PlayBuildup and PlayEvolution both load the result item from BoostApi, reparent
 * each material icon under this object and tween it to the base icon. iconCount holds how many
 * icons are still moving, and each tween completion decrements it. At zero, build-up plays the exp
 * gauge up to the result's current exp and ends from the gauge callback, while evolution waits 0.5
 * s in the WaitEnd state polled by Update. Base item auto-change is off for the whole sequence and
 * is turned back on in EndProcution.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoostProductionController : MonoBehaviour 
{
	public BoostBaseItemUI baseItemUi;
	public BoostSelectedMaterialItemUI materialItemUi;

	private enum State
	{
		None,
		BuildUp,
		Evolution,
		WaitEnd
	}

	private const string BASE_ICON_UP_ANIM = "boost_icon_up_effect";

	private State state;
	private int iconCount = 0;
	private Action callbackEnd;
	private EaMaterialItemInfo resultItemInfo;
	private float delayEndTime = 0f;


	//-----------------------------------------------------------

	void Start() 
	{
		this.gameObject.SetActive(false);
	}
	
	void Update() 
	{
		UpdateState();
	}

	private void UpdateState()
	{
		// Only WaitEnd does work each frame; BuildUp and Evolution advance through iTween
		// callbacks.
		switch(state)
		{
		case State.BuildUp:
		break;

		case State.Evolution:
			break;

		case State.WaitEnd:
			// Counts down by frame time, e.g. 0.5 s at 60 fps ends after about 30 frames.
			delayEndTime -= Time.deltaTime;
			if(delayEndTime <= 0f)
			{
				delayEndTime = 0f;
				EndProcution();
			}
			break;
		}
	}

	public void PlayBuildup(Action _callbackEnd = null)
	{
		JSONObject resultItemInfo = BoostApi.GetInstance().GetResultItemInfo();
		this.resultItemInfo = new EaMaterialItemInfo();
		this.resultItemInfo.Parse(resultItemInfo);

		callbackEnd = _callbackEnd;

		baseItemUi.SetEnabledAutoChange(false);

		Transform baseIconTrans = baseItemUi.icon.transform;
		List<GameObject> iconObjList = materialItemUi.GetIconObjectList();
		// The first icon starts after 0.4 s and each later one 0.2 s after the previous, so the
		// third starts at 0.8 s; each move lasts 0.6 s.
		float delay = 0.4f;
		float time = 0.6f;
		foreach(GameObject obj in iconObjList)
		{
			obj.transform.parent = transform;
			iTween.MoveTo(obj, iTween.Hash("x", baseIconTrans.position.x, "y", baseIconTrans.position.y, "z", baseIconTrans.position.z
											, "time", time
											, "delay", delay
											, "easetype", iTween.EaseType.easeOutQuart
											, "onupdate", "OnUpdateBuildUpIcon", "onupdateparams", obj, "onupdatetarget", gameObject
											, "oncomplete", "OnEndBuildupIcon", "oncompletetarget", gameObject, "oncompleteparams", obj));
			delay += 0.2f;
		}

		// The count must be set before any tween completes, because each completion callback
		// decrements it.
		iconCount = iconObjList.Count;
		state = State.BuildUp;

		this.gameObject.SetActive(true);
	}

	public void PlayEvolution(Action _callbackEnd = null)
	{
		JSONObject resultItemInfo = BoostApi.GetInstance().GetResultItemInfo();
		this.resultItemInfo = new EaMaterialItemInfo();
		this.resultItemInfo.Parse(resultItemInfo);
		
		callbackEnd = _callbackEnd;
		
		baseItemUi.SetEnabledAutoChange(false);
		
		Transform baseIconTrans = baseItemUi.icon.transform;
		List<GameObject> iconObjList = materialItemUi.GetIconObjectList();
		float delay = 0.4f;
		float time = 0.6f;
		foreach(GameObject obj in iconObjList)
		{
			obj.transform.parent = transform;
			iTween.MoveTo(obj, iTween.Hash("x", baseIconTrans.position.x, "y", baseIconTrans.position.y, "z", baseIconTrans.position.z
										   , "time", time
										   , "delay", delay
										   , "easetype", iTween.EaseType.easeOutQuart
										   , "onupdate", "OnUpdateEvolutionIcon", "onupdateparams", obj, "onupdatetarget", gameObject
										   , "oncomplete", "OnEndEvolutionIcon", "oncompletetarget", gameObject, "oncompleteparams", obj));
			delay += 0.2f;
		}
		
		iconCount = iconObjList.Count;
		state = State.Evolution;
		
		this.gameObject.SetActive(true);
	}
	
	private void EndProcution()
	{
		// Resetting the state stops the WaitEnd countdown from running again.
		state = State.None;
		this.gameObject.SetActive(false);
		baseItemUi.SetEnabledAutoChange(true);
		if(callbackEnd != null)
		{
			callbackEnd();
			// Cleared so the callback fires only once per sequence.
			callbackEnd = null;
		}
	}

	private void EndProcutionDelay(float seconds)
	{
		delayEndTime = seconds;
		state = State.WaitEnd;
	}

	private void PlayBuildupGaugeAnimation()
	{
		baseItemUi.PlayExpGaugeAnimation(resultItemInfo.expCurrent, 0.5f, OnEndBuildupExpGauge);
	}

	private void OnUpdateBuildUpIcon(GameObject iconObj)
	{
		// Runs on every tween update, so the shrink is 0.05 per frame rather than per second,
		// clamped at 0; from scale 1 the icon vanishes after 20 updates. All three axes take the x
		// value.
		Vector3 scale = iconObj.transform.localScale;
		float value = scale.x;
		value -= 0.05f;
		if(value < 0f) value = 0f;
		scale.x = value;
		scale.y = value;
		scale.z = value;

		iconObj.transform.localScale = scale;
	}

	private void OnEndBuildupIcon(GameObject iconObj)
	{
		Animation anim = baseItemUi.icon.animation;
		if(anim != null)
		{
			// Stopping before playing restarts the pulse for each arriving icon, even while it is
			// already playing.
			anim.Stop(BASE_ICON_UP_ANIM);
			anim.Play(BASE_ICON_UP_ANIM);
		}

		iconObj.SetActive(false);
		iconCount--;
		if(iconCount <= 0)
		{
			PlayBuildupGaugeAnimation();
		}
	}

	private void OnUpdateEvolutionIcon(GameObject iconObj)
	{
		Vector3 scale = iconObj.transform.localScale;
		float value = scale.x;
		value -= 0.05f;
		if(value < 0f) value = 0f;
		scale.x = value;
		scale.y = value;
		scale.z = value;
		
		iconObj.transform.localScale = scale;
	}
	
	private void OnEndEvolutionIcon(GameObject iconObj)
	{
		Animation anim = baseItemUi.icon.animation;
		if(anim != null)
		{
			anim.Stop(BASE_ICON_UP_ANIM);
			anim.Play(BASE_ICON_UP_ANIM);
		}
		
		iconObj.SetActive(false);
		iconCount--;
		if(iconCount <= 0)
		{
			// Evolution has no gauge step, so it ends after a fixed 0.5 s wait.
			EndProcutionDelay(0.5f);
		}
	}
	
	
	private void OnEndBuildupExpGauge()
	{
		EndProcution();
	}

}

/*
 * Shows a gacha result: it plays an in, loop and out animation on child objects and lets the
 * avatar models be scrolled sideways between evenly spaced slots and spun around their vertical
 * axis. Update drives a state machine (PlayingIn, WaitTap, PlayingOut, End) by polling the active
 * Animator for a state named "EndState". Callers start the sequence with PlayInAnimation and later
 * call PlayOutAnimation, then poll IsEndInAnimation or IsEndAnimationAll. Horizontal position, the
 * current slot index and the rotation angle are shared state that both drag calls and per-frame
 * auto-centering and auto-rotation update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EaAvatarGachaAnimationController : MonoBehaviour
{
	/// <summary>
	/// Start ends by deactivating the object, so Update does not run until SetVisible(true) or
	/// SetActive(true) turns it back on.
	/// </summary>
	private void Start()
	{
		if(endLoopCamera != null)
		{
			endLoopCamera.enabled = false;
		}

		if(circleEndLoopGameObj != null)
		{
			circleEndLoopGameObj.SetActive(false);
		}

		if(avatarRootTransform != null)
		{
			// A positive screen height difference selects the larger 0.15 scale; zero or negative
			// keeps 0.125.
			int diff = EaNGUIIphone5PositionScript.ScreenDiffHeight;
			if(diff > 0)
			{
				avatarRootTransform.localScale = AVATAR_ROOT_IPHONE5_SCALE;
			}
			else
			{
				avatarRootTransform.localScale = AVATAR_ROOT_DEFAULT_SCALE;
			}
		}

		gameObject.SetActive(false);
	}

	private void Update()
	{
		switch(state)
		{
			case State.PlayingIn:
				// Because state starts as PlayingIn and IsEndCurrentAnimator treats a null
				// animator as finished, the loop animation starts on the first Update even if
				// PlayInAnimation was never called.
				if(IsEndCurrentAnimator() == true)
				{
					PlayLoopAnimation();
					state = State.WaitTap;
				}
				break;

			case State.WaitTap:
				break;

			case State.PlayingOut:
				// At the end of the out animation, the character is hidden, the end-loop camera
				// and circle take over, and auto-rotation starts.
				if(IsEndCurrentAnimator() == true)
				{
					if(endLoopCamera != null)
					{
						endLoopCamera.enabled = true;
					}
					if(circlePlayingGameObj != null)
					{
						circlePlayingGameObj.SetActive(false);
					}
					if(circleEndLoopGameObj != null)
					{
						circleEndLoopGameObj.SetActive(true);
					}
					characterAnimtion.gameObject.SetActive(false);
					isEnabledAutoRotate = true;
					state = State.End;
				}
				break;

			default:
				break;
		}

		if(isAutoCenter == true)
		{
			UpdateAutoCenterPosition();
		}

		if(isEnabledAutoRotate == true)
		{
			UpdateAutoRoation();
		}
	}

	public void Destroy()
	{
		// This resolves to UnityEngine.Object.Destroy, which removes the whole GameObject, not
		// just this component.
		Destroy(gameObject);
	}

	public void SetVisible(bool _visible)
	{
		gameObject.SetActive(_visible);
	}

	public void PlayInAnimation()
	{
		OffAnimeObjects();
		// animeGameObjs must hold at least three entries, because ANIME_IN, ANIME_LOOP and
		// ANIME_END index it as 0, 1 and 2.
		animeGameObjs[ANIME_IN].SetActive(true);
		currentAnimator = animeGameObjs[ANIME_IN].GetComponentInChildren<Animator>();
        characterAnimtion.Play(ANIME_NAME_CHARACTOR_LOOP);
		state = State.PlayingIn;
	}

	public void PlayLoopAnimation()
	{
		OffAnimeObjects();
		animeGameObjs[ANIME_LOOP].SetActive(true);
		currentAnimator = animeGameObjs[ANIME_LOOP].GetComponentInChildren<Animator>();
		characterAnimtion.Play(ANIME_NAME_CHARACTOR_LOOP);
		state = State.WaitTap;
	}

	public void PlayOutAnimation()
	{
		OffAnimeObjects();
		animeGameObjs[ANIME_END].SetActive(true);
		currentAnimator = animeGameObjs[ANIME_END].GetComponentInChildren<Animator>();
		characterAnimtion.Play(ANIME_NAME_CHARACTOR_OUT);

		if(endLoopCamera != null)
		{
			endLoopCamera.enabled = false;
		}

		state = State.PlayingOut;
	}

	public bool IsEndInAnimation()
	{
		if(state == State.WaitTap)
		{
			return true;
		}
		return false;
	}

	public bool IsEndAnimationAll()
	{
		if(state == State.End)
		{
			return true;
		}
		return false;
	}

	public void StartMoveManual()
	{
		// isManualMove is stored here, but only isEnabledAutoRotate changes behaviour:
		// auto-rotation pauses while dragging and resumes in EndMoveManual.
		isManualMove = true;
		isEnabledAutoRotate = false;
	}

	public void EndMoveManual()
	{
		isManualMove = false;
		isEnabledAutoRotate = true;
	}

	public void OffAnimeObjects()
	{
		foreach(var obj in animeGameObjs)
		{
			obj.SetActive(false);
		}
	}

	private bool IsEndCurrentAnimator()
	{
		if(currentAnimator == null)
		{
			return true;
		}

		if(currentAnimator.GetCurrentAnimatorStateInfo(0).IsName("EndState"))
		{
 			return true;
		}

		return false;
	}

	public void SetAvatarObjectList(List<AvatarObject> list)
	{
		avatarObjList = list;
		if(avatarModelRootGameObj != null)
		{
			foreach(var avatarObj in avatarObjList)
			{
				// All avatars are parented at the same local origin, so moving
				// avatarModelRootGameObj scrolls every model together.
				avatarObj.SetParentTransform(avatarModelRootGameObj.transform);
				avatarObj.GetRootGameObject().transform.localPosition = Vector3.zero;
			}
		}
    }

	public void SetPartsMax(int max)
	{
        partsMax = max;
	}

	public void MovePositionAtIndex(int index)
	{
		// Slot centres are 80 units apart, so for example index 3 gives x = 240.
		float x = DEFAULT_POSITION_X + BLANK_POSITION_X * index;
		SetPositionX(x);
		oldPositionX = positionX;
	}

	private void SetPositionX(float x, bool backUpX = true)
	{
		// x is clamped to the range from -24 to 24 past the last slot centre; with the default 11
		// parts that range is -24 to 824.
		float minX = -1f * 24f;
		float maxX = GetObjectMaxPositionX();

		if(x > maxX)
		{
			x = maxX;
		}
		else if(x < minX)
		{
			x = minX;
		}

		// Passing false, as BackPositionX does, keeps the saved position, so a restore does not
		// overwrite its own backup.
		if(backUpX == true)
		{
			oldPositionX = positionX;
		}
		positionX = x;


		if(avatarModelRootGameObj != null)
		{
			var tarsform = avatarModelRootGameObj.transform;
			var pos = tarsform.localPosition;
			pos.x = positionX;

			tarsform.localPosition = pos;
		}

		UpdateIndexForPosition();
	}

	public void MovePositionX(float x)
	{
		float dest = positionX + x;
		SetPositionX(dest);
	}

	public void BackPositionX()
	{
		SetPositionX(oldPositionX, false);
	}

	public void MoveAutoPositionAtIndex(int _index = -1)
	{
		//移動先をindexで決める
		if(_index >= 0 && _index < partsMax)
		{
			objectIndex = _index;
		}
		isAutoCenter = true;
		autoStartPositionX = positionX;
		autoEndPositionX = GetCurrentBasePositionX();
		autoMoveFrame = 0;
	}

	public int GetCurrentIndex()
	{
		return objectIndex;
	}

	/// <summary>
	/// The result is the signed offset from the current slot's centre, for example 130 - 160 = -30
	/// in slot 2.
	/// </summary>
	public float GetCurrentRelativePositionX()
	{
		float x = GetCurrentBasePositionX();
		return positionX - x;
	}

	public void RotateAvatarModel(float x)
	{
		if(avatarObjList == null)
		{
			return;
		}

		// autoAngle is an absolute yaw in degrees that this method shares with UpdateAutoRoation,
		// so drag rotation and auto-rotation continue from the same angle.
		autoAngle += x;

		foreach(var avatarObj in avatarObjList)
		{
			var rootObj = avatarObj.GetRootGameObject();
			if(rootObj != null)
			{
				rootObj.transform.localRotation = Quaternion.identity;
				rootObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				rootObj.transform.Rotate(0, autoAngle, 0);
			}
		}
	}

	private void UpdateAutoCenterPosition()
	{
		// Each frame moves by a fixed share of the total start-to-end distance. The shares sum to
		// 1.0, so 15 frames reach the target; for example, from 100 to 160 the first frame moves
		// 24 units, to 124.
		if(autoMoveFrame < autoCenterMoveRate.Length)
		{
			float dist = autoEndPositionX - autoStartPositionX;
			dist *= autoCenterMoveRate[autoMoveFrame];
			SetPositionX(positionX + dist);
			autoMoveFrame++;
		}
		else
		{
			// The frame after the shares run out snaps exactly to the target, which absorbs
			// rounding or clamping, and then fires callbackEndAutoMove once.
			autoMoveFrame = 0;
			SetPositionX(autoEndPositionX);
			isAutoCenter = false;
			if(callbackEndAutoMove != null)
			{
				callbackEndAutoMove();
			}
		}
	}

	/// <summary>
	/// The hit window depends on the previous index, which adds hysteresis. Slots are tested from 0
	/// upward and the first match wins. With an old index of 2 (centre 160), x = 120 stays in slot
	/// 2, x = 100 falls into slot 1's window of 40 to 108, and x = 213 moves to slot 3.
	/// </summary>
	private void UpdateIndexForPosition()
	{
		int old_index = objectIndex;
		// If no window matches, the index falls back to 0.
		objectIndex = 0;

		for(int i=0;i<partsMax;i++)
		{
			float posX = DEFAULT_POSITION_X + BLANK_POSITION_X * i;
			float startX, endX;

			if(i == (old_index - 1))
			{
				startX = posX - 1f * 40f;
				endX  = posX + 1f * 28f;
			}
			else if(i == old_index)
			{
				startX = posX - 1f * 132f;
				endX  = posX + 1f * 52f;
			}
			else if(i == (old_index + 1))
			{
				startX = posX - 1f * 28f;
				endX = posX + 1f * 40f;
			}
			else
			{
				startX = posX - 1f * 40f;
				endX  = posX + 1f * 40f;
			}

			if(positionX >= startX && positionX <= endX)
			{
				objectIndex = i;
				break;
			}
		}
	}

	private float GetCurrentBasePositionX()
	{
		float x = DEFAULT_POSITION_X + BLANK_POSITION_X * objectIndex;
		return x;
	}

	private float GetObjectMaxPositionX()
	{
		float x = DEFAULT_POSITION_X + BLANK_POSITION_X * (partsMax - 1) + 1f * 24f;
		return x;
	}

	private void UpdateAutoRoation()
	{
		if(avatarObjList == null)
		{
			return;
		}

		foreach(var avatarObj in avatarObjList)
		{
			var rootObj = avatarObj.GetRootGameObject();
			if(rootObj != null)
			{
				rootObj.transform.localRotation = Quaternion.identity;
				rootObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
				rootObj.transform.Rotate(0, autoAngle, 0);
			}
		}
		// The angle advances one degree per frame, so the spin speed follows the frame rate.
		autoAngle += 1f;
	}

	private void SetAvatarRootPositionX(float x)
	{
		var pos = avatarModelRootGameObj.transform.localPosition;
		pos.x = x;
		avatarModelRootGameObj.transform.localPosition = pos;
	}

	private const int DEFAULT_PARTS_MAX = 11;

	private enum State
	{
		None,
		PlayingIn,
		WaitTap,
		PlayingOut,
		End
	}

	private const float DEFAULT_POSITION_X = 0f;
	private const float BLANK_POSITION_X = 80f;
	private const float ANIME_IN_START_POSITION_X = -1f * 100f;

	public Transform avatarRootTransform;
	public GameObject avatarModelRootGameObj;
	public GameObject[] animeGameObjs;
	public Animation characterAnimtion;
    public Camera endLoopCamera;
	public GameObject circlePlayingGameObj;
	public GameObject circleEndLoopGameObj;

	private int ANIME_IN		= 0;
	private int ANIME_LOOP		= 1;
	private int ANIME_END		= 2;

	private const string ANIME_NAME_CHARACTOR_LOOP = "erio_anim00_def_scale";
	private const string ANIME_NAME_CHARACTOR_OUT  = "erio_anim01_def_scale";

	public Action callbackEndAutoMove;

	private static Vector3 AVATAR_ROOT_DEFAULT_SCALE = new Vector3(0.125f, 0.125f, 0.125f);
	private static Vector3 AVATAR_ROOT_IPHONE5_SCALE = new Vector3(0.15f, 0.15f, 0.15f);

	static float[] autoCenterMoveRate = { 0.4f, 0.2f, 0.1f, 0.05f, 0.05f, 0.04f, 0.03f, 0.03f, 0.02f, 0.02f, 0.02f, 0.01f, 0.01f, 0.01f, 0.01f };

	private float positionX = DEFAULT_POSITION_X;
	private float oldPositionX = DEFAULT_POSITION_X;
	private int partsMax = DEFAULT_PARTS_MAX;
	private int objectIndex = 0;

	private bool isAutoCenter;
	private int autoMoveFrame = 0;
	private float autoStartPositionX;
	private float autoEndPositionX;
	private float autoAngle;
	private bool isEnabledAutoRotate;
	private bool isManualMove;

	/// <summary>
	/// The state starts as PlayingIn rather than None; see Update for what this does on the first
	/// frame.
	/// </summary>
	private State state = State.PlayingIn;

	private Animator currentAnimator;

	private List<AvatarObject> avatarObjList;
}

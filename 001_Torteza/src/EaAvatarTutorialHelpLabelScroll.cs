/*
 * Shows a rotating series of localized hints on a label during the avatar tutorial steps.
 * ChangeProgress picks a key prefix for the step and shows hint 1. Each hint slides in, waits four
 * seconds, slides out, and then the next numbered hint follows.
 */
using UnityEngine;

public class EaAvatarTutorialHelpLabelScroll : MonoBehaviour
{
	private const string TEXT_BASE_KEY_HAIR = "avatar_tutorial_help_text_buttom_hair_";
	private const string TEXT_BASE_KEY_FACE = "avatar_tutorial_help_text_buttom_face_";
	private const string TEXT_BASE_KEY_JOB = "avatar_tutorial_help_text_buttom_job_";
	private const float WAIT_SECONDS = 4f;

	private int messageNumber;
	private float waitSeconds;
	private bool isWaiting;

	/// <summary>
	/// Prefix joined with the hint number forms the lookup key, e.g. the hair prefix plus 2.
	/// </summary>
	private string baseKey = string.Empty;
	private UILabel label;

	// メニューチェンジ時の文章の差し替え
	public void ChangeProgress(EaAvatarTutorialMakeMenu.Progress progress)
	{
		// The label's parent is shown or hidden as the hint's backdrop, so a parent must exist.
		GameObject back = transform.parent.gameObject;
		string previousKey = baseKey;

		switch (progress)
		{
			case EaAvatarTutorialMakeMenu.Progress.Hair:
				baseKey = TEXT_BASE_KEY_HAIR;
				break;
			case EaAvatarTutorialMakeMenu.Progress.Face:
				baseKey = TEXT_BASE_KEY_FACE;
				break;
			case EaAvatarTutorialMakeMenu.Progress.Job:
				baseKey = TEXT_BASE_KEY_JOB;
				break;
			default:
				baseKey = string.Empty;
				break;
		}

		if (!string.IsNullOrEmpty(baseKey))
		{
			// Skips the restart when message 1 of the same step is already current, so repeated calls
			// for a step do not replay its first hint.
			if (messageNumber != 1 || baseKey != previousKey)
			{
				// Cleared so Update cannot start the out-slide before the new hint finishes
				// sliding in.
				isWaiting = false;
				messageNumber = 1;
				waitSeconds = WAIT_SECONDS;
				this.SetMessage(messageNumber);
				back.SetActive(true);
			}
		}
		else
		{
			iTween.Stop(this.label.gameObject);
			messageNumber = 0;
			back.SetActive(false);
		}
	}

	private void Awake()
	{
		label = GetComponent<UILabel>();
	}

	private void Update()
	{
		// The countdown runs only between the end of the in-slide and the start of the out-slide.
		if (!isWaiting) return;
		waitSeconds -= Time.deltaTime;
		if (messageNumber > 0 && waitSeconds <= 0f)
		{
			PlayOutAnimation();
		}
	}

	private void UpdateMessage()
	{
		SetMessage(messageNumber + 1);
	}

	// メッセージの設定
	private void SetMessage(int number)
	{
		messageNumber = number;
		string key = baseKey + messageNumber;
		string text = string.Empty;
		if (!Torteza.Localize.HasWord(key))
		{
			// Wraps the cycle: if the hair step has hints 1 to 3, SetMessage(4) falls back to hint
			// 1.
			messageNumber = 1;
			key = baseKey + messageNumber;
		}
		text = Torteza.Localize.GetWord(key, null);

		// Without a label nothing animates, so no completion callback fires and the cycle stops.
		if (label != null)
		{
			isWaiting = false;
			label.text = text;
			PlayInAnimation();
		}
	}


	//--------------------アニメーション再生-------------------
	static private float START_X = 640f;
	static private float END_X = -640f;

	private void PlayInAnimation()
	{
		Vector3 pos = this.label.gameObject.transform.localPosition;
		pos.x = START_X;
		this.label.gameObject.transform.localPosition = pos;
		
		// iTween finds the callbacks by their string names, so renaming those methods breaks the
		// loop.
		iTween.MoveTo(this.label.gameObject, iTween.Hash(
			"x", 0f,
			"islocal", true,
			"time", 0.5f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnInEndAnimation",
			"oncompletetarget", this.gameObject));
	}

	private void OnInEndAnimation()
	{
		isWaiting = true;
		waitSeconds = WAIT_SECONDS;
	}

	private void PlayOutAnimation()
	{
		isWaiting = false;
		iTween.MoveTo(this.label.gameObject, iTween.Hash(
	"x", END_X,
	"islocal", true,
	"time", 0.25f,
	"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnOutEndAnimation",
			"oncompletetarget", this.gameObject));
	}

	private void OnOutEndAnimation()
	{
		UpdateMessage();
	}
}

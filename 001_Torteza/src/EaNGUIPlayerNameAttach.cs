using UnityEngine;

/// <summary>
/// プレイヤー名表示(NGUI).
/// A player's name label that follows a 3D object (the head bone) seen by a camera, drawn by the
/// UI camera, like EaNGUISpriteAttach. It fades out (PlayHidden) or pops up after a delay
/// (PlayPop: fades in, then out again when asked).
/// </summary>
public class EaNGUIPlayerNameAttach : MonoBehaviour
{
	private enum AnimeState
	{
		None,
		Delay,
		FadeIn,
		FadeOut,
	}

	private UILabel nameLabel;
	private GameObject targetObj = null;
	private Camera targetCamera = null;
	private float relativeHeight = 15;

	private AnimeState animeState = AnimeState.None;
	private float animeTime;
	private float animeSeconds;
	private float animeStartAlpha;
	private bool isHiddenAfterPop;

	void Awake()
	{
		nameLabel = gameObject.GetComponentInChildren<UILabel>();
	}

	void Update()
	{
		UpdateAnimation();
		UpdatePosition();
	}

	public void SetName(string name)
	{
		if (nameLabel != null)
		{
			nameLabel.text = name;
		}
	}

	/// <summary>
	/// A higher priority draws the label over the others.
	/// </summary>
	public void SetPriority(int priority)
	{
		if (nameLabel != null)
		{
			nameLabel.depth = priority;
		}
	}

	public void SetPlayerObjectWithCamera(GameObject obj, Camera _camera)
	{
		targetObj = obj;
		targetCamera = _camera;
	}

	public void SetRelativeHeight(float height)
	{
		relativeHeight = height;
	}

	/// <summary>
	/// The colour's alpha is left as the label has it.
	/// </summary>
	public void SetColor(Color color)
	{
		if (nameLabel != null)
		{
			color.a = nameLabel.alpha;
			nameLabel.color = color;
		}
	}

	public void SetAlpha(float alpha)
	{
		if (nameLabel != null)
		{
			nameLabel.alpha = alpha;
		}
	}

	public void StopAnimation()
	{
		animeState = AnimeState.None;
	}

	/// <summary>
	/// Fades the name out over the seconds given.
	/// </summary>
	public void PlayHidden(float second)
	{
		StartFade(AnimeState.FadeOut, second);
	}

	/// <summary>
	/// After the delay, fades the name in over the seconds given; when isHiddenAfter, it then
	/// fades out again over the same time.
	/// </summary>
	public void PlayPop(float second, float delay, bool isHiddenAfter)
	{
		isHiddenAfterPop = isHiddenAfter;
		SetAlpha(0f);
		animeSeconds = second;
		animeTime = delay;
		animeState = AnimeState.Delay;
	}

	private void StartFade(AnimeState state, float second)
	{
		animeState = state;
		animeSeconds = second;
		animeTime = 0f;
		animeStartAlpha = (nameLabel != null) ? nameLabel.alpha : 0f;
	}

	private void UpdateAnimation()
	{
		switch (animeState)
		{
		case AnimeState.Delay:
			animeTime -= Time.deltaTime;
			if (animeTime <= 0f)
			{
				StartFade(AnimeState.FadeIn, animeSeconds);
			}
			break;
		case AnimeState.FadeIn:
		case AnimeState.FadeOut:
			animeTime += Time.deltaTime;
			float rate = (animeSeconds > 0f) ? Mathf.Clamp01(animeTime / animeSeconds) : 1f;
			float endAlpha = (animeState == AnimeState.FadeIn) ? 1f : 0f;
			SetAlpha(Mathf.Lerp(animeStartAlpha, endAlpha, rate));
			if (rate >= 1f)
			{
				if (animeState == AnimeState.FadeIn && isHiddenAfterPop)
				{
					isHiddenAfterPop = false;
					StartFade(AnimeState.FadeOut, animeSeconds);
				}
				else
				{
					animeState = AnimeState.None;
				}
			}
			break;
		}
	}

	private void UpdatePosition()
	{
		if (targetObj == null || targetCamera == null)
		{
			return;
		}

		Vector3 end = targetObj.transform.position;
		end.y += relativeHeight;
		// The screen point carries the target camera's depth; z goes back to 0 in the UI.
		Vector3 pos2d = targetCamera.WorldToScreenPoint(end);
		Vector3 pos3d = WLNGUITools.GetDefaultCamera().ScreenToWorldPoint(pos2d);
		pos3d.z = 0f;
		transform.position = pos3d;
	}
}

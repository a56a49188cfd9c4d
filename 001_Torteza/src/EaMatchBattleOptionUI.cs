/*
 * Slides the battle option menu between closeEndPositionY and openEndPositionY with iTween. It
 * tracks Close, Playing and Open states, so Open and Close only start from the opposite resting
 * state and requests during a slide are ignored. Press and release handlers on the "_Base" child's
 * collider turn a vertical drag of more than 10 units into an open or close, and a smaller
 * movement into a toggle. The collider is enlarged to COLLIDER_PRESS_SIZE_Y while pressed and
 * returned to COLLIDER_DEFAULT_SIZE_Y on release.
 */
using UnityEngine;

/// <summary>
/// バトル中のオプションメニューの開閉制御
/// </summary>
public class EaMatchBattleOptionUI : EaMatchBaseUI
{
	/// <summary>
	/// バトル中に表示されるOptionMenuのState
	/// </summary>
	private enum State
	{
		None,
		Close,
		Playing,
		Open,
	};

	/**
	 * @brief Menu全体の変位制御を行う
	 */
	public float closeEndPositionY = -376f;
	public float openEndPositionY = 0f;

	/// <summary>
	/// state changes to endState only when iTween calls OnEndAnimation after a slide.
	/// </summary>
	private State	state = State.Close;
	private State	endState = State.None;
	private BoxCollider	menuBoxCollider;
	private bool			isPressedMenu;
	private Vector2			startPressPos;
	public float			COLLIDER_DEFAULT_SIZE_Y = 50f;
	public float			COLLIDER_PRESS_SIZE_Y = 250f;

	private void	Start()
	{
		// Without a "_Base" child the collider stays null, and OnPressMenu skips resizing.
		Transform baseObj = transform.FindChild ("_Base");
		if (baseObj != null) {
			menuBoxCollider = baseObj.GetComponent<BoxCollider>();
		}
	}

	public void Open()
	{
		if (state != State.Close) {
			return;
		}

		// iTween sends OnEndAnimation to this object when the slide finishes, and that call
		// commits the Open state.
		iTween.MoveTo (gameObject, iTween.Hash(
			"islocal",			true,
			"y",				openEndPositionY,
			"time",				0.5f,
			"easetype",			iTween.EaseType.easeOutExpo,
			"oncomplete",		"OnEndAnimation",
			"oncompletetarget",	gameObject
		));

		state		= State.Playing;
		endState	= State.Open;
	}

	public void Close()
	{
		if (state != State.Open) {
			return;
		}

		iTween.MoveTo (gameObject, iTween.Hash(
			"islocal",			true,
			"y",				closeEndPositionY,
			"time",				0.2f,
			"easetype",			iTween.EaseType.easeOutQuad,
			"oncomplete",		"OnEndAnimation",
			"oncompletetarget",	gameObject
		));

		state		= State.Playing;
		endState	= State.Close;
	}

	public void OnEndAnimation()
	{
		// Commits the target set by Open or Close and clears it for the next slide.
		state		= endState;
		endState	= State.None;
	}

	public void	PlayOpenOrClose()
	{
		// In the Playing state nothing happens, so taps during a slide are ignored.
		switch( state )
		{
		case State.Close:
			Open();
			break;
		case State.Open:
			Close();
			break;
		default:
			break;
		}
	}

	public void	OnClickMenu()
	{
		return;
	}

	public void	OnPressMenu()
	{
		isPressedMenu = true;
		if (menuBoxCollider != null) {
			UICamera.MouseOrTouch mot = UICamera.GetMouse(0);
			if (mot != null) {
				startPressPos			= mot.pos;
				Vector3 size			= this.menuBoxCollider.size;
				size.y					= COLLIDER_PRESS_SIZE_Y;
				menuBoxCollider.size	= size;
			}
		}
	}

	public void	OnReleaseMenu()
	{
		if (isPressedMenu) {
			UICamera.MouseOrTouch mot = UICamera.GetMouse(0);
			if (mot != null) {
				// diffY is the start y minus the release y. Start 100 with release 130 gives -30,
				// which opens a closed menu. Release 70 gives 30, which closes an open menu.
				// Anything within ±10 toggles the menu.
				int diffY = (int)(startPressPos - mot.pos).y;
				int threshold = 10;
				if (diffY < -threshold) {
					// 下スワイプ
					if( state == State.Close)
					{
						// 開く
						PlayOpenOrClose();
					}
				}else if( threshold < diffY) {
					// 上スワイプ
					if (state == State.Open) {
						// 閉じる
						PlayOpenOrClose ();
					}
				}else{
					// 同じ位置の場合のみ
					PlayOpenOrClose();
				}
			}
		}
		// Runs even when no press was recorded, restoring the collider's default height and
		// clearing the press.
		ResetMenuEvent ();
	}

	private void ResetMenuEvent()
	{
		isPressedMenu = false;
		Vector3 size			= this.menuBoxCollider.size;
		size.y					= COLLIDER_DEFAULT_SIZE_Y;
		menuBoxCollider.size	= size;
		startPressPos = Vector2.zero;
	}
}

/*
 * Controls a help overlay made of a blocking filter, a message field, an animated window, a job
 * info panel and a remake button. The window runs a small state machine polled in Update.
 * OpenWindow plays the open clip, at once or after a delay, and enters WaitOpen, which moves to a
 * looping clip once the open clip stops. CloseWindow works only from Loop: it plays the close clip
 * and waits in WaitClose until the clip ends, then hides the window. The filter shows while a
 * delay waits or a clip plays, and hides once the window settles or closes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EaAvatarTutorialMakeHelpUI : MonoBehaviour
{
	private const string ANIME_NAME_OPEN = "avatar_window_tutorial_open";
	private const string ANIME_NAME_CLOSE = "avatar_window_tutorial_close";
	private const string ANIME_NAME_LOOP = "avatar_window_tutorial_loop";

	public GameObject filterObj = null;

	public GameObject messageObj = null;
	public UILabel messageLabel = null;

	public GameObject windowObj = null;
	public UILabel windowLabel = null;

	public GameObject jobObj = null;
	public UILabel jobNameLabel = null;
	public UILabel jobDescLabel = null;
	public UISprite jobWeaponIcon = null;

	public GameObject remakeOnceObj = null;

	private enum WindowState {
		End,
		WaitOpen,
		Loop,
		WaitClose
	}
	
	/// <summary>
	/// Holds the name of the clip last played, so the polls check the right clip; empty means no
	/// clip.
	/// </summary>
	private WindowState windowState = WindowState.End;
	private string windowAnimeName = string.Empty;
	
	void Start()
	{
	}
	
	void Update()
	{
		UpdateWindow();
	}

	public void SetVisibleAll( bool _visible )
	{
		filterObj.SetActive( _visible );

		SetVisibleTextField( _visible );
		SetVisibleWindow( _visible );
		SetVisibleJobInfo( _visible );
		SetVisibleRemakeButton( _visible );
	}

	public void SetVisibleTextField( bool _visible )
	{
		messageObj.SetActive( _visible );
	}

	public void SetText( string text )
	{
		messageLabel.text = text;
	}

	private void UpdateWindow()
	{
		switch( windowState ) {
		case WindowState.WaitOpen:
			if( IsPlayingAnimationWindow() == false ) {

				filterObj.SetActive( false );

				PlayLoopWindowAnimaton();
			}
			break;

		case WindowState.Loop:
			// 何もやらない.
			break;

		case WindowState.WaitClose:
			if( IsPlayingAnimationWindow() == false ) {
				EndAniamtionWindow();
				windowState = WindowState.End;
			}
			break;
		}
	}

	public void SetVisibleWindow( bool _visible )
	{
		windowObj.SetActive( _visible );
	}

	public void OpenWindow( string text, float delay = 0.0f )
	{
		// The name is set before any delay, so the coroutine plays the open clip.
		windowAnimeName = ANIME_NAME_OPEN;
		if( delay > 0.0f ) {
			// The state does not change during the delay, so the state machine ignores the window
			// until the clip starts.
			StartCoroutine( OpenWindowDelay( text, delay ) );
		}
		else {
			windowObj.SetActive( true );
			windowObj.animation.Play( windowAnimeName );
			
			windowLabel.text = text;
			windowState = WindowState.WaitOpen;
		}
	}

	IEnumerator OpenWindowDelay( string text, float delay )
	{
		filterObj.SetActive( true );

		windowObj.SetActive( true );
		// Shrinks the window almost to nothing, so it is active but unseen while the delay runs
		// and its label can be set first.
		windowObj.transform.localScale = new Vector3( 0.01f, 0.01f, 0.01f );
		windowLabel.text = text;

		yield return new WaitForSeconds( delay );

		windowObj.transform.localScale = Vector3.one;
		windowObj.animation.Play( windowAnimeName );
		windowState = WindowState.WaitOpen;
	}

	public void CloseWindow()
	{
		// Calls made outside Loop, such as during the open clip, are ignored and play no sound.
		if( windowState == WindowState.Loop ) {

			filterObj.SetActive( true );

			windowAnimeName = ANIME_NAME_CLOSE;
			windowObj.SetActive( true );
			windowObj.animation.Play( windowAnimeName );
			
			windowState = WindowState.WaitClose;

			CntlAudio.GetInstance().PlaySeBasicOn();
		}
	}

	public bool IsOpenedWindow()
	{
		// True from the start of opening, delay included, until the close clip ends.
		return windowObj.activeSelf;
	}

	private void PlayLoopWindowAnimaton()
	{
		windowAnimeName = ANIME_NAME_LOOP;
		windowObj.animation.Play( windowAnimeName );
		windowState = WindowState.Loop;
	}
	
	private bool IsPlayingAnimationWindow()
	{
		// With no clip name the window counts as not playing, so a waiting state moves on at the
		// next Update.
		if( string.IsNullOrEmpty( windowAnimeName ) == false ) {
			return windowObj.animation.IsPlaying( windowAnimeName );
		}
		return false;
	}
	
	private void EndAniamtionWindow()
	{
		filterObj.SetActive( false );

		if( string.IsNullOrEmpty( windowAnimeName ) == false ) {
			windowObj.animation.Stop( windowAnimeName );
			windowAnimeName = string.Empty;

			windowObj.SetActive( false );
		}
	}

	public void SetVisibleJobInfo( bool _visible )
	{
		jobObj.SetActive( _visible );
	}

	public void OpenJobInfo( AvatarInfo info )
	{
		SetVisibleJobInfo( true );

		// The job's integer code selects the name, description and weapon icon keys; for example,
		// 2 gives job_name_2 and job_weapon_2.
		string code = ((int)info.GetJob()).ToString();

		jobNameLabel.text = Torteza.Localize.GetWord( "job_name_" + code );
		jobDescLabel.text = Torteza.Localize.GetWord( "job_description_" + code );
		jobWeaponIcon.spriteName = "job_weapon_" + code;
	}

	public void SetVisibleRemakeButton( bool _visible )
	{
		remakeOnceObj.SetActive( _visible );
	}
}

/*
 * Posts a message or a captured image to Twitter through server API calls, and only once login has
 * completed. The component registers itself as the static instance in Awake and reuses one
 * ApiConnect for every request. Before a post, if the login ID differs from the last linked one, a
 * lookup request fetches the account's token pair and then runs the post as a continuation.
 * Coroutines poll each request once a second and replace the running indicator with a success or
 * error info part. Separately, opening the confirm window sets a state that Update polls until web
 * part 5 has loaded, then passes the message and image path into its script.
 */
using UnityEngine;
using System.Collections;
using Torteza;
using Torteza.Net;

public class AppSNS : MonoBehaviour {
	private enum State {
		None,
		WaitOpenedTwitterWindow,
	}

	private static AppSNS instance = null;
	/// <summary>
	/// Returns whichever component ran Awake last, or null before any has.
	/// </summary>
	public static AppSNS GetInstance() {
		return instance;
	}

	private void Awake() {
		instance = this;
		apiSns = new ApiConnect();
	}

	private void Update() {
		switch( state ) {
			case State.WaitOpenedTwitterWindow:
				UpdateForWaitOpenedTwitterWindow();
				break;
		}
	}

	private void UpdateForWaitOpenedTwitterWindow() {
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// Checked every frame until loaded; resetting the state afterwards makes the script call
		// go out exactly once.
		if( layout.IsLoadFinish( 5 ) ) {
			// Both values go inside double-quoted JavaScript literals, so a message such as say
			// "hi" is sent as say \"hi\" and the literal stays closed.
			string callString = "setTextWithImage(\"" + EscapeJavaScriptString( postMessage ) + "\",\"" + EscapeJavaScriptString( postImagePath ) + "\")";
			layout.CallWebPartsJavaScript( 5, callString );
			state = State.None;
		}
	}

	private static string EscapeJavaScriptString( string value ) {
		if( string.IsNullOrEmpty( value ) ) {
			return string.Empty;
		}
		// Backslashes are doubled first; done later, they would also double the backslashes just
		// added before quotes, so a"b would become a\\"b and end the literal early.
		return value.Replace( "\\", "\\\\" ).Replace( "\"", "\\\"" ).Replace( "\n", "\\n" ).Replace( "\r", "\\r" );
	}

	private ApiConnect apiSns;

	private string postMessage;
	private string accessToken;
	private string accessTokenSecret;
	private State state = State.None;

	/// <summary>
	/// Starts empty, so the first post from a non-empty login ID always runs the account lookup
	/// first.
	/// </summary>
	private string currentConnectId = string.Empty;
	private string postImagePath = string.Empty;

	/// <summary>
	/// Twitterに投稿する
	/// </summary>
	/// <param name="message">Message.</param>
	/// <param name="useDecode">If set to <c>true</c> use decode.</param>
	public void PostMessageToTwitter( string message, bool useDecode ) {
		// Returns silently on an empty message or when login is not finished; CheckLogin may also
		// advance a pending login request.
		if( string.IsNullOrEmpty( message ) ) return;
		if( ! DrateDor.Controller.CheckLogin() ) return;
            
		if(useDecode) {
			// Decodes percent-encoding when the caller passes a URL-escaped message.
			message = WWW.UnEscapeURL(message);
		}
        
		postMessage = string.Copy( message );

		string loginId = DrateDor.Controller.LoginID;
		// The lookup stores the token pair and the linked ID, then calls the post as its
		// continuation.
		if( loginId.CompareTo( currentConnectId ) != 0 ) { // 現在紐付けしているアカウント（loginId）と投稿しようとしているアカウント（currentConnectId）が異なる場合
			RequestExitsAccountToTwitter( RequestPostMessageToTwitter );
		}
		else {
			RequestPostMessageToTwitter();
		}
	}

	/// <summary>
	/// Posts whatever postMessage and postImagePath were last set, for example by
	/// OpenConfirmPostCaptueTweet.
	/// </summary>
	public void PostImageToTwitter() {
		if( !DrateDor.Controller.CheckLogin() ) return;
		string loginId = DrateDor.Controller.LoginID;
		if( loginId.CompareTo( currentConnectId ) != 0 ) { // 現在紐付けしているアカウント（loginId）と投稿しようとしているアカウント（currentConnectId）が異なる場合
			RequestExitsAccountToTwitter( RequestPostImageToTwitter );
		}
		else {
			RequestPostImageToTwitter();
		}
	}

	public void OpenConfirmPostCaptueTweet( string message, string imagePath ) {
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// Ignored while the indicator is showing, such as while a request is still running.
		if( layout.IsIndicatorVisibility() ) {
			return;
		}

		if( string.IsNullOrEmpty( message ) ) {
			postMessage = string.Empty;
		} else {
			postMessage = message;
		}

		postImagePath = imagePath;
		layout.OpenSubmain( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.SNS_UPLOAD_CONFIRM ), 200 );

		instance.state = State.WaitOpenedTwitterWindow;
	}

	public string GetCaptureSaveFileFullPath() {
		string fileName = "capture_sns.png";
		if( Application.platform == RuntimePlatform.IPhonePlayer ) {
			return NativeSystemInfo.DocumentsPath + "/" + fileName;
		}
		if( Application.platform == RuntimePlatform.Android ) {
			return Application.persistentDataPath + "/" + fileName;
		}
		string dataPath = Application.dataPath;
		// Removes the trailing "Assets" from the data path, so "/proj/Assets" becomes "/proj/",
		// the folder holding Assets.
		return dataPath.Substring( 0, dataPath.Length - "Assets".Length ) + "/" + fileName;
	}

	public bool IsExitsCaptureSaveFile() {
		string captureFileFullPath = GetCaptureSaveFileFullPath();
		return System.IO.File.Exists( captureFileFullPath );
	}

	private void RequestExitsAccountToTwitter( System.Action nextFunction ) {
		apiSns.Init( Web.ApiUrl.API_ID.CONNECT_TWITTER_IS_EXITS, true, true, false );
		apiSns.SetConnectApiMode( true );
		apiSns.SetAlertDisplay( false );
		apiSns.AddPostParam( "connect_id", DrateDor.Controller.LoginID );
		apiSns.AddPostParam( "connect_app_id", DrateDor.ConnectPlatform.GetConnectAppId().ToString() );
		apiSns.Start();

		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		layout.OpenIndicator();
		layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.RUNNING ) );

		// The continuation runs only if the lookup succeeds; on error it is dropped.
		StartCoroutine( WaitIsExitsAccountTwitter( nextFunction ) );
	}

	private void RequestPostMessageToTwitter() {
		apiSns.Init( Web.ApiUrl.API_ID.CONNECT_TWITTER_POST, true, true, false );
		apiSns.SetConnectApiMode( true );
		apiSns.SetAlertDisplay( false );
		apiSns.AddPostParam( "connect_id", DrateDor.Controller.LoginID );
		apiSns.AddPostParam( "connect_app_id", DrateDor.ConnectPlatform.GetConnectAppId().ToString() );
		apiSns.AddPostParam( "message", postMessage );
		apiSns.Start();

		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// When the lookup step already opened the running info, it is not opened a second time.
		if( ! layout.IsInfoVisibility() ) {
			layout.OpenIndicator();
			layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.RUNNING ) );
		}

		StartCoroutine( WaitPostToTwitter() );
	}

	private void RequestPostImageToTwitter() {
		// Reads the image before the request is set up; a missing file throws before anything is
		// sent.
		byte[] captureFile = System.IO.File.ReadAllBytes( postImagePath );

		apiSns.Init( Web.ApiUrl.API_ID.IMAGE_TWITTER_POST, true, true, false );
		apiSns.SetAlertDisplay( false );

		// Message and tokens are URL-escaped here; the tokens come from the last successful
		// lookup.
		string escape_message = WWW.EscapeURL( postMessage );
		string escape_accessToken = WWW.EscapeURL( accessToken );
		string escape_accessTokenSecret = WWW.EscapeURL( accessTokenSecret );

		apiSns.AddPostParam( "message", escape_message );
		apiSns.AddPostParam( "image", captureFile );
		apiSns.AddPostParam( "accessToken", escape_accessToken );
		apiSns.AddPostParam( "accessTokenSecret", escape_accessTokenSecret );
		apiSns.Start();

		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		if( ! layout.IsInfoVisibility() ) {
			layout.OpenIndicator();
			layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.RUNNING ) );
		}

		StartCoroutine( WaitPostToTwitter() );
	}

	private IEnumerator WaitIsExitsAccountTwitter( System.Action nextFunction ) {

		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();

		while( true ) {
			// Process drives the request; with the one-second wait, completion is noticed up to
			// about a second late.
			apiSns.Process();
			if( apiSns.IsDone ) {
				if( apiSns.State == ApiConnect.STATE_ERROR ) {
					string reason = "[AppSNS] WaitIsExitsAccountTwitter Error";
					// On error currentConnectId is left unchanged, so the next post repeats the
					// lookup.
					layout.CloseIndicator( reason );
					layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.SNS_ERROR_1002 ) );
				} else {
					// The response must contain access_token and access_token_secret, which the
					// image post sends later.
					IDictionary result = ( IDictionary )MiniJSON.Json.Deserialize( apiSns.ResponseJson );
					accessToken = result[ "access_token" ].ToString();
					accessTokenSecret = result[ "access_token_secret" ].ToString();

					// Recording the linked ID lets later posts by the same login skip the lookup.
					currentConnectId = string.Copy( DrateDor.Controller.LoginID );

					if( nextFunction != null ) {
						nextFunction();
					}
				}
				
				break;
			}
			yield return new WaitForSeconds( 1.0f );
		}
	}

	private IEnumerator WaitPostToTwitter() {

		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();

		while( true ) {
			apiSns.Process();
			if( apiSns.IsDone ) {
				// Both outcomes close the indicator and show a result part; the coroutine then
				// ends.
				if( apiSns.State == ApiConnect.STATE_ERROR ) {
					string reason = "[AppSNS] WaitPostMessageTwitter Error";
					layout.CloseIndicator( reason );
					layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.SNS_ERROR_1001 ) );
				} else {
					string reason = "[AppSNS] WaitPostMessageTwitter Success";
					layout.CloseIndicator( reason );
					layout.OpenInfo( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.SNS_OK_1000 ) );
				}
				
				break;
			}
			yield return new WaitForSeconds( 1.0f );
		}
	}
}

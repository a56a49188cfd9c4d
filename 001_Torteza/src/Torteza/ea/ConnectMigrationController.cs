/*
 * Runs the account-migration API requests and the views around them as a state machine polled by
 * Update. Each request configures the shared connectApi, starts it, and registers a callback that
 * sets the state to WaitRequest. Update calls Process each frame until the request completes or
 * errors, then runs that callback. The callbacks chain the next wait. Creating a key opens a view,
 * waits for its layouts to load, then passes the key to the page through JavaScript. Fetching
 * migration data saves the new login, clears local game data, waits for login and shows a success
 * alert. Each stage holds one callback, so a new request replaces a pending one.
 */
using System;
using System.Collections;
using MiniJSON;
using Gui;
using Web;
using DrateDor;

namespace Torteza.ea
{
	public class ConnectMigrationController : UnityEngine.MonoBehaviour
	{
		/// <summary>
		/// Assigned in Start, so GetInstance returns null until this component's Start has run.
		/// </summary>
		public static ConnectMigrationController instance = null;
		
		public static ConnectMigrationController GetInstance()
		{
			return instance;
		}

		/// <summary>状態種別</summary>
		private enum State
		{
			None,
			WaitRequest,
			EndRequest,
			WaitOpenView,
			EndOpenView,
			WaitLogin,
			EndLogin,
		}

		/// <summary>Start</summary>
		public void Start()
		{
			instance = this;
			connectApi = new Torteza.Net.ApiConnect();
		}

		/// <summary>Update</summary>
		public void Update()
		{
			switch( state )
			{
			case State.None:
				break;
			case State.WaitRequest:
				connectApi.Process();
				
				// An error also ends the wait, so each end-of-request callback must check the
				// outcome itself.
				if(connectApi.IsDone || connectApi.State == Torteza.Net.ApiConnect.STATE_ERROR)
				{
					state = State.EndRequest;
					
					if( callbackEndRequest != null )
					{
						callbackEndRequest();
						// The callback may start another request, which sets WaitRequest and a new
						// callback. Clearing only when the state moved on keeps that new callback.
						if( state != State.WaitRequest )
						callbackEndRequest = null;
					}
				}
				break;
			case State.EndRequest:
				break;
			case State.WaitOpenView:
				// Polls until every layout has loaded, then closes the indicator that the request
				// opened.
				if( LayoutManager.GetInstance().IsLoadFinishedAll() )
				{
					LayoutManager.GetInstance().CloseIndicator(string.Empty);
					state = State.EndOpenView;
					
					if( callbackEndOpenView != null )
					{
						callbackEndOpenView();
						callbackEndOpenView = null;
					}
				}
				break;
			case State.WaitLogin:
				if( DrateDor.Controller.CheckLogin() )
				{
					state = State.EndLogin;
					
					if( callbackEndLogin != null )
					{
						callbackEndLogin();
						callbackEndLogin = null;
					}
				}
				break;
			case State.EndLogin:
				break;
			default:
				break;
			};
		}

		/// <summary>
		/// Needs an active login. It sends the login ID and connect session ID, and no indicator is
		/// shown.
		/// </summary>
		public void RequestGetConnectProfile()
		{
			if (!Controller.CheckLogin()) { return; }

			connectApi.Init( ApiUrl.API_ID.CONNECT_GET_PROFILE, true, true, false);
			connectApi.SetConnectApiMode(true);
			connectApi.SetAlertDisplay(false);
			connectApi.AddPostParam("connectId", Controller.LoginID);
			connectApi.AddPostParam("connect_session_id", Controller.ConnectSessionID);
			connectApi.Start();

			SetCallbackEndRequest(CallbackEndGetProfile);
		}

		/// <summary>
		/// A local nextUrl is opened as given; otherwise it is resolved through LayoutUrl.GetUrl.
		/// Both values are stored for the callback.
		/// </summary>
		public void RequestCreateMigrationKey(string _nextUrl, bool _isNextUrlLocal)
		{
			if ( ! Controller.CheckLogin() ) { return; }

			LayoutManager.GetInstance().OpenIndicator();

			connectApi.Init( ApiUrl.API_ID.CONNECT_CREATE_MIGRATION_KEY, true, true, false);
			connectApi.SetConnectApiMode(true);
			connectApi.SetAlertDisplay(false);
			connectApi.AddPostParam("connectAppId", ConnectPlatform.GetConnectAppId().ToString());
			connectApi.AddPostParam("connectSessionId", Controller.ConnectSessionID);
			connectApi.Start();

			nextUrl = _nextUrl;
			isNextUrlLocal = _isNextUrlLocal;

			SetCallbackEndRequest(CallbackEndCreateMigrationKey);
		}

		/// <summary>
		/// An empty key returns before any request. Unlike the other requests, this one does not
		/// check login.
		/// </summary>
		public void RequestGetMigrationData(string key)
		{
			if ( string.IsNullOrEmpty( key ) ) { return; }
			
			LayoutManager.GetInstance().OpenIndicator();
			
			connectApi.Init( ApiUrl.API_ID.CONNECT_GET_MIGRATION_DATA, true, true, false);
			connectApi.SetConnectApiMode(true);
			connectApi.SetAlertDisplay(false);
			connectApi.AddPostParam("migrationKey", key );
			connectApi.AddPostParam("connectAppId", ConnectPlatform.GetConnectAppId().ToString());
			connectApi.Start();
			
			SetCallbackEndRequest(CallbackEndGetMigrationData);
		}


		/// <summary>
		/// True only from the end of a request until the next callback changes the state.
		/// </summary>
		public bool IsEndRequet()
		{
			if(state == State.EndRequest)
			{
				return true;
			}
			return false;
		}

		void CallbackEndGetProfile()
		{
			// メアド取得
			string mailAddress = GetMailAddressFromResponse();
		}

		private void CallbackEndCreateMigrationKey()
		{
			// An error response without "migrationKey" shows the migration error alert and opens no view.
			IDictionary resData = (IDictionary)Json.Deserialize(connectApi.ResponseJson);
			if (resData.Contains("migrationKey"))
			{
				migrationKey = resData["migrationKey"].ToString();
			}
			else
			{
				LayoutManager.GetInstance().CloseIndicator(string.Empty);
				LayoutManager.GetInstance().OpenAlert( LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MIGRATION_ERROR), null, null );
				return;
			}

			// With a null nextUrl no view is opened, but the state still moves to WaitOpenView,
			// which completes once IsLoadFinishedAll reports true.
			if( nextUrl != null )
			{
				if ( isNextUrlLocal )
				{
					LayoutManager.GetInstance().OpenSubmain( nextUrl, 200 );
				}
				else
				{
					LayoutManager.GetInstance().OpenSubmain( LayoutUrl.GetUrl(nextUrl), 200 );
				}
			}

			SetCallbackOpenView(CallbackOpenedMigrationView);
		}

		private void CallbackOpenedMigrationView()
		{
			LayoutManager.GetInstance().CloseIndicator(string.Empty);

			// The key is placed inside double quotes in the script: key abc gives
			// setMigrationKey("abc").
			LayoutManager.GetInstance().CallWebPartsJavaScript
				( LayoutUrl.PARTS_TYPE.MIGRATION_KEY, "setMigrationKey(\"" + migrationKey +"\")" );
		}

		private void CallbackEndGetMigrationData()
		{
			LayoutManager.GetInstance().CloseIndicator(string.Empty);

			IDictionary resData = (IDictionary)Json.Deserialize(connectApi.ResponseJson);

			// STATE_SUCCESS marks a successful request here. Any other state shows the migration error
			// alert.
			if (connectApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
			{
				encId = resData["encId"].ToString();
				encPw = resData["encPw"].ToString();

				string[] newLoginData = new string[2];
				newLoginData[0] = encId;
				newLoginData[1] = encPw;

				// The new credentials are saved and swapped into the login state before
				// StartLogin. Local parameters, settings and the cached avatar icon are cleared
				// while the login is still pending; WaitLogin then waits for it.
				Controller.SaveLoginData(newLoginData);
				Controller.ClearCurrentLoginData();
				Controller.SetLoginData(newLoginData);
				Controller.StartLogin();
				GameVariables.ClearParams();
				GameSetting.Clear();
				EaAvatarIconCaptureView.DeleteCaptureIcon();

				SetCallbackEndLogin(CallbackEndMigrationLogin);
			}
			else
			{
				LayoutManager.GetInstance().CloseIndicator(string.Empty);
				LayoutManager.GetInstance().OpenAlert( LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MIGRATION_ERROR), null, null );
			}
		}

		private void CallbackEndMigrationLogin()
		{
			LayoutManager.GetInstance().CloseIndicator(string.Empty);
			LayoutManager.GetInstance().OpenAlert( LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MIGRATION_OK), null, null);
		}
		
		/// <summary>
		/// Returns null on an errCode response or when there is no entry under LoginID. Otherwise
		/// it returns that entry's mailAddress.
		/// </summary>
		private string GetMailAddressFromResponse()
		{
			IDictionary resData = (IDictionary)Json.Deserialize(connectApi.ResponseJson);
			
			if (resData.Contains("errCode"))
			{
				return null;
			}

			if (resData.Contains(Controller.LoginID))
			{
				IDictionary info = resData[Controller.LoginID] as IDictionary;
				if (info != null)
				{
					return info["mailAddress"] as string;
				}
			}
			return null;
		}
		
		/// <summary>終了時のコールバック関数を登録する</summary>
		public void SetCallbackEndRequest( System.Action callback )
		{
			// The state is set together with the callback, so the awaited work must already be
			// started when this is called.
			state = State.WaitRequest;
			callbackEndRequest = callback;
		}
		
		public void SetCallbackOpenView( System.Action callback )
		{
			state = State.WaitOpenView;
			callbackEndOpenView = callback;
		}
		
		public void SetCallbackEndLogin( System.Action callback )
		{
			state = State.WaitLogin;
			callbackEndLogin = callback;
		}
		
		//=============== private ==============================//
		
		private Torteza.Net.ApiConnect connectApi;
		/// <summary>
		/// Starts at None, so Update does nothing until a callback is registered.
		/// </summary>
		private State state = State.None;
		private System.Action callbackEndRequest;
		private System.Action callbackEndOpenView;
		private System.Action callbackEndLogin;

		private string migrationKey;
		private string nextUrl;
		private bool isNextUrlLocal;
		private string encId;
		private string encPw;
	}
}

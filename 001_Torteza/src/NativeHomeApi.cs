/*
 * Singleton client for the native home screen's server calls, which come in two styles. Init, user
 * menu, ranking, comment and deck-change requests reset the shared result state and reuse one
 * shared connection. The caller then polls IsDone until it returns true, checks IsError, and reads
 * GetJsonObject or GetJsonWrapper. Mission, member and mission-bonus requests build their own
 * connection and return it, so the caller drives those and this object's state is untouched.
 */
using UnityEngine;

public class NativeHomeApi {

	// ////////////////////////////////////
	// singleton
	// ////////////////////////////////////
	private static NativeHomeApi instance;

	// ////////////////////////////////////
	// value
	// ////////////////////////////////////
	// result
	private bool isError;
	private int errorCode;
	/// <summary>
	/// Lazily parsed views of jsonString, cached until ClearApiParams drops them for the next
	/// shared request.
	/// </summary>
	private JSONObject jsonDic;
	private JSONObjectWrapper jsonWrap;

	// host connector
	private Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();

	// response
	private bool isDone = true;
	/// <summary>
	/// Set only when a shared request succeeds, so after a failure it stays empty and both JSON
	/// getters return null.
	/// </summary>
	private string jsonString = string.Empty;

	// debug
	private bool isDebugMode;

	// ////////////////////////////////////
	// statuc const
	// ////////////////////////////////////
	public static int ERROR_CODE_BONUS_ALREADY_ACQUIRED = 1000;	// ボーナスはすでに取得済みです

	// ////////////////////////////////////
	// singleton method
	// ////////////////////////////////////
	public static NativeHomeApi GetInstance() {
		if (instance == null) {
			instance = new NativeHomeApi ();
		}
		return instance;
	}

	public void SetDebugMode( bool _isDebug )
	{
		isDebugMode = _isDebug;
	}

	// ////////////////////////////////////
	// api method
	// ////////////////////////////////////
	public void RequesHomeInit ()
	{
		ClearApiParams ();

		this.connect.Init(Web.ApiUrl.API_ID.NATIVE_HOME_INIT, true, true, isDebugMode );
		this.connect.SetAlertDisplay (true);
		this.connect.Start ();
	}

	/// <summary>
	/// The caller owns the returned connection and must poll it itself; it runs independently of
	/// the shared connection.
	/// </summary>
	public Torteza.Net.ApiConnect RequestHomeMission ()
	{
		Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();
		connect.Init( Web.ApiUrl.API_ID.NATIVE_HOME_MISSION, true, true, isDebugMode );
		connect.Start ();
		return connect;
	}

	public Torteza.Net.ApiConnect RequestHomeMember ()
	{
		// A fixed limit of 10 is sent as the memberMax post parameter.
		int memberMax = 10;

		Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();
		connect.Init( Web.ApiUrl.API_ID.NATIVE_HOME_MEMBER, true, true, isDebugMode );
		connect.AddPostParam("memberMax", memberMax);
		connect.Start ();
		return connect;
	}

	public void RequestHomeUserMenu ()
	{
		ClearApiParams ();

		this.connect.Init(Web.ApiUrl.API_ID.NATIVE_HOME_USER_MENU, true, true, isDebugMode );
		this.connect.Start ();
	}

	public void RequestHomeRanking ()
	{
		ClearApiParams ();

		this.connect.Init(Web.ApiUrl.API_ID.NATIVE_HOME_RANKING, true, true, isDebugMode );
		this.connect.Start ();
	}

	public Torteza.Net.ApiConnect RequestGetMissionBonus (int missionId)
	{
		Torteza.Net.ApiConnect connect = new Torteza.Net.ApiConnect();
		connect.Init( Web.ApiUrl.API_ID.NATIVE_HOME_GET_MISSION_BONUS, true, true, isDebugMode );
		connect.AddPostParam("missionId", missionId);
		connect.Start();
		return connect;
	}

	public void RequestPartyComment ()
	{
		ClearApiParams ();
		
		this.connect.Init(Web.ApiUrl.API_ID.NATIVE_HOME_COMMENT, true, true, isDebugMode );
		this.connect.Start ();
	}

	public void RequestChangeEquipmentDeck ( int type, int deckId )
	{
		ClearApiParams ();
		
		this.connect.Init(Web.ApiUrl.API_ID.NATIVE_HOME_CHANGE_DECK, true, true, isDebugMode );
		this.connect.AddPostParam ("deckType", type);
		this.connect.AddPostParam ("deckId", deckId);
		this.connect.Start ();
	}

	// ////////////////////////////////////
	// internal method
	// ////////////////////////////////////
	public bool IsDone ()
	{
		// Each call advances the connection once through Process, so the caller must keep calling,
		// for example once per frame. Before any request isDone starts true, so this returns true
		// at once.
		if (!isDone) {
			this.connect.Process();
			if (this.connect.IsDone) {
				// Success needs STATE_SUCCESS and HTTP 200. Anything else stores the response code as
				// the error and leaves jsonString empty.
				if ( this.connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS )
				{
					if( this.connect.ResponseCode == Torteza.Net.ApiConnect.RESPONSE_CODE_SUCCESS ){
						jsonString = this.connect.ResponseJson;
						isError = false;
					} else {
						this.errorCode = this.connect.ResponseCode;
						isError = true;
					}
				} else {
					this.errorCode = this.connect.ResponseCode;
					isError = true;
				}
				// Marked done on both success and failure, so callers must check IsError after
				// IsDone returns true.
				isDone = true;
			}
		}
		return isDone;
	}

	public bool IsError ()
	{
		return isError;
	}

	public JSONObject GetJsonObject ()
	{
		// Parsed at most once per response. The result is null while jsonString is empty.
		if (jsonDic == null && !string.IsNullOrEmpty(jsonString)) {
			jsonDic = new JSONObject(jsonString, -2, false, false);
		}
		return jsonDic;
	}

	public JSONObjectWrapper GetJsonWrapper ()
	{
		// Stays null when there is no JSON, so it is retried on the next call.
		if (jsonWrap == null) {
			JSONObject jsonObject = GetJsonObject();
			if( jsonObject != null )
			{
				jsonWrap = new JSONObjectWrapper(jsonObject);
			}
		}
		return jsonWrap;
	}

	public int GetErrorCode ()
	{
		// Holds the failing request's response code, and 0 after a reset or a success.
		return errorCode;
	}

	/// <summary>
	/// Must run before each shared request starts, so that the previous results cannot be read and
	/// IsDone resumes polling.
	/// </summary>
	private void ClearApiParams ()
	{
		jsonString = string.Empty;
		jsonDic = null;
		jsonWrap = null;
		isDone = false;
		isError = false;
		errorCode = 0;
	}
}

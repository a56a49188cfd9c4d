/*
 * Wraps the boot camp API calls behind a lazily created singleton that owns one shared ApiConnect.
 * Most request methods reset the cached response state and start a call on that shared connection.
 * The caller then polls IsDone repeatedly, which drives connect.Process until the call finishes
 * and stores either the response JSON or the error code. Parsed views of the response are built
 * lazily from the stored string and cached until the next request clears them.
 * RequestGetMissionBonus instead starts its own ApiConnect, which the caller must poll.
 */
using UnityEngine;
using System.Collections;
using Web;
using Torteza.Net;

public class BootCampApi{

	private static BootCampApi instance;
	private ApiConnect connect = new ApiConnect();

	/// <summary>
	/// Starts true so IsDone returns true without touching the connection before any request;
	/// ClearApiParams sets it false to begin polling.
	/// </summary>
	private bool isDone = true;
	private bool isError;
    
	private int errorCode;
    public static int ERROR_CODE_BONUS_ALREADY_ACQUIRED = 1000;

	private string jsonString = string.Empty;
	private JSONObject jsonObj;
	private JSONObjectWrapper jsonWrap;

    private IDictionary miniJsonDic;
    private MiniJSONWrapper miniJsonWrap;

	private bool isDebugMode;

	// インスタンスを返す
	public static BootCampApi GetInstance(){
		if( instance == null ){
			instance = new BootCampApi();
		}
		return instance;
	}

	// デバッグモードにいているかを設定
	public void SetDebugMode( bool _isDebug ){
		isDebugMode = _isDebug;
	}

    public void RequesHomeInit()
    {
        // 初期化
        ClearApiParams();
        // API処理
        connect.Init(ApiUrl.API_ID.BOOT_CAMP_HOME_INIT, true, true, isDebugMode);
        connect.SetAlertDisplay(true);

        connect.Start();
    }


    public void RequestHomeInfo()
    {
        // 初期化
        ClearApiParams();
        // API処理
        connect.Init( ApiUrl.API_ID.BOOT_CAMP_HOME_INFO, true, true, isDebugMode );
        connect.Start();
    }

    public void RequestHomeMembers()
    {
        // 初期化
        ClearApiParams();
        // API処理
        connect.Init(ApiUrl.API_ID.BOOT_CAMP_HOME_MEMBERS, true, true, isDebugMode);
        connect.Start();
    }

    public ApiConnect RequestGetMissionBonus( int missionId )
    {
        // A separate connection leaves the shared connection and its cached response untouched,
        // but IsDone does not track it, so the caller polls the returned object.
        var memberApi = new ApiConnect();

        // API処理
        memberApi.Init(ApiUrl.API_ID.BOOT_CAMP_GET_MISSION_BONUS, true, true, isDebugMode);
        memberApi.AddPostParam("missionId", missionId);
        memberApi.Start();

        return memberApi;
    }

    public void RequestPartyComment()
    {
        // 初期化
        ClearApiParams();
        // API処理
        connect.Init(ApiUrl.API_ID.BOOT_CAMP_COMMENT, true, true, isDebugMode);
        connect.Start();
    }

	public bool IsDone(){
		
		// 通信中なら
		if( !isDone ){
			
			// 処理を受けて通信状態を確認
			connect.Process();
			// Results are copied only once the connection reports done; on failure jsonString
			// stays empty from ClearApiParams, so the JSON getters return null.
			if( connect.IsDone ){
				
				// 通信に成功していたら
				if( connect.State == ApiConnect.STATE_SUCCESS ){
					
					// レスポンスを取得
					jsonString = connect.ResponseJson;
					isError = false;
				}else{
					
					// 失敗していたらエラーコードを取得
					errorCode = connect.ResponseCode;
					isError = true;
				}
				// 通信が終了
				isDone = true;
			}
		}
		return isDone;
	}

	// 通信が失敗していたらtrue
	public bool IsError(){
		return isError;
	}

	// JsonObjectを取得
	public JSONObject GetJsonObject(){

		// An empty response leaves jsonObj null, so the check runs again on each call.
		if( jsonObj == null && !string.IsNullOrEmpty( jsonString ) ){
			jsonObj = new JSONObject( jsonString, -2, false, false );
		}
		return jsonObj;
	}

	// JSONObjcetWrapperを取得
	public JSONObjectWrapper GetJsonWrapper(){

		// The wrapper is created and cached even when GetJsonObject returns null, and it is kept
		// until the next request.
		if( jsonWrap == null ){
			var myJsonObj = GetJsonObject();
			jsonWrap = new JSONObjectWrapper( myJsonObj );
		}
		return jsonWrap;
    }

    /// <summary>
    /// MiniJSON用のディクショナリを返す
    /// </summary>
    /// <returns>MiniJSON用のディクショナリ</returns>
    public IDictionary GetMiniJsonDictionary()
    {
        if (this.miniJsonDic == null && !string.IsNullOrEmpty(this.jsonString))
        {
            // The "as" cast yields null when the top-level JSON is not an object.
            this.miniJsonDic = MiniJSON.Json.Deserialize(this.jsonString) as IDictionary;
        }
        return this.miniJsonDic;
    }

    /// <summary>
    /// MiniJosonWrapperを返す
    /// </summary>
    /// <returns>MiniJsonWrapper</returns>
    public MiniJSONWrapper GetMiniJsonWrapper()
    {
        if (this.miniJsonWrap == null)
        {
            IDictionary json = GetMiniJsonDictionary();
            // Unlike GetJsonWrapper, nothing is cached while the dictionary is null, so later
            // calls retry.
            if (json != null)
            {
                this.miniJsonWrap = new MiniJSONWrapper(json);
            }
        }
        return this.miniJsonWrap;
    }

	// エラーコードを取得
	public int GetErrorCode(){
		return errorCode;
	}

	// Apiの情報を初期化
	private void ClearApiParams(){
		// Dropping the cached parses keeps the getters from returning the previous response's
		// data.
		jsonObj = null;
		jsonWrap = null;
		jsonString = string.Empty;

        miniJsonDic = null;
        miniJsonWrap = null;

		isDone = false;
		isError = false;
		errorCode = 0;
	}
}

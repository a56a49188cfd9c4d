/*
 * Sends item boost requests (initial data, owned items, build-up, evolution, sale) through one
 * shared ApiConnect and exposes the finished response. Each request method first resets the stored
 * results with ClearApiParams, then configures and starts the connection. Callers then poll
 * IsDone, which advances the connection and records either the response JSON or the response code
 * once it finishes. The result getters parse that JSON lazily and cache it until the next request
 * clears it. GetInstance returns a lazily created shared instance, though the public constructor
 * also allows separate ones.
 */
using UnityEngine;
using Web;
using Torteza.Net;


public class BoostApi
{
    private bool isError = false;
    private int  errorCode = 0;

    private JSONObject       jObj;
    private JSONObjectWrapper jsonWrap;
    private bool             isDebugMode;

    ApiConnect connect     = new ApiConnect();

    /// <summary>
    /// Starts true so IsDone reports finished before any request. ClearApiParams sets it false, and
    /// IsDone sets it back once the connection finishes.
    /// </summary>
    private bool isDone         = true;
    private string jsonString   = string.Empty;

    public BoostApi(){}


    /// <summary>
    /// インスタンス保存用
    /// </summary>
    private static BoostApi instance = null;

    

    /// <summary>
    /// 全体で使い回すインスタンスを取得する
    /// </summary>
    /// <returns>インスタンス</returns>
    static public BoostApi GetInstance()
    {
        // Created on the first call; every later call returns the same object.
        if( instance == null ){
            instance = new BoostApi();
        }
        return instance;
    }



    public void SetDebugMode( bool _isDebug ){
        this.isDebugMode = _isDebug;
    }


    /// <summary> 初期情報データ取得 </summary>
    public void RequesInit( int itemType )
    {
        // Reset before Init so the results of a previous request are not read as this one's.
        ClearApiParams();

        connect.Init(ApiUrl.API_ID.BOOST_ITEM_INIT, true, true, isDebugMode);
        connect.AddPostParam("itemType", itemType);
        connect.SetAlertDisplay(true);
        
        connect.Start();
    }
    

    /// <summary> 所持アイテム取得 </summary>
    public void RequesAddHaveItems( int itemType )
    {
        ClearApiParams();

        connect.Init(ApiUrl.API_ID.BOOST_HAVE_ITEMS, true, true, isDebugMode);
        connect.AddPostParam("itemType", itemType);
        connect.SetAlertDisplay(true);  
        
        connect.Start();
    }


    /// <summary> ビルドアップ実行 </summary>
    public void RequesExecuteBuildUp()
    {
        BoostPlayerItemData  playerItemData = BoostPlayerItemData.GetInstance();

        // Returns without sending or resetting anything, so IsDone and the getters still reflect
        // the previous request.
        if(playerItemData.CanExecuteBuildUp() == false ){
            return;
        }

        ApiUrl.API_ID      apiId;

        // Weapons use the weapon endpoint; every other itemType goes to the ability endpoint.
        if( playerItemData.baseItemInfo.itemType == EaMaterialItemInfo.ITEM_TYPE_WEAPON ){
            apiId = ApiUrl.API_ID.BOOST_WEAPON_BUILD_UP;
        }else{
            apiId = ApiUrl.API_ID.BOOST_ABILITY_BUILD_UP;
        }

        ClearApiParams();
        connect.Init(apiId, true, true, isDebugMode);
        connect.AddPostParam("itemInfo", playerItemData.GetSelectedBoostInfoJsonString() );
        connect.SetAlertDisplay(true);  
        connect.Start();
    }


    /// <summary> 進化実行 </summary>
    public void RequesExecuteEvolution()
    {
        BoostPlayerItemData  playerItemData = BoostPlayerItemData.GetInstance();

        if(playerItemData.CanExecuteEvolution() == false ){
            return;
        }

        ApiUrl.API_ID      apiId;

        if( playerItemData.baseItemInfo.itemType == EaMaterialItemInfo.ITEM_TYPE_WEAPON ){
            apiId = ApiUrl.API_ID.BOOST_WEAPON_EVOLUTION;
        }else{
            apiId = ApiUrl.API_ID.BOOST_ABILITY_EVOLUTION;
        }

        ClearApiParams();
        connect.Init(apiId, true, true, isDebugMode);
        connect.AddPostParam("itemInfo", playerItemData.GetSelectedBoostInfoJsonString() );
        connect.SetAlertDisplay(true);  
        connect.Start();
    }


    /// <summary> アイテム売却実行 </summary>
    public void RequesExecuteSale()
    {
        BoostPlayerItemData  playerItemData = BoostPlayerItemData.GetInstance();

        // Unlike build-up and evolution, the sale request runs no precondition check and always
        // starts.
        ApiUrl.API_ID      apiId = ApiUrl.API_ID.BOOST_ITEM_SALE;

        ClearApiParams();
        connect.Init(apiId, true, true, isDebugMode);
        connect.AddPostParam("saleItems", playerItemData.GetSelectedSaleInfoJsonString() );
        connect.SetAlertDisplay(true);  
        connect.Start();
    }



    /// <summary> 結果ゴールドの取得 </summary>
    public ulong GetResultGold()
    {
        // Calling IsDone here also advances a running request. The method returns 0 while the
        // request is still running or when the response has no "gold" key.
        if (IsDone()) {

            JSONObjectWrapper wrap = this.GetJsonObjectWrapper();

            if( wrap.ContainsKey( "gold" ) ){
                return wrap.GetUlong("gold", 0ul);
            }
        }

        return 0;  
    }
    


    /// <summary> ビルドアップ結果 </summary>
    public JSONObject GetResultItemInfo()
    {
        // Returns null while the request is running, or when "resultItem" is absent or yields no
        // object.
        if (IsDone()) {

            JSONObjectWrapper wrap = this.GetJsonObjectWrapper();

            if( wrap.ContainsKey( "resultItem" ) ){
                JSONObject itemJson = wrap.GetJsonObject("resultItem");
                
                if( itemJson != null ){
                    return itemJson;
                }
            }
        }

        return null;  
    }


    /// <summary> 取得終了判定 </summary>
    public bool IsDone()
    {
        if ( isDone == false) {
            
            // Each call advances the connection one step, so callers must keep polling until this
            // returns true.
            this.connect.Process();
            
            if ( this.connect.IsDone ) {
            
                // Only STATE_SUCCESS counts as success and stores the response; any other finished state
                // keeps the response code instead.
                if ( this.connect.State == ApiConnect.STATE_SUCCESS ) {
                    this.jsonString = this.connect.ResponseJson;

                    isError = false;
                }else{
                    // On failure the response JSON is not stored, so jsonString stays empty from
                    // ClearApiParams.
                    this.errorCode = this.connect.ResponseCode;
                    isError = true;
                }

                // Once set, later calls skip Process and keep returning true until the next
                // request resets the flag.
                isDone = true;
            }
        }

        return isDone;
    }

    public bool IsError(){
        return isError;
    }

    public int GetErrorCode(){
        return this.errorCode;
    }

    public JSONObject GetJsonObject()
    {
        // Parses whatever jsonString holds at the first call. If that call comes before the
        // response arrives, the parsed result stays cached until ClearApiParams runs.
        if ( this.jObj == null ) {
            this.jObj = new JSONObject(jsonString);
        }
        
        return this.jObj;
    }

    public JSONObjectWrapper GetJsonObjectWrapper()
    {
        if ( this.jsonWrap == null ) {
            JSONObject obj = this.GetJsonObject();

            // If no object is available the wrapper stays null, and null is returned.
            if ( obj != null ) {
                this.jsonWrap = new JSONObjectWrapper( obj );
            }
        }
        
        return this.jsonWrap;
    }

    private void ClearApiParams()
    {
        this.jsonString = string.Empty;
        this.jObj       = null;
        this.jsonWrap   = null;
        
        // Setting isDone false here is what makes IsDone start driving the new connection.
        this.isDone     = false;
        this.isError    = false;
        this.errorCode  = 0;
    }

}

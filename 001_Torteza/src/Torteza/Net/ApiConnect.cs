/*
 * Runs one request and response with the game server and tracks its result as a small state
 * machine. The caller runs Init to choose the endpoint and clear the parameters, adds parameters,
 * and then calls Start. Start merges the shared login fields into copies of the parameter maps and
 * hands them to Http.Request with one of two callback sets, chosen by SetConnectApiMode. The
 * callbacks read the response JSON into State, ResponseCode and IsDone, and copy the URL and
 * response text into Main's static log fields. Process handles errors one step per call: it opens
 * an alert, then waits for the web view's "retry" or "end" answer, so it has to be called
 * repeatedly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Gui;
using Torteza.Net;
using Web;

using AppDebug;
using MiniJSON;

namespace Torteza.Net
{
    public class ApiConnect
    {
        // 通信状態定数

        // 通信しているかどうか
        public const int STATE_NONE = 0;
        // 接続開始
        public const int STATE_START = 1;
        // 通信中
        public const int STATE_CONNECTING = 2;
        // 成功
        public const int STATE_SUCCESS = 3;
        // 失敗
        public const int STATE_ERROR = 4;

        /// <summary>
        /// サーバー内部エラーまたはみことばえらーから判別できないエラー
        /// </summary>
        public const int RESPONSE_CODE_SERVERERROR  = 500;

        /// <summary>
        /// Process compares ResponseCode with these values, and each one opens its own alert.
        /// CheckResultCode can also store a server errorCode in ResponseCode, so these values share
        /// one number space with server codes.
        /// </summary>
        public const int RESPONSE_CODE_VERSIONUP  = 426;
        public const int RESPONSE_CODE_MAINTENANCE  = 503;
        public const int RESPONSE_CODE_UNLAWFULACCESS  = 400;
        public const int RESPONSE_CODE_SESSIONERROR  = 401;

        /// <summary>
        /// Process handles 410 on its own branch: it closes any open alert and opens the page named
        /// by the response's "location" field.
        /// </summary>
        public const int RESPONSE_CODE_SERVICEEND = 410;

        /// <summary>
        /// レスポンス成功
        /// </summary>
        public const int RESPONSE_CODE_SUCCESS = 200;

        // レスポンスコード未定義
        public const int RESPONSE_CODE_NONE = 0;


        /// <summary>
        /// ネットワークエラー（WiFiなど）
        /// </summary>
        public const int RESPONSE_CODE_NETWORKERROR = -1;

        /// <summary>
        /// Http通信に使用するクラス
        /// 送信中もなにも無いなら呼び出し元をnullにする
        /// </summary>
        private IHttpData HttpObj;

        // レスポンスデータ
        public string ResponseJson { get; private set; }

        /// <summary>
        /// apiのレスポンスコード
        /// </summary>
        public int ResponseCode { get; private set; }

        /// <summary>
        /// Http通信のレスポンスステータス
        /// </summary>
        public HttpStatus ResponseStatus { get; private set; }

        /// <summary>
        /// 通信完了フラグ
        /// </summary>
        public bool IsDone { get; private set; }

        /// <summary>
        /// 通信状態
        /// </summary>
        public int State { get; private set; }
        
        /// <summary>
        /// 結果のステータス
        /// </summary>
        public int resultCode
        {
            // CheckResultCode sets this from the response's "resultCode" field, and only the value
            // 1 counts as success. Init resets it to 0.
            get; private set;
        }
        
        // エラー進行中フラグ
        bool dispError;

        // 他機種ログイン中の処理済みフラグ
        bool dispServiceEnd;

        /// <summary>
        /// 送信先URL
        /// </summary>
        public string SendUrl = string.Empty;

        //================================
        //Protected: 送信参照URI設定
        //API番号
        Web.ApiUrl.API_ID apiID;
    
        //HTTPのポストデータ
        Dictionary<string,object> postParam = new Dictionary<string, object>();
    
        //HTTPのゲットデータ
        Dictionary<string,object> getParam = new Dictionary<string, object>();

        /// <summary>
        /// エラーメッセージを表示するかどうか
        /// </summary>
        bool alertDisplay = true;

        /// <summary>
        /// 自動リトライを使用するかどうか
        /// </summary>
        bool isAutoRetry = true;

        /// <summary>
        /// WebviewのAPIエラー時のIdから処理するオペレーション用のキー
        /// </summary>
        string connectKey = string.Empty;        

        /// <summary>
        /// エラー時にnonceを作成する
        /// </summary>
        string nonce;

        /// <summary>
        /// MyData API Redirect API エラー時のログにパラメータを送信しない
        /// </summary>
        bool isUsedLogParam = true;

        /// <summary>
        /// API通信かどうか
        /// </summary>
        bool connectAPI = false;
        
        /// <summary>
        /// デバッグ用のエラーコードを保持する
        /// </summary>
        int connectDebugErrorCode = 0;        
        
        /// <summary>
        /// Debugのapiを使用するかどうか
        /// </summary>
        bool isDebugApi = false;



        /// <summary>
        /// エラー時のコールバック
        /// </summary>
        System.Action<ApiConnect> callbackRetry = null;
        
        /// <summary>
        /// ErrorAlert情報を表示中かどうか
        /// </summary>
        bool hasAlertInfo = false;


        /// <summary>
        /// 初期化メソッド
        /// </summary>
        /// <param name="_apiID">API番号</param>
        public bool Init(Web.ApiUrl.API_ID _apiID, bool _isAutoRetry = true, bool _isUsedErrorParam = true, bool _isDebugApi = false)
        {
            // Both branches below set checkShake, so the reset block runs whatever State currently
            // holds, and Init returns true.
            bool result = false;
            bool checkShake = false;

            // isAutoRetry is passed to Http.Request only on the normal path. isUsedLogParam
            // decides whether the callbacks overwrite Main.LogLastApiUrl and LogLastApiParam.
            // isDebugApi decides which URL ApiUrl.GetUrl returns.
            this.apiID = _apiID;
            this.isAutoRetry = _isAutoRetry;
            this.isUsedLogParam = _isUsedErrorParam;
            this.isDebugApi = _isDebugApi;
            
            resultCode = 0;    //Debug用
            
            // These are cleared so a reused instance neither fires the previous owner's retry
            // callback nor pushes alert info left over from an earlier error.
            callbackRetry = null;
            hasAlertInfo = false;

            if (State == STATE_CONNECTING)
                checkShake = true;
            else
                checkShake = true;

            if (checkShake)
            {
                // SendUrl is rebuilt from apiID here, so any AddUrl or SetConnectApiMode call has
                // to come after Init or it is lost.
                SendUrl = ApiUrl.GetUrl(this.apiID, this.isDebugApi);            //リクエスト先を設定
                result = true;

                // STATE_START is the only state Start accepts, so Init or Restart must run before
                // every Start.
                State = STATE_START;
                IsDone = false;
                dispError = false;
                this.ResponseCode = RESPONSE_CODE_NONE;
                this.ResponseStatus = HttpStatus.NONE;
                // Connect mode is switched off on every Init, so callers that need it must call
                // SetConnectApiMode again after each Init.
                connectAPI = false;
                connectDebugErrorCode = 0;
                
                connectKey = string.Empty;

                // Clearing both maps keeps parameters from the previous exchange out of this one,
                // so AddPostParam and AddGetParam calls belong after Init.
                ClearGetParam();
                ClearPostParam();
            }

            // Each Init makes a new nonce. Restart does not call Init, and Start writes the nonce
            // into postParam only once, so a retried request sends the same nonce again.
            CreateNonce();
            return result;
        }

        /// <summary>
        /// API通信のリクエストを開始する
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            bool result = false;

            // A second Start on a running exchange is refused, because State is then
            // STATE_CONNECTING.
            if (State != STATE_START)
            {
                return false;
            }

            string url = SendUrl;

            // The "format" key marks that the shared fields have already been written into
            // postParam. After the first Start, the nonce, version, login ID and session ID
            // captured at that moment stay in postParam for every Restart.
            if (!postParam.ContainsKey("format"))
            {
                postParam.Add("format", "json");
                postParam.Add("nonce", nonce);
                postParam.Add("ea-version", AppConfig.GetVersionName());
                // The ContainsKey checks let values the caller added under these keys win over the
                // controller's values.
                if (!postParam.ContainsKey(DrateDor.Controller.COOKIE_GAME_ID))
                {
                    postParam.Add(DrateDor.Controller.COOKIE_GAME_ID, DrateDor.Controller.LoginID);
                }
                if (!postParam.ContainsKey(DrateDor.Controller.COOKIE_GAME_SESSION))
                {
                    postParam.Add(DrateDor.Controller.COOKIE_GAME_SESSION, DrateDor.Controller.ConnectSessionID);
                }
                if (!postParam.ContainsKey(DrateDor.Controller.OLD_GAME_ID))
                {
                    postParam.Add(DrateDor.Controller.OLD_GAME_ID, GameSetting.BackUpLoginId);
                }

            }
            
            // Copies go to Http.Request. On the normal path the fields added below go only into
            // this request and are read again from DrateDor.Controller on each Start.
            Dictionary<string, object> postParam_ = new Dictionary<string, object>();
            Dictionary<string, object> getParam_ = new Dictionary<string, object>();
            
            foreach (string key in postParam.Keys)
            {
                postParam_.Add(key, postParam[key]);
            }
            foreach (string key in getParam.Keys)
            {
                getParam_.Add(key, getParam[key]);
            }
            
            // Connect mode uses its own callbacks and always passes true for the retry flag,
            // whatever isAutoRetry holds.
            if (connectAPI)
            {
                HttpObj = Http.Request(url, getParam_, postParam_,
                    callbackConnectApiHttpConnectSuccess, callbackConnectApiHttpConnectProcess, callbackConnectApiHttpConnectError, true);
            }
            else
            {
                #region GameIdを上書き
     
                // On the normal path the game ID and session ID travel in both the query and the
                // body.
                if (!getParam_.ContainsKey(DrateDor.Controller.COOKIE_GAME_ID))
                {
                    getParam_.Add(DrateDor.Controller.COOKIE_GAME_ID, DrateDor.Controller.LoginID);
                }
                if (!getParam_.ContainsKey(DrateDor.Controller.COOKIE_GAME_SESSION))
                {
                    getParam_.Add(DrateDor.Controller.COOKIE_GAME_SESSION, DrateDor.Controller.ConnectSessionID);
                }
                
                if (!postParam_.ContainsKey(DrateDor.Controller.COOKIE_GAME_ID))
                {
                    postParam_.Add(DrateDor.Controller.COOKIE_GAME_ID, DrateDor.Controller.LoginID);
                }
                if (!postParam_.ContainsKey(DrateDor.Controller.COOKIE_GAME_SESSION))
                {
                    postParam_.Add(DrateDor.Controller.COOKIE_GAME_SESSION, DrateDor.Controller.ConnectSessionID);
                }
                
                #endregion

                
                HttpObj = Http.Request(url, getParam_, postParam_,
                    callbackHttpConnectSuccess, callbackHttpConnectProcess, callbackHttpConnectError, isAutoRetry);
            }

            // dispServiceEnd is cleared here, so the 410 page can open once for each Start.
            IsDone = false;
            dispError = false;
            dispServiceEnd = false;
            State = STATE_CONNECTING;


            // Once the State guard is passed, Start always returns true.
            result = true;
    
            return result;
        }

        /// <summary>
        /// WebAPIをリトライする
        /// </summary>
        /// <returns></returns>
        public bool Restart()
        {
            // Restart clears the response but keeps SendUrl, postParam and getParam, so the retry
            // resends the same request through Start.
            HttpObj = null;
            State = STATE_START;
            ResponseJson = null;
            ResponseCode = RESPONSE_CODE_NONE;
            ResponseStatus = HttpStatus.NONE;
            Resources.UnloadUnusedAssets();
            return Start();
        }
        
        /// <summary>
        /// APIリクエストをキャンセルする
        /// </summary>
        public void Cancel()
        {
            // Cancel sets State to STATE_ERROR with code 400 and ERROR_APP but leaves IsDone
            // false. A later Process call with alerts on therefore opens the unlawful-access
            // alert.
            if (HttpObj != null) Http.CancelRequest(HttpObj);
            HttpObj = null;
            State = STATE_ERROR;
            ResponseJson = null;
            ResponseCode = RESPONSE_CODE_UNLAWFULACCESS;
            ResponseStatus = HttpStatus.ERROR_APP;
            Resources.UnloadUnusedAssets();
        }
        
        /// <summary>
        /// コネクトAPIであることをセットする
        /// </summary>
        public void SetConnectApiMode(bool isUrlConnectApi = false)
        {
            // This must follow Init, because Init resets both the connect flag and SendUrl.
            connectAPI = true;
            
            if (isUrlConnectApi) SendUrl = ApiUrl.GetApiConnectUrl(apiID);
            else SendUrl = ApiUrl.GetConnectUrl(apiID);
        }

        /// <summary>
        /// デバッグ用のボタンからのリクエストに、ErrorCodeを上書きするのに使います
        /// </summary>
        /// <param name="errCode"></param>
        public void SetConnectApiErrorCode(int errCode)
        {
            // A non-zero value makes the connect success callback skip parsing, set STATE_ERROR
            // and report this code instead.
            connectDebugErrorCode = errCode;
        }

        /// <summary>
        /// エラー表示するかどうか
        /// </summary>
        /// <param name="flg"></param>
        public void SetAlertDisplay(bool flg)
        {
            // When false, Process ends an errored exchange on its next call and shows no alert.
            alertDisplay = flg;
        }

        /// <summary>
        /// リトライ時のコールバック処理セット
        /// </summary>
        /// <param name="action"></param>
        public void SetCallbackRetry(System.Action<ApiConnect> action)
        {
            // The action runs just before Restart when the user picks retry. Init clears it.
            callbackRetry = action;
        }



        /// <summary>
        /// nonceを作成
        /// </summary>
        void CreateNonce()
        {
            // The nonce is the local time to the second, then Time.time in milliseconds, then a
            // random value from 0 to 65535, joined with no separators. With Time.time 12.3456 and
            // random value 513, the text after the timestamp is "12345513".
            int num1 = (int)(Time.time * 1000);
            byte[] randomBytes = new byte[2];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(randomBytes);
            }
            int num2 = BitConverter.ToUInt16(randomBytes, 0);
            this.nonce = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            this.nonce += num1.ToString();
            this.nonce += num2.ToString();
        }
        
        
        /// <summary>
        /// プロセス
        /// </summary>
        public void Process()
        {
            // Process does nothing unless the exchange has failed and is not yet done.
            LayoutManager lm = LayoutManager.GetInstance();

            if( ! IsDone && State == STATE_ERROR ){
                if( alertDisplay ){
                    // バージョンアップ
                    if(ResponseCode == RESPONSE_CODE_VERSIONUP){
                        // dispError keeps the alert to one opening. These first four branches
                        // never set IsDone, so the exchange stays unfinished.
                        if( ! dispError ){
                            lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_VERSIONUP ), null, null );
                            dispError = true;
                        }
                    }
                    // メンテナンス中
                    else if(ResponseCode == RESPONSE_CODE_MAINTENANCE){
                        if( ! dispError ){
                            lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_MAINTENANCE ), null, null );
                            dispError = true;
                        }
                    }
                    // 不正アクセス（時刻ずれ等）
                    else if(ResponseCode == RESPONSE_CODE_UNLAWFULACCESS ){
                        if( ! dispError ){
                            lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS ), null, null );
                            dispError = true;
                        }
                    }
                    // セッションエラー
                    else if(ResponseCode == RESPONSE_CODE_SESSIONERROR ){
                        if( ! dispError ){
                            lm.OpenAlert( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR ), null, null );
                            dispError = true;
                        }
                    }
                    // 他機種からログイン中
                    else if(ResponseCode == RESPONSE_CODE_SERVICEEND ){
                        // A session-takeover (410) response closes any open alert and opens the
                        // server's page once; the exchange stays open (IsDone is not set).
                        if( ! dispServiceEnd ){
                            dispServiceEnd = true;
                            if( dispError ){
                                lm.CloseAlert( "ApiConnect.Process.RESPONSE_CODE_SERVICEEND" );
                                dispError = false;
                            }
                        
                            // The "location" value is URL-unescaped and opened as layout 98. If
                            // the JSON is not an object or lacks "location", only the alert is
                            // closed.
                            Dictionary<string, object> doc = Json.Deserialize(this.ResponseJson) as Dictionary<string, object>;
                            if (doc != null)
                            {
                                foreach (string key in doc.Keys)
                                {
                                }
                                if (doc.ContainsKey("location"))
                                {
                                    string url = WWW.UnEscapeURL(doc["location"].ToString());
                                    lm.OpenLayout(98, url, false); // 他端末からログイン中で、ゲームにアクセスできない。
                                }
                            }
                        }
                    }
                    // エラー
                    else {
                        // Alert info goes to the BANK view only after a generic error alert was
                        // opened, and only once that view has finished loading. For apiID 5, code
                        // -1 and status value 3 the call is "setAlertInfo(5, -1, 3)".
                        if( hasAlertInfo && lm.IsLoadFinish(DefineViews.BANK) )
                        {
                            string jsMethod = "setAlertInfo(" + (int) apiID + ", " + ResponseCode + ", " + ((int) ResponseStatus ) + ")";
                            lm.CallWebPartsJavaScript(DefineViews.BANK, jsMethod);
                            hasAlertInfo = false;
                        }
                        
                        // The first pass opens the alert. Later passes only look at the web view's
                        // answer.
                        if( ! dispError ){
                            dispError = true;
                            
                            // タイムアウトエラー
                            if (IsTimeOut())
                            {
                                // A timeout needs both a network error and ERROR_TIME_OUT.
                                // hasAlertInfo is not set here, so no alert info is pushed for
                                // timeouts.
                                lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.API_TIMEOUT), null, null);
                            }
                            // 通常エラー
                            else
                            {
                                lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_ERROR), null, null);
                                hasAlertInfo = true;
                            }
                            
                            
                        }
                        else {
                            // リトライ
                            if (lm.WebViewInput != null)                     //webview側で押された選択肢が空でなかったらアップデートボタンでもおされたのだろう
                            {
                                    dispError = false;
                                
                                    // The retry callback runs first. Restart then sends the
                                    // request again, which moves State to STATE_CONNECTING and
                                    // stops Process from acting on it. Clearing WebViewInput makes
                                    // sure the answer is used only once.
                                    if (lm.WebViewInput.CompareTo("retry") == 0)      //コールバックアップデートを表す値なら
                                    {
                                        if (callbackRetry != null){
                                            callbackRetry(this);
                                        }
                                        Restart();
                                        lm.WebViewInput = null;            //該当イベントの処理が終わったら常にヌル値を入れておく
                                    }
                                    // 終了
                                    else if (lm.WebViewInput.CompareTo("end") == 0)      //コールバックアップデートを表す値なら
                                    {
                                        // Here IsDone becomes true while State stays STATE_ERROR,
                                        // so callers must check State to tell failure from
                                        // success.
                                        IsDone = true;
                                        lm.WebViewInput = null;            //該当イベントの処理が終わったら常にヌル値を入れておく
                                    }
                            }
                        
                        } // dispError
                    }
                }
                else {
                    // With alerts off, a failed exchange finishes on the first Process call.
                    dispError = false;
                    IsDone = true;
                }
            } // !IsDone && State == STATE_ERROR
        }

        /// <summary>
        /// POSTパラメーターを追加
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        public void AddPostParam(string key, object value)
        {
            // The indexer overwrites a duplicate key, where Add would throw.
            postParam[key] = value;            //多重登録に備え、頭軽超記載する
        }

        /// <summary>
        /// POSTパラメーターをクリア
        /// </summary>
        public void ClearPostParam()
        {
            postParam.Clear();
        }

        /// <summary>
        /// GETパラメーターを追加
        /// 使用しないもの
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        public void AddGetParam(string key, object value)
        {
            // Like AddPostParam, this overwrites a duplicate key.
            getParam[key] = value;
        }

        /// <summary>
        /// GETパラメーターをクリア
        /// 使用しないもの
        /// </summary>
        public void ClearGetParam()
        {
            getParam.Clear();
        }

        /// <summary>
        /// リクエストURLを追加
        /// </summary>
        /// <param name="url">追加するURLの文字列</param>
        public void AddUrl(string url)
        {
            // A slash is inserted, so "a/b" plus "c" gives "a/b/c". Init and SetConnectApiMode
            // both overwrite SendUrl, so call this after them.
            SendUrl = SendUrl + "/" + url;
        }
        
        /// <summary>
        /// コネクトAPIのレスポンスを解析
        /// </summary>
        /// <param name="jsonResponce"></param>
        /// <returns></returns>
        private bool CheckConnectApiResultCode(string jsonResponce)
        {
            // If "result" is present, the response succeeds when that field reads as true or,
            // failing that, as the integer 1. Otherwise, if "errCode" is present, it succeeds only
            // when errCode is 0. With neither field it succeeds. A non-object response or a parse
            // exception gives false.
            bool result = false;
            
            try{
                var responseData = MiniJSON.Json.Deserialize (jsonResponce) as IDictionary;
                if( responseData != null ){
                    if (responseData.Contains("result"))
                    {
                        result = JsonAccessor.TryGetValueJ(responseData, "result", false);
                        if( ! result ) result = JsonAccessor.TryGetValueJ(responseData, "result", 0) == 1;
                    }
                    else if (responseData.Contains("errCode"))
                    {
                        int errCode = JsonAccessor.TryGetValueJ(responseData, "errCode", 1);
                        if (errCode == 0){
                            result = true;
                        }
                        else{
                            result = false;
                        }
                    }
                    else{
                        result = true;
                    }
                }
                
                // Only failures are logged, together with the raw JSON.
                if( ! result ){
                    AppDebug.Log.Warning("CheckConnectApiResultCode result:"+result.ToString()+" jsonData: "+jsonResponce);
                    
                }
                else{
                }
            }
            catch( System.Exception ){
            }

            return result;
        }
        
        /// <summary>
        /// コネクトAPIのレスポンスを解析
        /// </summary>
        /// <param name="jsonResponce"></param>
        /// <returns></returns>
        private int GetConnectApiErrorCode(string jsonResponce)
        {
            // Returns errCode when present, otherwise errorCode, otherwise 0. Unlike the other
            // parsers, it has no try block.
            int result = 0;

            IDictionary responseData = MiniJSON.Json.Deserialize(jsonResponce) as IDictionary;
            if( responseData != null ){
                if (responseData.Contains("errCode"))
                {
                    result = JsonAccessor.TryGetValueJ(responseData, "errCode", 0);
                }
                else if (responseData.Contains("errorCode"))
                {
                    result = JsonAccessor.TryGetValueJ(responseData, "errorCode", 0);
                }
            }
            return result;
        }

        /// <summary>
        ///  リザルトコードが正しい値が確かめる
        /// </summary>
        /// <param name="jsonResponce">Json responce.</param>
        private bool CheckResultCode(string jsonResponce)
        {
            // There are several outcomes. resultCode 1 gives true with ResponseCode 200. Any other
            // resultCode with errorCode 1000 or above gives true with that errorCode, so
            // {"resultCode":0,"errorCode":1203} counts as success with ResponseCode 1203. A lower
            // errorCode such as 401 gives false with 401, which opens the session alert. A missing
            // errorCode, a missing resultCode, a non-object response or an exception gives 500.
            bool result = false;
            
            try{
                IDictionary responseData = MiniJSON.Json.Deserialize(jsonResponce) as IDictionary;
                
                if (responseData != null && responseData.Contains("resultCode"))       //resultCodeが含まれていたら
                {
                    resultCode = JsonAccessor.TryGetValueJ(responseData, "resultCode", 0);
                    
                    if (resultCode != 1)    //リザルトコードが1以外なら
                    {
                        //エラーコードもセットされていたら
                        if (responseData.Contains("errorCode"))
                        {
                            ResponseCode = JsonAccessor.TryGetValueJ(responseData, "errorCode", 0);
                            
                            //サーバのエラーコードが1000以上ならHTTP通信としては成功
                            if( 1000 <= ResponseCode ){
                                result = true;  //HTTPの通信としては成功
                            }
                        }
                        else{
                            ResponseCode = RESPONSE_CODE_SERVERERROR;    //却下
                        }
                    }
                    else{
                        result = true;
                        
                        ResponseCode = RESPONSE_CODE_SUCCESS;    //成功
                    }
                    
                }
                else{
                    ResponseCode = RESPONSE_CODE_SERVERERROR;    //却下
                }
            }
            catch(System.Exception){
                ResponseCode = RESPONSE_CODE_SERVERERROR;    //却下
            }
            
            return result;
        }
        
        //====================================
        
        /// <summary>
        /// コネクト用Web通信成功
        /// </summary>
        /// <param name="data">Data.</param>
        void callbackConnectApiHttpConnectSuccess(IHttpData data)
        {
            long byteSize = 0;
            if (data.Bytes != null)
                byteSize = data.Bytes.Length;
            
            // Whitespace is trimmed before the JSON is parsed.
            ResponseJson = data.Text;
            ResponseJson = ResponseJson.Trim(); //空白削除
            
            this.ResponseStatus = data.Status;
            
            //デバッグでエラーを強制的に吐かせたい時に
            if (connectDebugErrorCode != 0) {
            
                // The debug code path skips parsing and leaves Main's log fields unchanged.
                State = STATE_ERROR;
                ResponseCode = connectDebugErrorCode;
                
                Log.Warning("[callbackConnectApiHttpConnectSuccess][Debug]ConnectApi Error: " + ResponseJson + " url:" + data.Url);
            
            }
            else {

                // On failure ResponseCode keeps RESPONSE_CODE_NONE from Init or Restart. Process
                // therefore takes the generic branch and opens CONNECT_ERROR.
                if (CheckConnectApiResultCode(ResponseJson)) {
                    State = STATE_SUCCESS;    //成功（ステータスで成功をセット）
                    IsDone = true;
                }
                else{
                    State = STATE_ERROR;    //エラー
                    Log.Warning("[callbackConnectApiHttpConnectSuccess]ConnectApi Error: " + ResponseJson + " url:" + data.Url);
                }
                
                // The URL and response are recorded on success too. Main's error log appends them,
                // with the response text cut to 2048 characters.
                if( isUsedLogParam ){
                    //エラーログに送る
                    Main.LogLastApiUrl = SendUrl;
                    Main.LogLastApiParam = ResponseJson;
                }
            }
        }
        
        /// <summary>
        /// HTTP接続中にエラーが発生した
        /// </summary>
        /// <param name="data"></param>
        void callbackConnectApiHttpConnectError(IHttpData data)
        {
            // The transport failure sets -1 first. A response body then passes through
            // CheckResultCode, which can overwrite it: a body of {"resultCode":1} leaves
            // ResponseCode 200 while State stays STATE_ERROR.
            State   = STATE_ERROR;
            ResponseCode = RESPONSE_CODE_NETWORKERROR;
            this.ResponseStatus = data.Status;
            if (!string.IsNullOrEmpty(data.Text)){
                ResponseJson = data.Text;
                Log.Warning("[callbackConnectApiHttpConnectError]ConnectApi Error: url:"+data.Url+" "+ResponseJson);
                CheckResultCode(ResponseJson);
            }
        }
        
        /// <summary>
        /// The progress callback is left empty.
        /// </summary>
        void callbackConnectApiHttpConnectProcess(IHttpData data){
        }
        
        //====================================

        /// <summary>
        /// アクセス成功
        /// </summary>
        /// <param name="data"></param>
        void callbackHttpConnectSuccess(IHttpData data)
        {
            // Unlike the connect path, the text is not trimmed, and ResponseCode comes from
            // CheckResultCode.
            ResponseJson = data.Text;
            if (CheckResultCode(ResponseJson))
            {
                State = STATE_SUCCESS;    //成功（ステータスで成功をセット）
                IsDone = true;
            }
            else
            {
                State = STATE_ERROR;    //エラー
                // IsDone is set to false so Process picks the error up on its next call.
                IsDone = false;
            }
            
            // The same log recording as on the connect path, under the same flag.
            if( isUsedLogParam ){
                Main.LogLastApiUrl = SendUrl;
                Main.LogLastApiParam = ResponseJson;
            }
        }

        /// <summary>
        /// HTTP接続中にエラーが発生した
        /// </summary>
        /// <param name="data"></param>
        void callbackHttpConnectError(IHttpData data)
        {
            // This handles the normal path's transport errors the same way as the connect path
            // does.
            State   = STATE_ERROR;
            ResponseCode = RESPONSE_CODE_NETWORKERROR;
            this.ResponseStatus = data.Status;
            if (!string.IsNullOrEmpty(data.Text)){
                ResponseJson = data.Text;
                Log.Warning("[callbackHttpConnectError]API Error: url:" + data.Url + " "+ ResponseJson);
                CheckResultCode(ResponseJson);
            }
        }

        void callbackHttpConnectProcess(IHttpData data){
        }
        
        /// <summary>
        /// エラー内容に合わせたポップアップのメッセージ取得
        /// 通信エラーではタイムアウトかどうか判定
        /// </summary>
        /// <returns></returns>
        bool IsTimeOut()
        {
            // If a response body overwrote ResponseCode, the error is not treated as a timeout and
            // the generic alert is used instead.
            if( ResponseCode == RESPONSE_CODE_NETWORKERROR && ResponseStatus == HttpStatus.ERROR_TIME_OUT ){
                return true;
            }
            else{
                return false;
            }
        }

    }
}

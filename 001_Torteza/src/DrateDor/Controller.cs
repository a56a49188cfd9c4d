using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

using Torteza;
using Torteza.Net;

namespace DrateDor {

static public class Controller{
    static private int ErrorLoginState                  = LOGIN_ERROR_STATE_NONE;
    
    static private string NewAccount                    = null;

    /*************************************************************************/
    public static string LoginID                        { get; set; }

    public static string cookies                        { get; set; }

    public static string cookiePhpSesIdAndroid          { get; set; }

    /*************************************************************************/
    public static string COOKIE_GAME_ID                 = "opensocial_viewer_id";

    public static string COOKIE_GAME_SESSION            = "connect_session_token";

    public static string OLD_GAME_ID                    = "old_viewer_id";
    
    /*************************************************************************/
    private static ApiConnect ConnectApiAccount         = new ApiConnect();

    /*************************************************************************/
    public static string ConnectSessionID               = null;
    
    private static string[] AccountData                 = new string[2];

    public static bool isPlayingLogin                   = false;
    
    public const int LOGIN_ERROR_STATE_NONE             = 0;
    
    public const int LOGIN_ERROR_STATE_NOTLOGIN         = 1;

    /*************************************************************************/
    public static bool IsLoginFailed(){
        if( ErrorLoginState == LOGIN_ERROR_STATE_NOTLOGIN ){
            return true;
        }
        return false;
    }

    public static bool CheckLogin(){
        
        bool isSuccess = false;
        
        if( ConnectSessionID != null ){
            isSuccess = true;
            return isSuccess;
        }
        
        if(isPlayingLogin == false){
            return false;
        }
        
        ConnectApiAccount.Process();
        if( ConnectApiAccount.IsDone ){
            if( ConnectApiAccount.State == ApiConnect.STATE_SUCCESS ){
                
                string buf = ConnectApiAccount.ResponseJson;
                
                System.Collections.IDictionary response = (System.Collections.IDictionary) MiniJSON.Json.Deserialize(buf);
                
                ConnectSessionID  = response[ "sessionId" ].ToString();
                LoginID           = response[ "connectId" ].ToString();

                if( response[ "encId" ] != null ){
                    AccountData[ 0 ] = (string) response[ "encId" ];
                }
                if( response[ "encPw" ] != null ){
                    AccountData[ 1 ] = (string) response[ "encPw" ];
                }
                
                SaveLoginData( AccountData );
                
                Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
                layout.SetCookie( COOKIE_GAME_ID + "=" + LoginID );
                layout.SetCookie( COOKIE_GAME_SESSION + "=" + ConnectSessionID );

                layout.SetCookieToConnect( "connect_app_id=" + ConnectPlatform.GetConnectAppId().ToString() );
                layout.SetCookieToConnect( "connect_session_id=" + ConnectSessionID );

                layout.SetTutorialFinished( true );
                
                if (string.IsNullOrEmpty(LoginID) == false) {
                    Torteza.GameSetting.BackUpLoginId = LoginID;
                }

                SendNoahGUID();
            }else{
                ErrorLoginState = LOGIN_ERROR_STATE_NOTLOGIN;
            }
            isPlayingLogin = false;
        }
        
        return isSuccess;
    }
    
    public static void SendSignRequest(string url, Dictionary<string, string> getParam, Dictionary<string, string> postParam,
        System.Action<int, Hashtable, string> onSuccess, System.Action<int, Hashtable, string> onFailure){
        onFailure(0, null, "error");
    }
    
    public static void StartLogin(){
        StartLogin(false);
    }

    public static void StartLoginNewAccount(){
        StartLogin(true);
    }
    
    private static void StartLogin(bool newAccount){
        
        if( CheckLogin() ){
            return;
        }
        
        if( AccountData[ 0 ] == null ){
            AccountData = LoadAccountData();
        }

        if( AccountData != null ){
            
            ErrorLoginState = LOGIN_ERROR_STATE_NONE;
            
            if( AccountData[ 0 ] != null ){
                ConnectApiAccount.Init( Web.ApiUrl.API_ID.CONNECT_LOGIN, false, true, false );
                ConnectApiAccount.SetConnectApiMode(false);
                ConnectApiAccount.AddGetParam( "connect_app_id", ConnectPlatform.GetConnectAppId().ToString() );
                ConnectApiAccount.AddPostParam( "account_id", AccountData[ 0 ] );
                ConnectApiAccount.AddPostParam( "account_pw", AccountData[ 1 ] );
                ConnectApiAccount.Start();
                isPlayingLogin = true;
            }
            else if(newAccount){
                
                if( NewAccount == null ){
                    NewAccount = ConnectPlatform.MakeAutoAccount();
                }
                string Password = ConnectPlatform.MakeAutoPassword();
                
                ConnectApiAccount.Init( Web.ApiUrl.API_ID.CONNECT_NEWLOGIN, false, true, false );
                ConnectApiAccount.SetConnectApiMode(false);
                ConnectApiAccount.AddGetParam( "connect_app_id", ConnectPlatform.GetConnectAppId().ToString() );
                ConnectApiAccount.AddPostParam( "account_id", NewAccount );
                ConnectApiAccount.AddPostParam( "account_pw", Password );
                ConnectApiAccount.AddPostParam( "connect_app_id", ConnectPlatform.GetConnectAppId().ToString() );
                ConnectApiAccount.SetCallbackRetry( CallbackRetryMakeNewAccount );
                ConnectApiAccount.Start();
                isPlayingLogin = true;
            }
        }
    }
    
    public static void StartLogout(){
    }
    
    private static void CallbackRetryMakeNewAccount( ApiConnect api ){
        NewAccount = ConnectPlatform.MakeAutoAccount();
        string Password = ConnectPlatform.MakeAutoPassword();
        api.ClearGetParam();
        api.ClearPostParam();
        api.AddGetParam( "connect_app_id", ConnectPlatform.GetConnectAppId().ToString() );
        api.AddPostParam( "account_id", NewAccount );
        api.AddPostParam( "account_pw", Password );
        api.AddPostParam( "connect_app_id", ConnectPlatform.GetConnectAppId().ToString() );
    }
    
    /// <summary>
    /// 保存されたアカウントファイルからアカウントを読み込む
    /// </summary>
    public static string[] LoadAccountData(){
        if( AccountData[ 0 ] == null ){
            string[] accountFileName = GetLoadAccountFileFullPath();
            for( int i = 0; i < accountFileName.Length; i++ ){
                if( File.Exists( accountFileName[ i ] ) ){
                    Torteza.Utility.Storage storage = new Torteza.Utility.Storage( 512 );
                    storage.init( accountFileName[ i ] );
                    if( storage.load() ){
                        AccountData[ 0 ] = storage.popString();
                        AccountData[ 1 ] = storage.popString();
                        break;
                    }
                }
            }

            // 保存されたアカウントファイルが無い場合 デバイス側に保存されているかチェック
            if( AccountData[ 0 ] == null ){
                string account = string.Empty;
                string password = string.Empty;
                bool res = NativeSystemInfo.GetInstance( AppConfig.BuildTarget ).GetAccountForPlatform( out account, out password );
                if( res ) {
                    AccountData[ 0 ] = account;
                    AccountData[ 1 ] = password;
                }
            }
        }
        return AccountData;
    }
    
    /// <summary>
    /// 保存されたアカウントが存在するか確認する
    /// </summary>
    public static bool ExitsAccountData(){
        if( AccountData[ 0 ] != null ){
            return true;
        }
        
        // 保存されたアカウントファイルからアカウントを読み込む
        string account = string.Empty;
        string[] fileName = GetLoadAccountFileFullPath();
        for( int i = 0; i < fileName.Length; i++ ){
            if( File.Exists( fileName[ i ] ) ){
                Torteza.Utility.Storage storage = new Torteza.Utility.Storage( 512 );
                storage.init( fileName[ i ] );
                if( storage.load() ){
                    account = storage.popString();
                    break;
                }
            }
        }
        
        // 保存されたアカウントファイルが無い場合 デバイス側に保存されているかチェック
        if( string.IsNullOrEmpty( account ) ) {
            string strAccount = string.Empty;
            string strPassword = string.Empty;
            bool res = NativeSystemInfo.GetInstance( AppConfig.BuildTarget ).GetAccountForPlatform( out strAccount, out strPassword );
            if( res ) {
                account = strAccount;
            }
        }
        
        return !string.IsNullOrEmpty( account );
    }
    
    /// <summary>
    /// アカウントファイルに保存する
    /// </summary>
    public static bool SaveLoginData( string[] accountStr ){
        
        bool result = false;
        
        Torteza.Utility.Storage storage = new Torteza.Utility.Storage( 512 );
        storage.init( GetSaveAccountFileFullPath() );
        storage.pushString( accountStr[ 0 ] );
        storage.pushString( accountStr[ 1 ] );
        
        if( storage.save() ){
            result = true;
        }
        
        // 永続データをデバイスに保存
        NativeSystemInfo.GetInstance( AppConfig.BuildTarget ).SaveAccountForPlatform( accountStr[ 0 ], accountStr[ 1 ] );
        
        return result;
    }
    
    /// <summary>
    ///  接続情報をセットする
    /// </summary>
    /// <param name="accountStr">アカウント情報</param>
    public static void SetLoginData( string[] accountStr ){
        for( int i = 0; i < accountStr.Length; ++i ){
            if( i < AccountData.Length ){
                AccountData[ i ] = accountStr[ i ];
            }
        }
    }
    
    /// <summary>
    /// ログインデータ削除
    /// </summary>
    public static void DeleteLoginData(){
        
        // 現在のセッションをクリア
        ClearCurrentLoginData();
        
        // チュートリアル情報 削除
        Torteza.ea.GameVariables.tutorialData.DeleteFile();
        
        // 保存されたアカウントファイルを削除
        string[] fileName = GetLoadAccountFileFullPath();
        for( int i = 0; i < fileName.Length; i++ ){
            if( File.Exists(fileName[i]) ){
                File.Delete(fileName[i]);
            }
        }
        
        // デバイス側に保存されている永続も削除
        NativeSystemInfo.GetInstance( AppConfig.BuildTarget ).SaveAccountForPlatform( string.Empty, string.Empty );
    }
    
    /// <summary>
    ///  現在のセッションをクリア
    /// </summary>
    public static void ClearCurrentLoginData(){
        ClearSession();
    }

    public static void ClearSession(){
        LoginID          = null;
        ConnectSessionID = null;
        for( int i = 0 ; i < AccountData.Length ; i++ ){
            AccountData[i] = null;
        }
        
        Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
        layout.ClearCookie( COOKIE_GAME_ID );
        layout.ClearCookie( COOKIE_GAME_SESSION );
        layout.ClearCookie( OLD_GAME_ID );
    }

    /// <summary>
    /// Android では外部ストレージのパス
    /// iOS では Documentsパスを返す
    /// その他はAssetsと同じパスに書込むことを想定
    /// </summary>
    private static string GetAccountPath() {
        string connectPath     = "Connect";
        if( Application.platform == RuntimePlatform.IPhonePlayer) {
            return NativeSystemInfo.DocumentsPath + "/";
        }
        else if( Application.platform == RuntimePlatform.Android ) {
            return Application.persistentDataPath + "/";
        }
        return Application.dataPath.Substring( 0, Application.dataPath.Length - "Assets".Length ) + connectPath + "/";
    }

    /// <summary>
    /// Android では内部ストレージのパスを返す
    /// その他は null を返す
    /// </summary>
    private static string GetInternalStorageAccountPath() {
        string internalStoragePath = null;
        if( Application.platform == RuntimePlatform.Android ) {
            internalStoragePath = NativeSystemInfo.GetInstance( AppConfig.BuildTarget ).GetAndroidDataPath();
            if( internalStoragePath != null ) {
                internalStoragePath += "/";
            }
        }
        return internalStoragePath;
    }
    
    
    private static string accountFileName = "drateDor.dat";
    
    /// <summary>
    /// ロード時に利用するアカウントファイルのフルパスを取得
    /// </summary>
    /// <returns>The account file name.</returns>
    private static string[] GetLoadAccountFileFullPath() {
        string[] fileName = null;
        string filePathInternalStorage = GetInternalStorageAccountPath() + accountFileName;
        
#if ( UNITY_ANDROID && !UNITY_EDITOR )
        // Android の場合
        // デバイスの内部ストレージと外部ストレージ場所の２箇所 (指定ファイルが存在していればOK)
        fileName = new string[2];
        fileName[ 0 ] = filePathInternalStorage;
        fileName[ fileName.Length - 1 ] = GetAccountPath() + accountFileName;
#elif UNITY_IOS

        fileName = new string[1];
        fileName[ 0 ] = GetAccountPath() + accountFileName;
#else
        // iOS Standalone Player や Unity Editor の場合
        fileName = new string[1];
        fileName[ 0 ] = GetAccountPath() + accountFileName;
#endif
        
        return fileName;
    }
    
    private static string GetSaveAccountFileFullPath() {
        
        string filePathInternalStorage = GetInternalStorageAccountPath() ?? GetAccountPath();
        return filePathInternalStorage + accountFileName;
    }

    public static void SetCookie( string key, string param ){
        ClearCookie( key );
        if( string.IsNullOrEmpty( cookies ) == false ){
            cookies += " ";
        }
        cookies += key + "=" + param + ";";
    }

    public static void ClearCookie( string key ){
        if( string.IsNullOrEmpty( cookies ) ){
            return;
        }
        
        int location = cookies.IndexOf( key );
        if( location != -1 ){
            string buf = cookies.Substring( location );
            int endLocation = buf.IndexOf( ";" );
            if( buf.Length > endLocation + 1 && buf[ endLocation + 1 ] == ' ' ){
                endLocation++;
            }
            buf = buf.Substring( 0, endLocation + 1 );
            string remove = cookies.Replace( buf, string.Empty );
            cookies = remove;
        }
    }

    public static void SendNoahGUID() {
    }
}

} // namespace DrateDor

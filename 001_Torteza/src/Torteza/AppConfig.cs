using UnityEngine;

namespace Torteza {
public static class AppConfig {

    public const int TARGET_DEBUG           = 0;
    public const int TARGET_STAGING         = 1;
    public const int TARGET_RELEASE         = 2;

    public const int SERVER_JAPAN           = 0;
    public const int SERVER_KOREA           = 1;

    // 300MB ダウンロードしたAssetsのキャッシュ総量
    public const int FILE_CACHE_SIZE        = 314572800;

    private static readonly string[] DomainList = {
        "dev1.app-server.example",
        "stg.app-server.example",
        "app-server.example"
    };

    public static readonly string ResourceVersion         = "1.4";

    public static readonly string[] ResourceDomainList = {
        "i.dev1.app-server.example",
        "i.stg.app-server.example",
        "i.app-server.example"
    };

    public static readonly int[] ConnectDomainList = {
        SERVER_JAPAN,
        SERVER_KOREA,
        2
    };

    public static int BaseFrameRate         = 30;
    private static int _FrameRate;
    
    private static int versionCode          = 0;
    private static string versionName       = null;
    private static string versionOs         = string.Empty;
    private static int width                = 0;
    private static int height               = 0;

    // init
    static AppConfig() {
        Init();
    }

    public static string GetDomain() {
        string debugDomain = NativeSystemInfo.GetDebugDomain();
        if( debugDomain != null ) {
            return debugDomain;
        }
        return DomainList[ BuildTarget ];
    }
    
    public static string GetResourceDomain() {
        string debugDomain = NativeSystemInfo.GetDebugDomain();
        if( debugDomain != null ) {
            return "i." + debugDomain;
        }
        return ResourceDomainList[ BuildTarget ];
    }

    /// <summary>
    /// メニューに埋めこまれている Last Modified 値
    /// </summary>
    public static string WebResourceLastModified { get; set; }
    /// <summary>
    /// アセットバンドルマニフェストに埋めこまれている Last Modified 値
    /// </summary>
    public static string UnityResourceLastModified { get; set; }

    public static int FrameRate {
        get {
            return _FrameRate;
        }
        set {
            _FrameRate = value;
            Application.targetFrameRate = _FrameRate;
        }
    }

    /// <summary>
    /// Assetの通信をキャッシュ
    /// </summary>
    public static bool EnableStorageCache { get; private set; }
    public static int StorageCacheSize { get; private set; }

    /// <summary>
    /// ダウンロードしたアセットをメモリに保存する
    /// </summary>
    public static bool EnableMemoryCache { get; private set; }
    public static int MemoryCacheSize { get; private set; }

    public static string ResourceURL { get; private set; }
    
    public static string ResourceWebContentsURL { get; private set; }

    public static string ResourceImagesURL { get; private set; }

    /// <summary>
    /// How to debugging the unity3d files
    /// </summary>
    public static int BuildTarget { get; private set; }
    
    public static string AssetBundleExtension { get; private set; }

    /// <summary>
    /// Max party num: MAX_UNIT_NUM
    /// </summary>
    public static int PartyMaxNum { get; set; }

    public static void SetDebugDomain( string domain ) {
        NativeSystemInfo.SetDebugDomain( domain );
        if( domain != null && domain.IndexOf( "stg" ) != -1 ) {
            BuildTarget = TARGET_STAGING;
        }
        else {
            BuildTarget = TARGET_DEBUG;
        }
        NativeSystemInfo.SetBuildTarget( BuildTarget );

        ResourceURL = "http://" + GetResourceDomain() + "/appli/";
        ResourceURL += ResourceVersion.Replace( ".", "_" ) + "/Unity/";
        ResourceURL += Application.unityVersion.Replace( ".", "_" ) + "/";
        ResourceURL += GetPlatformFolderName() + "/";

        string host = "http://" + GetResourceDomain() + "/appli/";
        ResourceWebContentsURL = host + ResourceVersion.Replace( ".", "_" ) + "/Web/";

        ResourceImagesURL = "http://" + GetResourceDomain() + "/images/";
    }

    public static void Init() {
        BaseFrameRate          = 30;
        FrameRate              = BaseFrameRate;

        EnableStorageCache     = true;
        StorageCacheSize       = FILE_CACHE_SIZE;

        EnableMemoryCache      = false;
        MemoryCacheSize        = 1024;

        AssetBundleExtension   = ".unity3d";
        
        PartyMaxNum            = 12;

        WebResourceLastModified     = string.Empty;
        UnityResourceLastModified   = string.Empty;

        BuildTarget            = TARGET_DEBUG;
        BuildTarget            = TARGET_RELEASE;
        
        string host = "http://" + GetResourceDomain() + "/appli/";
        ResourceURL = host + ResourceVersion.Replace( ".", "_" ) + "/Unity/";
        ResourceURL += Application.unityVersion.Replace( ".", "_" ) + "/";
        ResourceURL += GetPlatformFolderName() + "/";

        ResourceWebContentsURL = host + ResourceVersion.Replace( ".", "_" ) + "/Web/";

        ResourceImagesURL = "http://" + GetResourceDomain() + "/images/";
    }

    public static int GetVersionCode() {
        if( versionCode <= 0 ) {
            versionCode = NativeSystemInfo.GetInstance( BuildTarget ).GetVersionCode();
        }
        return versionCode;
    }

    public static string GetVersionName() {
        if( string.IsNullOrEmpty( versionName ) ) {
            versionName = NativeSystemInfo.GetInstance( BuildTarget ).GetVersionName();
        }
        return versionName;
    }

    public static string GetPlatformFolderName() {
        #if UNITY_IOS
        return "ios";
        #else
        return "android";
        #endif
    }

    public static int GetWidth() {
        if( width <= 0 ) {
            width = NativeSystemInfo.GetInstance( BuildTarget ).GetWidth();
        }
        return width;
    }

    public static int GetHeight() {
        if( height <= 0 ) {
            height = NativeSystemInfo.GetInstance( BuildTarget ).GetHeight();
        }
        return height;
    }

}

}

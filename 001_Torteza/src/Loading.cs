/*
 * Runs a single loading screen made of a full-screen GUITexture background, an HTML layout part
 * and an optional walking cat model. Most state is static, so callers start it with begin,
 * beginUseAsset or beginWithType and close it with end, while Update on the one component drives
 * the MODE machine each frame. RequestSync sends a start-up API call and sets mode to Request.
 * Update then polls chkResponse until the call finishes, and goNextPage parses the returned
 * background list into dicBgImageId, falling back to a default JSON, before changing scene. A
 * later beginWithType looks up that table with a prefix plus mapModelId to choose the background
 * asset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

using Gui;
using MiniJSON;
using Web;

using Torteza;
using Torteza.Scene;
using Torteza.Net;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;

using Torteza.ea;

//-------------------------------------------------------------------------
//	@summary	ローディング画面
//-------------------------------------------------------------------------
public class Loading : MonoBehaviour
{
	//--------------------------------------
	//	@summary	静的メンバ
	//--------------------------------------
	public enum Type
	{
		/// <summary>
		/// Kind of loading or next page; Tyrant and DailyMatch share the raid background lookup,
		/// and AvatarEquip uses one fixed asset.
		/// </summary>
		None,
		Quest,
		Raid,
		Tyrant,
		DailyMatch,
		AvatarEquip,
	};

	/// <summary>
	/// Read by Update each frame: Request polls the API, RequestComplete and RequestError each run
	/// goNextPage once, and Display draws the background and pushes status text; None, End and
	/// LoadDefaultJson do nothing beyond the cat update.
	/// </summary>
	public enum MODE
	{
		None,
		LoadDefaultJson,
		Request,
		RequestComplete,
		RequestError,
		Display,
		End,
	};

	/// <summary>
	/// Arguments that goNextPage passes to ChangeSceneQuest when the next page is Quest; callers
	/// must fill them before the request completes.
	/// </summary>
	public	struct	ParamSceneQuest
	{
		public	string			CmdTutorialStep;
		public	string			CmdQuestId;
		public	string			CmdQuestType;
		public	string			CmdTreasureId;
		public	bool			CmdTreasureResume;
		public	int				CmdQuestLevel;
	};
	
	//接続サーバー状態をステータスバーに表示するための定義情報
	private const string			defStatusText = "Connecting to server...";	//!< デフォルトステータス文字列
	
	/// <summary>
	/// Static, so the state is shared by every call site and survives across begin/end cycles until
	/// end resets it to None.
	/// </summary>
	public  static	MODE			mode = MODE.None;
	
	/// <summary>
	/// Background id chosen by beginWithType and appended to "textures/loading/" to form the asset
	/// path.
	/// </summary>
	private	static	string			loadBgId = string.Empty;
	/// <summary>
	/// Picks the message set in MakeMessage2JsCommand and the page URL in GetWebUrl; end resets it.
	/// </summary>
	private	static	Type			loadType = Type.None;
	/// <summary>
	/// Layout group used by resetScaleAndPos; Tyrant and DailyMatch are stored here as Raid.
	/// </summary>
	private static	Type			bgType = Type.None;

	/// <summary>
	/// Component on main, set lazily by GetInstance or run.
	/// </summary>
	private static	Loading			Instance = null;
	/// <summary>
	/// Holder GameObject for the component; deactivating it also stops Update.
	/// </summary>
	private static	GameObject		main = null;
	private	GameObject				goBg = null;
	private	Texture2D				loadingTex = null;
	/// <summary>
	/// Makes init run its setup only once per run; run and end clear it.
	/// </summary>
	private	bool					initLoading = false;
	private	string					resJsonStr = null;

	private	static	Vector3			backupCameraPos;

	private	static	string			defResourcePath = "texture/Loading/loading_map_q_9001";		//!< デフォルトリソースパス
	
	private	static	string			defLoadBgId = "q_0001";
	
	/// <summary>
	/// Starting layout values; resetScaleAndPos overwrites both, and setBg, setBgForAssetBundle and
	/// process copy them onto goBg.
	/// </summary>
	private static	Vector3			vecPos   = new Vector3(0.938f, 0.58f, 1.0f);
	private static	Vector3			vecScale = new Vector3(1.875f, 0.58f, 1.0f);

	/// <summary>
	/// Raw JSON text of the cached message files; each one stays null until SetMessage finds its
	/// file.
	/// </summary>
	private static	string 			messageString = null;
	private	static	string			messageTyrant = null;
	private	static	string			messageAvatar = null;
	/// <summary>
	/// Set by SetMessage, cleared by run; together with messageDispFlagNow it makes SetCharactor
	/// send the character line once per run.
	/// </summary>
	private	static	bool			messageDispFlag = false;
	private	static	bool			messageDispFlagNow = false;
	/// <summary>
	/// Set by run so that process opens the loading page once the layout has finished loading, then
	/// cleared.
	/// </summary>
	private	static	bool			loadingHtmlStart = false;

	private	static	string			assetPath = string.Empty;								//!< アセットパス。
	private	static	AssetBundle		assetBundle = null;										//!< アセットバンドル。
	/// <summary>
	/// Pending download started by beginUseAsset; process consumes it, and clearAsset drops it.
	/// </summary>
	private	static	IAssetLoader	assetLoader = null;									//!< アセットローダー。
	
	private	static	string			resourcePath = string.Empty;			//!< リソースパス

	private static	LayoutManager	lm = LayoutManager.GetInstance();
	private static ApiConnect		bgimgRequest = null;

	/// <summary>
	/// Sent as the "m" post parameter and used after a prefix as the lookup key in beginWithType.
	/// </summary>
	private	static	string			mapModelId = string.Empty;		//!< マップモデルID
	/// <summary>
	/// Fallback background list, filled by the loadDefaultJson download or by reading the cached
	/// file in goNextPage.
	/// </summary>
	private	static  string			defaultResJson = null;				//!< 引数が無効な場合に使用する応答jsonデータ
	
	public	static	Type	nextPageType = Type.None;	//!< 次に遷移する画面

	public	static	ParamSceneQuest	parSceneQuest = new ParamSceneQuest();
	//--------------------------------------
	//	@summary	クエストロード背景ID
	//--------------------------------------
	private static Dictionary<string, string> dicBgImageId = new Dictionary<string, string>();


	private const	string RESULT_CODE		= "resultCode";		//!< レスポンスコード
	private const	string BG_LIST		= "bgList";			//!< 背景リスト
	private const	string BG_TYPE			= "bgtype";			//!< 背景タイプ
	private const	string MAP_MODEL_ID	= "mapmodelid";		//!< マップモデルID
	private const	string LOAD_BG_ID	= "loadbgid";		//!< ロード背景ID
	private const	string QUEST_PREFIX	= "q";				//!< クエスト背景キー接頭辞
	private const	string RAID_PREFIX	= "b";				//!< バトル背景キー接頭辞

	
	//--------------------------------------
	//	@summary	public関数
	//--------------------------------------	
	/// <summary>
	/// マップモデルID設定
	/// </summary>
	public	static	string		MapModelId {	set { mapModelId = value ?? string.Empty; } }

	/// <summary>
	/// Loadingを取得
	/// </summary>
	/// <returns>ロード画面</returns>
	public	static	Loading	GetInstance()
	{
		// Creates the holder object and component on first use; later calls reuse it.
		if( main == null )
		{
			main = new GameObject("Loading");
			main.AddComponent( typeof(Loading) );
			Instance = main.GetComponent<Loading>();
		}
		// Recovers the component when main exists but Instance was never set, as after a run that
		// did not assign it.
		if( Instance == null )
		{
			Instance = main.GetComponent<Loading>();
		}
		return	Instance;
	}
	
	//--------------------------------------------------
	//	@summary	private関数
	//--------------------------------------------------
	//--------------------------------------------------
	//	@summary	起動時処理
	//--------------------------------------------------
	private void	Awake()
	{
	}

	//--------------------------------------------------
	//	@summary	キャッシュからデフォルトのロード背景JSONを読み込む
	//--------------------------------------------------
	public	string	readDefaultJson()
	{
		// Looks in the local cache under the same relative path that loadDefaultJson downloads.
		string path = ResourceManager.GetCachePath() + JSON_PATH_LOADINGBG;

		string responseJson = null;

		// A missing file returns null, which chkParseJsonStr treats as a failed parse.
		if ( System.IO.File.Exists(path) )
		{
			System.IO.FileInfo file = new System.IO.FileInfo( path );
			string str = string.Empty;

			System.IO.StreamReader sr = new System.IO.StreamReader( file.OpenRead() );
			while ( sr.Peek() != -1 )
			{
				// Lines are joined with no separator, so the JSON must not rely on line breaks.
				str += sr.ReadLine(); 
			}
			sr.Close();

			responseJson = str.Trim();
		}

		return responseJson;
	}

	/// <summary>
	/// ロードJSONのデフォルトを読み込む処理の開始
	/// </summary>
	private	const	string	JSON_PATH_LOADINGBG	= "json/loadingbg.json";		//!< ロード背景のJSONパス
	private	const	string	COROUTINE_LOAD_DEFAULT_JSON	= "loadDefaultJson";		//!< デフォルトJSON読み込みコルーチン名。
	/// <summary>
	/// Coroutine that fetches the default background JSON from the web content server; on any error
	/// it leaves defaultResJson unchanged.
	/// </summary>
	private IEnumerator loadDefaultJson()
	{
		string jsonurl = AppConfig.ResourceWebContentsURL + JSON_PATH_LOADINGBG;

		WWW www = new WWW(jsonurl);
		yield return www; // WWWの完了を待つ
		if ( www.isDone && string.IsNullOrEmpty( www.error ) )
		{
			defaultResJson = www.text.Trim();
		}
	}

	//--------------------------------------------------
	//	@summary	起動時にLoadingBGを生成
	//--------------------------------------------------
	private	void Start()
	{
		// Creates the background holder once; init repeats this check in case it ran first.
		if( goBg == null )
		{
			goBg = new GameObject( "LoadingBg" );		//＠生成したオブジェクトに名前設定
			goBg.layer = LayerMask.NameToLayer("2D");
			goBg.AddComponent<GUITexture>();			//＠レンダT追加
		}
	}
	
	//--------------------------------------------------
	//	@summary	毎フレーム処理
	//--------------------------------------------------
	private void Update()
	{
		// The cases are exclusive, so only one mode step runs per frame.
		if ( mode == MODE.LoadDefaultJson )
		{
		}
		else
		if ( mode == MODE.Request )
		{
			chkResponse();
		}
		else
		if ( mode == MODE.RequestComplete )
		{	// リクエスト完了
			// goNextPage reads mode to choose the server response over the default JSON, so it
			// must run before mode changes to Display.
			goNextPage();
			mode = MODE.Display;
		}
		else
		if ( mode == MODE.RequestError )
		{	// リクエストエラー
			// Mode is still RequestError here, so goNextPage parses only the default JSON; the
			// screen is then hidden and the machine stops at End.
			goNextPage();

			if( main != null )
			{
				main.SetActive(false);
			}
			mode = MODE.End;
		}
		else
		if ( mode == MODE.Display )
		{
			init();
			process();

			UpdateStatusText();
		}

		// Runs in every mode so the cat keeps walking regardless of the request state.
		ProcessNeko();
	}

	/**
	 * ローディング画面開始
	 **/
	public	static void	begin( string _resourcePath = "", string _text = null , bool useNekoObj = false )
	{
		// A null text becomes the default "Connecting" message; an empty resource path makes init
		// fall back to the default texture.
		if( _text == null )
		{
			_text = defStatusText;
		}
		// run must come first: it creates main, and SetStatusText does nothing without it.
		run();
		// Drops any bundle or loader left from an earlier beginUseAsset so init does not wait for
		// an asset.
		clearAsset();
		
		resourcePath = _resourcePath;
		SetStatusText( _text );

		if( useNekoObj == true )
		{
			showNeko();
		}

		// Display makes Update call init, which sets the background immediately from resourcePath.
		mode = MODE.Display;
	}

	//--------------------------------------------------
	//	@summary	アセット開始
	//--------------------------------------------------
	public	static	void	beginUseAsset( string _assetPath, string _text = defStatusText )
	{
		// Leaves mode unchanged; the downloaded image is shown only once mode is Display and
		// process finds the loader done.
		run();
		clearAsset();
		
		resourcePath = string.Empty;
		assetPath = _assetPath;
		
		assetBundle = null;
		
		//アセットバンドルのロードを開始
		assetLoader = ResourceManager.LoadAssetCacheOrDownload( assetPath );
		
		SetStatusText( _text );
	}

	/// <summary>
	/// ロードシーン開始。
	/// </summary>
	/// <param name='type'>
	/// ロードタイプ。起動時のみ利用可能。遷移先シーンにてセットして下さい。
	/// </param>
	public	static	void	beginWithType( Type type, bool isDisplayMode = false )
	{
		// Example: mapModelId "12" with Quest gives key "q12"; if the server listed it, its
		// loadbgid is used, otherwise "q_0001", giving asset path "textures/loading/q_0001".
		loadType = type;

		switch( type )
		{
		case Type.Quest:
			bgType = Type.Quest;
			if( mapModelId.Length > 0 )
			{
				//ロード背景ID受け渡し値直接指定無し、id参照有り
				string key = QUEST_PREFIX + mapModelId;
				if( dicBgImageId.ContainsKey(key) )
				{
					loadBgId	 = dicBgImageId[key];
				}
				else
				{
					loadBgId = defLoadBgId;
				}
				beginUseAsset( "textures/loading/" + loadBgId, defStatusText );
			}
			else
			{
				//ロード背景ID指定無し
				begin( string.Empty );
			}

			// Runs after bgType is set, because the layout it chooses depends on bgType.
			resetScaleAndPos();

			break;

		case Type.Raid:
		case Type.Tyrant:
		case Type.DailyMatch:
			bgType = Type.Raid;
			if( mapModelId.Length > 0 )
			{
				//ロード背景ID受け渡し値直接指定無し、id参照有り
				string key = RAID_PREFIX + mapModelId;
				if( dicBgImageId.ContainsKey(key) )
				{
					loadBgId	 = dicBgImageId[key];
				}
				else
				{
					loadBgId = defLoadBgId;
				}
				beginUseAsset( "textures/loading/" + loadBgId, defStatusText );
			}
			else
			{
				//ロード背景ID指定無し
				begin( string.Empty );
			}

			resetScaleAndPos();

			break;
			
		case Type.AvatarEquip:
			bgType = Type.AvatarEquip;
			loadBgId = string.Empty;
			beginUseAsset( "textures/loading/avatar_equip", defStatusText );
			
			resetScaleAndPos();

			break;
			
		default:
			bgType = Type.None;
			break;
		}

		// Without this flag the caller must set mode itself, as requestApi and begin do.
		if( isDisplayMode == true )
		{
			mode = MODE.Display;
		}
	}
	
	//--------------------------------------------------
	//	@summary	シーン終了時コール
	//--------------------------------------------------
	public	static	void	end()
	{
		// Only a screen that was actually created is hidden and freed, but the static ids and
		// modes below are always reset.
		if( main != null )
		{
			Loading loading = main.GetComponent<Loading>();

			//変数クリア
			DestoryNeko();

			if( loading != null )
			{
				loading.hide();
				loading.initLoading = false;
				loading.releaseBg();
			}

			loadingHtmlStart = false;
			lm.CloseInfo("Loading.end");
		}

		// Clearing mapModelId makes the next beginWithType fall back to begin unless the setter is
		// called again.
		mapModelId	= string.Empty;
		bgType = Type.None;
		loadType = Type.None;
		mode = MODE.None;
	}
	
	//--------------------------------------------------
	// behaviorからメッセージ文字列がセットされたかを受け取る
	//--------------------------------------------------
	public static void SetMessage()
	{
		//セットされた＝メッセージ表示させる
		messageDispFlag = true;
		// Each file is read only while its string is still null, so a missing file is retried on
		// the next call and a read file is cached for the process lifetime.
		if ( messageString == null )
		{
			string path = ResourceManager.GetCachePath() + "json/" + "loadingmessage_base.json";

			if ( System.IO.File.Exists(path) )
			{
				System.IO.FileInfo file = new System.IO.FileInfo( path );
				messageString = string.Empty;

				System.IO.StreamReader sr = new System.IO.StreamReader( file.OpenRead() );
				while ( sr.Peek() != -1 )
				{
					messageString += sr.ReadLine(); 
				}
				sr.Close();
			}
		}
		
		if ( messageTyrant == null )
		{
			string path = ResourceManager.GetCachePath() + "json/" + "loadingmessage_tyrant.json";
			
			if ( System.IO.File.Exists(path) )
			{
				System.IO.FileInfo file = new System.IO.FileInfo( path );
				messageTyrant = string.Empty;
				
				System.IO.StreamReader sr = new System.IO.StreamReader( file.OpenRead() );
				while ( sr.Peek() != -1 )
				{
					messageTyrant += sr.ReadLine(); 
				}
				sr.Close();
			}
		}

		if ( messageAvatar == null )
		{
			string path = ResourceManager.GetCachePath() + "json/" + "loadingmessage_avatar.json";
			
			if ( System.IO.File.Exists(path) )
			{
				System.IO.FileInfo file = new System.IO.FileInfo( path );
				messageAvatar = string.Empty;
				
				System.IO.StreamReader sr = new System.IO.StreamReader( file.OpenRead() );
				while ( sr.Peek() != -1 )
				{
					messageAvatar += sr.ReadLine(); 
				}
				sr.Close();
			}
		}
	}


	//--------------------------------------------------
	//	@summary	run
	//--------------------------------------------------
	private static	void	run()
	{
		// Both message flags are reset so the character line is sent again for this run after the
		// next SetMessage.
		messageDispFlag = false;
		messageDispFlagNow = false;

		// First use creates the object; a later call reactivates the existing one and its
		// background.
		if( main == null )
		{
			main = new GameObject( "Loading" );
			main.AddComponent( typeof(Loading) );
			Instance = main.GetComponent<Loading>();
		}
		else
		{
			Loading loading = main.GetComponent<Loading>();

			//ロードシーンが表示している最中の呼出の場合、アクティブにする
			main.SetActive(true);

			if( loading != null )
			{
				// Clearing this forces init to set the background again for the new run.
				loading.initLoading = false;
				if( loading.goBg != null )
				{
					loading.goBg.SetActive(true);
				}
			}
		}

		// Closes any open info page before loadingHtmlStart makes process open the loading page
		// again.
		lm.CloseInfo("[Loading]run()");
		// html起動
		loadingHtmlStart = true;
	}

	//--------------------------------------------------
	//	@summary	アセットクリア
	//--------------------------------------------------
	private static	void	clearAsset()
	{
		// The loader is released without disposing its asset, since the second argument is false.
		if( assetLoader != null )
		{
			ResourceManager.RemoveActiveAssetLoader( assetLoader, false );
			assetLoader = null;
		}

		UnloadUnusedAssetBundle();

		assetPath = string.Empty;
	}
	
	//--------------------------------------------------
	//	@summary	hide
	//--------------------------------------------------
	private	void	hide()
	{
		// Hides the background, then deactivates main so Update stops until run reactivates it.
		if( main != null )
		{
			if( goBg != null )
			{
				goBg.SetActive(false);
			}
			//画面更新を無効化
			if( main != null )
			{
				main.SetActive(false);
			}
		}
	}

	//--------------------------------------------------
	//	@summary	初期化
	//--------------------------------------------------
	private void	init()
	{
		// Once the background is set, later frames skip all setup until run or end clears the
		// flag.
		if( initLoading == true )
		{
			return;
		}
		
		// While a bundle download is pending, init returns without marking itself done, so it
		// retries each frame until process stores the bundle.
		if( assetPath.Length > 0 && assetBundle == null )
		{
			// ローディング画像読み込みまち
			return;
		}

		if( goBg == null )
		{
			goBg = new GameObject( "LoadingBg" );		//＠生成したオブジェクトに名前設定
			goBg.AddComponent<GUITexture>();			//＠レンダT追加
		}
		
		//resouceとassetpathで処理分け
		//resourcePathが無いとき
		if( resourcePath.Equals(string.Empty) )
		{
			// With no resource path, a ready bundle supplies the image; otherwise the built-in
			// default texture is used.
			if( assetBundle == null )
			{
				setBg( defResourcePath );
			}
			else
			{	//downloadのイメージを描画
				setBgForAssetBundle( assetBundle);
			}
		}
		else
		//resourcePathが有るとき
		{
			setBg( resourcePath );
		}
		
		// Set only after a background path was chosen, never on the early returns above.
		initLoading = true;
	}
	
	//--------------------------------------------------
	//	@summary	setBg
	//--------------------------------------------------
	private void	setBg( string _resourcePath )
	{
		// The loadingTex guard means the first texture loaded stays until releaseBg clears it,
		// even if a new path is stored.
		resourcePath = _resourcePath;
		
		if( loadingTex == null )
		{
			loadingTex = Resources.Load( resourcePath ) as Texture2D;
			goBg.guiTexture.texture   = loadingTex;
			goBg.transform.position   = vecPos;
			goBg.transform.localScale = vecScale;
			goBg.layer = LayerMask.NameToLayer("2D");
		}
	}
	
	//--------------------------------------------------
	//	@summary	setBgForAssetBundle
	//--------------------------------------------------
	private void	setBgForAssetBundle( AssetBundle bundle )
	{
		// Uses the bundle's main asset as the texture; a non-texture asset gives a null texture.
		loadingTex = bundle.mainAsset as Texture2D;

		goBg.guiTexture.texture   = loadingTex;
		goBg.transform.position   = vecPos;
		goBg.transform.localScale = vecScale;
	}

	//--------------------------------------------------
	//	@summary	releaseBg
	//--------------------------------------------------
	private void	releaseBg()
	{
		// Detaches the texture before unloading so the GUITexture does not point at a freed asset.
		if( loadingTex != null )
		{
			goBg.guiTexture.texture = null;
			loadingTex = null;
		}
		
		UnloadUnusedAssetBundle();

		Resources.UnloadUnusedAssets();
	}
	
	//--------------------------------------------------
	//	@summary	process
	//--------------------------------------------------
	private void	process()
	{
		// Runs once per finished download: a missing bundle or a bundle without a Texture main
		// asset falls back to the default resource texture.
		if( assetLoader != null && assetLoader.IsDone )
		{
			assetBundle = assetLoader.GetAsset as AssetBundle;
			
			if( assetBundle == null )
			{
				setBg( defResourcePath );
			}
			else
			{
				Texture texture = assetBundle.mainAsset as Texture;

				if( texture == null )
				{
					setBg( defResourcePath );
				}
				else
				{
					goBg.guiTexture.texture = texture;
					goBg.SetActive(true);

					//bundle使用登録
					ResourceManager.UseAssetBundle( assetPath, assetBundle );
				}
			}

			// Layout is applied in every case, including the fallback.
			goBg.transform.position   = vecPos;
			goBg.transform.localScale = vecScale;

			//アセットローダーのみリリース
			ResourceManager.RemoveActiveAssetLoader( assetLoader, false );
			// Clearing the loader stops this block from running again for the same download.
			assetLoader = null;
		}
		
		// Opens the loading page only once per run, after the layout reports it is loaded.
		if ( loadingHtmlStart == true )
		{
			//HTML5ロード完了
			if ( lm.IsLoadFinish( LayoutManager.SCENE_LOADING ) == true )
			{
				loadingHtmlStart = false;
				string urlPath = GetWebUrl();
				lm.OpenInfo( urlPath );
			}
		}
		
		SetCharactor();
	}


	/// <summary>
	/// AvatarEquip gets its own loading page; every other type uses the common one.
	/// </summary>
	private string GetWebUrl() {
		string urlPath = string.Empty;

		switch ( loadType ) {
			case Type.AvatarEquip:
				urlPath = LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.LOADING_AVATAR );
				break;
			default:
				urlPath = LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.LOADING );
				break;
		}
		return urlPath;
	}

	//メッセージ文字列取得が行われたあとだったらキャラセリフを設定する
	private void SetCharactor() {
		// Sends the character line once, and only after SetMessage was called and the page can run
		// scripts.
		if ( messageDispFlag && !messageDispFlagNow && lm.IsLoadFinish( LayoutManager.SCENE_LOADING ) ) {
			string jsStr = "dispCharacter()";
			lm.CallWebPartsJavaScript( LayoutManager.SCENE_LOADING, jsStr );
			//メッセージ表示
			jsStr = MakeMessage2JsCommand();
			lm.CallWebPartsJavaScript( LayoutManager.SCENE_LOADING, jsStr );
			messageDispFlagNow = true;
		}
	}



	/// <summary>
	/// Status text waiting to be sent because the page was not loaded when SetStatusText was
	/// called; UpdateStatusText sends it later.
	/// </summary>
	private bool isUpdateStatusText;
	private string currentStatusText = string.Empty;
	private void UpdateStatusText()
	{
		if ( !isUpdateStatusText ) {
			return;
		}
		if ( lm.IsLoadFinish( LayoutManager.SCENE_LOADING ) == false ) {
			return;
		}
		// The text is inserted between double quotes without escaping, so a text containing a
		// quote breaks the script call.
		string jsStr = "changeStatusText(\"" + this.currentStatusText + "\")";
		lm.CallWebPartsJavaScript( LayoutManager.SCENE_LOADING, jsStr );
		isUpdateStatusText = false;
	}


	/// <summary>
	/// ローディング上のステータス表示文字列を設定する.
	/// </summary>
	/// <param name="_text">表示文字列</param>
	public static void	SetStatusText( string _text )
	{
		// Silently ignored before run has created main.
		if( main == null )
		{
			return;
		}
		Loading loading = main.GetComponent<Loading>();

		if( loading == null )
		{
			return;
		}

		loading.currentStatusText = _text;

		// Sends at once when the page is ready; otherwise it stores the text for UpdateStatusText
		// to send in Display mode.
		if ( lm.IsLoadFinish( LayoutManager.SCENE_LOADING ) == true )
		{
			string jsStr = "changeStatusText(\"" + loading.currentStatusText + "\")";
			lm.CallWebPartsJavaScript( LayoutManager.SCENE_LOADING, jsStr );
		}
		else
		{
			loading.isUpdateStatusText = true;
		}
	}


	public static void moveProgressIndicator( int percent )
	{
		// Sent without any readiness check, so it only has an effect once the loading page is
		// loaded.
		string jsStr = "progressIndicator(" + percent.ToString() + ")";
		lm.CallWebPartsJavaScript( LayoutManager.SCENE_LOADING, jsStr );
	}


	/// <summary>
	/// ローディング画面上に表示するキャラ登場セリフを表示するJavaScriptコマンドを作る
	///
	/// セリフリストからランダムで1つ選んで数値化された顔情報とセリフ文字列を取得
	/// </summary>
	private string	MakeMessage2JsCommand()
	{
		// Tyrant and AvatarEquip use their own message file when it was read; every other case,
		// and a missing file, falls back to the base message file.
		string rt = string.Empty;
		string dispMessageString = null;
		
		//タイラント
		if ( loadType == Type.Tyrant )
		{
			if ( messageTyrant != null )
			{
				dispMessageString = messageTyrant;
			}
		}

		// アバター
		if ( loadType == Type.AvatarEquip )
		{
			if ( messageAvatar != null )
			{
				dispMessageString = messageAvatar;
			}
		}

		//それ以外（クエスト・レイド）
		if ( dispMessageString == null )
		{
			dispMessageString = messageString;
		}
	

		// Returns an empty command when no message file was read.
		if ( string.IsNullOrEmpty(dispMessageString) == true )
		{
			return rt;
		}

		JSONObjectWrapper jsonObj = new JSONObjectWrapper( new JSONObject( dispMessageString, -2, false, false) );
	
		IList messageList = jsonObj.GetArray("messageList");
		if( messageList != null )
		{
			System.Random rand = new System.Random();
			// Picks one entry uniformly, from index 0 to Count-1.
			int value = rand.Next(messageList.Count);
			JSONObject valObj = messageList[value] as JSONObject;
			if( valObj != null )
			{
				JSONObjectWrapper valObjWrapper = new JSONObjectWrapper(valObj);
				// Face defaults to 1 and message to empty when the entry lacks them.
				int faceInt           = valObjWrapper.GetInt("face", 1);
				string messageString  = valObjWrapper.GetUnicodeString("message", string.Empty);

				rt = "changeMessage(" + faceInt + ",\"" + messageString + "\")";
			}
			// Unescaping is applied to the whole command after the message is inserted, so escaped
			// characters in the message come back as plain text.
			rt = WWW.UnEscapeURL( rt );
		}

		return rt;
	}

	//--------------------------------------------------
	//	@summary	UnloadUnusedAssetBundle
	//	@note		アセットバンドルのアンロードのためのメソッド
	//--------------------------------------------------
	private	static	void	UnloadUnusedAssetBundle()
	{
		// Unloads through ResourceManager and clears the reference so later calls do nothing.
		if( assetBundle != null )
		{
			ResourceManager.UnloadAssetBundle( assetBundle, "Loading AssetBundle" );
			assetBundle = null;
		}
	}

	#region API request
	//--------------------------------------------------
	//	@summary	requestSync
	//--------------------------------------------------
	public static void RequestSync( Type p, bool TutorialFinished, Hashtable paramTable=null )
	{
		// Stores the target page statically, because goNextPage reads nextPageType rather than the
		// argument.
		nextPageType = p;
		Instance = GetInstance();

		Instance.requestSync( p , TutorialFinished, paramTable );
	}

	public	void requestSync( Type nextPageType , bool TutorialFinished, Hashtable paramTable )
	{
		Gui.LayoutManager.GetInstance().OpenIndicator();
		
		// 初期化してからパラメータ設定
		if( paramTable != null )
		{
			// A shallow clone, so later changes the caller makes to its own table do not reach
			// goNextPage.
			loadParamsTable = (Hashtable)paramTable.Clone();
		}
		else
		{
			loadParamsTable = new Hashtable();
		}

		// Type None stops here, with the indicator already opened and no request sent.
		if( nextPageType == Type.None )
		{
			return;
		}
		
		if( main != null )
		{
			main.SetActive(true);
		}

		ApiUrl.API_ID bgAPI = ApiUrl.API_ID.QUEST_INIT;
		Hashtable paramBgAPI = null;

		switch ( nextPageType ) {
		case Type.Quest:
			if( TutorialFinished == true )
			{
				bgAPI = ApiUrl.API_ID.QUEST_INIT;				//!< クエスト初期化
			}
			else
			{
				bgAPI = ApiUrl.API_ID.QUEST_INIT_TUTORIAL;		//!< クエスト初期化
			}
			break;
		case Type.Raid:
			if( TutorialFinished == true ){
				bgAPI = ApiUrl.API_ID.RAID_INIT;				//!< レイドバトル（ボス討伐）初期化
			}
			else
			{
				bgAPI = ApiUrl.API_ID.RAID_INIT_TUTORIAL;		//!< レイドバトル（ボス討伐）初期化
			}

			// シリアルを追加. 無ければ普通に初期化
			if ( paramTable != null && paramTable.ContainsKey("serialId") ) {
				paramBgAPI = new Hashtable();
				paramBgAPI.Add("serialId", paramTable["serialId"].ToString());
			}

			break;
		case Type.Tyrant:
			bgAPI = ApiUrl.API_ID.TYRANT_INIT;
			break;
		case Type.DailyMatch:
			bgAPI = ApiUrl.API_ID.MATCH_INIT;
			// A debug flag on the match request switches to the debug start API.
			if( EaMatchBattleRequest.IsDebugMode == true )
			{
				bgAPI = ApiUrl.API_ID.MATCH_INIT_DEBUG;
			}
			break;
		default:
			// AvatarEquip returns here without sending any request.
			return;
		}

		requestApi( bgAPI, paramBgAPI );
	}
	/// <summary>
	/// パラメータ付きで、API名を指定する。
	/// </summary>
	/// <param name='apiId'>
	/// API名
	/// </param>
	/// <param name='optionParams'>
	/// API送信パラメータ
	/// </param>	
	public	void	requestApi( Web.ApiUrl.API_ID apiId, Hashtable optionParams = null )
	{
		Gui.LayoutManager.GetInstance().OpenIndicator();

		if( main != null )
		{
			main.SetActive(true);
		}
		
		bgimgRequest = new ApiConnect();
		// The flag arguments are passed as they are to ApiConnect.Init.
		bgimgRequest.Init( apiId, true, true, false );
		// The map model id is always sent as "m", even when empty.
		bgimgRequest.AddPostParam( "m", mapModelId );
		
		if( optionParams != null )
		{
			foreach( string key in optionParams.Keys )
			{
				bgimgRequest.AddPostParam( key, optionParams[ key ] );
			}
		}
		
		// Alerts are off here, so server errors reach this class only as RequestError.
		bgimgRequest.SetAlertDisplay(false);
		bgimgRequest.Start();
		
		// From here Update polls chkResponse every frame.
		mode = MODE.Request;
	}


	// レスポンスのチェック
	public	void	chkResponse()
	{
		// A finished request goes to RequestComplete only on success; an error state seen before
		// completion also ends in RequestError.
		if ( bgimgRequest.IsDone == true )
		{
			if (bgimgRequest.State == ApiConnect.STATE_SUCCESS)
			{
				resJsonStr = bgimgRequest.ResponseJson;

				// 解析できなければ、ローカルリソースをパース
				mode = MODE.RequestComplete;
			}
			else
			{	// サーバエラー
				mode = MODE.RequestError;
			}
		}
		else
		if ( bgimgRequest.State == ApiConnect.STATE_ERROR)
		{
			mode = MODE.RequestError;
		}
	}
	
	/**
	 * JSON応答のパースを試みる。
	 * @param	str	JSON応答
	 * @return	成功：true
	 **/
	public	bool	chkParseJsonStr( string str )
	{
		// Requires resultCode 1 and a bgList key. An item missing bgtype, mapmodelid or loadbgid
		// returns false, but items before it are already stored. An empty list still succeeds.
		bool successFlag = false;
		
		if( str == null )
		{
			return successFlag;
		}
		
		IDictionary responde = (IDictionary)Json.Deserialize(str);

		if( responde == null )
		{
			return successFlag;
		}
		
		int result = JsonAccessor.TryGetValueJ( responde, RESULT_CODE, 0 );
		
		if( result == 1 )
		{
			if( !responde.Contains( BG_LIST ) )
			{
				return successFlag;
			}
		 	
			IList bgList = (IList)responde[BG_LIST];
			if(bgList.Count > 0) {
				 for( int j=0; j<bgList.Count; j++ ){
					IDictionary bgitem = (IDictionary)bgList[j];
					if( !bgitem.Contains(BG_TYPE) )
					{
						return successFlag;
					}
					
					if( !bgitem.Contains(MAP_MODEL_ID) )
					{
						return successFlag;
					}
					
					if( !bgitem.Contains(LOAD_BG_ID) )
					{
						return successFlag;
					}
					
					string bgType    = bgitem[ BG_TYPE ].ToString();
					string mapModelId   = bgitem[ MAP_MODEL_ID ].ToString();
					string loadBgId  = bgitem[ LOAD_BG_ID ].ToString();
					
					// Example: bgtype "b" and mapmodelid "7" store key "b7", which beginWithType
					// builds for Raid with mapModelId "7".
					string key = bgType + mapModelId;
					if( dicBgImageId.ContainsKey(key) )
					{
						dicBgImageId[key] = loadBgId;
					}
					else
					{
						dicBgImageId.Add( key, loadBgId );
					}
				 }
			}
			
			successFlag = true;
		}
		
		return	successFlag;
	}


	//--------------------------------------------------
	//	ステータスに応じて初期画面へ遷移する
	//--------------------------------------------------
	private	void	goNextPage()
	{
		// The server response is tried first, but only when the request succeeded.
		bool	readed = false;

		if( readed == false && mode == MODE.RequestComplete )
		{
			readed = chkParseJsonStr(resJsonStr);
		}

		if( readed == false )
		{
			// When the web copy never arrived, the cached file is read once and kept.
			if( defaultResJson == null )
			{
				defaultResJson = readDefaultJson();
			}
			readed = chkParseJsonStr(defaultResJson);
		}

		// If neither source parses, the indicator stays open and no scene change happens.
		if( readed == true )
		{
			lm.CloseIndicator("[Loading] goNextPage");

			// Taking the table empties the stored one, so request parameters are used by one
			// transition only.
			var paramTable = PopLoadParams();
			
			string	serialId = null;
			if ( paramTable != null ) {
				// An empty string is passed when the request had no serial id.
				serialId = (paramTable.ContainsKey("serialId"))?(paramTable["serialId"].ToString()): string.Empty ;
			}

			switch ( nextPageType ) {
				case Type.Quest:
					lm.ChangeSceneQuest( parSceneQuest.CmdQuestId, parSceneQuest.CmdQuestType, parSceneQuest.CmdTreasureId, parSceneQuest.CmdTreasureResume, parSceneQuest.CmdTutorialStep, parSceneQuest.CmdQuestLevel );
					break;
				case Type.Raid:
					lm.ChangeSceneRaidBossBattle( serialId );
					break;
				case Type.Tyrant:
					lm.ChangeSceneTyrantBattle();
					break;
				case Type.DailyMatch:
					lm.ChangeSceneMatchBattle( serialId );
					break;
				default:
					break;
			}
		}
	}

	#endregion API request


	#region リクエストパラメータ保持
	private	Hashtable	loadParamsTable = new Hashtable();

	/// <summary>
	/// Returns the current table and installs a fresh one on the static Instance.
	/// </summary>
	private	Hashtable PopLoadParams()
	{
		Hashtable temp = Instance.loadParamsTable;
		Instance.loadParamsTable = new Hashtable();
		return temp;
	}
	#endregion リクエストパラメータ保持


	#region ローディング背景サイズ調整
	/// <summary>
	/// ロード中背景画素のサイズ・ポジションを再設定
	/// </summary>
	public static void resetScaleAndPos(){
		// Needs an object tagged MainCamera; the ratio uses the camera's viewport rectangle, not
		// the full screen.
		Camera mainCamera = GameObject.FindWithTag("MainCamera").camera;
		
		// スクリーン幅・高さを取得
		float h = (float)Screen.height * mainCamera.rect.height;
		float w = (float)Screen.width * mainCamera.rect.width;

		// 縦横比
		float s = w / h;

		// Example: a 1920x1080 full-screen camera gives s = 1.78, so scale becomes (1, 1.78, 1)
		// centred at (0.5, 0.54).
		switch( bgType ){
		case Type.Quest:
		case Type.Raid:
		case Type.Tyrant:
		case Type.DailyMatch:
		case Type.AvatarEquip:
			vecPos   = new Vector3(0.5f, 0.54f, 1.0f);
			vecScale = new Vector3(1.0f, s, 1.0f);
			break;
		default:
			vecPos   = new Vector3(0.938f, 0.58f, 1.0f);
			vecScale = new Vector3(1.875f, 0.58f, 1.0f);
			break;
		}
	}
	#endregion

	
	#region 猫関連メソッド
	/// <summary>
	/// Cat lifecycle advanced by ProcessNeko: showNeko requests it, Initialize starts the load,
	/// LoadingNeko waits for it, and Move walks it.
	/// </summary>
	private enum NekoState {
		Default,
		Initialize,
		LoadingNeko,
		Move
	}
	private static MonsterObject nekoObj = null;
	
	private static NekoState	nekoState = NekoState.Default;

	private static float		currentScale = 0.0f;
	
	/// <summary>
	/// One unit per frame from -40 to 80, so a full pass takes 120 frames.
	/// </summary>
	private const  float	NEKO_MOVE_X  = 1.0f;
	private const  float	NEKO_START_X = -40.0f;
	private const  float	NEKO_END_X   = 80.0f;
	
	/// <summary>
	/// Cycles 0, 1, 2, 0 on each wrap.
	/// </summary>
	private static int	nekoColor = 0;				//!< 色管理	
	
	/// <summary>
	/// type.Loading時必要な猫を呼び出す引数に使用
	/// </summary>
	public static	void	showNeko()
	{
		// Only starts from Default, so repeated calls while the cat exists have no effect.
		if( nekoState == NekoState.Default )
		{
			nekoState = NekoState.Initialize;
		}
	}
	//--------------------------------------------------
	//	猫管理
	//--------------------------------------------------
	private void ProcessNeko()
	{
		switch( nekoState )
		{
		case NekoState.Default:
			break;
			
		case NekoState.Initialize:
			{
				MonsterInfo nekoInfo = new MonsterInfo();
				nekoInfo.monsterModelId = 1078;
				nekoObj = nekoInfo.LoadInStreamingAssets();
				nekoState = NekoState.LoadingNeko;
			}
			break;
		case NekoState.LoadingNeko:
			// Waits until the model finishes loading before creating and placing it.
			if( nekoObj != null && nekoObj.IsLoadDone )
			{
				nekoObj.Create();
				nekoObj.SetVisible( true );
				nekoObj.SetEnabledShadow( false );
				// Parented to the main camera so the local position stays fixed on screen as the
				// camera moves.
				nekoObj.transform.parent = Camera.main.transform;
				nekoObj.transform.localPosition = new Vector3( NEKO_START_X, -20.0f, 120.0f );

				nekoObj.transform.localRotation = Quaternion.Euler( 0 , 95 , 0 );

				nekoObj.PlayMove( 0.0f , NEKO_MOVE_X );	// パラメータ指定のまま
				//さわれるようにするためにコライダーセット
				BoxCollider collider = nekoObj.obj.AddComponent<BoxCollider>();
				// A collider is added so the touch raycast has something to hit.
				collider.center = new Vector3(0f, 10f, 0f);
				collider.size	= new Vector3(30f, 30f, 30f);
				
				nekoState = NekoState.Move;
			}
			break;

		case NekoState.Move:
			TouchNeko();
			
			// Movement is per frame, not per second, so its speed follows the frame rate.
			Vector3 vec = nekoObj.transform.localPosition;
			vec.x += NEKO_MOVE_X;
			//ポジションが範囲外に達したらループ
			if( vec.x > NEKO_END_X )
			{
				// On leaving the right edge the cat restarts on the left with the next colour at
				// 0.6 scale.
				vec.x = NEKO_START_X;
				
				nekoColor++;
				if ( nekoColor > 2 )
				{
					nekoColor = 0;
				}
				nekoObj.setColor( nekoColor );
				
				currentScale =  0.6f;
				nekoObj.transform.localScale = new Vector3( currentScale , currentScale , currentScale );
			}
			
			nekoObj.transform.localPosition = vec;

			break;
		}
	}
	
	private void TouchNeko()
	{
		// Only a single-finger touch counts, and any collider the ray hits triggers the scale
		// change, not just the cat.
		bool touched = false;
		Vector3 touchPoint = Vector3.zero;
		if (Input.touchCount == 1) {
			Touch touch = Input.GetTouch(0);
			touchPoint = touch.position;
			touched = true;
		}
		
		if (touched) {	// タッチイベント
			Ray ray = Camera.main.ScreenPointToRay(touchPoint);
			RaycastHit hit;
			hit = new RaycastHit();
			if (Physics.Raycast(ray,out hit,Mathf.Infinity)) {
				// currentScale changes only on a wrap, so a touch sets the scale to 2.5, which the
				// next wrap resets to 0.6.
				if( currentScale < 2.5f)
				{
					nekoObj.transform.localScale = new Vector3( 2.5f, 2.5f , 2.5f );
				}
				else
				{
					nekoObj.transform.localScale = new Vector3( 0.3f , 0.3f , 0.3f );
				}
			}
		}
	}
	
	private static void DestoryNeko()
	{
		if( nekoObj != null )
		{
			// Releases the model through ModelObject.safeClear, and the state reset lets showNeko
			// start a new cat.
			ModelObject.safeClear(ref nekoObj);
		}
		
		nekoState = NekoState.Default;
	}
	#endregion
}

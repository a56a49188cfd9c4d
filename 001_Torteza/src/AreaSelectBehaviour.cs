/*
 * Runs the area-select screen as a per-frame state machine. Begin resets the shared instance,
 * waits briefly, then calls the quest-area API. The JSON reply is parsed into stage records
 * (MapInfo) and area records (MapLocationInfo), and the map textures are downloaded or reused.
 * From these it builds textured quads in front of a fixed main camera. Update dispatches on the
 * static mode, and each handler moves the flow on by assigning the next MODE; in DispMap it runs
 * input and the looping animations every frame. Taps on map spots, shortcut buttons or the centred
 * list item open a URL through LayoutManager. Committing a list item on another stage plays a
 * leave, world-map and arrive transition that swaps the stage textures. Clickable objects are
 * found by raycast and told apart by GameObject name, and UVs, sizes and cached textures are
 * looked up by TEXNO and UI_NO values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Resource;
using Torteza.Net;
using Torteza.ea;
using Gui;
using Web;

/// <summary>
/// A single component of this type is added to the GameObject named AreaSelect by Begin and reached
/// through the static Instance. Most state lives in instance fields, but mode, the host object, the
/// camera, the request and dicBgImageId are static, so they outlive End and Begin cycles.
/// </summary>
public class AreaSelectBehaviour : MonoBehaviour
{
    private const float REQUEST_TIME_OUT_SEC = 10.0f;

    /// <summary>
    /// マップ位置決定時のボタン横幅調整用.
    /// 画面内にマップを納めるには、画面サイズに対してマップの横幅が足りない.
    /// 左右ボタンでのスライド回数が有り得ない回数になるため、.
    /// 4回スライドボタンで動かすことで、5回スライドで最右端すなわちマップの末端と.
    /// なるように設定.
    /// </summary>
    private const float unitMapWRate = 0.47f;
    /// <summary>
    /// Name given to the map plane built in BuildBgMap.
    /// </summary>
    private const string ONAME_MAPBG = "MapBgPlane";
    /// <summary>
    /// Shader names resolved with Shader.Find. The map plane uses the ambient-alpha shader while it
    /// fades during transitions and switches to the cutout shader once it is fully shown
    /// (AnimationMap).
    /// </summary>
    private const string SHADER_MAP_ALPHA = "AreaMapAlpha";
    private const string SHADER_MAP_ALPHA_CUTOUT = "AreaMapAlphaCutout";
    private const string SHADER_MAP_AMBIENT_ALPHA = "AreaMapAmbientAlpha";
    // エリアセレクト用テクスチャサイズ.
    private const float AREA_SELECT_UI_TEXTURE_WIDTH = 512.0f;
    /// <summary>
    /// Both UI atlas sizes are used as the divisor when Rects from uvDictionary are turned into
    /// normalised UVs. They are also used when background strip heights are scaled to the screen.
    /// </summary>
    private const float AREA_SELECT_UI_TEXTURE_HEIGHT = 512.0f;

    // JSONデータ項目名.
    private const string RESULT_CODE = "resultCode";        // APIResultCode.
    /// <summary>
    /// Keys read by CheckParseJsonForJsonObject. List-valued keys such as stages, areas and
    /// clearAreaIds hold child objects named index0, index1 and so on, and they are read until the
    /// first missing index.
    /// </summary>
    private const string STAGE_INFO_LIST = "stages";        // ステージ情報のリスト.
    private const string STAGE_NAME_LIST = "stageNames";    // 移動メニューの名前データ.
    private const string STAGE_ID = "stageId";              // ステージID.
    private const string AREA_LIST = "areas";               // レイヤー情報のリスト.
    private const string QUEST_TYPE = "questType";          // クエストタイプ.
    private const string AREA_ID = "areaId";                // レイヤーID.
    private const string STAGE_NAME = "stageName";          // ステージ名.
    private const string MAP_IMAGE_NAME = "stageMapFileName";	 // イメージファイル名.
    private const string MAP_IMAGE_NAME_S = "worldMapFileName";	 // 世界地図のイメージファイル名.
    private const string IS_CURRENT = "isCurrent";		// 表示判定.
    private const string WORLD_MAP_POS_X = "worldMapPositionX";	// 世界地図上の現在地のX座標
    private const string WORLD_MAP_POS_Y = "worldMapPositionY";	// 世界地図上の現在地のY座標
    private const string AREA_FROM = "AreaFrom";
    private const string AREA_TO = "AreaTo";
    private const string AREA_NAME = "areaName";        // レイヤー名.
    private const string STATUS_EVENT = "stsEvent";
    private const string IS_NEW = "isNew";              // NEW表示判定.
    private const string IS_LAST_VISITED = "isLastVisited";  // 現在地判定.
    private const string AREA_NAME_POS_X = "areaNamePositionX";
    private const string AREA_NAME_POS_Y = "areaNamePositionY";
    private const string AREA_NAME_ALIGN = "areaNameAlign";
    private const string SPOT_TYPE = "spotType";
    private const string SPOT_POS_X = "spotPositionX";
    private const string SPOT_POS_Y = "spotPositionY";
    private const string SPOT_DISPLAY_ON_TOP = "spotDisplayOnTop";
    private const string FIGURE_POS_X = "figurePositionX";
    private const string FIGURE_POS_Y = "figurePositionY";
    private const string AREA_URL = "url";              // レイヤーURL.

	/// <summary>
	/// Optional shortcut URLs. When a key is present its value is unescaped into the matching
	/// field. When it is absent the field keeps whatever it held, and ReleaseAllGameObj resets
	/// these fields to null at each Begin. BuildBgMap builds the event, daily-quest and emergency
	/// buttons only for non-empty URLs.
	/// </summary>
	private const string EVENT_URL = "eventUrl";		// イベント
	private const string DAILY_MATCH_URL = "dailyMatchUrl";	// デイリーマッチ
    private const string DAILY_QUEST_URL = "dailyQuestUrl";     // デイリークエスト
    private const string EMERGENCY_QUEST_URL = "emergencyQuestUrl";     // 緊急開催クエスト

	/// <summary>
	/// Each id under this key is passed to the achievement call during parsing, one call per id.
	/// </summary>
	private const string CLEAR_AREA_ID_LIST = "clearAreaIds";		// 初回クリアしたエリアのIDリスト.
	/// <summary>
	/// Sub-keys of this object fill menuLinkDic, keyed by AreaSelectMenu constants.
	/// </summary>
	private const string MENU_URL_LIST = "shortcutUrls";			// メニュー遷移リンクURLリスト.
	private const string MENU_URL_PROMOTION = "promotion";			// プロモーション
	private const string MENU_URL_EQUIPMENT_EXCHANGE = "equipmentExchange";	// 装備品交換所
	private const string MENU_URL_MEDAL_EXCHANGE = "medalExchange";		// メダル交換所
	/// <summary>
	/// Vertical field of view forced onto the main camera. The world-size calculations below all
	/// use tan(30°) ≈ 0.577, which comes from half of this value.
	/// </summary>
	private const float FIELD_OF_VIEW = 60;
	/// <summary>
	/// The camera's x. ConfigureAreaSelect treats the list item lying between 19 and 21 as the
	/// centred, selectable one. aryAreaSelectPosX stores item-0 positions measured from this value.
	/// </summary>
	private const float CAMERA_POS_X = 20;
    // 待機時間.
    private const float REQUEST_WAIT_SECONDS = 0.5f;

    /// <summary>
    /// Delay between the last list movement and the commit of the centred item. The same duration
    /// is reused for the two world-map legs and for the map fade-in.
    /// </summary>
    private const float COMMIT_SEC_SELECT_AREA = 0.5f;

    private const float _2PI = 6.2831855f;

    // 地図移動時間
    private const float MAP_COMPLETION_SECOND_OF_AWAY = 0.2f;
    /// <summary>
    /// Time for the map to recede in AwayMap (0.2 s), and the length of the enlarge loop in
    /// SetScaleAreaSelect (0.5 s). AnimationNew also borrows the 0.2 value as the bounce height of
    /// the NEW label.
    /// </summary>
    private const float MAP_COMPLETION_SECOND_OF_A_MOVE = 0.5f;

    const float BaseFieldOfView = 60;
    /// <summary>
    /// Horizontal drag in screen pixels above which releasing the list on a right swipe steps one
    /// item instead of opening the tapped item's URL.
    /// </summary>
    const float MOVE_CONDITION_DISTANCE = 15.0f;

    /// <summary>
    /// Small z gap used to layer quads. It is the distance between the map's near and far
    /// positions, and the offset that puts digits and labels just in front of their list button.
    /// </summary>
    private const float pos_map_dist_near_far = 0.1f;
    /// <summary>
    /// Pixel size of the stage's small-map thumbnail on the 512-pixel map texture, turned into
    /// world scale by GetScaleBaseMapTex.
    /// </summary>
    private const float smallmap_tes_w = 128;
    private const float smallmap_tes_h = 128;
    private const float MAP_TEXTURE_WIDTH = 512;
    private const float MAP_TEXTURE_HEIGHT = 512;

    /// <summary>
    /// One stage from the stages list. texMap and texMapS are filled by CompleteLoadAllTexture from
    /// gTextures keys 5 + 2i and 6 + 2i, where i is the stage's position in mapInfoList.
    /// WorldMapPosX and WorldMapPosY are pixel coordinates on the 1024-pixel world map.
    /// </summary>
    private class MapInfo
    {
        public int StageId;
        public string Name;
        public string ImgName;
        public string ImgNameS;
        public bool IsCurrent;
        public Texture texMap;
        public Texture texMapS;
        public float WorldMapPosX;
        public float WorldMapPosY;
    }

    /// <summary>
    /// One area from the areas list. Name, button and figure positions are pixel coordinates on the
    /// 512-pixel stage map texture. The go fields hold the objects built for this area, both on the
    /// map and in the scrolling list, so the release methods can find and destroy them.
    /// </summary>
    public class MapLocationInfo
    {
        public int QuestType;
        public int AreaId;
        public int StageId;
        public string Name;
        public float NamePosX;
        public float NamePosY;
        public int NameAlign;
        public int BtnType;
        public float BtnPosX;
        public float BtnPosY;
        public bool BtnFront;
        public bool StatusNew;
        public bool StatusMyPoint;
        public float FigurePosX;
        public float FigurePosY;
        public string Url;
        public GameObject goMapBtn;
        public GameObject goSelectBtn;
        public GameObject goSelectBtnText;
		public GameObject[] goAreaSelectNo;
        public GameObject goSelectIcon;
        public GameObject goText;
        public GameObject goTextBg;
        public GameObject goTextBgL;
        public GameObject goTextBgR;
        public GameObject goBattleLael;
    }

    /// <summary>
    /// States handled by Update, one handler per frame. The normal start runs RequestWait, Request,
    /// CheckRequest, RequestComplete, LoadAsset, CheckAsset, CheckLoadTexture, MapCome and then
    /// DispMap. A stage change runs MapLeave, WorldMapMoveNextPoint, WorldMapCome, MapCome and back
    /// to DispMap.
    /// </summary>
    public enum MODE
    {
        None,
        TestInit,
        TestInitAsset,
        LoadAsset,
        CheckAsset,
        CheckLoadTexture,
        RequestWait,
        Request,
        CheckRequest,
        RequestComplete,
        RequestError,
        DispMap,
        MapLeave,
        WorldMapMoveNextPoint,
        WorldMapCome,
        ChangeMap,
        MapCome,
        ClearCache,
        End
    };

    /// <summary>
    /// Matches areaNameAlign. For any other value BuildAreaNameText keeps the prefab's anchor, and
    /// BuildAreaNameBg leaves the background at the origin where BuildCustomPlane put it.
    /// </summary>
    public enum NAME_ALIGN
    {
        LEFT,
        CENTER,
    }

    /// <summary>
    /// Matches spotType. It picks the map button texture, adds the clear icon in the list, and
    /// UNKNOWN areas are left out of areaSelectList.
    /// </summary>
    public enum BTN_TYPE
    {
        ORDINARY,
        CLEAR,
        UNKNOWN
    }

    //デイリークエスト(デイリーマッチ)用.
    public enum eQUEST_TYPE
    {
        /// <summary>
        /// Values match questType. They choose the list base UV, the area number or BATTLE label,
        /// and the dragon or daily-match figure on the map.
        /// </summary>
        ORDINARY_QUEST      = 1,
        EVENT_QUEST         = 2,
        DAILY_MATCH_QUEST   = 3,
    }
    /// <summary>
    /// Keys 0 to 4 of gTextures. Stage i's map and small map follow at 5 + 2i and 6 + 2i, so new
    /// values here would shift the stage keys.
    /// </summary>
    public enum TEXNO : int
    {
        MAP_BTN_RED,
        MAP_BTN_GRAY,
        MAP_BTN_CLEAR,
        MAP_WORLD,
        AREA_SELECT_UI,
    }

    /// <summary>
    /// Index into both uv_list and UiTexSize. InitUV fills uv_list strictly in this order, so
    /// reordering or inserting a value moves every UV lookup after it.
    /// </summary>
    public enum UI_NO : int
    {
        NUM0,
        NUM1,
        NUM2,
        NUM3,
        NUM4,
        NUM5,
        NUM6,
        NUM7,
        NUM8,
        NUM9,
        ICON_CLEAR,
        LIST_BASE_OFF,
        LIST_BASE_ON,
        LIST_BASE_EVE_OFF,
        LIST_BASE_EVE_ON,
        LIST_BG,
        MAPNAME_BASE,
        DRAGON,
        DRAGON_EFF,
        LIST_SKIP_L,
        LIST_SKIP_R,
        LIST_ARROW_L,
        LIST_ARROW_R,
        EVENT_BTN,
        TEXTBASE_L,
        TEXTBASE_M,
        TEXTBASE_R,
        TEXTBASE_L_ON,
        TEXTBASE_M_ON,
        TEXTBASE_R_ON,
        MAP_NEW,
        MAP_EVENT,
        MY_POINT,
        UP_BG,
        DAILY_MATCH_LABEL,
        DAILY_MATCH_BUTTON,
        DAILY_MATCH_MAP_ICON,
        BATTLE_LABEL,
        DAILY_QUEST_BUTTON,
        EMERGENCY_QUEST_BUTTON,
    }

    /// <summary>
    /// Set in Awake and kept across End and Begin. The static methods act through it.
    /// </summary>
    static private AreaSelectBehaviour Instance = null;
    /// <summary>
    /// Host object created once by Begin and only deactivated by End, so the component and its
    /// cached textures survive between visits.
    /// </summary>
    private static GameObject main = null;
    private GameObject[] goTextes = null;
    private GameObject[] goTextesBg = null;
    private GameObject[] goTextesBgL = null;
    private GameObject[] goTextesBgR = null;
    private GameObject[] aryGoMapBtn = null;
    private GameObject[] aryGoAreaSelect = null;
    private GameObject dailyMatchAreaBtn = null;
	private GameObject[,] aryGoAreaSelectNo = null;
    private GameObject[] aryGoAreaSelectIcon = null;
    private GameObject[] aryGoAreaName = null;
    private GameObject goDragon = null;
    private GameObject goDragonEff = null;
    private GameObject goAreaSelectBg = null;
    private GameObject goBgUp = null;
    private GameObject goAreaSelectArrowL = null;
    private GameObject goAreaSelectArrowR = null;
    private GameObject goNew = null;
    private GameObject goAreaSelectSkipL = null;
    private GameObject goAreaSelectSkipR = null;
    private GameObject goMyPoint = null;
    private GameObject goDailyMatchIconInMap = null;
	private GameObject goEventBtn = null;
    private GameObject goEvent = null;
    private GameObject goBattleLabel = null;
    /// <summary>
    /// Resource paths for TEXNO 0 to 4. LoadAsset passes each through GetAreaSelectImagePath before
    /// requesting it.
    /// </summary>
    private static Dictionary<int, string> textureNameDictionary = new Dictionary<int, string>()
    {
        {(int)TEXNO.MAP_BTN_RED, "textures/areaselect/map_btn"},
        {(int)TEXNO.MAP_BTN_GRAY, "textures/areaselect/map_btn_unknown"},
        {(int)TEXNO.MAP_BTN_CLEAR, "textures/areaselect/map_btn_clear"},
        {(int)TEXNO.MAP_WORLD, "textures/areaselect/map_world"},
        {(int)TEXNO.AREA_SELECT_UI, "textures/areaselect/areaselect_ui"},
    };
    /// <summary>
    /// Loaded textures by key: TEXNO values for the shared images, then two per stage. Entries stay
    /// across Begin calls unless mapType changes, isReloadAreaMap is set or ClearCahce runs, so a
    /// later visit can skip downloads.
    /// </summary>
    Dictionary<int, Texture> gTextures = new Dictionary<int, Texture>();
	/// <summary>
	/// Set when a tap opened a URL together with the loading indicator. Update closes the indicator
	/// once the common screen reports it has finished loading.
	/// </summary>
	private bool isWaitingDialog=false;
    /// <summary>
    /// Pixel sizes per TEXNO, filled by SetTexSize. Only the button size is read, to scale map
    /// buttons.
    /// </summary>
    private Vector2[] srcTexSize = null;
    System.Collections.ArrayList mapInfoList = new System.Collections.ArrayList();
    /// <summary>
    /// Every parsed area, used for buttons and names on the map. areaSelectList holds only the
    /// areas that get an entry in the scrolling list.
    /// </summary>
    System.Collections.ArrayList mapLocaionInfoList = new System.Collections.ArrayList();
    System.Collections.ArrayList areaSelectList = new System.Collections.ArrayList();
    /// <summary>
    /// Static, so it is also reset by End and read by Begin before the component exists.
    /// </summary>
    public static MODE mode = MODE.None;
    private bool isPlaying = false;
    Torteza.Resource.AssetLoader.IAssetLoader[] aryAssetLoader = null;
    /// <summary>
    /// Pending loads keyed by the gTextures key they will fill.
    /// </summary>
    private Dictionary<int, Torteza.Resource.AssetLoader.IAssetLoader> assetLoaderList = new Dictionary<int, Torteza.Resource.AssetLoader.IAssetLoader>();
    /// <summary>
    /// One flag per entry of assetLoaderList, indexed in the dictionary's enumeration order. It is
    /// null when nothing needed loading.
    /// </summary>
    private bool[] completeTexture = null;
    /// <summary>
    /// Time of the last press, drag or centring of a list item. AnimationSelectArea commits the
    /// centred item once this is more than 0.5 s old, then zeroes it.
    /// </summary>
    private float select_area_start_time = 0;
    private int commit_no = 0;
    /// <summary>
    /// The list item (and its index) most recently centred by ConfigureAreaSelect. It waits for
    /// CommitSelectArea and is re-highlighted by BuildObjectesOnMap after a stage swap.
    /// </summary>
    private MapLocationInfo commit_mli = null;
    /// <summary>
    /// Areas by a key built from QuestType plus AreaId. It is static and not cleared by the release
    /// methods, so entries persist across visits and are replaced when the same key is parsed
    /// again.
    /// </summary>
    private static Dictionary<string, MapLocationInfo> dicBgImageId = new Dictionary<string, MapLocationInfo>();
    private static Camera GameMainCamera = null;
    /// <summary>
    /// The quest-area API call, polled by CheckResponse and read for its URL and reply when
    /// reporting errors.
    /// </summary>
    private static ApiConnect questAreaRequest = null;

    /// <summary>
    /// Shared animation phase advanced only by AnimationNew. The my-point bob and the arrow sway
    /// read it, so they move in step with the NEW label.
    /// </summary>
    private float NewBaseAniRot = 0;
	/// <summary>
	/// True while list item 0 is tweening from StartPos to EndPos. Input is ignored during the
	/// tween and IsEnabledInput reports false.
	/// </summary>
	private bool moveOn = false;
	private float elapsed_time = 0;
    /// <summary>
    /// Index in areaSelectList of the item currently centred. The release handler opens this item's
    /// URL.
    /// </summary>
    private int CurrentSelectArea = 0;
    private Vector3 mposButtonDown = new Vector3 ();
    private Vector3 mposButtonUp = new Vector3();
    /// <summary>
    /// True between pressing a list item and releasing it, enabling drag handling in InputProc.
    /// </summary>
    private bool PushAreaSelectList = false;
    private int clickAreaSelectListNo = -1;

    private float AniRotDragon = 0;
	private Vector3 AreaSelect_BaseScale = new Vector3();
    /// <summary>
    /// Horizontal step used by CompleteLoadAllTexture to scroll to the last-visited item.
    /// BuildAreaArrow and BuildAreaSkip set it to half the map width, and each BuildAreaSelect call
    /// then resets it to the item spacing.
    /// </summary>
    private float unitMoveVal = 0;
    private Vector3 BasePos_Dragon = new Vector3();
    private Vector3 Dragon_Scale = new Vector3();
    private Material mat_bg_on = null;
    private Material mat_bg = null;
    private float Map_StartTime = 0;
    private float WorldMap_StartTime = 0;
	/// <summary>
	/// For each item j, the x that item 0 must have for item j to sit at CAMERA_POS_X. With spacing
	/// 38.6 this gives 20, −18.6, −57.2 and so on, and drags and swipes are clamped between the
	/// first and last of these.
	/// </summary>
	private float[] aryAreaSelectPosX = null;
	private Vector3 posAreaSelectArrowL = new Vector3();
	private Vector3 posAreaSelectArrowR = new Vector3();
	/// <summary>
	/// UV quads indexed by UI_NO, each in vertex order top-left, top-right, bottom-right,
	/// bottom-left.
	/// </summary>
	private ArrayList uv_list = new ArrayList();
	/// <summary>
	/// Pixel size of each UI_NO element on its atlas, used to scale quads to match the map. Values
	/// left at zero give a zero scale.
	/// </summary>
	private Vector2[] UiTexSize;
	private Vector3 BasePos_MyPoint = new Vector3();

    /// <summary>
    /// Duration of one list tween (0.1 s).
    /// </summary>
    private static float COMPLETION_SECOND_OF_A_MOVE = 0.1f;
    private static SceneAreaSelect scene;

    // ショートカットボタンの配置位置(マップテクスチャ上の座標).
    private static Vector2[] shortCutButtonPositions = new Vector2[] {
        new Vector2(412, 408),
        new Vector2(412, 344),
        new Vector2(412, 276),
        new Vector2(412, 208),
    };

    private Dictionary<string, string> menuLinkDic = new Dictionary<string, string>();

    // 待機.
    private float waitSeconds = 1.0f;

    // デイリーマッチ用
    private Vector3 dailyMatchIconPos = new Vector3();
    float dailyMathIconAnimeAngle = 0;
    float dailyMathIconAnimeTime = 0;

    /// <summary>
    /// Regional map set from the reply's mapType, or −1 when the reply has none. It decides whether
    /// GetAreaSelectImagePath rewrites paths, and a change empties gTextures.
    /// </summary>
    private int mapType = -1;

    /// <summary>
    /// Layout manager cached by Begin. TouchLock and TouchUnLock use it, so Begin must run before
    /// either of them.
    /// </summary>
    private static Gui.LayoutManager lm = null;

    // 数字のUV情報.
    private float uvNumberY = 100;
    /// <summary>
    /// Vertical band, in pixels from the top of commonUiTexture, that holds the digit glyphs used
    /// for area numbers.
    /// </summary>
    private float uvNumberH = 40;
    /// <summary>
    /// Left x and width in pixels of each digit glyph. InitUV turns entry 1 {32, 21} into u from
    /// 32/W to 53/W and v from (H−100)/H to (H−140)/H, where W and H are commonUiTexture's size.
    /// </summary>
    private float[][] uvNumbersXW = new float[][] {
        new float[] { 0, 32 },
        new float[] { 32, 21 },
        new float[] { 53, 30 },
        new float[] { 83, 32 },
        new float[] { 115, 31 },
        new float[] { 146, 29 },
        new float[] { 176, 32 },
        new float[] { 209, 29 },
        new float[] { 239, 31 },
        new float[] { 270, 31 },
    };
    private Vector2[] uv0 = new Vector2[] { new Vector2(0f, 0.8046875f), new Vector2(0.0625f, 0.8046875f), new Vector2(0.0625f, 0.7265625f), new Vector2(0f, 0.7265625f) };
    private Vector2[] uv1 = new Vector2[] { new Vector2(0.0625f, 0.8046875f), new Vector2(0.103515625f, 0.8046875f), new Vector2(0.103515625f, 0.7265625f), new Vector2(0.0625f, 0.7265625f) };
    private Vector2[] uv2 = new Vector2[] { new Vector2(0.103515625f, 0.8046875f), new Vector2(0.16210938f, 0.8046875f), new Vector2(0.16210938f, 0.7265625f), new Vector2(0.103515625f, 0.7265625f) };
    private Vector2[] uv3 = new Vector2[] { new Vector2(0.16210938f, 0.8046875f), new Vector2(0.22460938f, 0.8046875f), new Vector2(0.22460938f, 0.7265625f), new Vector2(0.16210938f, 0.7265625f) };
    private Vector2[] uv4 = new Vector2[] { new Vector2(0.22460938f, 0.8046875f), new Vector2(0.28515625f, 0.8046875f), new Vector2(0.28515625f, 0.7265625f), new Vector2(0.22460938f, 0.7265625f) };
    private Vector2[] uv5 = new Vector2[] { new Vector2(0.28515625f, 0.8046875f), new Vector2(0.34179688f, 0.8046875f), new Vector2(0.34179688f, 0.7265625f), new Vector2(0.28515625f, 0.7265625f) };
    private Vector2[] uv6 = new Vector2[] { new Vector2(0.34375f, 0.8046875f), new Vector2(0.40625f, 0.8046875f), new Vector2(0.40625f, 0.7265625f), new Vector2(0.34375f, 0.7265625f) };
    private Vector2[] uv7 = new Vector2[] { new Vector2(0.40820312f, 0.8046875f), new Vector2(0.46484375f, 0.8046875f), new Vector2(0.46484375f, 0.7265625f), new Vector2(0.40820312f, 0.7265625f) };
    private Vector2[] uv8 = new Vector2[] { new Vector2(0.46679688f, 0.8046875f), new Vector2(0.52734375f, 0.8046875f), new Vector2(0.52734375f, 0.7265625f), new Vector2(0.46679688f, 0.7265625f) };
    private Vector2[] uv9 = new Vector2[] { new Vector2(0.52734375f, 0.8046875f), new Vector2(0.5859375f, 0.8046875f), new Vector2(0.5859375f, 0.7265625f), new Vector2(0.52734375f, 0.7265625f) };
    /// <summary>
    /// Fixed UV quads for the area-select atlas, in the same vertex order as BuildCustomPlane's
    /// vertices. InitUV appends them to uv_list in UI_NO order from ICON_CLEAR to UP_BG.
    /// </summary>
    private Vector2[] uv_icon_clear = new Vector2[] { new Vector2(0.80626225f, 0.73776907f), new Vector2(0.86692756f, 0.73776907f), new Vector2(0.86692756f, 0.6771037f), new Vector2(0.80626225f, 0.6771037f) };
    private Vector2[] uv_list_base_off = new Vector2[] { new Vector2(0f, 1f), new Vector2(0.47945204f, 1f), new Vector2(0.47945204f, 0.86105675f), new Vector2(0f, 0.86105675f) };
    private Vector2[] uv_list_base_on = new Vector2[] { new Vector2(0f, 0.8551859f), new Vector2(0.47945204f, 0.8551859f), new Vector2(0.47945204f, 0.7162427f), new Vector2(0f, 0.7162427f) };
    private Vector2[] uv_list_base_eve_off = new Vector2[] { new Vector2(0f, 0.7103718f), new Vector2(0.47945204f, 0.7103718f), new Vector2(0.47945204f, 0.5714286f), new Vector2(0f, 0.5714286f) };
    private Vector2[] uv_list_base_eve_on = new Vector2[] { new Vector2(0f, 0.5655577f), new Vector2(0.47945204f, 0.5655577f), new Vector2(0.47945204f, 0.4266145f), new Vector2(0f, 0.4266145f) };
    private Vector2[] uv_list_bg = new Vector2[] { new Vector2(0f, 0.24266145f), new Vector2(0.7299413f, 0.24266145f), new Vector2(0.7299413f, 0f), new Vector2(0f, 0f) };
    private Vector2[] mapname_base = new Vector2[] { new Vector2(0.4853229f, 1f), new Vector2(0.925636f, 1f), new Vector2(0.925636f, 0.9334638f), new Vector2(0.4853229f, 0.9334638f) };
    private Vector2[] dragon = new Vector2[] { new Vector2(0.4853229f, 0.9295499f), new Vector2(0.7162427f, 0.9295499f), new Vector2(0.7162427f, 0.74168295f), new Vector2(0.4853229f, 0.74168295f) };
    private Vector2[] dragon_eff = new Vector2[] { new Vector2(0.72015655f, 0.9295499f), new Vector2(0.9510763f, 0.9295499f), new Vector2(0.9510763f, 0.74168295f), new Vector2(0.72015655f, 0.74168295f) };
    private Vector2[] list_skip_l = new Vector2[] { new Vector2(0.4853229f, 0.73776907f), new Vector2(0.5851272f, 0.73776907f), new Vector2(0.5851272f, 0.6771037f), new Vector2(0.4853229f, 0.6771037f) };
    private Vector2[] list_skip_r = new Vector2[] { new Vector2(0.59099805f, 0.73776907f), new Vector2(0.69080234f, 0.73776907f), new Vector2(0.69080234f, 0.6771037f), new Vector2(0.59099805f, 0.6771037f) };
    private Vector2[] list_arrow_l = new Vector2[] { new Vector2(0.6966732f, 0.73776907f), new Vector2(0.7455969f, 0.73776907f), new Vector2(0.7455969f, 0.6731898f), new Vector2(0.6966732f, 0.6731898f) };
    private Vector2[] list_arrow_r = new Vector2[] { new Vector2(0.7514677f, 0.73776907f), new Vector2(0.8003914f, 0.73776907f), new Vector2(0.8003914f, 0.6731898f), new Vector2(0.7514677f, 0.6731898f) };
    private Vector2[] event_btn = new Vector2[] { new Vector2(0.4853229f, 0.667319f), new Vector2(0.62426615f, 0.667319f), new Vector2(0.62426615f, 0.5518591f), new Vector2(0.4853229f, 0.5518591f) };
    private Vector2[] textbase_l = new Vector2[] { new Vector2(0.63013697f, 0.667319f), new Vector2(0.64579254f, 0.667319f), new Vector2(0.64579254f, 0.6144814f), new Vector2(0.63013697f, 0.6144814f) };
    /// <summary>
    /// Both u values are equal, so the middle strip samples a single texel column and stretches it
    /// to whatever width BuildAreaNameBg gives it.
    /// </summary>
    private Vector2[] textbase_m = new Vector2[] { new Vector2(0.6497065f, 0.667319f), new Vector2(0.6497065f, 0.667319f), new Vector2(0.6497065f, 0.6144814f), new Vector2(0.6497065f, 0.6144814f) };
    private Vector2[] textbase_r = new Vector2[] { new Vector2(0.65362036f, 0.667319f), new Vector2(0.66927594f, 0.667319f), new Vector2(0.66927594f, 0.6144814f), new Vector2(0.65362036f, 0.6144814f) };
    private Vector2[] textbase_l_on = new Vector2[] { new Vector2(0.63013697f, 0.6086106f), new Vector2(0.64579254f, 0.6086106f), new Vector2(0.64579254f, 0.555773f), new Vector2(0.63013697f, 0.555773f) };
    private Vector2[] textbase_m_on = new Vector2[] { new Vector2(0.6497065f, 0.6086106f), new Vector2(0.6497065f, 0.6086106f), new Vector2(0.6497065f, 0.555773f), new Vector2(0.6497065f, 0.555773f) };
    private Vector2[] textbase_r_on = new Vector2[] { new Vector2(0.65362036f, 0.6086106f), new Vector2(0.66927594f, 0.6086106f), new Vector2(0.66927594f, 0.555773f), new Vector2(0.65362036f, 0.555773f) };
    private Vector2[] map_new = new Vector2[] { new Vector2(0.6731898f, 0.667319f), new Vector2(0.74363995f, 0.667319f), new Vector2(0.74363995f, 0.6262231f), new Vector2(0.6731898f, 0.6262231f) };
    private Vector2[] map_event = new Vector2[] { new Vector2(0.7475538f, 0.667319f), new Vector2(0.84931505f, 0.667319f), new Vector2(0.84931505f, 0.6262231f), new Vector2(0.7475538f, 0.6262231f) };
    private Vector2[] my_point = new Vector2[] { new Vector2(0.853229f, 0.667319f), new Vector2(0.9099804f, 0.667319f), new Vector2(0.9099804f, 0.60273975f), new Vector2(0.853229f, 0.60273975f) };
    private Vector2[] uv_up_bg = new Vector2[] { new Vector2(0f, 0.42074364f), new Vector2(0.7299413f, 0.42074364f), new Vector2(0.7299413f, 0.2485323f), new Vector2(0f, 0.2485323f) };

    // エリアセレクトUIテクスチャ上の矩形(左上原点).
    private Dictionary<UI_NO, Rect> uvDictionary = new Dictionary<UI_NO, Rect>()
    {
        { UI_NO.DAILY_MATCH_LABEL, new Rect(446, 134, 60, 23) },
        { UI_NO.DAILY_MATCH_BUTTON, new Rect(247, 232, 77, 62) },
        { UI_NO.DAILY_MATCH_MAP_ICON, new Rect(326, 232, 72, 62) },
        { UI_NO.BATTLE_LABEL, new Rect(344, 193, 58, 22) },
        { UI_NO.DAILY_QUEST_BUTTON, new Rect(400, 240, 77, 64) },
        { UI_NO.EMERGENCY_QUEST_BUTTON, new Rect(400, 304, 77, 64) },
    };

    /// <summary>
    /// World width and height of the stage map plane, recomputed by BuildBgMap. Most UI sizes and
    /// offsets are fractions of these.
    /// </summary>
    private float mapWAt3D = 80;
    private float mapHAt3D = 80;
    private float font_scale = 1;
    /// <summary>
    /// Atlas holding the digit glyphs, loaded in Awake from Resources. It is needed before InitUV
    /// reads its size.
    /// </summary>
    private Texture2D commonUiTexture;
    /// <summary>
    /// Raw reply kept by CheckResponse for InitDisp to parse.
    /// </summary>
    private string resJsonStr;
    /// <summary>
    /// Endpoints of the world-map plane's current tween leg.
    /// </summary>
    private Vector3 worldMapStartPos;
    private Vector3 worldMapEndPos;
    private Vector3 mapPos_Start;
    private Vector3 mapPos_End;
    /// <summary>
    /// current_mapinfo is the stage shown. next_mapinfo is the stage a transition is heading to,
    /// looked up in CommitSelectArea.
    /// </summary>
    private MapInfo current_mapinfo;
    private MapInfo next_mapinfo;
    /// <summary>
    /// Set by TouchLock. AnimationMap unlocks and closes the indicator only when this is still set.
    /// </summary>
    public static bool isTocuhLock = false;
    /// <summary>
    /// Position item 0 was last dragged to. A swipe tween starts from here on release.
    /// </summary>
    private Vector3 lastMovePos;
    private int next_stageId;
    private Vector3 StartPos = new Vector3(0, 0, 0);
    private Vector3 EndPos = new Vector3(0, 0, 0);
    private float StartTime;
    private GameObject goMapWorld;
    /// <summary>
    /// z of the map's far position (0.1). It is where the world-map plane starts and ends its
    /// transition.
    /// </summary>
    private float worldMap_near_z;
    private GameObject goMap;
    /// <summary>
    /// The map rests at pos_map_near. The far position is 0.1 farther from the camera and is the
    /// end of the leave tween.
    /// </summary>
    private Vector3 pos_map_far;
    private Vector3 pos_map_near;
    /// <summary>
    /// Vertical offset from the camera centre to the stage map's centre, added when placing the
    /// world map so stage points line up with the map's screen position.
    /// </summary>
    private float center_move_y;
    /// <summary>
    /// When set, the camera viewport is given full height and several font sizes and offsets use
    /// smaller values.
    /// </summary>
    private bool iphone5_flg;
    private GameObject goSmallMap;
    private GameObject goDailyMatchBtn;
    private GameObject goDailyQuestBtn;
    private GameObject goEmergencyQuestBtn;
    private GameObject goTitleName;
    private GameObject[] goTitleNameBg;
    private GameObject goTitleNameBgImg;
    private string event_url;
    private string dailyMatchUrl;
    private string dailyQuestUrl;
    private string emergencyQuestUrl;
    /// <summary>
    /// z given to area-name backgrounds. It puts them in front of the map at z 0 and behind the
    /// names.
    /// </summary>
    private float name_bg_zpos = -0.9f;

    public static AreaSelectBehaviour GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// Entry point from the scene. If a session is already playing it only records the scene.
    /// Otherwise it creates or reactivates the host object, releases everything left from the last
    /// visit, and starts at RequestWait so the API call begins 0.5 s later.
    /// </summary>
    static public void Begin( SceneAreaSelect _scene )
    {
        scene = _scene;

        if (Instance != null && Instance.isPlaying) {
            return;
        }

        lm = LayoutManager.GetInstance();
        // Input is locked here and unlocked by AnimationMap when the map has faded in, or by
        // ClearCahce on a cache reset.
        TouchLock();

        if (main == null) {
            main = new GameObject("AreaSelect");
            Instance = main.AddComponent(typeof(AreaSelectBehaviour)) as AreaSelectBehaviour;
        } else {
            main.SetActive(true);
        }

        // パーティ選択関係のゲームオブジェクト初期化(必ず最初に呼ぶ).
        Instance.ReleaseAllGameObj();
        // Counted down by ProcessWaitRequest before the request starts.
        Instance.waitSeconds = REQUEST_WAIT_SECONDS;

        mode = MODE.RequestWait;
        // Camera placement must come before building anything, because every size and position
        // formula reads the camera.
        Instance.InitCamera();
        Instance.isPlaying = true;
    }

    /// <summary>
    /// Stops the state machine, destroys built objects and deactivates the host. Textures cached in
    /// gTextures are kept for the next Begin, apart from those ReleaseAllGameObj drops.
    /// </summary>
    public static void End()
    {
        if (Instance != null && Instance.isPlaying) {
            mode = MODE.None;
            Instance.ReleaseAllGameObj();

            Instance.isPlaying = false;

            Resources.UnloadUnusedAssets();
        }
        if (main != null) {
            main.SetActive(false);
        }
    }

    private bool HasTexture(int texno)
    {
        return gTextures.ContainsKey(texno);
    }

    /// <summary>
    /// Dictionary.Add throws on a key that already exists. LoadAsset only starts loads for absent
    /// keys, so each key is added once.
    /// </summary>
    private void AddTexture(int texno, Texture tex)
    {
        gTextures.Add(texno, tex);
    }

    private void ReleaseTexture()
    {
        gTextures.Clear();
    }

    private void ReleaseTextureByNumber(int texno)
    {
        if (HasTexture(texno)) {
            gTextures.Remove(texno);
        }
    }

    /// <summary>
    /// Drops the two textures of stage mapNo, counting from 1. For mapNo 1 it removes keys 5 and 6;
    /// for 2 it removes 7 and 8. Values below 1 do nothing.
    /// </summary>
    private void ReleaseSmallMap(int mapNo)
    {
        if (mapNo < 1) {
            return;
        }

        int oneTex = (int)AreaSelectBehaviour.TEXNO.AREA_SELECT_UI + 1;
        int texNo = oneTex + (mapNo - 1) * 2;

        ReleaseTextureByNumber(texNo);
        ReleaseTextureByNumber(texNo+1);
    }

    /// <summary>
    /// Removes every pending loader from the ResourceManager's active list and forgets them. Their
    /// results are no longer collected.
    /// </summary>
    public void ReleaseAssetLoader()
    {
        if (assetLoaderList.Count > 0) {
            foreach (Torteza.Resource.AssetLoader.IAssetLoader al in assetLoaderList.Values) {
                ResourceManager.RemoveActiveAssetLoader(al, false);
            }
            assetLoaderList.Clear();
        }

    }

    /// <summary>
    /// Starts a load for every texture not yet in gTextures: the five shared images, then a large
    /// and a small map for each stage. It then moves to CheckAsset. mapInfoList must already be
    /// filled by parsing, because stage keys come from list positions.
    /// </summary>
    public void LoadAsset()
    {
        LayoutManager.GetInstance().OpenIndicator();

        // A reload request empties the cache, so every texture is fetched again below.
        if (GameVariables.isReloadAreaMap) {
            ReleaseTexture();
            GameVariables.isReloadAreaMap = false;
        }
        assetLoaderList.Clear();
        // 世界地図などのを読み込み
        for (int i = (int)TEXNO.MAP_BTN_RED; i <= (int)TEXNO.AREA_SELECT_UI; i++) {
            // まだテクスチャーにアタッチされていない時のみ読み込み.
            if (HasTexture(i) == false) {
                // The dictionary covers TEXNO 0 to 4, matching the loop bounds.
                string imgName = textureNameDictionary[i];
                assetLoaderList.Add(i, ResourceManager.LoadAssetCacheOrDownload(GetAreaSelectImagePath(imgName)));
            }
        }

        // マップ画像
        if (mapInfoList.Count > 0) {
            MapInfo mapInfo;
            int texoneno = (int)(TEXNO.AREA_SELECT_UI) + 1;
            for (int i = 0; i < mapInfoList.Count; i++) {
                mapInfo = (MapInfo)mapInfoList[i];
                // Stage i's large map goes to key 5 + 2i and its small map to 6 + 2i. For i = 2
                // these are 9 and 10.
                int texIdx = texoneno + i * 2;

                int lastIndex = mapInfo.ImgName.LastIndexOf("_");
                int localIndex = int.Parse(mapInfo.ImgName.Substring(lastIndex + 1));

                // まだテクスチャーにアタッチされていない時のみ読み込み.
                if( !HasTexture(texIdx) ) {
                    // Both stage images live beside the shared images. They are only loaded as a
                    // pair, keyed by the large map's presence.
                    string imgPath = GetAreaSelectImagePath("textures/areaselect/" + mapInfo.ImgName);
                    string imgpaths = GetAreaSelectImagePath("textures/areaselect/" + mapInfo.ImgNameS);

                    assetLoaderList.Add(texIdx, ResourceManager.LoadAssetCacheOrDownload(imgPath));
                    assetLoaderList.Add(texIdx+1, ResourceManager.LoadAssetCacheOrDownload(imgpaths));
                }
            }
        }

        // Sized to the number of pending loads. When nothing is pending the array is null, and
        // CheckCompleteTexture then reports completion at once.
        if (assetLoaderList.Count > 0) {
            completeTexture = new bool[assetLoaderList.Count];
        } else {
            completeTexture = null;
        }
        mode = MODE.CheckAsset;
    }

    /// <summary>
    /// With a regional mapType, rewrites the file part of the path into a two-digit region folder
    /// plus a prefixed name, but only when the last underscore-separated part of the file name is
    /// an integer or contains "world". With mapType 3, "textures/areaselect/map_world" becomes
    /// "textures/areaselect/03/03_map_world". "…/map_btn" is left unchanged because "btn" is
    /// neither. With mapType −1 every path is returned as given.
    /// </summary>
    private string GetAreaSelectImagePath(string path)
    {
        if (mapType >= 0 ) {
            // ファイル名部分を取得.
            string[] splitPath = path.Split(new char[]{'/'});
            string imgName = splitPath[splitPath.Length - 1];
            // メインIDを取得.
            string[] splitFileName = imgName.Split(new char[] { '_' });
            string lastStr = splitFileName[splitFileName.Length - 1];
            int imgID;
            if (lastStr.Contains("world") || int.TryParse(lastStr,out imgID)) {
                // 地域毎のパスとファイル名を付けて末尾に連結.
                string commonFileName = string.Format("{0:D2}/{1:D2}_{2}", mapType, mapType, imgName);
                string pathResult = string.Empty;
                for (int j = 0; j < splitPath.Length - 1; j++) {
                    pathResult += splitPath[j] + "/";
                }
                pathResult += commonFileName;

                path = pathResult;
            }
        }

        return path;
    }

    /// <summary>
    /// Polls the pending loads once per frame. Each finished load's AssetBundle main asset is
    /// stored under its key and its flag is set. When all flags are set the loaders are released,
    /// pixel sizes recorded, and the mode moves to CheckLoadTexture. The counter i must advance for
    /// every key so it stays aligned with completeTexture.
    /// </summary>
    public void CheckLoadAsset()
    {
        AssetBundle assetBundle = null;
        if (assetLoaderList.Count > 0) {
            int i = 0;
            foreach(int texKey in assetLoaderList.Keys){
                Torteza.Resource.AssetLoader.IAssetLoader assetLoader = assetLoaderList[texKey];
                // Any failed load abandons all of them and goes through ClearCahce. That clears
                // the disk cache, shows the data-update alert and parks the mode in RequestError.
                if (assetLoader.IsDone && assetLoader.IsError) {
                    ReleaseAssetLoader();
                    ClearCahce();
                    return;
                }
                if (assetLoader.IsDone && !assetLoader.IsError && !completeTexture[i]) {
                    assetBundle = assetLoader.GetAsset as AssetBundle;
                    // A finished load without a bundle returns early. The same loaders are checked
                    // again next frame.
                    if (assetBundle == null) {
                        return;
                    }
                    AddTexture( texKey, assetBundle.mainAsset as Texture);
                    completeTexture[i] = true;
                    // Unload(false) frees the bundle's own data but keeps the texture just stored
                    // in gTextures.
                    assetBundle.Unload(false);
                }
                i++;
            }
        }

        bool complete = CheckCompleteTexture();
        if (complete) {
            ReleaseAssetLoader();
            SetTexSize();
            mode = MODE.CheckLoadTexture;
        }
    }

    /// <summary>
    /// Pixel sizes of the shared images, indexed by TEXNO. The array is rebuilt each time all loads
    /// complete.
    /// </summary>
    public void SetTexSize()
    {
        int uiNoMax = System.Enum.GetValues(typeof(TEXNO)).Length;

        srcTexSize = new Vector2[(int)uiNoMax];
        // TextureFast用.
        srcTexSize[(int)TEXNO.MAP_BTN_RED] = new Vector2(46.0f, 46.0f);
        srcTexSize[(int)TEXNO.MAP_BTN_GRAY] = new Vector2(46.0f, 46.0f);
        srcTexSize[(int)TEXNO.MAP_BTN_CLEAR] = new Vector2(46.0f, 46.0f);
        srcTexSize[(int)TEXNO.MAP_WORLD] = new Vector2(1024.0f, 1024.0f);
        srcTexSize[(int)TEXNO.AREA_SELECT_UI] = new Vector2 (AREA_SELECT_UI_TEXTURE_WIDTH, AREA_SELECT_UI_TEXTURE_HEIGHT);
    }

    /// <summary>
    /// Reports true when no loads were needed (null array) or every flag is set. A single unset
    /// flag keeps loading going.
    /// </summary>
    public bool CheckCompleteTexture()
    {
        if (completeTexture == null) {
            return true;
        }

        for (int i = 0; i < completeTexture.Length; i++) {
            if (completeTexture[i] == false) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Deactivates the host object.
    /// </summary>
    private void Hide()
    {
        if (main != null) {
            if (main != null) {
                main.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Builds buttons, name labels and figures for the areas on the current stage only. Areas of
    /// other stages keep null slots. The per-area arrays are allocated once per stage, sized to all
    /// areas, because ReleaseMapBtn nulls them. It needs current_mapinfo, the loaded textures and
    /// mat_bg from BuildMaterial.
    /// </summary>
    private void BuildObjectesOnMap()
    {
        if (mapLocaionInfoList != null && mapLocaionInfoList.Count > 0) {
            // 1.マップボタン.
            if (aryGoMapBtn == null) {
                aryGoMapBtn = new GameObject[mapLocaionInfoList.Count];
            }
            // エリア名.
            if (goTextes == null) {
                goTextes = new GameObject[mapLocaionInfoList.Count];
            }
            if (goTextesBg == null) {
                goTextesBg = new GameObject[mapLocaionInfoList.Count];
            }
            if (goTextesBgL == null) {
                goTextesBgL = new GameObject[mapLocaionInfoList.Count];
            }
            if (goTextesBgR == null) {
                goTextesBgR = new GameObject[mapLocaionInfoList.Count];
            }
            // エリア名とマップボタン.
            MapLocationInfo mli;
            for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
                mli = (MapLocationInfo)mapLocaionInfoList[i];
                // Every parsed area lives in one list, and this filter picks those drawn on the
                // stage now shown.
                if (current_mapinfo.StageId == mli.StageId) {
                    // マップボタン.
                    aryGoMapBtn[i] = BuildMapBtnLoc3D(mli, aryGoMapBtn[i]);
                    mli.goMapBtn = aryGoMapBtn[i];
                    // ステージ名表示.
                    goTextes[i] = BuildAreaNameText(mli, goTextes[i]);
                    goTextesBg[i] = BuildAreaNameBg(mli, goTextes[i], goTextesBg[i]);
                    goTextesBgL[i] = BuildAreaNameBgL(goTextesBg[i]);
                    goTextesBgR[i] = BuildAreaNameBgR(goTextesBg[i]);
                    mli.goText = goTextes[i];
                    mli.goTextBg = goTextesBg[i];
                    mli.goTextBgL = goTextesBgL[i];
                    mli.goTextBgR = goTextesBgR[i];
                    // ドラゴン表示.
                    BuildDragon(mli);
                    // デイリーマッチ表示.
                    BuildDailyMatchIconInMap(mli);
                }
            }
        }
        // After a stage swap, the name background of the committed item is rebuilt unlit, so its
        // lit UVs and material are reapplied here.
        if (commit_mli != null) {
            commit_mli.goTextBg.renderer.material = mat_bg_on;
            commit_mli.goTextBgL.renderer.material = mat_bg_on;
            commit_mli.goTextBgR.renderer.material = mat_bg_on;
            ResetUv(commit_mli.goTextBg, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_M_ON]);
            ResetUv(commit_mli.goTextBgL, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_L_ON]);
            ResetUv(commit_mli.goTextBgR, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_R_ON]);
        }
    }

    /// <summary>
    /// Creates the two materials shared by all area-name background strips, one lit and one unlit,
    /// both on the UI atlas. They are built once and reused, so per-strip differences are made
    /// through mesh UVs.
    /// </summary>
    public void BuildMaterial()
    {
        if (mat_bg_on == null) {
            mat_bg_on = new Material(Shader.Find(SHADER_MAP_ALPHA));
            mat_bg_on.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        }
        if (mat_bg == null) {
            mat_bg = new Material(Shader.Find(SHADER_MAP_ALPHA_CUTOUT));
            mat_bg.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        }
    }

    /// <summary>
    /// Clears the texture reference before destroying each shared material so the atlas is not held
    /// through it.
    /// </summary>
    public void ReleaseMaterial()
    {
        if (mat_bg_on != null) {
            mat_bg_on.mainTexture = null;
            UnityEngine.Object.Destroy(mat_bg_on);
            mat_bg_on = null;
        }
        if (mat_bg != null) {
            mat_bg.mainTexture = null;
            UnityEngine.Object.Destroy(mat_bg);
            mat_bg = null;
        }
    }

    /// <summary>
    /// マップ上のボタンを消去する.
    /// </summary>
    private void ReleaseMapBtn()
    {
        // Destroys the objects built on the map for the current stage but leaves the references in
        // each area record. Destroyed objects compare equal to null in Unity, so later null checks
        // skip them. List items, the map planes and the title stay.
        MapLocationInfo mli;
        for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
            mli = (MapLocationInfo)mapLocaionInfoList[i];
            if (mli.goMapBtn != null) {
                UnityEngine.Object.Destroy(mli.goMapBtn);
            }
            if (mli.goText != null) {
                UnityEngine.Object.Destroy(mli.goText);
            }
            if (mli.goTextBg != null) {
                UnityEngine.Object.Destroy(mli.goTextBg);
            }
            if (mli.goTextBgL != null) {
                UnityEngine.Object.Destroy(mli.goTextBgL);
            }
            if (mli.goTextBgR != null) {
                UnityEngine.Object.Destroy(mli.goTextBgR);
            }
        }
        if (goNew != null) {
            UnityEngine.Object.Destroy(goNew);
        }
        goNew = null;
        if (goEvent != null) {
            UnityEngine.Object.Destroy(goEvent);
        }
        DestroyGameObject(ref goBattleLabel);
        if (goDragon != null) {
            UnityEngine.Object.Destroy(goDragon);
        }
        if (goDragonEff != null) {
            UnityEngine.Object.Destroy(goDragonEff);
        }
        if (goMyPoint != null) {
            UnityEngine.Object.Destroy(goMyPoint);
        }

        // Nulling the arrays makes BuildObjectesOnMap allocate fresh ones for the next stage.
        if (aryGoMapBtn != null) {
            aryGoMapBtn = null;
        }
        if (goTextes != null) {
            goTextes = null;
        }
        if (goTextesBg != null) {
            goTextesBg = null;
        }
        if (goTextesBgL != null) {
            goTextesBgL = null;
        }
        if (goTextesBgR != null) {
            goTextesBgR = null;
        }
        DestroyGameObject(ref goDailyMatchIconInMap);
    }

    /// <summary>
    /// Hides the map-attached objects during transitions. ShowObjectOnMap turns the same set back
    /// on when AnimationMap finishes.
    /// </summary>
    private void HideObjectOnMap()
    {
        MapLocationInfo mli;
        for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
            mli = (MapLocationInfo)mapLocaionInfoList[i];
            if (mli.goMapBtn != null) {
                mli.goMapBtn.SetActive(false);
            }
            if (mli.goText != null) {
                mli.goText.SetActive(false);
            }
            if (mli.goTextBg != null) {
                mli.goTextBg.SetActive(false);
            }
            if (mli.goTextBgL != null) {
                mli.goTextBgL.SetActive(false);
            }
            if (mli.goTextBgR != null) {
                mli.goTextBgR.SetActive(false);
            }
        }
        if (goNew != null) {
            goNew.SetActive(false);
        }
        if (goEvent != null) {
            goEvent.SetActive(false);
        }
        if (goBattleLabel != null) {
            goBattleLabel.SetActive(false);
        }
        if (goDragon != null) {
            goDragon.SetActive(false);
        }
        if (goDragonEff != null) {
            goDragonEff.SetActive(false);
        }
        if (goMyPoint != null) {
            goMyPoint.SetActive(false);
        }
        if (goDailyMatchIconInMap != null) {
            goDailyMatchIconInMap.SetActive(false);
        }
    }
    private void ShowObjectOnMap()
    {
        MapLocationInfo mli;
        for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
            mli = (MapLocationInfo)mapLocaionInfoList[i];
            if (mli.goMapBtn != null) {
                mli.goMapBtn.SetActive(true);
            }
            if (mli.goText != null) {
                mli.goText.SetActive(true);
            }
            if (mli.goTextBg != null) {
                mli.goTextBg.SetActive(true);
            }
            if (mli.goTextBgL != null) {
                mli.goTextBgL.SetActive(true);
            }
            if (mli.goTextBgR != null) {
                mli.goTextBgR.SetActive(true);
            }
        }
        if (goNew != null) {
            goNew.SetActive(true);
        }
        if (goEvent != null) {
            goEvent.SetActive(true);
        }
        if (goBattleLabel != null) {
            goBattleLabel.SetActive(true);
        }
        if (goDragon != null) {
            goDragon.SetActive(true);
        }
        if (goDragonEff != null) {
            goDragonEff.SetActive(true);
        }
        if (goMyPoint != null) {
            goMyPoint.SetActive(true);
        }
        if (goDailyMatchIconInMap != null) {
            goDailyMatchIconInMap.SetActive(true);
        }
    }

    /// <summary>
    /// Returns the screen to empty: every built object is destroyed and its reference cleared, the
    /// parsed lists are emptied, and materials, loaders and the world-map texture are released.
    /// Begin calls it before anything else so the next parse appends to empty lists.
    /// </summary>
    private void ReleaseAllGameObj()
    {
        // Stops any running SetScaleAreaSelect coroutine before the objects it scales are
        // destroyed.
        StopAllCoroutines();
        // 1.マップボタン.
        MapLocationInfo mli;
        for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
            mli = (MapLocationInfo)mapLocaionInfoList[i];
            if (mli.goMapBtn != null) {
                UnityEngine.Object.Destroy(mli.goMapBtn);
                mli.goMapBtn = null;
            }
            if (mli.goText != null) {
                UnityEngine.Object.Destroy(mli.goText);
                mli.goText = null;
            }
            if (mli.goTextBg != null) {
                UnityEngine.Object.Destroy(mli.goTextBg);
                mli.goTextBg = null;
            }
            if (mli.goTextBgL != null) {
                UnityEngine.Object.Destroy(mli.goTextBgL);
                mli.goTextBgL = null;
            }
            if (mli.goTextBgR != null) {
                UnityEngine.Object.Destroy(mli.goTextBgR);
                mli.goTextBgR = null;
            }
            if (mli.goSelectBtn != null) {
                UnityEngine.Object.Destroy(mli.goSelectBtn);
                mli.goSelectBtn = null;
            }
            if (mli.goSelectBtnText != null) {
                UnityEngine.Object.Destroy(mli.goSelectBtnText);
                mli.goSelectBtnText = null;
            }
			if (mli.goAreaSelectNo != null) {
				if (mli.goAreaSelectNo[0] != null) {
					UnityEngine.Object.Destroy(mli.goAreaSelectNo[0]);
				}
				if (mli.goAreaSelectNo[1] != null) {
					UnityEngine.Object.Destroy(mli.goAreaSelectNo[1]);
				}
				mli.goAreaSelectNo = null;
			}
            if (mli.goSelectIcon != null) {
                UnityEngine.Object.Destroy(mli.goSelectIcon);
                mli.goSelectIcon = null;
            }
            DestroyGameObject(ref mli.goBattleLael);
        }
        if (goNew != null) {
            UnityEngine.Object.Destroy(goNew);
            goNew = null;
        }
        if (goEvent != null) {
            UnityEngine.Object.Destroy(goEvent);
            goEvent = null;
        }
        DestroyGameObject(ref goBattleLabel);
        if (goDragon != null) {
            UnityEngine.Object.Destroy(goDragon);
            goDragon = null;
        }
        if (goDragonEff != null) {
            UnityEngine.Object.Destroy(goDragonEff);
            goDragonEff = null;
        }
        if (goMyPoint != null) {
            UnityEngine.Object.Destroy(goMyPoint);
            goMyPoint = null;
        }
        if (goMap != null) {
            UnityEngine.Object.Destroy(goMap);
            goMap = null;
        }
        if (goSmallMap != null) {
            UnityEngine.Object.Destroy(goSmallMap);
            goSmallMap = null;
        }
        if (goMapWorld != null) {
            UnityEngine.Object.Destroy(goMapWorld);
            goMapWorld = null;
        }
        DestroyGameObject(ref goDailyMatchIconInMap);
        ReleaseTitle();
        if (goTitleNameBgImg != null) {
            UnityEngine.Object.Destroy(goTitleNameBgImg);
            goTitleNameBgImg = null;
        }
        if (goAreaSelectSkipL != null) {
            UnityEngine.Object.Destroy(goAreaSelectSkipL);
            goAreaSelectSkipL = null;
        }
        if (goAreaSelectSkipR != null) {
            UnityEngine.Object.Destroy(goAreaSelectSkipR);
            goAreaSelectSkipR = null;
        }
        if (goAreaSelectBg != null) {
            UnityEngine.Object.Destroy(goAreaSelectBg);
            goAreaSelectBg = null;
        }
        if (goBgUp != null) {
            UnityEngine.Object.Destroy(goBgUp);
            goBgUp = null;
        }
        if (goAreaSelectArrowL != null) {
            UnityEngine.Object.Destroy(goAreaSelectArrowL);
            goAreaSelectArrowL = null;
        }
        if (goAreaSelectArrowR != null) {
            UnityEngine.Object.Destroy(goAreaSelectArrowR);
            goAreaSelectArrowR = null;
        }
        DestroyGameObject(ref goEventBtn);
        DestroyGameObject(ref goDailyMatchBtn);
	    DestroyGameObject(ref goDailyQuestBtn);
	    DestroyGameObject(ref goEmergencyQuestBtn);
        if (aryGoMapBtn != null) {
            aryGoMapBtn = null;
        }
        if (goTextes != null) {
            goTextes = null;
        }
        if (goTextesBg != null) {
            goTextesBg = null;
        }
        if (goTextesBgL != null) {
            goTextesBgL = null;
        }
        if (goTextesBgR != null) {
            goTextesBgR = null;
        }
        if (aryGoAreaSelect != null) {
            aryGoAreaSelect = null;
        }
        if (aryGoAreaName != null) {
            aryGoAreaName = null;
        }
        if (aryGoAreaSelectIcon != null) {
            aryGoAreaSelectIcon = null;
        }
        if (aryGoAreaSelectNo != null) {
            aryGoAreaSelectNo = null;
        }

        // The parser only appends, so these lists must be emptied before the next reply is read.
        if (mapInfoList != null) {
            mapInfoList.Clear();
        }

        if (mapLocaionInfoList != null) {
            mapLocaionInfoList.Clear();
        }

        if (areaSelectList != null) {
            areaSelectList.Clear();
        }

        ReleaseMaterial();
        ReleaseAssetLoader();
        ReleaseSmallMap((int)TEXNO.AREA_SELECT_UI);
        ReleaseTextureByNumber((int)TEXNO.MAP_WORLD);
        // Clearing the commit and the shortcut URLs means a reply without those keys leaves them
        // empty, not stale.
        commit_mli = null;
        event_url = null;
        dailyMatchUrl = null;
	    dailyQuestUrl = null;
	    emergencyQuestUrl = null;
    }

    /// <summary>
    /// Takes the field by reference so the caller's field is set to null after destruction.
    /// </summary>
    private void DestroyGameObject(ref GameObject obj)
    {
        if (obj != null) {
            UnityEngine.Object.Destroy(obj);
            obj = null;
        }
    }

    /// <summary>
    /// Builds the lower panel in a fixed order: background strips, arrows and skip buttons first,
    /// then one list item per selectable area with its name text. Skip placement reads the lower
    /// background, so that must exist first. The item loop leaves unitMoveVal at the item spacing,
    /// which CompleteLoadAllTexture relies on.
    /// </summary>
    private void BuildAreaSelectList()
    {
        BuildBgUp();
        BuildAreaBg();
        BuildAreaArrow();
        BuildAreaSkip();

        if (areaSelectList != null && areaSelectList.Count > 0) {
			if (aryGoAreaSelect == null) {
	            aryGoAreaSelect = new GameObject[areaSelectList.Count];
			}
			if (aryGoAreaName == null) {
	            aryGoAreaName = new GameObject[areaSelectList.Count];
			}
			if (aryGoAreaSelectIcon == null) {
	            aryGoAreaSelectIcon = new GameObject[areaSelectList.Count];
			}
			if (aryGoAreaSelectNo == null) {
	            aryGoAreaSelectNo = new GameObject[areaSelectList.Count, 2];
			}
            // Reallocated each build, and filled by BuildAreaSelect with the item-0 x that centres
            // each item.
            aryAreaSelectPosX = new float[areaSelectList.Count];
            MapLocationInfo mli;
            for (int i = 0, len = areaSelectList.Count; i < len; i++) {
                mli = (MapLocationInfo)areaSelectList[i];
                // Item i starts i spacings to the right of the map centre. Each name text is
                // placed 1 unit nearer the camera than its item.
                aryGoAreaSelect[i] = BuildAreaSelect(i, mli, aryGoAreaSelect[i]);
                aryGoAreaName[i] = Build3DText("Select Name", mli.Name);
                aryGoAreaName[i].transform.position = new Vector3(aryGoAreaSelect[i].transform.position.x, aryGoAreaSelect[i].transform.position.y, aryGoAreaSelect[i].transform.position.z - 1);
                aryGoAreaName[i].transform.localScale = new Vector3(font_scale, font_scale, 1);
                // List objects are children of the camera, not the map, so the map's transitions
                // do not move them.
                aryGoAreaName[i].transform.parent = GameMainCamera.transform;
                mli.goSelectBtn = aryGoAreaSelect[i];
                mli.goSelectBtnText = aryGoAreaName[i];
            }
        }
    }

    /// <summary>
    /// 遷移先リスト背景描画（リストをタップして遷移する構造だが、パーツとして貼り合わせ残り上半分）
    /// </summary>
    private void BuildBgUp()
    {
        // Builds a strip as wide as the view that sits above the map. Its width is the full
        // visible width at depth 99 (camera at z −100, plane at z −1). Its height is the atlas
        // strip's share of 512 times the visible height. At FOV 60 on 640×960 that is 76.2 units
        // wide and 89/512 × 114.3 ≈ 19.9 high.
        if (goBgUp == null) {
            float viewangle = GameMainCamera.fieldOfView / 2;
            float dist = Mathf.Abs(GameMainCamera.transform.position.z) - 1;
            float ratio_x = Screen.width * GameMainCamera.rect.width;
            float ratio_y = Screen.height * GameMainCamera.rect.height;
            float scrrat_mapx = ratio_x / ratio_y;

            float deg_viewangle = Mathf.Deg2Rad * viewangle;
            float tan_angle = Mathf.Tan(deg_viewangle);
            float len_dist_y = tan_angle * dist;
            float len_dist_x = len_dist_y * 2.0f;

            float mod_len_dist_x = len_dist_x * scrrat_mapx;
            float mod_len_dist_y = tan_angle * dist;

            float hosei_rate_x = mod_len_dist_x;
            goBgUp = BuildCustomPlane("UpBg", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.UP_BG]);
            goBgUp.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
            float hosei_rate_y = UiTexSize[(int)UI_NO.UP_BG].y / AREA_SELECT_UI_TEXTURE_HEIGHT;

            // The variable named mod_len_dist_y is the half-height, so doubling it gives the full
            // visible height.
            Vector3 large_scale_dist = new Vector3(hosei_rate_x, hosei_rate_y * (mod_len_dist_y * 2.0f), 1);
            goBgUp.transform.localScale = large_scale_dist;

            Bounds bgUpBounds = goBgUp.renderer.bounds;
            // Placed above the map's top edge by 0.8 of its own half-height, at z −2 in front of
            // the map.
            Vector3 moveBgPos = new Vector3(goMap.transform.position.x, goMap.transform.position.y + (mapHAt3D * 0.5f) + (bgUpBounds.extents.y * 0.8f), -2);
            goBgUp.transform.position = moveBgPos;
            goBgUp.transform.parent = GameMainCamera.transform;
        }
    }

    /// <summary>
    /// 遷移先リスト背景描画（リストをタップして遷移する構造だが、パーツとして貼り合わせ残り下半分+α）
    /// </summary>
    private void BuildAreaBg()
    {
        // Same sizing as BuildBgUp for the lower strip. LIST_BG's 125-pixel height gives about
        // 27.9 units on 640×960, and it is placed below the map's bottom edge. BuildAreaSkip reads
        // its position, so it must be built first.
        if (goAreaSelectBg == null) {
            float viewangle = GameMainCamera.fieldOfView / 2;
            float dist = Mathf.Abs(GameMainCamera.transform.position.z) - 1;
            float ratio_x = Screen.width * GameMainCamera.rect.width;
            float ratio_y = Screen.height * GameMainCamera.rect.height;
            float scrrat_mapx = ratio_x / ratio_y;

            float deg_viewangle = Mathf.Deg2Rad * viewangle;
            float tan_angle = Mathf.Tan(deg_viewangle);
            float len_dist_y = tan_angle * dist;
            float len_dist_x = len_dist_y * 2.0f;

            float mod_len_dist_x = len_dist_x * scrrat_mapx;
            float mod_len_dist_y = tan_angle * dist;

            float hosei_rate_x = mod_len_dist_x;
            goAreaSelectBg = BuildCustomPlane("Area Select Bg", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.LIST_BG]);
            goAreaSelectBg.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
            float hosei_rate_y = UiTexSize[(int)UI_NO.LIST_BG].y / AREA_SELECT_UI_TEXTURE_HEIGHT;

            Vector3 large_scale_dist = new Vector3(hosei_rate_x, hosei_rate_y * (mod_len_dist_y * 2.0f), 1);
            goAreaSelectBg.transform.localScale = large_scale_dist;

            Bounds bgBounds = goAreaSelectBg.renderer.bounds;
            Vector3 moveBgPos = new Vector3(goMap.transform.position.x, goMap.transform.position.y - (mapHAt3D * 0.5f) - (bgBounds.extents.y * 0.8f), -2);
            goAreaSelectBg.transform.position = moveBgPos;
            goAreaSelectBg.transform.parent = GameMainCamera.transform;
        }
    }

    /// <summary>
    /// 遷移先リストの左右移動矢印
    /// </summary>
    private void BuildAreaArrow()
    {
        // unitMoveVal is set here and again in BuildAreaSkip, and it is overwritten by each
        // BuildAreaSelect call.
        unitMoveVal = mapWAt3D * 0.5f;

        Vector3 large_scale_dist = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.LIST_ARROW_L].x, UiTexSize[(int)UI_NO.LIST_ARROW_L].y);

        goAreaSelectArrowL = BuildCustomPlane("Area Select Arrow", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.LIST_ARROW_L]);
        goAreaSelectArrowL.transform.localScale = large_scale_dist;
        // Arrows sit 0.24 map heights either side of the centre just under the map, at z −12 so
        // they draw over the list items at −8. The local positions saved after parenting are the
        // rest points AnimationSelectArrow sways from.
        goAreaSelectArrowL.transform.position = new Vector3(goMap.transform.position.x - (mapHAt3D * 0.24f),
                                                            goMap.transform.position.y - (mapHAt3D * 0.5f) - (goAreaSelectArrowL.transform.localScale.y * 0.25f),
                                                            -12);
        goAreaSelectArrowL.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goAreaSelectArrowL.transform.parent = GameMainCamera.transform;
        // アニメーション用に親座標保存.
        posAreaSelectArrowL = goAreaSelectArrowL.transform.localPosition;

        goAreaSelectArrowR = BuildCustomPlane("Area Select Arrow", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.LIST_ARROW_R]);
        goAreaSelectArrowR.transform.localScale = large_scale_dist;
        goAreaSelectArrowR.transform.position = new Vector3(goMap.transform.position.x + (mapHAt3D * 0.24f),
                                                            goMap.transform.position.y - (mapHAt3D * 0.5f) - (goAreaSelectArrowR.transform.localScale.y * 0.25f),
                                                            -12);
        goAreaSelectArrowR.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goAreaSelectArrowR.transform.parent = GameMainCamera.transform;
        // アニメーション用に親座標保存.
        posAreaSelectArrowR = goAreaSelectArrowR.transform.localPosition;
    }

    /// <summary>
    /// 遷移先リストのスキップボタン
    /// </summary>
    private void BuildAreaSkip()
    {
        // Skip buttons are placed at depth 91.9 and then reprojected to depth 85, keeping the same
        // screen spot but drawing over other panel parts.
        unitMoveVal = mapWAt3D * 0.5f;

        Vector3 large_scale_dist = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.LIST_SKIP_L].x, UiTexSize[(int)UI_NO.LIST_SKIP_L].y);
        float skipPosZ = -8.1f;
        float skipPosY = 0;

        goAreaSelectSkipL = BuildCustomPlane("Area Select Skip Left", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.LIST_SKIP_L]);
        goAreaSelectSkipL.transform.localScale = large_scale_dist;
        Bounds boundsBg = goAreaSelectSkipL.renderer.bounds;
        // The vertical offset above the lower background differs with iphone5_flg: 2.3 or 1.3 of
        // the button's half-height.
        if (iphone5_flg) {
            skipPosY = goAreaSelectBg.transform.position.y + boundsBg.extents.y * 2.3f;
        } else {
            skipPosY = goAreaSelectBg.transform.position.y + boundsBg.extents.y * 1.3f;
        }
        Vector3 initPos = new Vector3(goMap.transform.position.x - (mapHAt3D * 0.35f), skipPosY, skipPosZ);
        // GetLocationRateDist turns the position into a viewport fraction at its own depth.
        // GetLocationDist puts the same fraction at 85 units from the camera, which is z −15.
        Vector2 pos_rate = GetLocationRateDist(initPos);
        Vector3 pos = GetLocationDist(pos_rate.x, pos_rate.y, 85);
        goAreaSelectSkipL.transform.position = pos;
        goAreaSelectSkipL.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goAreaSelectSkipL.transform.parent = GameMainCamera.transform;

        goAreaSelectSkipR = BuildCustomPlane("Area Select Skip Right", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.LIST_SKIP_R]);
        goAreaSelectSkipR.transform.localScale = large_scale_dist;
        Vector3 rightPos = new Vector3(goMap.transform.position.x + (mapHAt3D * 0.35f), skipPosY, skipPosZ);
        pos_rate = GetLocationRateDist(rightPos);
        Vector3 pos2 = GetLocationDist(pos_rate.x, pos_rate.y, 85);
        goAreaSelectSkipR.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goAreaSelectSkipR.transform.position = pos2;
        goAreaSelectSkipR.transform.parent = GameMainCamera.transform;
    }

    /// <summary>
    /// 3Dテキスト生成.
    /// </summary>
    /// <param name="name">生成するGameObject名</param>
    /// <param name="msg">生成したテキストに表示するテキスト</param>
    private GameObject Build3DText(string name, string msg)
    {
        // Instantiates the shared TextMesh prefab with the text anchored at its top centre. The
        // font size is 18 with iphone5_flg and 20 without. Every call creates a new object that
        // the caller must destroy.
        GameObject namePrefab = Resources.Load("prefabs/text/Arial3dText") as GameObject;
        GameObject gomsg = Instantiate(namePrefab) as GameObject;
        gomsg.name = name;
        TextMesh tm = gomsg.GetComponent<TextMesh>();
        tm.text = msg;
        tm.anchor = TextAnchor.UpperCenter;
        //3Dテキスト生成の際には、その他よりフォントを調整.
        if (iphone5_flg) {
            tm.fontSize = 18;
        } else {
            tm.fontSize = 20;
        }

        return gomsg;
    }

    /// <summary>
    /// Creates list item no once (an existing object is returned as it is). The item is sized to
    /// 76% of the list-base artwork and placed no spacings right of the map centre, just below the
    /// map. Its UV and decorations depend on the quest type. It also records in aryAreaSelectPosX
    /// the item-0 x that centres it: with spacing 38.6, item 2 gives 20 − 77.2 = −57.2.
    /// </summary>
    private GameObject BuildAreaSelect(int no, MapLocationInfo mli, GameObject goAreaSelect)
    {
        GameObject goret = null;
        // Item spacing is 47% of the map width, about 38.6 units for an 82.1-unit map.
        unitMoveVal = mapWAt3D * unitMapWRate;

        if (goAreaSelect == null) {
            goret = BuildCustomPlane("Area Select", SHADER_MAP_ALPHA_CUTOUT);
            float posz = -8f;
            AreaSelect_BaseScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.LIST_BASE_OFF].x * 0.76f, UiTexSize[(int)UI_NO.LIST_BASE_OFF].y * 0.76f);
            goret.transform.localScale = AreaSelect_BaseScale;
            Vector3 posBtn = new Vector3(goMap.transform.position.x + (mapWAt3D * unitMapWRate) * no,
                                         goMap.transform.position.y - (mapHAt3D * 0.5f) - (goret.transform.localScale.y * 0.3f),
                                         posz);
            aryAreaSelectPosX[no] = -(mapWAt3D * unitMapWRate * no) + CAMERA_POS_X;
            goret.transform.position = posBtn;
            goret.transform.parent = GameMainCamera.transform;

            // Ordinary quests get the area number, daily-match quests a BATTLE label, and event
            // quests only the event base. The unlit UVs here are swapped for lit ones by
            // CommitSelectArea.
            switch (mli.QuestType) {
            case (int)eQUEST_TYPE.ORDINARY_QUEST: {
                    goret.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
                    ResetUv(goret, (Vector2[])uv_list[(int)UI_NO.LIST_BASE_OFF]);
                    // エリア番号.
                    BuildAreaSelectNo(no, mli, goret);

                    break;
                }
            case (int)eQUEST_TYPE.EVENT_QUEST: {
                    goret.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
                    ResetUv(goret, (Vector2[])uv_list[(int)UI_NO.LIST_BASE_EVE_OFF]);
                    break;
                }
            case (int)eQUEST_TYPE.DAILY_MATCH_QUEST: {
                    goret.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
                    ResetUv(goret, (Vector2[])uv_list[(int)UI_NO.LIST_BASE_OFF]);

                    //BATTLEラベルを追加.
                    BuildAreaBattleLabel(mli, goret);
                    break;
                }
            default: {
                    break;
                }
            }

            // エリア選択アイコン.
            buildAreaSelectIcon(no, mli, goret);
        }

        return goret;
    }

    /// <summary>
    /// Adds a NEW icon and a clear icon at the item's top-right, each parented to the item so they
    /// follow it while scrolling. When both apply, the clear icon replaces the stored reference and
    /// the NEW icon stays as an unreferenced child, destroyed with the item.
    /// </summary>
    private void buildAreaSelectIcon(int no, MapLocationInfo mli, GameObject goAreaSelect)
    {
        if (mli.StatusNew == true) {
            aryGoAreaSelectIcon[no] = BuildCustomPlane("Area Select Icon New", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.MAP_NEW]);
            mli.goSelectIcon = aryGoAreaSelectIcon[no];
            aryGoAreaSelectIcon[no].transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.MAP_NEW].x * 0.8f, UiTexSize[(int)UI_NO.MAP_NEW].y * 0.8f);
            aryGoAreaSelectIcon[no].renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
            Bounds boundsBtn = goAreaSelect.renderer.bounds;
            Bounds boundsIcon = aryGoAreaSelectIcon[no].renderer.bounds;
            aryGoAreaSelectIcon[no].transform.parent = goAreaSelect.transform;
            aryGoAreaSelectIcon[no].transform.position = new Vector3(goAreaSelect.transform.position.x + boundsBtn.extents.x - boundsIcon.extents.x * 1.2f,
                                                           goAreaSelect.transform.position.y + boundsBtn.extents.y - boundsIcon.extents.y,
                                                           goAreaSelect.transform.position.z - 1);
        }

        if (mli.BtnType == (int)BTN_TYPE.CLEAR) {
            aryGoAreaSelectIcon[no] = BuildCustomPlane("Area Select Icon Clear", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.ICON_CLEAR]);
            mli.goSelectIcon = aryGoAreaSelectIcon[no];
            aryGoAreaSelectIcon[no].transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.ICON_CLEAR].x * 0.8f, UiTexSize[(int)UI_NO.ICON_CLEAR].y * 0.8f);
            aryGoAreaSelectIcon[no].renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
            Bounds boundsBtn = goAreaSelect.renderer.bounds;
            Bounds boundsIcon = aryGoAreaSelectIcon[no].renderer.bounds;
            aryGoAreaSelectIcon[no].transform.position = new Vector3(goAreaSelect.transform.position.x + boundsBtn.extents.x - boundsIcon.extents.x * 2,
                                                           goAreaSelect.transform.position.y + boundsBtn.extents.y - boundsIcon.extents.y * 1.3f,
                                                           goAreaSelect.transform.position.z - 1);
            aryGoAreaSelectIcon[no].transform.parent = goAreaSelect.transform;
        }
    }

    /// <summary>
    /// Fills uv_list in UI_NO order: ten digit quads computed from pixel rectangles, then the fixed
    /// atlas quads, then the Rect-based entries. It also records element pixel sizes. Runs once
    /// from Awake, so uv_list is built once per component.
    /// </summary>
    private void InitUV()
    {
        // 数字.
        int uvNumberTop = commonUiTexture.height - (int)uvNumberY;
        // Texture v runs bottom-up, so pixel rows measured from the top are flipped: row 100
        // becomes v = (H − 100)/H.
        int uvNumberBottom = commonUiTexture.height - (int)(uvNumberY + uvNumberH);
        float top = (float)uvNumberTop / (float)commonUiTexture.height;
        float bottom = (float)uvNumberBottom / (float)commonUiTexture.height;
        for (int i = 0; i < uvNumbersXW.Length; i++) {
            float left = uvNumbersXW[i][0] / (float)commonUiTexture.width;
            float right = (uvNumbersXW[i][0] + uvNumbersXW[i][1]) / (float)commonUiTexture.width;

            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(left, top);
            uv[1] = new Vector2(right, top);
            uv[2] = new Vector2(right, bottom);
            uv[3] = new Vector2(left, bottom);
            // Digit quads take uv_list indices 0 to 9, so a digit's value is its own index, as
            // BuildAreaSelectNo uses.
            uv_list.Add(uv);
        }
        // Appending from here gives ICON_CLEAR index 10 and UP_BG index 33, matching the enum.
        uv_list.Add(uv_icon_clear);
        uv_list.Add(uv_list_base_off);
        uv_list.Add(uv_list_base_on);
        uv_list.Add(uv_list_base_eve_off);
        uv_list.Add(uv_list_base_eve_on);
        uv_list.Add(uv_list_bg);
        uv_list.Add(mapname_base);
        uv_list.Add(dragon);
        uv_list.Add(dragon_eff);
        uv_list.Add(list_skip_l);
        uv_list.Add(list_skip_r);
        uv_list.Add(list_arrow_l);
        uv_list.Add(list_arrow_r);
        uv_list.Add(event_btn);
        uv_list.Add(textbase_l);
        uv_list.Add(textbase_m);
        uv_list.Add(textbase_r);
        uv_list.Add(textbase_l_on);
        uv_list.Add(textbase_m_on);
        uv_list.Add(textbase_r_on);
        uv_list.Add(map_new);
        uv_list.Add(map_event);
        uv_list.Add(my_point);
        uv_list.Add(uv_up_bg);

        // texScale用の情報.
        int uiNoMax = System.Enum.GetValues(typeof(UI_NO)).Length;
        // Sizes are indexed by UI_NO. ICON_CLEAR is assigned twice, and the later 24×22 is the
        // value kept.
        UiTexSize = new Vector2[(int)uiNoMax];
        UiTexSize[(int)UI_NO.ICON_CLEAR] = new Vector2(32,32);
        UiTexSize[(int)UI_NO.MAP_NEW] = new Vector2(37,22);
        UiTexSize[(int)UI_NO.MY_POINT] = new Vector2(30,34);
        UiTexSize[(int)UI_NO.DRAGON] = new Vector2(119,97);
        UiTexSize[(int)UI_NO.DRAGON_EFF] = new Vector2(119, 97);
        UiTexSize[(int)UI_NO.EVENT_BTN] = new Vector2(72, 60);
        UiTexSize[(int)UI_NO.TEXTBASE_M] = new Vector2(1, 28);
        UiTexSize[(int)UI_NO.TEXTBASE_L] = new Vector2(9, 28);
        UiTexSize[(int)UI_NO.TEXTBASE_R] = new Vector2(9, 28);
        UiTexSize[(int)UI_NO.TEXTBASE_M_ON] = new Vector2(1, 28);
        UiTexSize[(int)UI_NO.TEXTBASE_L_ON] = new Vector2(9, 28);
        UiTexSize[(int)UI_NO.TEXTBASE_R_ON] = new Vector2(9, 28);
        UiTexSize[(int)UI_NO.LIST_BASE_EVE_OFF] = new Vector2(246, 72);
        UiTexSize[(int)UI_NO.LIST_BASE_EVE_ON] = new Vector2(246, 72);
        UiTexSize[(int)UI_NO.LIST_BASE_OFF] = new Vector2(246, 72);
        UiTexSize[(int)UI_NO.LIST_BASE_ON] = new Vector2(246, 72);
        UiTexSize[(int)UI_NO.LIST_BG] = new Vector2(374, 125);
        UiTexSize[(int)UI_NO.LIST_ARROW_L] = new Vector2(26,34);
        UiTexSize[(int)UI_NO.LIST_ARROW_R] = new Vector2(26,34);
        UiTexSize[(int)UI_NO.ICON_CLEAR] = new Vector2(24, 22);
        UiTexSize[(int)UI_NO.LIST_SKIP_L] = new Vector2(52, 32);
        UiTexSize[(int)UI_NO.LIST_SKIP_R] = new Vector2(52, 32);
        UiTexSize[(int)UI_NO.MAP_EVENT] = new Vector2(53, 22);
        UiTexSize[(int)UI_NO.MAPNAME_BASE] = new Vector2(226, 35);
        UiTexSize[(int)UI_NO.UP_BG] = new Vector2(374,89);
        // デイリーマッチ
        AddAreaSelectUVDictionry(uv_list,UiTexSize);
    }
    /// <summary>
    /// エリアセレクトUI用のUVデータをディクショナリから取得し、uvテーブルに追加する.
    /// </summary>
    private void AddAreaSelectUVDictionry(ArrayList uvList, Vector2[] texSize)
    {
        // Appends UVs for the Rect-based elements and stores their pixel sizes. The entries land
        // in uv_list in the order the dictionary yields its keys, which has to follow UI_NO from
        // DAILY_MATCH_LABEL on for index lookups to match.
        float texW = AREA_SELECT_UI_TEXTURE_WIDTH;
        float texH = AREA_SELECT_UI_TEXTURE_HEIGHT;

        foreach (UI_NO key in uvDictionary.Keys) {
            Rect rect = uvDictionary[key];
            Vector2[] uv = CreateUV(rect, texW, texH);
			uvList.Add (uv);
            texSize[(int)key] = new Vector2(rect.width, rect.height);
        }
    }

    /// <summary>
    /// Rectからuvを作成する.
    /// </summary>
    private Vector2[] CreateUV(Rect rect, float textureW, float textureH)
    {
        // テクスチャ上で正しい位置を取得する
        // Rectは左上原点なので左下原点になおして正規化する
        float left      = rect.xMin / textureW;
        // Flips the top-left-origin Rect into bottom-up UVs. DAILY_MATCH_LABEL (446, 134, 60, 23)
        // on 512×512 gives left 0.871, top 0.738, right 0.988 and bottom 0.693.
        float top       = (textureH - rect.yMin)/textureH;

        float right     = rect.xMax / textureW;
        float bottom    = (textureH-rect.yMax)/textureH;
        // uvを作成
        Vector2[] uv = new Vector2[4];
        uv[0] = new Vector2(left, top);
        uv[1] = new Vector2(right, top);
        uv[2] = new Vector2(right, bottom);
        uv[3] = new Vector2(left, bottom);

        return uv;
    }

	/// <summary>
	/// Builds one or two digit quads for AreaId in the item's left half, using commonUiTexture.
	/// AreaId 12 gives a tens digit 1 followed by a 2. AreaId 7 gives only the 7, so slot 0 stays
	/// null. Values of 100 or more would give a tens value past 9, which indexes non-digit UVs.
	/// </summary>
	private void BuildAreaSelectNo(int no, MapLocationInfo mli, GameObject goAreaSelect)
	{
		Bounds boundsSelect = goAreaSelect.renderer.bounds;
		float posx = goAreaSelect.transform.position.x - (boundsSelect.extents.x * 0.5f);
		float posy = 0.0f;
		int areaidL = (int)(mli.AreaId % 10);
		int areaidH = (int)(mli.AreaId / 10);

		mli.goAreaSelectNo = new GameObject[2];
		// When both digits exist, the units digit starts one digit width to the right of the tens
		// digit.
		if (areaidH > 0) {
			aryGoAreaSelectNo[no, 0] = BuildCustomPlane("Area Select No H", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)areaidH]);
			mli.goAreaSelectNo[0] = aryGoAreaSelectNo[no, 0];
			aryGoAreaSelectNo[no, 0].transform.localScale = GetScaleBaseMapTex(11.9f, 15.4f);

			Bounds boundsNo = aryGoAreaSelectNo[no, 0].renderer.bounds;
			posy = goAreaSelect.transform.position.y + boundsSelect.extents.y - boundsNo.extents.y * 1.5f;
			aryGoAreaSelectNo[no, 0].renderer.material.mainTexture = commonUiTexture;
			aryGoAreaSelectNo[no, 0].transform.position = new Vector3(posx, posy, goAreaSelect.transform.position.z - pos_map_dist_near_far);
			posx = posx + boundsNo.extents.x * 2;
		}

		aryGoAreaSelectNo[no, 1] = BuildCustomPlane("Area Select No L", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)areaidL]);
		mli.goAreaSelectNo[1] = aryGoAreaSelectNo[no, 1];
		aryGoAreaSelectNo[no, 1].transform.localScale = GetScaleBaseMapTex(11.9f, 15.4f);

		Bounds boundsNo2 = aryGoAreaSelectNo[no, 1].renderer.bounds;
		posy = goAreaSelect.transform.position.y + boundsSelect.extents.y - boundsNo2.extents.y * 1.5f;
		aryGoAreaSelectNo[no, 1].renderer.material.mainTexture = commonUiTexture;
		aryGoAreaSelectNo[no, 1].transform.position = new Vector3(posx, posy, goAreaSelect.transform.position.z - pos_map_dist_near_far);

		if (aryGoAreaSelectNo[no, 0] != null) {
			aryGoAreaSelectNo[no, 0].transform.parent = goAreaSelect.transform;
		}
		aryGoAreaSelectNo[no, 1].transform.parent = goAreaSelect.transform;
	}


	/// <summary>
	/// デイリーマッチ用のラベルをエリア選択ラベルに追加する.
	/// </summary>
	private void BuildAreaBattleLabel(MapLocationInfo mli, GameObject goAreaSelect)
	{
		// Adds the daily-match BATTLE label a quarter of the item's half-width left of its centre,
		// a little in front, and keeps it in the area's goBattleLael so the release path can
		// destroy it.
		Bounds boundsSelect = goAreaSelect.renderer.bounds;
		float posx = goAreaSelect.transform.position.x - (boundsSelect.extents.x * 0.25f);
		float posy = 0.0f;

		GameObject goLabel = BuildCustomPlane ("BattleLabel", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DAILY_MATCH_LABEL]);
		Bounds goLabelBounds = goLabel.renderer.bounds;
		posy = goAreaSelect.transform.position.y + boundsSelect.extents.y - goLabelBounds.extents.y * 4;
		goLabel.transform.position = new Vector3 (posx, posy, goAreaSelect.transform.position.z - pos_map_dist_near_far);
		goLabel.transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.DAILY_MATCH_LABEL].x * 0.8f, UiTexSize[(int)UI_NO.DAILY_MATCH_LABEL].y * 0.8f);
		goLabel.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
		goLabel.transform.parent = goAreaSelect.transform;

		mli.goBattleLael = goLabel;
	}

    /// <summary>
    /// マップ上の位置に対応する3D空間上の座標を返す.
    /// </summary>
    private Vector3 Get3DLocationOnMapByTexLoc(float tex_x, float tex_y)
    {
        // Maps a pixel on the 512-pixel stage texture to world space on the map plane at z −1.
        // (256, 256) gives the map centre and (0, 0) its top-left, since texture y grows downward
        // and world y upward. goMap must exist.
        Vector3 retpos;
        float dx = tex_x / 512 - 0.5f;
        float dy = tex_y / 512 - 0.5f;

        retpos = new Vector3(goMap.transform.position.x + (dx * mapWAt3D), goMap.transform.position.y - (dy * mapHAt3D), -1);
        return retpos;
    }

    /// <summary>
    /// Converts a pixel size on a 512-pixel texture into a world scale that matches the map:
    /// Unity's plane is 10 units per unit scale. For map scale 8.21, a 46-pixel button becomes
    /// 46/512 × 82.1 ≈ 7.4 units. Without a map the scale is zero.
    /// </summary>
    private Vector3 GetScaleBaseMapTex(float tex_width, float tex_height)
    {
        if (goMap != null) {
            return new Vector3(tex_width / 512 * goMap.transform.localScale.x * 10, tex_height / 512 * goMap.transform.localScale.z * 10, 1);
        }
        return new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Gives the world scale at which a quad at dist_camera covers tex_width by tex_height screen
    /// pixels. At FOV 60 on 640×960, 64 pixels at depth 100 is 0.1 of 77.0 units, about 7.7.
    /// </summary>
    private Vector3 GetScaleDist(float tex_width, float tex_height, float dist_camera)
    {
        float ratio_x = Screen.width * GameMainCamera.rect.width;
        float ratio_y = Screen.height * GameMainCamera.rect.height;
        float scrrat_mapx = ratio_x / ratio_y;

        float viewangle = GameMainCamera.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        float len_dist_y = tan_angle * dist_camera;
        float len_dist_x = len_dist_y * 2;
        float mod_len_dist_x = len_dist_x * scrrat_mapx;
        float mod_len_dist_y = len_dist_y * 2;

        float rat_dest_x = tex_width / ratio_x;
        float rat_dest_y = tex_height / ratio_y;

        return new Vector3(
            mod_len_dist_x * rat_dest_x,
            mod_len_dist_y * rat_dest_y,
            1);
    }

    /// <summary>
    /// Turns a viewport fraction (0 to 1, from bottom-left) into a world point at dist_camera in
    /// front of the camera. (0.5, 0.5) lands on the camera's axis. It is the inverse of
    /// GetLocationRateDist.
    /// </summary>
    private Vector3 GetLocationDist(float x, float y, float dist_camera)
    {
        Vector3 ret = new Vector3(0, 0, 0);
        float ratio_x = Screen.width * GameMainCamera.rect.width;
        float ratio_y = Screen.height * GameMainCamera.rect.height;
        float scrrat_mapx = ratio_x / ratio_y;
        float viewangle = GameMainCamera.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        float len_dist_y = tan_angle * dist_camera;
        float len_dist_x = len_dist_y * 2;
        float mod_len_dist_x = len_dist_x * scrrat_mapx;
        float mod_len_dist_y = len_dist_y * 2;
        float z = GameMainCamera.transform.position.z + dist_camera;

        Vector3 posOrigin = new Vector3(mod_len_dist_x * x, mod_len_dist_y * y, z);
        Vector3 subPos = new Vector3(mod_len_dist_x * 0.5f, mod_len_dist_y * 0.5f, z);
        ret = new Vector3(
            posOrigin.x - subPos.x + GameMainCamera.transform.position.x,
            posOrigin.y - subPos.y + GameMainCamera.transform.position.y,
            z
            );

        return ret;
    }

    /// <summary>
    /// Turns a world point into its viewport fraction at that point's depth. A point on the camera
    /// axis gives (0.5, 0.5), and the left edge of the view gives x = 0.
    /// </summary>
    private Vector2 GetLocationRateDist(Vector3 src)
    {
        Vector2 dest = new Vector3(0, 0);
        float ratio_x = Screen.width * GameMainCamera.rect.width;
        float ratio_y = Screen.height * GameMainCamera.rect.height;
        float scrrat_mapx = ratio_x / ratio_y;
        float dist_camera = src.z - GameMainCamera.transform.position.z;
        float viewangle = GameMainCamera.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        float len_dist_y = tan_angle * dist_camera;
        float len_dist_x = len_dist_y * 2;
        float mod_len_dist_x = len_dist_x * scrrat_mapx;
        float mod_len_dist_y = len_dist_y * 2;

        Vector3 subPosOrigin = new Vector3(src.x - GameMainCamera.transform.position.x, src.y - GameMainCamera.transform.position.y, src.z);
        Vector3 addPos = new Vector3(mod_len_dist_x * 0.5f, mod_len_dist_y * 0.5f, src.z);
        Vector3 sumPos = new Vector3(subPosOrigin.x + addPos.x, subPosOrigin.y + addPos.y, src.z);
        dest = new Vector3(sumPos.x / mod_len_dist_x, sumPos.y / mod_len_dist_y);

        return dest;
    }

    /// <summary>
    /// Ratio of the camera's half-angle tangent to tan 30°. It is 1 at the FOV of 60 set by
    /// InitCamera.
    /// </summary>
    private float GetScaleForFont()
    {
        float chasize = 30;
        float font = Mathf.Tan(Mathf.Deg2Rad * chasize);
        float camrange = GameMainCamera.fieldOfView / 2;
        float camconvert = Mathf.Tan(Mathf.Deg2Rad * camrange);
        float val = camconvert / font;

        return val;
    }

    /// <summary>
    /// Places an area's spot on the map: position from pixel coordinates, texture from the spot
    /// type, size from the 46-pixel button artwork, parented to the map. It also drops the my-point
    /// marker on the last-visited area. An existing object is reused.
    /// </summary>
    private GameObject BuildMapBtnLoc3D(MapLocationInfo mli, GameObject goMapBtn)
    {
        // A zero in either coordinate means the area has no spot, and the slot stays null.
        if (mli.BtnPosX == 0 || mli.BtnPosY == 0) {
            return null;
        }

        if (goMapBtn == null) {
            goMapBtn = BuildCustomPlane("MapBtnLoc3D", SHADER_MAP_ALPHA);
        }
        goMapBtn.transform.position = Get3DLocationOnMapByTexLoc(mli.BtnPosX, mli.BtnPosY);
        if (mli.BtnFront) {
            goMapBtn.transform.position = new Vector3(goMapBtn.transform.position.x, goMapBtn.transform.position.y, goMapBtn.transform.position.z - 2);
        }
        if (mli.BtnType == (int)BTN_TYPE.CLEAR) {
            goMapBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.MAP_BTN_CLEAR];
        } else if (mli.BtnType == (int)BTN_TYPE.UNKNOWN) {
            goMapBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.MAP_BTN_GRAY];
        } else { // mli.BtnType == BTN_TYPE.ORDINARY
            goMapBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.MAP_BTN_RED];
        }
        goMapBtn.renderer.material.shader = Shader.Find(SHADER_MAP_ALPHA);
        // All three button textures share the red button's recorded size.
        goMapBtn.transform.localScale = GetScaleBaseMapTex(srcTexSize[(int)TEXNO.MAP_BTN_RED].x, srcTexSize[(int)TEXNO.MAP_BTN_RED].y);
        goMapBtn.transform.parent = goMap.transform;

        // 現在地を表示する.
        if (mli.StatusMyPoint) {
            BuildMyPoint(goMapBtn.transform.position);
        }

        return goMapBtn;
    }

    /// <summary>
    /// Parses the stored reply. Success starts texture loading. Failure unlocks closing and hands
    /// the request's URL and reply to the API error screen.
    /// </summary>
    private void InitDisp()
    {
        bool result = CheckParseJsonForJsonObject(resJsonStr);
        if (result == true) {
            mode = MODE.LoadAsset;
        } else {
            lm.IsCloseLock = false;
            mode = MODE.RequestError;
            Gui.LayoutManager.GetInstance().ChangeSceneApiError(questAreaRequest.SendUrl, questAreaRequest.ResponseJson);
        }
    }

	// Use this for initialization
	void Awake ()
	{
        // The instance is published before Begin returns. The digit UVs need commonUiTexture
        // loaded first.
        Instance = this;
        commonUiTexture = (Texture2D)Resources.Load("texture/GUI/ui");
		InitUV ();
    }

	// Use this for initialization
	void Start ()
    {
    }

    /// <summary>
    /// Puts the main camera at (20, 10, −100) looking straight along +z. Every screen-to-world
    /// formula here assumes this layout, and the map plane at z 0 is 100 units away.
    /// </summary>
    private void InitCamera()
    {
        GameMainCamera = (GameObject.FindWithTag("MainCamera")).camera;
        GameMainCamera.fieldOfView = FIELD_OF_VIEW;
        GameMainCamera.transform.position = new Vector3(CAMERA_POS_X, 10, -100);
        GameMainCamera.transform.LookAt(new Vector3(CAMERA_POS_X, 10, 0));
        // With iphone5_flg the viewport is given full height, which changes the aspect used by all
        // size formulas.
        if (iphone5_flg) {
            GameMainCamera.rect = new Rect(GameMainCamera.rect.x, 0, GameMainCamera.rect.width, 1);
        }
    }

    // Update is called once per frame
    void Update ()
    {
        // NOP.
        if (mode == MODE.None) {
        } else if (mode == MODE.TestInit) {
        } else if (mode == MODE.TestInitAsset) {
        } else if (mode == MODE.LoadAsset) {
            // Exactly one mode handler runs per frame. Handlers change mode for the next frame, so
            // a chain of states spans several frames.
            LoadAsset();
        } else if (mode == MODE.CheckAsset) {
            CheckLoadAsset();
        } else if (mode == MODE.CheckLoadTexture) {
            CompleteLoadAllTexture();
        } else if (mode == MODE.RequestWait) {
            ProcessWaitRequest();
        } else if (mode == MODE.Request) {
            // リクエスト開始.
            StartRequest();
        } else if (mode == MODE.CheckRequest) {
            CheckResponse();
        } else if (mode == MODE.RequestComplete) {
            // パーツ登録.
            InitDisp();
        } else if (mode == MODE.DispMap) {
            DisplayMap();
        } else if (mode == MODE.MapLeave) {
            AwayMap();
        } else if (mode == MODE.WorldMapMoveNextPoint) {
            WorldMapMoveNextPoint();
        } else if (mode == MODE.WorldMapCome) {
            WorldMapCome();
        } else if (mode == MODE.MapCome) {
            AnimationMap();
        } else if (mode == MODE.ClearCache) {
            ClearCahce();
        }

		// たまたまローディング中に呼ばれていた時に、後で復活させなければならないので、念のためチェックする
		if (isWaitingDialog&&lm.IsLoadFinish(LayoutManager.SCREEN_TYPE.COMMON)) {
			// Closing here ends the indicator opened when a tap handed a URL to LayoutManager.
			lm.CloseIndicator("[AreaSelectBehaviour] Update");
			isWaitingDialog=false;
		}
    }
    /// <summary>
    /// Advances the request and, once done, chooses the next mode. Success leads to
    /// RequestComplete, or to ClearCache when the reply carries a true isClearCacheDisk. Any other
    /// outcome shows the API error screen.
    /// </summary>
    public void CheckResponse()
    {
        questAreaRequest.Process();

        if (questAreaRequest.IsDone) {
            // RequestError is set first as the default and overwritten on success.
            mode = MODE.RequestError;
            if (questAreaRequest.State == ApiConnect.STATE_SUCCESS) {
                resJsonStr = questAreaRequest.ResponseJson;
                JSONObjectWrapper resWrapper = new JSONObjectWrapper(new JSONObject(resJsonStr,-2,false,false));
                if (resWrapper.ContainsKey("isClearCacheDisk")) {
                    bool isClear = resWrapper.GetBoolFromInt("isClearCacheDisk", false);
                    if (isClear) {
                        mode = MODE.ClearCache;
                    } else {
                        mode = MODE.RequestComplete;
                    }
                } else {
                    mode = MODE.RequestComplete;
                }
            } else {
                mode = MODE.RequestError;
                Gui.LayoutManager.GetInstance().ChangeSceneApiError(questAreaRequest.SendUrl, questAreaRequest.ResponseJson);
            }
        }
    }

    /// <summary>
    /// Leave leg of a stage change. Over 0.2 s the map recedes from near to far and fades from
    /// alpha 1 to 0; at 0.1 s it is halfway with alpha 0.5. The world map is kept 1 unit behind it.
    /// </summary>
    private void AwayMap()
    {
        if (Map_StartTime == 0) {
            return;
        }

        float CurrentTime = Time.time - Map_StartTime;

        goMap.transform.position = Vector3.Lerp(pos_map_near, pos_map_far, CurrentTime / MAP_COMPLETION_SECOND_OF_AWAY);
        float A_Val = CurrentTime / MAP_COMPLETION_SECOND_OF_AWAY;

        goMap.renderer.material.color = new Color(1, 1, 1, 1 - A_Val);
        goMapWorld.transform.position = new Vector3(goMapWorld.transform.position.x, goMapWorld.transform.position.y, goMap.transform.position.z + 1);

        // Vector3.Lerp clamps its factor at 1, so the z reaches far exactly and this test passes
        // once 0.2 s have elapsed.
        if (goMap.transform.position.z == pos_map_far.z) {
            mode = MODE.WorldMapMoveNextPoint;
            worldMapStartPos = new Vector3(goMapWorld.transform.position.x, goMapWorld.transform.position.y, goMap.transform.position.z);

            worldMapEndPos = GetLocationMapWorld(next_mapinfo.WorldMapPosX, next_mapinfo.WorldMapPosY);
            // The world map first targets the next stage's spot, 100 units deeper than its resting
            // depth.
            worldMapEndPos += new Vector3(0, 0, 100);

            WorldMap_StartTime = Time.time;
        }
    }

    /// <summary>
    /// Second leg: over 0.5 s the world map slides so the next stage's spot is centred while moving
    /// back. At the end the stage textures and objects are swapped and the world map is sent back
    /// toward the map's depth.
    /// </summary>
    private void WorldMapMoveNextPoint()
    {
        float CurrentTime = Time.time - WorldMap_StartTime;
        goMapWorld.transform.position = Vector3.Lerp(worldMapStartPos, worldMapEndPos, CurrentTime / COMMIT_SEC_SELECT_AREA);

        if (CurrentTime >= COMMIT_SEC_SELECT_AREA) {
            mode = MODE.WorldMapCome;
            worldMapStartPos = goMapWorld.transform.position;

            worldMapEndPos = new Vector3(worldMapStartPos.x, worldMapStartPos.y, worldMap_near_z);
            WorldMap_StartTime = Time.time;
            // The swap happens while the map is hidden behind the world map. ChangeMap parks the
            // map at z 100 and hides its objects.
            ChangeMap(next_stageId);
            goMap.renderer.material.shader = Shader.Find(SHADER_MAP_AMBIENT_ALPHA);
        }
    }

    /// <summary>
    /// Third leg: the world map comes forward for 0.5 s. The map's fade-in then starts from the
    /// world map's depth.
    /// </summary>
    private void WorldMapCome()
    {
        float CurrentTime = Time.time - WorldMap_StartTime;
        goMapWorld.transform.position = Vector3.Lerp(worldMapStartPos, worldMapEndPos, CurrentTime / COMMIT_SEC_SELECT_AREA);

        if (CurrentTime >= COMMIT_SEC_SELECT_AREA) {
            mode = MODE.MapCome;
            Map_StartTime = Time.time;
            mapPos_Start = new Vector3(goMap.transform.position.x, goMap.transform.position.y, goMapWorld.transform.position.z);
        }
    }

    /// <summary>
    /// Per-frame work while the map is interactive. AnimationNew must run before the my-point and
    /// arrow animations because it advances the phase they share.
    /// </summary>
    private void DisplayMap()
    {
        InputProc();
        AnimationSelectArea();
        AnimationNew();
        AnimationMyPos();
        AnimationDragon();
        AnimationSelectArrow();
        AnimationDailyMatchIconInMap();
    }

    /// <summary>
    /// 他シーンへ移動不可にする
    /// </summary>
    public static void TouchLock()
    {
        // Blocks the footer, closing and the scene's back control. Requires lm, which Begin sets.
        isTocuhLock = true;
        lm.FooterTouchLock();
        lm.IsCloseLock = true;
        if( scene != null ){
            scene.SetEnabledBackScene( false );
        }
    }
    /// <summary>
    /// タッチ解除
    /// </summary>
    public static void TouchUnLock()
    {
        isTocuhLock = false;
        lm.FooterTouchUnLock();
        lm.IsCloseLock = false;
        if( scene != null ){
            scene.SetEnabledBackScene( true );
        }
    }

    /// <summary>
    /// 地図操作の入力許可
    /// </summary>
    public static bool IsEnabledInput()
    {
        // Input is allowed only while an instance exists and no list tween is running.
        if( Instance != null ){
            if( Instance.moveOn == false ){
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 入力チェック.
    /// </summary>
    private void InputProc()
    {
        // While no list tween runs, press, drag and release are handled here. A press raycasts
        // through everything under the pointer and acts on the first object whose name is
        // recognised, so these names must match those given to BuildCustomPlane. A press also
        // restarts the commit timer.
        if (moveOn == false) {
            if (Input.GetMouseButtonDown(0)) {
                select_area_start_time = Time.time;
                Ray ray = GameMainCamera.ScreenPointToRay(Input.mousePosition);
                RaycastHit[] hitobjects = Physics.RaycastAll(ray);

                foreach (RaycastHit hit in hitobjects) {
                    if (hit.transform.name == "Event Btn") {
                        if (!string.IsNullOrEmpty(event_url)) {
                            // A shortcut press hands its URL to LayoutManager and opens the
                            // indicator. With an empty URL the loop goes on to the next hit.
                            Gui.LayoutManager.Receive(2, GetCallurl(event_url));
                            lm.OpenIndicator();
							isWaitingDialog=true;
                            break;
                        }
                    } else if (hit.transform.name == "DailyMatchButton" ) {
                        if (!string.IsNullOrEmpty(dailyMatchUrl)) {
                            Gui.LayoutManager.Receive(2, GetCallurl(dailyMatchUrl));
                            lm.OpenIndicator();
                            isWaitingDialog=true;
                            break;
                        }
                    } else if (hit.transform.name == "DailyQuestButton" ) {
                        if (!string.IsNullOrEmpty(dailyQuestUrl)) {
                            Gui.LayoutManager.Receive(2, GetCallurl(dailyQuestUrl));
                            lm.OpenIndicator();
                            isWaitingDialog=true;
                            break;
                        }
                    } else if (hit.transform.name == "EmergencyQuestButton" ) {
                        if (!string.IsNullOrEmpty(emergencyQuestUrl)) {
                            Gui.LayoutManager.Receive(2, GetCallurl(emergencyQuestUrl));
                            lm.OpenIndicator();
                            isWaitingDialog=true;
                            break;
                        }
                    } else if (hit.transform.name == "Area Select Skip Right") {
                        SkipSelectAreaRight();
                        break;
                    } else if (hit.transform.name == "Area Select Skip Left") {
                        SkipSelectAreaLeft();
                        break;
                    } else if (hit.transform.name == "MapBtnLoc3D") {
                        SelectMapBtn(hit.transform.collider);
                        break;
                    } else if (hit.transform.name == "Area Select") {
                        SelectArea(hit.transform.collider);
                        break;
                    }
                }
            } else if (Input.GetMouseButton(0) && Input.touchCount <= 1) {
                // Only single-touch drags move the list, and dragging keeps restarting the commit
                // timer.
                select_area_start_time = Time.time;
                if (PushAreaSelectList == true) {
                    //input X
                    float distance_x = (Input.mousePosition.x - mposButtonDown.x);

                    float camZ = -8;
                    // List items sit at z −8, so they are 92 units from the camera. The pixel drag
                    // is turned into world units at that depth: about 0.11 units per pixel on a
                    // 640-wide screen, so 100 pixels moves 11 units.
                    float camLen = Mathf.Abs(GameMainCamera.transform.position.z) + camZ;
                    float mapratio = GetDistancePerScreenSize(camLen);
                    float mapDistX = distance_x * mapratio;

                    if (distance_x > 0) {
                        lastMovePos = new Vector3(StartPos.x + mapDistX, StartPos.y, StartPos.z);
                        aryGoAreaSelect[0].transform.position = lastMovePos;
                        // Dragging right is clamped at the position where item 0 is centred, and
                        // dragging left at the one where the last item is centred. Every item is
                        // then repositioned relative to item 0.
                        if (aryGoAreaSelect[0].transform.position.x > aryAreaSelectPosX[0]) {
                            aryGoAreaSelect[0].transform.position = new Vector3(aryAreaSelectPosX[0], aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
                        }
                        ConfigureAreaSelect();
                    } else {
                        if (distance_x < 0) {
                            lastMovePos = new Vector3(StartPos.x + mapDistX, StartPos.y, StartPos.z);
                            aryGoAreaSelect[0].transform.position = lastMovePos;
                            if (aryGoAreaSelect[0].transform.position.x < aryAreaSelectPosX[aryGoAreaSelect.Length - 1]) {
                                aryGoAreaSelect[0].transform.position = new Vector3(aryAreaSelectPosX[aryGoAreaSelect.Length - 1], aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
                            }
                            ConfigureAreaSelect();
                        }
                    }
                }
            } else if (Input.GetMouseButtonUp(0)) {
                FinishMoveAreaSelect();
            }
        }
    }

    /// <summary>
    /// On release after pressing a list item, the swipe length decides the result. A long swipe
    /// tweens to the neighbour of the tapped item. A short swipe snaps back to the tapped item and
    /// opens the URL of the item now centred. A tiny movement at either end of the list also opens
    /// the centred item's URL.
    /// </summary>
    private void FinishMoveAreaSelect()
    {
        bool callUrl = false;

        mposButtonUp = Input.mousePosition;
        if (PushAreaSelectList == true) {
            StartTime = Time.time;
            float discX = mposButtonUp.x - mposButtonDown.x;
            if ((discX > 0) && (CurrentSelectArea != 0)) {
                //動かした距離がある程度あったら
                if (discX > MOVE_CONDITION_DISTANCE) {
                    // Right swipe targets the item left of the tapped one, clamped to 0. Tapping
                    // item 3 and swiping 40 pixels right targets aryAreaSelectPosX[2].
                    int no = 0;
                    if (clickAreaSelectListNo > 0) {
                        no = clickAreaSelectListNo - 1;
                    }
                    EndPos = new Vector3(aryAreaSelectPosX[no], StartPos.y, StartPos.z);
                } else {
                    EndPos = new Vector3(aryAreaSelectPosX[clickAreaSelectListNo], StartPos.y, StartPos.z);
                    callUrl = true;
                }
                // The tween starts from where the drag left item 0. No tween is started when it is
                // already at the target.
                StartPos = lastMovePos;

                if (StartPos.x != EndPos.x) {
                    moveOn = true;
                }
            } else if ((discX < 0) && (CurrentSelectArea != aryGoAreaSelect.Length - 1)) {
                // Left swipes use a fixed 15-pixel threshold.
                if (discX < -15) {
                    // The target index is clamped to the last slot, so a left swipe from the last
                    // item stays on it.
                    EndPos = new Vector3(aryAreaSelectPosX[Mathf.Min(clickAreaSelectListNo + 1, aryAreaSelectPosX.Length - 1)], StartPos.y, StartPos.z);
                } else {
                    EndPos = new Vector3(aryAreaSelectPosX[clickAreaSelectListNo], StartPos.y, StartPos.z);
                    callUrl = true;
                }
                StartPos = lastMovePos;

                if (StartPos.x != EndPos.x) {
                    moveOn = true;
                }
            } else if ( Mathf.Abs( discX ) < MOVE_CONDITION_DISTANCE ) {
                // A near-stationary tap that fell through the branches above, for example at the
                // first item, opens the centred item.
                callUrl = true;
            }

            if (callUrl) {
                // The URL comes from CurrentSelectArea, the item ConfigureAreaSelect found
                // centred, not from clickAreaSelectListNo.
                MapLocationInfo mla = (MapLocationInfo)areaSelectList[CurrentSelectArea];
                Gui.LayoutManager.Receive(2, GetCallurl(mla.Url));
                lm.OpenIndicator();
                isWaitingDialog = true;
                callUrl = false;
            }
        }
        callUrl = false;
        PushAreaSelectList = false;
    }

    /// <summary>
    /// 画面上の1ピクセルあたりの3D空間上の距離を返す.
    /// </summary>
    private float GetDistancePerScreenSize(float distanceFromCamera)
    {
        // World units per screen pixel at the given depth: the visible height 2·tan(fov/2)·d times
        // the aspect, divided by the viewport's pixel width. At depth 92 on 640×960 that is 106.2
        // × 0.667 / 640 ≈ 0.11.
        float ratio_x = Screen.width * GameMainCamera.rect.width;
        float ratio_y = Screen.height * GameMainCamera.rect.height;
        float viewangle = GameMainCamera.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        float camLen = tan_angle * distanceFromCamera;
        float len_dist_y = camLen * 2;
        float scrrat_mapx = ratio_x / ratio_y;
        float mod_len_dist_x = len_dist_y * scrrat_mapx;

        float mapInput = mod_len_dist_x / ratio_x;
        return mapInput;
    }

    /// <summary>
    /// Full visible height at the given depth, 2·tan(fov/2)·d. That is 115.5 units at depth 100.
    /// </summary>
    private float GetDistanceScreenSize(float distanceFromCamera)
    {
        float viewangle = GameMainCamera.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        float camLen = tan_angle * distanceFromCamera;
        float mod_len_dist_y = (camLen * 2);

        return mod_len_dist_y;
    }

    /// <summary>
    /// Once every texture is in, attaches each stage's pair of textures, builds the map, world map,
    /// title and list, and starts a tween that scrolls the list to the last-visited area. The mode
    /// becomes MapCome so the map fades in. The last stage flagged current wins, and at least one
    /// selectable area is needed because item 0 is read below.
    /// </summary>
    private void CompleteLoadAllTexture()
    {
        Gui.LayoutManager.GetInstance().OpenIndicator();

        if (CheckCompleteTexture()) {
            mode = MODE.MapCome;
            if (mapInfoList.Count > 0) {
                MapInfo mapInfo;
                int texoneno = (int)(TEXNO.AREA_SELECT_UI) + 1;
                for (int i = 0, len = mapInfoList.Count; i < len; i++) {
                    mapInfo = (MapInfo)mapInfoList[i];
                    mapInfo.texMap = gTextures[texoneno + i * 2];
                    mapInfo.texMapS = gTextures[texoneno + i * 2 + 1];

                    // current_mapinfo must be found here, since the map and world map below read
                    // it.
                    if (mapInfo.IsCurrent) {
                        current_mapinfo = mapInfo;
                    }
                }
            }
            // Materials must exist before the map objects, whose name backgrounds use them. The
            // map plane must exist before the list, which sizes and places everything from it.
            BuildMaterial();
            BuildBgMap(current_mapinfo, true);
            BuildMapWorld();
            BuildObjectesOnMap();
            if (current_mapinfo != null) {
                BuildTitle(current_mapinfo.Name);
            }
            // The map is parked at z 100 before AnimationMap moves it in from its start position.
            InitMapLocation();
            Map_StartTime = Time.time;

            BuildAreaSelectList();
            StartPos = new Vector3(aryGoAreaSelect[0].transform.position.x, aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
            MapLocationInfo cur;
            int currentIdx = 0;
            for (int i = 0, len = areaSelectList.Count; i < len; i++) {
                cur = (MapLocationInfo)areaSelectList[i];
                if (cur.StatusMyPoint) {
                    currentIdx = i;
                    break;
                }
            }

            // unitMoveVal equals the item spacing here, so this target centres the last-visited
            // item; index 2 moves item 0 left by two spacings. With no last-visited area, index 0
            // keeps the first item centred.
            EndPos = new Vector3(StartPos.x - (unitMoveVal * currentIdx), StartPos.y, StartPos.z); //距離
            moveOn = true;
            StartTime = Time.time;
        }
    }

    /// <summary>
    /// Moves the map back to z 0 before ChangeMap swaps its textures and rebuilds its children.
    /// </summary>
    private void SetBuildMapLocation()
    {
        //  地図を地平線の下に（0）に合わせる
        Vector3 fix_map_pos = new Vector3(
            goMap.transform.position.x,
            goMap.transform.position.y,
            0);
        goMap.transform.position = fix_map_pos;
    }

    /// <summary>
    /// Parks the map at z 100, out of the way until AnimationMap moves it to its near position.
    /// </summary>
    private void InitMapLocation()
    {
        //  地図を地平線の上に（100以上）に合わせる
        Vector3 fix_map_pos = new Vector3(
            goMap.transform.position.x,
            goMap.transform.position.y,
            100);
        goMap.transform.position = fix_map_pos;
    }

	/// <summary>
	/// Tweens the list so the last item is centred. AnimationSelectArea runs the tween.
	/// </summary>
	private void SkipSelectAreaRight()
	{
		StartPos = new Vector3(aryGoAreaSelect[0].transform.position.x, aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
		EndPos = new Vector3(aryAreaSelectPosX[aryAreaSelectPosX.Length - 1], StartPos.y, StartPos.z);
		moveOn = true;
		StartTime = Time.time;
	}

	/// <summary>
	/// Tweens the list back so the first item is centred.
	/// </summary>
	private void SkipSelectAreaLeft()
	{
		StartPos = new Vector3(aryGoAreaSelect[0].transform.position.x, aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
		EndPos = new Vector3(aryAreaSelectPosX[0], StartPos.y, StartPos.z);
		moveOn = true;
		StartTime = Time.time;
	}

    /// <summary>
    /// Arrive leg: over 0.5 s the map moves from mapPos_Start to its near position and its alpha
    /// rises from 0 to 1. Afterward the cutout shader is restored, map objects are shown and input
    /// is unlocked, which ends both the initial load and a stage change.
    /// </summary>
    private void AnimationMap()
    {
        if (Map_StartTime == 0) {
            return;
        }

        float CurrentTime = Time.time - Map_StartTime;

        // mapPos_Start is the far position on first load and the world map's depth after a stage
        // change.
        goMap.transform.position = Vector3.Lerp(mapPos_Start, pos_map_near, CurrentTime / COMMIT_SEC_SELECT_AREA);
        float A_Val = CurrentTime / COMMIT_SEC_SELECT_AREA;

        goMap.renderer.material.color = new Color(1, 1, 1, A_Val);
        if (CurrentTime > COMMIT_SEC_SELECT_AREA) {
            mode = MODE.DispMap;
            goMap.renderer.material.shader = Shader.Find(SHADER_MAP_ALPHA_CUTOUT);
            ShowObjectOnMap();
            // The lock check stops a second unlock and indicator close if the flag is already
            // cleared.
            if (isTocuhLock) {
                TouchUnLock();
                Gui.LayoutManager.GetInstance().CloseIndicator("AreaSelect");
            }
        }
    }

    /// <summary>
    /// Runs the list tween over 0.1 s and repositions all items each frame, then commits the
    /// centred item once input and movement have been still for more than 0.5 s.
    /// </summary>
    private void AnimationSelectArea()
    {
        float first_x = 0;
        float last_x = 0;
        if (aryGoAreaSelect != null) {
            // Tween bounds: a target past one spacing right of the camera or past the full list
            // length to its left cancels the tween. For 3 items with spacing 38.6, these are −95.8
            // and 58.6.
            first_x = CAMERA_POS_X - (mapWAt3D * unitMapWRate) * aryGoAreaSelect.Length;
            last_x = CAMERA_POS_X + (mapWAt3D * unitMapWRate);
        }

        if (EndPos.x >= last_x) {
            moveOn = false;
        }
        if (EndPos.x <= first_x) {
            moveOn = false;
        }

        if (moveOn == true) {
            elapsed_time = Time.time - StartTime;
            aryGoAreaSelect[0].transform.position = Vector3.Lerp(StartPos, EndPos, elapsed_time / COMPLETION_SECOND_OF_A_MOVE);
            if (elapsed_time >= COMPLETION_SECOND_OF_A_MOVE) {
                aryGoAreaSelect[0].transform.position = EndPos;
            }
            ConfigureAreaSelect();

            // Compares at 1/1000-unit resolution, so tiny float drift still ends the tween with
            // item 0 snapped to EndPos.
            if (Mathf.Floor(aryGoAreaSelect[0].transform.position.x * 1000) == Mathf.Floor(EndPos.x * 1000)) {
                aryGoAreaSelect[0].transform.position = EndPos;
                moveOn = false;
            }
        }

        // The commit uses whatever ConfigureAreaSelect last recorded. The timer is zeroed so each
        // pause commits only once.
        float elapsed_sec = Time.time - select_area_start_time;
        if (select_area_start_time != 0 && elapsed_sec > COMMIT_SEC_SELECT_AREA) {
            CommitSelectArea(commit_mli, commit_no);
            select_area_start_time = 0;
        }
    }

    private static float COMPLETION_SECOND_OF_MAX_SCALE_AREA_SELECT = 0.05f;

    /// <summary>
    /// Lines every item up one spacing apart from item 0 and finds the one within 1 unit of the
    /// camera x. That item becomes the commit candidate, restarts the commit timer and toggles the
    /// end arrows. Every other item is dimmed to alpha 0.5 with its unlit artwork and base scale.
    /// The centred item itself is left untouched until CommitSelectArea lights it.
    /// </summary>
    public void ConfigureAreaSelect()
    {
        Vector3 basePos = new Vector3(aryGoAreaSelect[0].transform.position.x, aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
        MapLocationInfo mli;
        for (int j = 0, len = aryGoAreaSelect.Length; j < len; j++) {
            mli = (MapLocationInfo)areaSelectList[j];
            if (aryGoAreaSelect[j] != null) {
                aryGoAreaSelect[j].transform.position = new Vector3(basePos.x + (mapWAt3D * unitMapWRate) * j, aryGoAreaSelect[j].transform.position.y, aryGoAreaSelect[j].transform.position.z);
            }
            if (aryGoAreaName[j] != null) {
                aryGoAreaName[j].transform.position = new Vector3(aryGoAreaSelect[j].transform.position.x, aryGoAreaSelect[j].transform.position.y, aryGoAreaSelect[j].transform.position.z - 1);
            }
            if (aryGoAreaSelect[j] != null) {
                // 19 to 21 is CAMERA_POS_X ± 1. Since items are 38.6 apart, at most one can
                // qualify at a time.
                if (aryGoAreaSelect[j].transform.position.x >= 19 && aryGoAreaSelect[j].transform.position.x <= 21) {
                    select_area_start_time = Time.time;
                    commit_no = j;
                    CurrentSelectArea = j;
                    commit_mli = mli;

                    //矢印ボタン.
                    if (j == 0) {
                        goAreaSelectArrowL.SetActive(false);
                    } else {
                        goAreaSelectArrowL.SetActive(true);
                    }

                    if (j == aryGoAreaSelect.Length - 1) {
                        goAreaSelectArrowR.SetActive(false);
                    } else {
                        goAreaSelectArrowR.SetActive(true);
                    }
                    continue;
                }
            }
            // Dimming is done through material colour, and CommitSelectArea restores alpha 1 on
            // the chosen item.
            if (mli.goSelectBtn != null) {
                mli.goSelectBtn.renderer.material.color = new Color(1, 1, 1, 0.5f);
            }
            if (mli.goSelectBtnText != null) {
                mli.goSelectBtnText.renderer.material.color = new Color(1, 1, 1, 0.5f);
            }
			if (mli.goAreaSelectNo != null) {
				if (mli.goAreaSelectNo[0] != null) {
					mli.goAreaSelectNo[0].renderer.material.color = new Color(1, 1, 1, 0.5f);
				}
				if (mli.goAreaSelectNo[1] != null) {
		            mli.goAreaSelectNo[1].renderer.material.color = new Color(1, 1, 1, 0.5f);
				}
			}
            if (mli.goSelectIcon != null) {
                mli.goSelectIcon.renderer.material.color = new Color(1, 1, 1, 0.5f);
            }

            switch (mli.QuestType) {
            case (int)eQUEST_TYPE.ORDINARY_QUEST:
            case (int)eQUEST_TYPE.DAILY_MATCH_QUEST:
                ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_OFF]);
                break;
            case (int)eQUEST_TYPE.EVENT_QUEST:
                ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_EVE_OFF]);
                break;
            default:
                ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_OFF]);
                break;
            }

            if (aryGoAreaSelect[j] != null) {
                aryGoAreaSelect[j].transform.localScale = AreaSelect_BaseScale;
            }

            if (aryGoAreaName[j] != null) {
                aryGoAreaName[j].transform.localScale = new Vector3(font_scale, font_scale, 1);
            }
        }
    }

    /// <summary>
    /// Enlarges item j to 1.25× within 0.05 s and holds it for 0.5 s. If another item has become
    /// centred by then, it drops back to base scale.
    /// </summary>
    private IEnumerator SetScaleAreaSelect(int j)
    {
        float start_sc_time = Time.time;
        while (true) {
            float elapsed_time = Time.time - start_sc_time;
            // Lerp clamps after 0.05 s, so the scale stays at 1.25 for the rest of the loop.
            float sc = Mathf.Lerp(1.0f, 1.25f, elapsed_time / COMPLETION_SECOND_OF_MAX_SCALE_AREA_SELECT);
            aryGoAreaSelect[j].transform.localScale = new Vector3(AreaSelect_BaseScale.x * sc, AreaSelect_BaseScale.y * sc, AreaSelect_BaseScale.z);
            aryGoAreaName[j].transform.localScale = new Vector3(font_scale * sc, font_scale * sc, 1);
            if (elapsed_time >= MAP_COMPLETION_SECOND_OF_A_MOVE) {
                break;
            }
            yield return 0;
        }
        if (CurrentSelectArea != j) {
            aryGoAreaSelect[j].transform.localScale = new Vector3(AreaSelect_BaseScale.x, AreaSelect_BaseScale.y, AreaSelect_BaseScale.z);
            aryGoAreaName[j].transform.localScale = new Vector3(font_scale, font_scale, 1);
        }
        yield return 0;
    }

    /// <summary>
    /// Lights the centred item: full alpha, lit artwork and the enlarge coroutine. If the item
    /// belongs to another stage, it locks input, hides the map objects and starts the leave leg
    /// toward that stage. It also lights the map-name strip of the matching area and unlights all
    /// others.
    /// </summary>
    public void CommitSelectArea(MapLocationInfo mli, int j)
    {
        if (mli == null) {
            return;
        }

        if (mli.goSelectBtn == null || mli.goSelectBtnText == null) {
            return;
        }

        mli.goSelectBtn.renderer.material.color = new Color(1, 1, 1, 1);
        mli.goSelectBtnText.renderer.material.color = new Color(1, 1, 1, 1);
		if (mli.goAreaSelectNo != null) {
			if (mli.goAreaSelectNo[0] != null) {
				mli.goAreaSelectNo[0].renderer.material.color = new Color(1, 1, 1, 1);
			}
			if (mli.goAreaSelectNo[1] != null) {
				mli.goAreaSelectNo[1].renderer.material.color = new Color(1, 1, 1, 1);
			}
		}
        if (mli.goSelectIcon != null) {
            mli.goSelectIcon.renderer.material.color = new Color(1, 1, 1, 1);
        }

        switch (mli.QuestType) {
        case (int)eQUEST_TYPE.ORDINARY_QUEST:
        case (int)eQUEST_TYPE.DAILY_MATCH_QUEST:
            ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_ON]);
            break;
        case (int)eQUEST_TYPE.EVENT_QUEST:
            ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_EVE_ON]);
            break;
        default:
            ResetUv(aryGoAreaSelect[j], (Vector2[])uv_list[(int)UI_NO.LIST_BASE_ON]);
            break;
        }

        //ボタン拡大用コルーチン起動.
        StartCoroutine(SetScaleAreaSelect(j));

        // Items for the current stage only change highlights. A different StageId starts the
        // MapLeave transition handled by AwayMap.
        if (mli.StageId != current_mapinfo.StageId) {
            TouchLock();
            // スライドインアニメ開始.
            next_stageId = mli.StageId;
            mode = MODE.MapLeave;
            HideObjectOnMap();
            Map_StartTime = Time.time;
            goMap.renderer.material.shader = Shader.Find(SHADER_MAP_AMBIENT_ALPHA);
            MapInfo mapinfo;
            for (int i = 0, len = mapInfoList.Count; i < len; i++) {
                mapinfo = (MapInfo)mapInfoList[i];
                if (mapinfo.StageId == next_stageId) {
                    next_mapinfo = mapinfo;
                    break;
                }
            }
        }

        // ボタン点灯.
        for (int i = 0, len = areaSelectList.Count; i < len; i++) {
            mli = (MapLocationInfo)areaSelectList[i];
            if (mli == null) {
                continue;
            }

            // The area is matched by its list object, so the lit name strip belongs to the
            // committed item even when other areas share its name.
            if (mli.goSelectBtn.Equals(aryGoAreaSelect[j])) {
                if (mli.goTextBg != null) {
                    mli.goTextBg.renderer.material = mat_bg_on;
                    ResetUv(mli.goTextBg, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_M_ON]);
                }
                if (mli.goTextBgL != null) {
                    mli.goTextBgL.renderer.material = mat_bg_on;
                    ResetUv(mli.goTextBgL, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_L_ON]);
                }
                if (mli.goTextBgR != null) {
                    mli.goTextBgR.renderer.material = mat_bg_on;
                    ResetUv(mli.goTextBgR, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_R_ON]);
                }
            } else {
                if (mli.goTextBg != null) {
                    mli.goTextBg.renderer.material = mat_bg;
                    ResetUv(mli.goTextBg, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_M]);
                }
                if (mli.goTextBgL != null) {
                    mli.goTextBgL.renderer.material = mat_bg;
                    ResetUv(mli.goTextBgL, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_L]);
                }
                if (mli.goTextBgR != null) {
                    mli.goTextBgR.renderer.material = mat_bg;
                    ResetUv(mli.goTextBgR, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_R]);
                }
            }
        }
    }

    /// <summary>
    /// Makes stageId current, rebuilds the title, swaps the large and small map textures and
    /// rebuilds the stage's map objects hidden. The map ends parked at z 100 for the arrive leg. An
    /// unknown id leaves current_mapinfo as it was.
    /// </summary>
    public void ChangeMap(int stageId)
    {
        if (mapInfoList.Count > 0) {
            MapInfo mapInfo;
            for (int i = 0, len = mapInfoList.Count; i < len; i++) {
                mapInfo = (MapInfo)mapInfoList[i];
                if (mapInfo.StageId == stageId) {
                    current_mapinfo = mapInfo;
                    break;
                }
            }
        }

        ReleaseTitle();
        if (current_mapinfo != null) {
            BuildTitle(current_mapinfo.Name);
        }
        // The map returns to z 0 while its children are rebuilt, so their world positions come out
        // relative to its resting place.
        SetBuildMapLocation();
        goMap.renderer.material.mainTexture = current_mapinfo.texMap;
        goSmallMap.renderer.material.mainTexture = current_mapinfo.texMapS;
        ReleaseMapBtn();
        BuildObjectesOnMap();
        HideObjectOnMap();
        InitMapLocation();
    }



    /// <summary>
    /// NEW label bounce state. NewBasePos is the label's rest position in the map's local space,
    /// set by buildNew.
    /// </summary>
    private float moveNewPos = 0;
    private Vector3 NewBasePos = new Vector3();
    bool NewBaseMoveOn = true;
    int NewBaseMoveCnt = 0;

    /// <summary>
    /// Advances the shared phase by 4 rad/s and wraps it at π (about 0.79 s). Each wrap counts one
    /// half-cycle, and every third one is skipped by resetting the count. So the NEW label bobs
    /// toward the camera for two half-cycles, up to 0.2 units, and then rests for one.
    /// </summary>
    private void AnimationNew()
    {
        NewBaseAniRot += Time.deltaTime * 4;
        if (NewBaseAniRot > Mathf.PI) {
            NewBaseAniRot -= Mathf.PI;
            NewBaseMoveCnt++;
        }

        NewBaseMoveOn = true;
        if (NewBaseMoveCnt % 3 == 0) {
            NewBaseMoveOn = false;
            NewBaseMoveCnt = 0;
        }

        if (NewBaseMoveOn) {
            moveNewPos = Mathf.Sin(NewBaseAniRot) * MAP_COMPLETION_SECOND_OF_AWAY;
            if (goNew != null) {
                goNew.transform.localPosition = new Vector3(NewBasePos.x, NewBasePos.y, NewBasePos.z - moveNewPos);
            }
        }
    }

    /// <summary>
    /// Bobs the my-point marker ±0.3 units in local z around its rest point, following the shared
    /// phase.
    /// </summary>
    private void AnimationMyPos()
    {
        float movePos = 0;
        movePos = Mathf.Sin(NewBaseAniRot) * 0.3f;
        if (goMyPoint != null) {
            goMyPoint.transform.localPosition = new Vector3(BasePos_MyPoint.x, BasePos_MyPoint.y, BasePos_MyPoint.z + movePos);
        }
    }

    /// <summary>
    /// Sways the two arrows outward up to 1 unit from their rest positions, following the shared
    /// phase.
    /// </summary>
    private void AnimationSelectArrow()
    {
        float movePos = 0;
        movePos = Mathf.Sin(NewBaseAniRot) * 1f;
        if (goAreaSelectArrowL != null) {
            goAreaSelectArrowL.transform.localPosition = new Vector3(posAreaSelectArrowL.x - movePos, posAreaSelectArrowL.y, posAreaSelectArrowL.z);
        }
        if (goAreaSelectArrowR != null) {
            goAreaSelectArrowR.transform.localPosition = new Vector3(posAreaSelectArrowR.x + movePos, posAreaSelectArrowR.y, posAreaSelectArrowR.z);
        }
    }

    /// <summary>
    /// Every 2.09 s (π/2 at 0.75 rad/s) the dragon grows from its base size to double while fading
    /// from opaque to clear, then jumps back. At about 0.7 s the sine is 0.5, giving alpha 0.5 and
    /// 1.5× scale.
    /// </summary>
    private void AnimationDragon()
    {
        if (goDragonEff == null) {
            return;
        }

        AniRotDragon += Time.deltaTime * 0.75f;
        if (AniRotDragon > Mathf.PI * 0.5f) {
            AniRotDragon -= Mathf.PI * 0.5f;
        }
        float alphaVal = 0;
        float scaleVal = 0;
        alphaVal = Mathf.Sin(AniRotDragon) * 1f;
        scaleVal = Mathf.Sin(AniRotDragon) * 1f;

        goDragon.renderer.material.color = new Color(1, 1, 1, 1 - alphaVal);
        goDragon.transform.localScale = new Vector3(Dragon_Scale.x + Dragon_Scale.x * scaleVal, Dragon_Scale.y + Dragon_Scale.y * scaleVal, 1);
    }

    /// <summary>
    /// デイリーマッチボタンアニメーション.
    /// </summary>
    private void AnimationDailyMatchIconInMap()
    {
        // Hops the daily-match figure on a half-sine every 0.8 s. At 0.4 s it is at the peak,
        // offset by −30/1024 ≈ −0.029 local z units.
        if (goDailyMatchIconInMap != null) {
            dailyMathIconAnimeTime += Time.deltaTime;
            float animeHeight = -30.0f / 1024.0f;
            float animeDura = 0.8f;
            if (dailyMathIconAnimeTime > animeDura) {
                dailyMathIconAnimeTime -= animeDura;
            }
            float animeAngle = 180.0f * (dailyMathIconAnimeTime / animeDura);
            float rad = animeAngle * Mathf.PI / 180.0f;
            float moveZpos = Mathf.Sin(rad) * animeHeight;
            Vector3 movePos = dailyMatchIconPos;
            movePos.z = movePos.z + moveZpos;
            goDailyMatchIconInMap.transform.localPosition = movePos;
        }
    }

    /// <summary>
    /// Finds the area whose map button owns the hit collider and opens its URL, unless the spot is
    /// UNKNOWN. A match returns true even for an unknown spot, and pressing a spot cancels any list
    /// drag.
    /// </summary>
    private bool SelectMapBtn(Collider col)
    {
        bool ret = false;

        PushAreaSelectList = false;
        MapLocationInfo mapLocInfo;
        Collider mapLocCol = null;
        for (int i = 0, len = mapLocaionInfoList.Count; i < len; i++) {
            mapLocInfo = (MapLocationInfo)mapLocaionInfoList[i];
            if (mapLocInfo.goMapBtn != null) {
                mapLocCol = mapLocInfo.goMapBtn.GetComponent<MeshCollider>();
                if (mapLocCol == col) {
                    if (mapLocInfo.BtnType != (int)BTN_TYPE.UNKNOWN) {
                        Gui.LayoutManager.Receive(2, GetCallurl(mapLocInfo.Url));
                        lm.OpenIndicator();
						isWaitingDialog=true;
                    }
                    return true;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Finds the list item owning the hit collider and records the press: pointer position, item
    /// 0's start position and the tapped index. The drag and release handlers in InputProc read
    /// these.
    /// </summary>
    private bool SelectArea(Collider col)
    {
        bool ret = false;

        PushAreaSelectList = false;
        MapLocationInfo areaLocInfo;
        Collider areaLocCol = null;
        for (int i = 0, len = areaSelectList.Count; i < len; i++) {
            areaLocInfo = (MapLocationInfo)areaSelectList[i];
            if (areaLocInfo.goSelectBtn != null) {
                areaLocCol = areaLocInfo.goSelectBtn.GetComponent<MeshCollider>();
                if (areaLocCol == col) {
                    mposButtonDown = Input.mousePosition;

                    if (aryGoAreaSelect != null) {
                        PushAreaSelectList = true;
                        StartPos = new Vector3(aryGoAreaSelect[0].transform.position.x, aryGoAreaSelect[0].transform.position.y, aryGoAreaSelect[0].transform.position.z);
                        lastMovePos = StartPos;
                    }
                    clickAreaSelectListNo = i;

                    return true;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Unescapes the URL and inserts a slash before the first '?': "path/list?id=3" becomes
    /// "path/list/?id=3". URLs without a query are only unescaped.
    /// </summary>
    public string GetCallurl(string srcUrl)
    {
        string ret = string.Empty;
        ret = WWW.UnEscapeURL(srcUrl);
        int idx = ret.IndexOf("?");
        if (idx >= 0) {
            ret = ret.Insert(idx, "/");
        }
        return ret;
    }

    /// <summary>
    /// Builds the world-map plane once, facing the camera like the stage map and 5.5 times its
    /// size. It is placed so the current stage's point lies in front of the camera. It needs goMap
    /// and current_mapinfo.
    /// </summary>
    private void BuildMapWorld()
    {
        if (goMapWorld == null) {
            goMapWorld = GameObject.CreatePrimitive(PrimitiveType.Plane);
            goMapWorld.name = "WORLD MAP";
            goMapWorld.transform.Rotate(Vector3.up, 180);
            goMapWorld.transform.Rotate(Vector3.right, 90);
        }

        goMapWorld.renderer.material.shader = Shader.Find(SHADER_MAP_ALPHA_CUTOUT);
        goMapWorld.renderer.material.mainTexture = gTextures[(int)TEXNO.MAP_WORLD];

        float pump = goMap.transform.localScale.x * 5.5f;
        float high = goMap.transform.localScale.z * 5.5f;
        goMapWorld.transform.localScale = new Vector3(high, 1, pump);
        goMapWorld.transform.position = GetLocationMapWorld(current_mapinfo.WorldMapPosX, current_mapinfo.WorldMapPosY);
    }

    /// <summary>
    /// Places the world-map plane at the camera's x and y, at the map's far depth, shifted so the
    /// given point of its 1024-pixel texture is aligned with the camera. tex_x 512 puts the plane's
    /// centre at the camera's x. The y offset adds center_move_y so the point matches the stage
    /// map's centre.
    /// </summary>
    private Vector3 GetLocationMapWorld(float tex_x, float tex_y)
    {
        Vector3 ret;
        Vector3 zeroworldmappos = new Vector3(GameMainCamera.transform.position.x, GameMainCamera.transform.position.y, worldMap_near_z);
        Vector2 worldMapsize = new Vector2(goMapWorld.transform.localScale.x * 10, goMapWorld.transform.localScale.z * 10);

        Vector3 worldmappos_update = new Vector3(zeroworldmappos.x + worldMapsize.x * 0.5f, zeroworldmappos.y - worldMapsize.y * 0.5f, zeroworldmappos.z);
        ret = new Vector3(worldmappos_update.x - worldMapsize.x * tex_x / 1024,
                          worldmappos_update.y + worldMapsize.y * tex_y / 1024 + center_move_y,
                          worldmappos_update.z);

        return ret;
    }

    /// <summary>
    /// Sizes and places the stage map plane and derives mapWAt3D, mapHAt3D and the near and far
    /// positions. It then builds the small map and the shortcut buttons. On 640×960 at FOV 60 and
    /// depth 100, the visible height is 115.5 units. The map becomes 115.5 / 0.9375 × 0.667 ≈ 82.1
    /// units square, wider than the 77.0-unit visible width.
    /// </summary>
    private void BuildBgMap(MapInfo miselect, bool show = false)
    {
        Camera cam = GameMainCamera;
        float ratio_x = Screen.width * cam.rect.width;
        float ratio_y = Screen.height * cam.rect.height;
        float scrrat_mapx = ratio_x / ratio_y;

        float viewangle = cam.fieldOfView / 2;
        float deg_viewangle = Mathf.Deg2Rad * viewangle;
        float tan_angle = Mathf.Tan(deg_viewangle);
        // The map is assumed to sit at z 0, so the camera's |z| is the viewing distance.
        float len_dist_y = tan_angle * Mathf.Abs(cam.transform.position.z);
        float len_dist_x = len_dist_y * 2;

        float aspect_rate = 0.9375f;
        float len_hei = len_dist_x / aspect_rate;

        float mod_len_dist_y = len_dist_y * 2;

        float PLANE_SIZE = 10; //	Planeのサイズ
        float hosei_rateY = len_dist_x / PLANE_SIZE;

        // Plane scale that makes the map 1/0.9375 times the visible width, 8.21 in the example.
        float hosei_wide = len_hei / PLANE_SIZE * scrrat_mapx;

        mapWAt3D = hosei_wide * PLANE_SIZE;
        mapHAt3D = hosei_wide * PLANE_SIZE;

        // Shifts the map up by half the gap between visible height and map height, (11.55 − 8.21)
        // × 5 ≈ 16.7 units. The lines below then lower it by a 50-pixel band scaled by
        // lm.ScreenScale, about 6.0 units at scale 1.
        float center_y = (hosei_rateY - hosei_wide) * PLANE_SIZE / 2;
        float upperVal = cam.transform.position.y + center_y;

        lm = Gui.LayoutManager.GetInstance();
        float scale = lm.ScreenScale;

        float dispY = (50 * scale);
        float ratedispy = dispY / ratio_y;
        float clear_y = ratedispy * mod_len_dist_y;

        upperVal -= clear_y;
        center_move_y = center_y - clear_y;
        // With iphone5_flg the offset is a fixed 5.5 units above the camera.
        if (iphone5_flg) {
            float iphone5ScrollStartingY = 5.5f;
            upperVal = cam.transform.position.y + iphone5ScrollStartingY;
            center_move_y = iphone5ScrollStartingY;
        }

        if (goMap == null) {
            goMap = GameObject.CreatePrimitive(PrimitiveType.Plane);
            goMap.name = ONAME_MAPBG;
            goMap.transform.Rotate(Vector3.up, 180);
            goMap.transform.Rotate(Vector3.right, 90);
        }

        // The map's x equals the camera's x, so it is centred horizontally. List and transition
        // positions rely on that.
        goMap.transform.position = new Vector3(cam.transform.position.x, upperVal, 0);
        pos_map_near = goMap.transform.position;
        // The far position is 0.1 deeper. The world map's rest depth and the first fade-in's start
        // point both come from it.
        pos_map_far = new Vector3(pos_map_near.x, pos_map_near.y, pos_map_near.z + pos_map_dist_near_far);
        mapPos_Start = pos_map_far;

        worldMap_near_z = pos_map_far.z;

        goMap.transform.localScale = new Vector3(hosei_wide, 1, hosei_wide);
        goMap.SetActive(show);
        goMap.renderer.material.shader = Shader.Find(SHADER_MAP_AMBIENT_ALPHA);
        goMap.renderer.material.mainTexture = miselect.texMap;

        BuildSmallMap(miselect);

        // Only the daily-match button is built without a URL, and it is then dimmed.
        if (!string.IsNullOrEmpty(event_url)) {
            BuildShortCutEventButton(miselect);
        }

        BuildShortCutDailyMatchButton(miselect);

        if ( !string.IsNullOrEmpty(dailyQuestUrl) ) {
            BuildShortCutDailyQuestButton (miselect);
        }

        if ( !string.IsNullOrEmpty(emergencyQuestUrl) ) {
            BuildShortCutEmergencyButton(miselect);
        }
    }

    /// <summary>
    /// Shows the stage's small map as a 128-pixel square centred at pixel (432, 78) of the map, at
    /// z −2 in front of it.
    /// </summary>
    private void BuildSmallMap(MapInfo miselect)
    {
        if (goSmallMap == null) {
            goSmallMap = BuildCustomPlane("Small Map", SHADER_MAP_ALPHA_CUTOUT);
        }

        goSmallMap.transform.localScale = GetScaleBaseMapTex(smallmap_tes_w, smallmap_tes_h);
        Vector3 posMap_SmallMap = Get3DLocationOnMapByTexLoc(432, 78);
        goSmallMap.transform.position = new Vector3(posMap_SmallMap.x, posMap_SmallMap.y, -2);
        goSmallMap.renderer.material.mainTexture = miselect.texMapS;
    }

    /// <summary>
    /// Places the event button at shortcut slot 0. The slot's x is offset by half the button width
    /// and its y by the full height. With the 72×60 artwork it lands at pixel (448, 468).
    /// </summary>
    private void BuildShortCutEventButton(MapInfo miselect)
    {
        int idx = 0;

        float _w = UiTexSize[(int)UI_NO.EVENT_BTN].x;
        float _h = UiTexSize[(int)UI_NO.EVENT_BTN].y;
        Vector2 posInTexture = new Vector2(shortCutButtonPositions[idx].x + _w / 2, shortCutButtonPositions[idx].y + _h);
        Vector3 posInScreen = Get3DLocationOnMapByTexLoc(posInTexture.x, posInTexture.y);

        if (goEventBtn == null) {
            goEventBtn = BuildCustomPlane("Event Btn", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.EVENT_BTN]);
        }
        if (string.IsNullOrEmpty(event_url) == true) {
            SetPlaneColor(goEventBtn, new Color(1, 1, 1, 0.5f));
        }

        goEventBtn.transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.EVENT_BTN].x, UiTexSize[(int)UI_NO.EVENT_BTN].y);
        goEventBtn.transform.position = new Vector3(posInScreen.x, posInScreen.y, -2);
        goEventBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
    }

    /// <summary>
    /// Places the daily-match button at the slot from GetShortcutPositionIndex. It reuses the
    /// existing object, scales it from the event button's size, and dims it when its URL is empty.
    /// </summary>
    private void BuildShortCutDailyMatchButton(MapInfo miselect)
    {
        int idx = GetShortcutPositionIndex(UI_NO.DAILY_MATCH_BUTTON);

        float _w = UiTexSize[(int)UI_NO.DAILY_MATCH_BUTTON].x;
        float _h = UiTexSize[(int)UI_NO.DAILY_MATCH_BUTTON].y;
        Vector3 posInScreen = Get3DLocationOnMapByTexLoc(shortCutButtonPositions[idx].x + _w / 2, shortCutButtonPositions[idx].y + _h);

        GameObject goBtn = goDailyMatchBtn;
        if (goBtn == null) {
            goBtn = BuildCustomPlane("DailyMatchButton", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DAILY_MATCH_BUTTON]);
        }
        goBtn.transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.EVENT_BTN].x, UiTexSize[(int)UI_NO.EVENT_BTN].y);
        goBtn.transform.position = new Vector3(posInScreen.x, posInScreen.y, -3);
        goBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        if (string.IsNullOrEmpty(dailyMatchUrl)) {
            SetPlaneColor(goBtn, new Color(1, 1, 1, 0.5f));
        }
        goDailyMatchBtn = goBtn;
    }

    /// <summary>
    /// Places the daily-quest button at its slot, scaled from its own 77×64 size, and dims it when
    /// its URL is empty. It is only built when that URL is set.
    /// </summary>
    private void BuildShortCutDailyQuestButton(MapInfo miselect)
    {
        int idx = GetShortcutPositionIndex(UI_NO.DAILY_QUEST_BUTTON);

        float _w = UiTexSize[(int)UI_NO.DAILY_QUEST_BUTTON].x;
        float _h = UiTexSize[(int)UI_NO.DAILY_QUEST_BUTTON].y;
        Vector3 posInScreen = Get3DLocationOnMapByTexLoc(shortCutButtonPositions[idx].x + _w / 2, shortCutButtonPositions[idx].y + _h);

        GameObject goBtn = goDailyQuestBtn;
        if (goBtn == null) {
            goBtn = BuildCustomPlane("DailyQuestButton", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DAILY_QUEST_BUTTON]);
        }
        goBtn.transform.localScale = GetScaleBaseMapTex(_w, _h);
        goBtn.transform.position = new Vector3(posInScreen.x, posInScreen.y, -3);
        goBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        if (string.IsNullOrEmpty(dailyQuestUrl)) {
            SetPlaneColor(goBtn, new Color(1, 1, 1, 0.5f));
        }
        goDailyQuestBtn = goBtn;
    }

    /// <summary>
    /// Places the emergency-quest button at its slot, after the daily-quest button when both exist.
    /// </summary>
    private void BuildShortCutEmergencyButton(MapInfo miselect)
    {
        int idx = GetShortcutPositionIndex(UI_NO.EMERGENCY_QUEST_BUTTON);

        float _w = UiTexSize[(int)UI_NO.EMERGENCY_QUEST_BUTTON].x;
        float _h = UiTexSize[(int)UI_NO.EMERGENCY_QUEST_BUTTON].y;
        Vector3 posInScreen = Get3DLocationOnMapByTexLoc(shortCutButtonPositions[idx].x + _w / 2, shortCutButtonPositions[idx].y + _h);

        GameObject goBtn = goEmergencyQuestBtn;
        if (goBtn == null) {
            goBtn = BuildCustomPlane("EmergencyQuestButton", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.EMERGENCY_QUEST_BUTTON]);
        }
        goBtn.transform.localScale = GetScaleBaseMapTex(_w, _h);
        goBtn.transform.position = new Vector3(posInScreen.x, posInScreen.y, -3);
        goBtn.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        if (string.IsNullOrEmpty(emergencyQuestUrl)) {
            SetPlaneColor(goBtn, new Color(1, 1, 1, 0.5f));
        }
        goEmergencyQuestBtn = goBtn;
    }

    /// <summary>
    /// ショートカットボタンの配置位置のインデックスを返す.
    /// </summary>
    private int GetShortcutPositionIndex(UI_NO uiNo)
    {
        // Picks a slot in shortCutButtonPositions from which URLs are set. With event and
        // daily-quest URLs, the event button takes 0, daily match 1, daily quest 2 and emergency
        // 3. Without an event URL, daily match takes 0, daily quest 1, and emergency 2, or 1 when
        // there is no daily-quest URL.
        int idx = 0;
        switch (uiNo) {
        case UI_NO.EVENT_BTN:
            break;
        case UI_NO.DAILY_MATCH_BUTTON:
            if (!string.IsNullOrEmpty(event_url)) {
                idx++;
            }
            break;
        case UI_NO.DAILY_QUEST_BUTTON:
            idx = 1;
            if (!string.IsNullOrEmpty(event_url)) {
                idx++;
            }
            break;
        case UI_NO.EMERGENCY_QUEST_BUTTON:
            idx = 1;
            if (!string.IsNullOrEmpty(event_url)) {
                idx++;
            }
            if (!string.IsNullOrEmpty(dailyQuestUrl)) {
                idx++;
            }
            break;
        default:
            break;
        }
        return idx;
    }

    /// <summary>
    /// 画面上のマップの大きさを返す.
    /// </summary>
    public Vector2 CalcMapSizeInView()
    {
        // Projects the map's bottom-left and top-right pixels to the screen and returns the pixel
        // width and height between them.
        Vector3 leftBottom = Get3DLocationOnMapByTexLoc(0, 512);
        Vector3 rightTop = Get3DLocationOnMapByTexLoc(512, 0);
        Vector3 screenLeftBottom = GameMainCamera.WorldToScreenPoint(leftBottom);
        Vector3 screenRightTop = GameMainCamera.WorldToScreenPoint(rightTop);
        Vector2 size = new Vector2(screenRightTop.x - screenLeftBottom.x, screenRightTop.y - screenLeftBottom.y);
        return size;
    }

    /// <summary>
    /// Shows the stage name at pixel (30, 52) of the map, 5 units nearer the camera, with a
    /// background strip behind it. The text object and strip are reused across stages.
    /// </summary>
    private void BuildTitle(string TitleName)
    {
        int fontSize = 28;
        if (iphone5_flg) {
            fontSize = 24;
        }
        GameObject namePrefab = Resources.Load("prefabs/text/Arial3dText") as GameObject;
        if (goTitleName == null) {
            goTitleName = Instantiate(namePrefab) as GameObject;
        }
        goTitleName.name = "Title Name";
        Vector3 titlePos = Get3DLocationOnMapByTexLoc(30, 52);
        titlePos.z = titlePos.z - 5;
        goTitleName.transform.position = titlePos;
        goTitleName.transform.localScale = new Vector3(font_scale, font_scale, 1);
        TextMesh tm = goTitleName.GetComponent<TextMesh>();
        tm.text = TitleName;
        tm.anchor = TextAnchor.MiddleLeft;
        tm.fontSize = fontSize;
        tm.renderer.material.color = new Color(1, 0.8196f, 0.48235f, 1);
        BuildTitleBg(titlePos);
    }

    /// <summary>
    /// Puts the name strip at the map's left edge, shifted right by 1.2 of its half-width. It sits
    /// 2 units behind the title text so the text draws on top.
    /// </summary>
    private void BuildTitleBg(Vector3 bgPosBase)
    {
        Vector3 bgPos = Get3DLocationOnMapByTexLoc(0, 50);
        if (goTitleNameBgImg == null) {
            goTitleNameBgImg = BuildCustomPlane("Title Name Bg", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.MAPNAME_BASE]);
        }
        goTitleNameBgImg.transform.localScale = GetScaleBaseMapTex(UiTexSize[(int)UI_NO.MAPNAME_BASE].x, UiTexSize[(int)UI_NO.MAPNAME_BASE].y);
        Bounds bgBounds = goTitleNameBgImg.renderer.bounds;
        goTitleNameBgImg.transform.position = new Vector3(bgPos.x + bgBounds.extents.x * 1.2f, bgPos.y, bgPosBase.z + 2);
        goTitleNameBgImg.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
    }

    /// <summary>
    /// Destroys the title text and any entries of goTitleNameBg. The strip image in
    /// goTitleNameBgImg is kept and reused.
    /// </summary>
    private void ReleaseTitle()
    {
        if (goTitleName != null) {
            UnityEngine.Object.Destroy(goTitleName);
            goTitleName = null;
        }
        if (goTitleNameBg != null) {
            for (int i = 0, len = goTitleNameBg.Length; i < len; i++) {
                if (goTitleNameBg[i] != null) {
                    UnityEngine.Object.Destroy(goTitleNameBg[i]);
                    goTitleNameBg[i] = null;
                }
            }
            goTitleNameBg = null;
        }
    }

    void OnGUI()
    {
    }

    public GameObject BuildTextBg(GameObject goText, TEXNO bgtxtTexno)
    {
        return BuildTextBg(goText, bgtxtTexno, 1, null);
    }

    public GameObject BuildTextBg(GameObject goText, TEXNO bgtxtTexno, float bgScale)
    {
        return BuildTextBg(goText, bgtxtTexno, bgScale, null);
    }

    public GameObject BuildTextBg(GameObject goText, TEXNO bgtxtTexno, GameObject goTextBgReset)
    {
        return BuildTextBg(goText, bgtxtTexno, 1, goTextBgReset);
    }

    /// <summary>
    /// Sizes a GUITexture background to a GUIText's screen rectangle as fractions of the viewport,
    /// scaled by bgScale. The centre is moved according to the text's anchor, and a given object is
    /// reused instead of creating one.
    /// </summary>
    public GameObject BuildTextBg(GameObject goText, TEXNO bgtxtTexno, float bgScale, GameObject goTextBgReset)
    {
        GameObject goTextBg = null;
        Camera cam = GameMainCamera;
        GUIText guiText = goText.GetComponent<GUIText>();
        float ratio_x = Screen.width * cam.rect.width;
        float ratio_y = Screen.height * cam.rect.height;
        float rate_w = guiText.GetScreenRect().width / ratio_x;
        float rate_h = guiText.GetScreenRect().height / ratio_y;

        if (goTextBgReset == null) {
            goTextBg = new GameObject();
            goTextBg.name = "Text Bg";
            goTextBg.AddComponent<GUITexture>();
        } else {
            goTextBg = goTextBgReset;
        }

        Vector3 bgPos;
        // GUI coordinates are viewport fractions, so half the text's fractional width shifts a
        // left-anchored text's background to be centred on it.
        if (guiText.anchor == TextAnchor.MiddleLeft) {
            bgPos = new Vector3(goText.transform.position.x + rate_w * 0.5f, goText.transform.position.y, goText.transform.position.z - pos_map_dist_near_far);
        } else if (guiText.anchor == TextAnchor.UpperLeft) {
            bgPos = new Vector3(goText.transform.position.x + rate_w * 0.5f, goText.transform.position.y - rate_h * 0.5f, goText.transform.position.z - pos_map_dist_near_far);
        } else if (guiText.anchor == TextAnchor.UpperCenter) {
            bgPos = new Vector3(goText.transform.position.x, goText.transform.position.y, goText.transform.position.z - pos_map_dist_near_far);
        } else {
            bgPos = new Vector3(goText.transform.position.x, goText.transform.position.y, goText.transform.position.z - pos_map_dist_near_far);
        }
        goTextBg.transform.position = bgPos;
        goTextBg.transform.localScale = new Vector3(rate_w * bgScale, rate_h * bgScale, 1);
        goTextBg.guiTexture.texture = gTextures[(int)bgtxtTexno];

        return goTextBg;
    }

    /// <summary>
    /// レスポンスのJSONを解析してマップ情報を取得する.
    /// </summary>
    public bool CheckParseJsonForJsonObject(string str)
    {
        // Reads the reply into the stage and area lists and the shortcut URLs. It returns true
        // only for resultCode 1 with both stages and areas present. The lists are appended to, so
        // they must have been emptied by ReleaseAllGameObj. A null string returns false without
        // parsing.
        bool result = false;
        if (str == null) {
            return result;
        }

        JSONObject json = new JSONObject(str, -2, false, false);
        int resultCode = (int)json.GetField(RESULT_CODE).n;
        // Any other result code returns false, which InitDisp turns into the API error screen.
        if (resultCode == 1) {
            if (json.HasField("mapType")) {
                int newMapType = (int)json.GetField("mapType").n;
                // A different region changes every image path, so the cached textures are dropped
                // and LoadAsset fetches them again.
                if (mapType != newMapType) {
                    ReleaseTexture();
                }
                mapType = newMapType;
            } else {
                mapType = -1;
            }

            if (json.GetField(EVENT_URL)) {
                event_url = WWW.UnEscapeURL(json.GetField(EVENT_URL).str);
            }
            if (json.GetField(DAILY_MATCH_URL)) {
                dailyMatchUrl = WWW.UnEscapeURL(json.GetField(DAILY_MATCH_URL).str);
            }
            if (json.GetField(DAILY_QUEST_URL)) {
                dailyQuestUrl = WWW.UnEscapeURL(json.GetField(DAILY_QUEST_URL).str);
            }
            if (json.GetField(EMERGENCY_QUEST_URL)) {
                emergencyQuestUrl = WWW.UnEscapeURL(json.GetField(EMERGENCY_QUEST_URL).str);
            }

            // 初回クリアしたエリアのチェック.
            if (json.GetField(CLEAR_AREA_ID_LIST)) {
                JSONObject clearAreaIds = json.GetField(CLEAR_AREA_ID_LIST);
                if (clearAreaIds != null) {
                    int i = 0;
                    // Ids are read from index0 upward until the first missing index.
                    while (true) {
                        JSONObject idObj = clearAreaIds.GetField("index" + i);
                        if (idObj == null) {
                            break;
                        }
                        EaGameCenter.SendAchievementForQuest((int)idObj.n);
                        i++;
                    }
                }
            }

            // メニュー遷移リンク.
            menuLinkDic.Clear();
            // Each of the three links is stored only when its key is present. The dictionary was
            // cleared just above, so no link survives from an earlier reply.
            if (json.GetField(MENU_URL_LIST)) {
                JSONObject menuUrls = json.GetField(MENU_URL_LIST);
                if (menuUrls != null) {
                    if (menuUrls.GetField(MENU_URL_PROMOTION)) {
                        menuLinkDic.Add(AreaSelectMenu.MENU_GENIE, WWW.UnEscapeURL(menuUrls.GetField(MENU_URL_PROMOTION).str));
                    }
                    if (menuUrls.GetField(MENU_URL_EQUIPMENT_EXCHANGE)) {
                        menuLinkDic.Add(AreaSelectMenu.MENU_DRAGON, WWW.UnEscapeURL(menuUrls.GetField(MENU_URL_EQUIPMENT_EXCHANGE).str));
                    }
                    if (menuUrls.GetField(MENU_URL_MEDAL_EXCHANGE)) {
                        menuLinkDic.Add(AreaSelectMenu.MENU_ROSENBURG, WWW.UnEscapeURL(menuUrls.GetField(MENU_URL_MEDAL_EXCHANGE).str));
                    }
                }
            }

            // ステージ情報.
            JSONObject stages = json.GetField(STAGE_INFO_LIST);
            // Without stages the method returns false. Anything already stored, such as URLs and
            // mapType, stays set.
            if (stages == null) {
                return result;
            }
            // Stages are read from index0 until the first gap. A stage's position in mapInfoList
            // fixes its texture keys in LoadAsset.
            for (int i = 0; ; i++) {
                MapInfo mapInfo = new MapInfo();
                JSONObject stage = stages.GetField("index" + i);
                if (stage == null) {
                    break;
                }
                JSONObjectWrapper stageWrapper = new JSONObjectWrapper(stage);
                if (stage.GetField(STAGE_ID)) {
                    mapInfo.StageId = (int)stage.GetField(STAGE_ID).n;
                }
                if (stage.GetField(STAGE_NAME)) {
                    mapInfo.Name = stageWrapper.GetUnicodeString(STAGE_NAME, string.Empty);
                }
                if (stage.GetField(MAP_IMAGE_NAME)) {
                    mapInfo.ImgName = stage.GetField(MAP_IMAGE_NAME).str;
                }
                if (stage.GetField(MAP_IMAGE_NAME_S)) {
                    mapInfo.ImgNameS = stage.GetField(MAP_IMAGE_NAME_S).str;
                }
                if (stage.GetField(IS_CURRENT)) {
                    mapInfo.IsCurrent = stageWrapper.GetInt(IS_CURRENT, 0) == 1;
                }
                if (stage.GetField(WORLD_MAP_POS_X)) {
                    mapInfo.WorldMapPosX = stage.GetField(WORLD_MAP_POS_X).f;
                }
                if (stage.GetField(WORLD_MAP_POS_Y)) {
                    mapInfo.WorldMapPosY = stage.GetField(WORLD_MAP_POS_Y).f;
                }
                mapInfoList.Add(mapInfo);
            }

            // レイヤー情報.
            JSONObject areas = json.GetField(AREA_LIST);
            if (areas == null) {
                return result;
            }
            for (int i = 0; ; i++) {
                JSONObject area = areas.GetField("index" + i);
                if (area == null) {
                    break;
                }
                JSONObjectWrapper areaWrapper = new JSONObjectWrapper(area);
                MapLocationInfo mli = new MapLocationInfo();
                if (area.GetField(QUEST_TYPE)) {
                    mli.QuestType = (int)area.GetField(QUEST_TYPE).n;
                }
                if (area.GetField(AREA_ID)) {
                    mli.AreaId = (int)area.GetField(AREA_ID).n;
                }
                if (area.GetField(STAGE_ID)) {
                    mli.StageId = (int)area.GetField(STAGE_ID).n;
                }
                if (area.GetField(AREA_NAME)) {
                    mli.Name = areaWrapper.GetUnicodeString(AREA_NAME, string.Empty);
                }
                if (area.GetField(AREA_NAME_POS_X)) {
                    mli.NamePosX = area.GetField(AREA_NAME_POS_X).f;
                }
                if (area.GetField(AREA_NAME_POS_Y)) {
                    mli.NamePosY = area.GetField(AREA_NAME_POS_Y).f;
                }
                if (area.GetField(AREA_NAME_ALIGN)) {
                    mli.NameAlign = (int)area.GetField(AREA_NAME_ALIGN).n;
                }
                if (area.GetField(SPOT_TYPE)) {
                    mli.BtnType = (int)area.GetField(SPOT_TYPE).n;
                }
                if (area.GetField(SPOT_POS_X)) {
                    mli.BtnPosX = area.GetField(SPOT_POS_X).f;
                }
                if (area.GetField(SPOT_POS_Y)) {
                    mli.BtnPosY = area.GetField(SPOT_POS_Y).f;
                }
                if (area.GetField(SPOT_DISPLAY_ON_TOP)) {
                    mli.BtnFront = (int)area.GetField(SPOT_DISPLAY_ON_TOP).n == 1;
                }
                if (area.GetField(IS_NEW)) {
                    mli.StatusNew = (int)area.GetField(IS_NEW).n == 1;
                }
                if (area.GetField(IS_LAST_VISITED)) {
                    mli.StatusMyPoint = (int)area.GetField(IS_LAST_VISITED).n == 1;
                }
                if (area.GetField(FIGURE_POS_X)) {
                    mli.FigurePosX = area.GetField(FIGURE_POS_X).f;
                }
                if (area.GetField(FIGURE_POS_Y)) {
                    mli.FigurePosY = area.GetField(FIGURE_POS_Y).f;
                }
                if (area.GetField(AREA_URL)) {
                    mli.Url = WWW.UnEscapeURL(area.GetField(AREA_URL).str);
                }

                // The integers are added before the string conversion, so QuestType 1 with AreaId
                // 12 gives the key "13". A later area with the same key replaces the earlier one.
                string key = (mli.QuestType + mli.AreaId) + string.Empty;
                if (dicBgImageId.ContainsKey(key)) {
                    dicBgImageId[key] = mli;
                } else {
                    dicBgImageId.Add(key, mli);
                }

                // Only areas with a spot on the map and a known type get a list item. Every area
                // still goes into mapLocaionInfoList for the map.
                if (mli.BtnPosX > 0 && mli.BtnPosY > 0 && mli.BtnType != (int)BTN_TYPE.UNKNOWN) {
                    areaSelectList.Add(mli);
                }
                mapLocaionInfoList.Add(mli);
            }
            // Reached only after both lists were read completely.
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Builds the area's name text at its pixel position on the map, parented to the map. It uses a
    /// depth-tested text shader so map layers can cover it. An empty or null name returns null and
    /// builds nothing.
    /// </summary>
    private GameObject BuildAreaNameText(MapLocationInfo mli, GameObject goAreaName)
    {
        if (mli.Name == null || mli.Name.Length == 0) {
            return null;
        }

        GameObject namePrefab = Resources.Load("prefabs/text/Arial3dText") as GameObject;
        if (goAreaName == null) {
            goAreaName = Instantiate(namePrefab) as GameObject;
        }
        goAreaName.name = "AreaNameOnMap";
        goAreaName.renderer.material.shader = Shader.Find("Custom/Text_ZBuffer");
        goAreaName.transform.position = Get3DLocationOnMapByTexLoc(mli.NamePosX, mli.NamePosY);
        TextMesh tm = goAreaName.GetComponent<TextMesh>();
        tm.text = mli.Name;
        if (mli.NameAlign == (int)NAME_ALIGN.LEFT) {
            tm.anchor = TextAnchor.MiddleLeft;
        } else if (mli.NameAlign == (int)NAME_ALIGN.CENTER) {
            tm.anchor = TextAnchor.MiddleCenter;
        }
        if (iphone5_flg) {
            tm.fontSize = 21;
        } else {
            tm.fontSize = 24;
        }
        goAreaName.transform.localScale = new Vector3(font_scale, font_scale, 1);
        goAreaName.transform.parent = goMap.transform;

        return goAreaName;
    }

    /// <summary>
    /// Creates the middle strip of the name background sized to the text plus a margin of 0.2 font
    /// scale, with no material of its own until mat_bg is assigned. It also adds the NEW, EVENT or
    /// BATTLE label at the strip's top-left. Only one of each label object exists, and each call
    /// destroys the previous one.
    /// </summary>
    private GameObject BuildAreaNameBg(MapLocationInfo mli, GameObject goAreaName, GameObject gotextBg)
    {
        TextMesh tm = goAreaName.GetComponent<TextMesh>();
        Bounds textBounds = tm.renderer.bounds;
        Vector3 margin = new Vector3(font_scale * 0.2f, font_scale * 0.2f, 0);

        gotextBg = BuildCustomPlane("AreaNameBg", null, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_M]);
        // A left-anchored text starts at its position, so the strip is centred half the text width
        // to the right. Centred text shares its position.
        if (mli.NameAlign == (int)NAME_ALIGN.LEFT) {
            gotextBg.transform.position = new Vector3(goAreaName.transform.position.x + textBounds.extents.x, goAreaName.transform.position.y, name_bg_zpos);
        } else if (mli.NameAlign == (int)NAME_ALIGN.CENTER) {
            gotextBg.transform.position = new Vector3(goAreaName.transform.position.x, goAreaName.transform.position.y, name_bg_zpos);
        }
        // For a text 6 units wide and 2 high at font scale 1, the strip becomes 6.2 by 2.2.
        gotextBg.transform.localScale = new Vector3(textBounds.extents.x * 2 + margin.x, textBounds.extents.y * 2 + margin.y, 1);
        gotextBg.renderer.material = mat_bg;

        Bounds bgBounds = gotextBg.renderer.bounds;
        // Labels start at the strip's left edge, 0.5 above its top.
        Vector3 labelPos = new Vector3(gotextBg.transform.position.x - bgBounds.extents.x, gotextBg.transform.position.y + (bgBounds.extents.y + 0.5f), gotextBg.transform.position.z);
        if (mli.StatusNew) {
            buildNew(labelPos);
        }
        switch (mli.QuestType) {
        case (int)eQUEST_TYPE.EVENT_QUEST:
            BuildEvent(labelPos);
            break;
        case (int)eQUEST_TYPE.DAILY_MATCH_QUEST:
            BuildBattleLabelInMap(labelPos);
            break;
        default:
            break;
        }
        gotextBg.transform.parent = goMap.transform;

        return gotextBg;
    }

    /// <summary>
    /// Adds the left cap of the name background, as high as the middle strip with the 9:28 shape of
    /// its artwork. It is placed flush against the strip's left edge and shares mat_bg.
    /// </summary>
    private GameObject BuildAreaNameBgL(GameObject gotextBg)
    {
        GameObject goBgL = BuildCustomPlane("AreaNameBg L", null, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_L]);
        Bounds bgBounds = gotextBg.renderer.bounds;
        float height = bgBounds.extents.y * 2 * 1;
        // For a strip 2.8 units high the cap is 2.8 × 9 / 28 = 0.9 units wide.
        float width = height * UiTexSize[(int)UI_NO.TEXTBASE_L].x / UiTexSize[(int)UI_NO.TEXTBASE_L].y;
        goBgL.transform.localScale = new Vector3(width, height, name_bg_zpos);
        Bounds bgLBounds = goBgL.renderer.bounds;
        Vector3 pos = new Vector3(gotextBg.transform.position.x - bgBounds.extents.x - bgLBounds.extents.x, gotextBg.transform.position.y, gotextBg.transform.position.z);
        goBgL.transform.position = pos;
        goBgL.renderer.material = mat_bg;
        goBgL.transform.parent = goMap.transform;

        return goBgL;
    }

    /// <summary>
    /// Adds the right cap, sized like the left cap from TEXTBASE_L's proportions and placed flush
    /// against the strip's right edge. It ends up using mat_bg.
    /// </summary>
    private GameObject BuildAreaNameBgR(GameObject gotextBg)
    {
        GameObject goBgR = BuildCustomPlane("AreaNameBg R", null, (Vector2[])uv_list[(int)UI_NO.TEXTBASE_R]);
        Bounds bgBounds = gotextBg.renderer.bounds;
        float height = bgBounds.extents.y * 2 * 1;
        float width = height * UiTexSize[(int)UI_NO.TEXTBASE_L].x / UiTexSize[(int)UI_NO.TEXTBASE_L].y;
        goBgR.transform.localScale = new Vector3(width, height, name_bg_zpos);
        Bounds bgRBounds = goBgR.renderer.bounds;
        Vector3 pos = new Vector3(gotextBg.transform.position.x + bgBounds.extents.x + bgRBounds.extents.x, gotextBg.transform.position.y, gotextBg.transform.position.z);
        goBgR.renderer.material = new Material(Shader.Find(SHADER_MAP_ALPHA));
        goBgR.transform.position = pos;
        goBgR.renderer.material = mat_bg;
        goBgR.transform.parent = goMap.transform;

        return goBgR;
    }

    /// <summary>
    /// Creates the single NEW label beside pos, sized as the map's share of its 37×22 pixels. Its
    /// rest position is kept in the map's local space so AnimationNew can bob it while the map
    /// moves.
    /// </summary>
    private void buildNew(Vector3 pos)
    {
        if (goNew != null) {
            UnityEngine.Object.Destroy(goNew);
        }
        goNew = null;
        goNew = BuildCustomPlane("NEW", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.MAP_NEW]);
        goNew.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goNew.renderer.material.shader = Shader.Find(SHADER_MAP_ALPHA);
        float rate_h = UiTexSize[(int)UI_NO.MAP_NEW].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.MAP_NEW].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        goNew.transform.localScale = new Vector3(width, height, 1);
        Bounds newBounds = goNew.renderer.bounds;
        NewBasePos = new Vector3(pos.x + newBounds.extents.x, pos.y, pos.z - pos_map_dist_near_far);
        goNew.transform.position = NewBasePos;
        goNew.transform.parent = goMap.transform;
        // Read back after parenting, because AnimationNew sets localPosition.
        NewBasePos = goNew.transform.localPosition;
    }

    /// <summary>
    /// Creates the single EVENT label beside pos, sized from its pixel size relative to the
    /// 512-pixel map.
    /// </summary>
    private void BuildEvent(Vector3 pos)
    {
        if (goEvent != null) {
            UnityEngine.Object.Destroy(goEvent);
        }
        goEvent = null;
        goEvent = BuildCustomPlane("EVENT", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.MAP_EVENT]);
        goEvent.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        float rate_h = UiTexSize[(int)UI_NO.MAP_EVENT].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.MAP_EVENT].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        goEvent.transform.localScale = new Vector3(width, height, 1);
        Bounds eventBounds = goEvent.renderer.bounds;
        goEvent.transform.position = new Vector3(pos.x + eventBounds.extents.x, pos.y, pos.z - pos_map_dist_near_far);
        goEvent.transform.parent = goMap.transform;
    }

    /// <summary>
    /// Creates the single daily-match BATTLE label beside pos, 0.3 higher and 0.2 nearer the camera
    /// than the other labels.
    /// </summary>
    private void BuildBattleLabelInMap(Vector3 pos)
    {
        if (goBattleLabel != null) {
            UnityEngine.Object.Destroy(goBattleLabel);
        }
        goBattleLabel = null;
        goBattleLabel = BuildCustomPlane("EVENT", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.BATTLE_LABEL]);
        goBattleLabel.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        float rate_h = UiTexSize[(int)UI_NO.BATTLE_LABEL].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.BATTLE_LABEL].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        goBattleLabel.transform.localScale = new Vector3(width, height, 1);
        Bounds labelBounds = goBattleLabel.renderer.bounds;
        goBattleLabel.transform.position = new Vector3(pos.x + labelBounds.extents.x, pos.y + 0.3f, pos.z - 0.2f);
        goBattleLabel.transform.parent = goMap.transform;
    }

    /// <summary>
    /// Creates the my-point marker at pos, parented to the map. Its bob base is stored in local
    /// space, 0.5 higher and 0.6 nearer the camera than the spot. Only one marker exists, so with
    /// several last-visited areas the last one built keeps it.
    /// </summary>
    private void BuildMyPoint(Vector3 pos)
    {
        if (goMyPoint != null) {
            UnityEngine.Object.Destroy(goMyPoint);
            goMyPoint = null;
        }
        goMyPoint = BuildCustomPlane("MyPoint", SHADER_MAP_ALPHA, (Vector2[])uv_list[(int)UI_NO.MY_POINT]);
        goMyPoint.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        goMyPoint.renderer.material.shader = Shader.Find(SHADER_MAP_ALPHA);
        float rate_h = UiTexSize[(int)UI_NO.MY_POINT].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.MY_POINT].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        goMyPoint.transform.localScale = new Vector3(width, height, 1);
        BasePos_MyPoint = new Vector3(pos.x, pos.y, pos.z);
        goMyPoint.transform.position = BasePos_MyPoint;
        goMyPoint.transform.parent = goMap.transform;
        // AnimationMyPos adds its bob to this base every frame, so the marker sits at the offset
        // position from the first displayed frame.
        BasePos_MyPoint = new Vector3(goMyPoint.transform.localPosition.x, goMyPoint.transform.localPosition.y + 0.5f, goMyPoint.transform.localPosition.z - 0.6f);
    }

    /// <summary>
    /// Only event quests get a dragon figure, placed at the area's figure position and sized from
    /// its 119×97 artwork. Its local position and scale are saved for AnimationDragon, and its glow
    /// effect is built behind it.
    /// </summary>
    private GameObject BuildDragon(MapLocationInfo mli)
    {
        if (mli.QuestType != (int)eQUEST_TYPE.EVENT_QUEST) {
            return null;
        }

        if (goDragon != null) {
            UnityEngine.Object.Destroy(goDragon);
            goDragon = null;
        }
        goDragon = BuildCustomPlane("Dragon", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DRAGON]);
        goDragon.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        float rate_h = UiTexSize[(int)UI_NO.DRAGON].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.DRAGON].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        Dragon_Scale = new Vector3(width, height, 1);
        goDragon.transform.localScale = Dragon_Scale;
        BasePos_Dragon = Get3DLocationOnMapByTexLoc(mli.FigurePosX, mli.FigurePosY);
        goDragon.renderer.material.color = new Color(1, 1, 1, 1);
        goDragon.transform.position = BasePos_Dragon;
        goDragon.transform.parent = goMap.transform;
        // Read back after parenting, since the pulse in AnimationDragon sets local scale.
        BasePos_Dragon = goDragon.transform.localPosition;
        Dragon_Scale = goDragon.transform.localScale;

        BuildDragonEff();

        return goDragon;
    }

    /// <summary>
    /// Daily-match quests get a figure at their figure position, with its local rest position saved
    /// for the hop animation. One figure exists at a time.
    /// </summary>
    private void BuildDailyMatchIconInMap(MapLocationInfo mli)
    {
        if (mli.QuestType != (int)eQUEST_TYPE.DAILY_MATCH_QUEST) {
            return;
        }

        if (goDailyMatchIconInMap != null) {
            DestroyGameObject(ref goDailyMatchIconInMap);
        }
        GameObject goIcon = BuildCustomPlane("DailyMatchMapIcon", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DAILY_MATCH_MAP_ICON]);
        goIcon.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        float rate_h = UiTexSize[(int)UI_NO.DAILY_MATCH_MAP_ICON].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.DAILY_MATCH_MAP_ICON].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        Vector3 iconScale = new Vector3(width, height, 1);
        goIcon.transform.localScale = iconScale;
        Vector3 iconPos = Get3DLocationOnMapByTexLoc(mli.FigurePosX, mli.FigurePosY);
        goIcon.renderer.material.color = new Color(1, 1, 1, 1);
        goIcon.transform.position = iconPos;
        goIcon.transform.parent = goMap.transform;
        dailyMatchIconPos = goIcon.transform.localPosition;
        goDailyMatchIconInMap = goIcon;
    }

    /// <summary>
    /// Places the glow quad 0.1 behind the dragon at the same size as the artwork. AnimationDragon
    /// skips its pulse while this object is missing.
    /// </summary>
    private void BuildDragonEff()
    {
        if (goDragon == null) {
            return;
        }

        if (goDragonEff != null) {
            UnityEngine.Object.Destroy(goDragonEff);
            goDragonEff = null;
        }
        goDragonEff = BuildCustomPlane("DragonEff", SHADER_MAP_AMBIENT_ALPHA, (Vector2[])uv_list[(int)UI_NO.DRAGON_EFF]);
        goDragonEff.renderer.material = new Material(Shader.Find(SHADER_MAP_AMBIENT_ALPHA));
        goDragonEff.renderer.material.mainTexture = gTextures[(int)TEXNO.AREA_SELECT_UI];
        float rate_h = UiTexSize[(int)UI_NO.DRAGON_EFF].y / 512;
        float rate_w = UiTexSize[(int)UI_NO.DRAGON_EFF].x / 512;
        Bounds mapBounds = goMap.renderer.bounds;
        float height = mapBounds.extents.y * 2 * rate_h;
        float width = mapBounds.extents.x * 2 * rate_w;
        goDragonEff.transform.localScale = new Vector3(width, height, 1);
        goDragonEff.renderer.material.color = new Color(1, 1, 1, 1);
        goDragonEff.transform.position = new Vector3(goDragon.transform.position.x, goDragon.transform.position.y, goDragon.transform.position.z + pos_map_dist_near_far);
        goDragonEff.transform.parent = goMap.transform;
    }

    /// <summary>
    /// The shorter overloads default to the ambient-alpha shader and a UV quad covering the whole
    /// texture.
    /// </summary>
    private GameObject BuildCustomPlane(string name)
    {
        return BuildCustomPlane(name, SHADER_MAP_AMBIENT_ALPHA);
    }

    private GameObject BuildCustomPlane(string name, string shaderName)
    {
        Vector2[] uv = new Vector2[] {
            new Vector2(0, 1),
            new Vector2(1, 1),
            new Vector2(1, 0),
            new Vector2(0, 0),
        };
        return BuildCustomPlane(name, shaderName, uv);
    }

    /// <summary>
    /// Builds a 1×1 quad centred on its origin, with vertices top-left, top-right, bottom-right,
    /// bottom-left. Every UV array used here follows that order. A MeshCollider makes it hittable
    /// by InputProc's raycasts, which tell objects apart by the name given here. A null shaderName
    /// leaves the renderer without a material for the caller to assign.
    /// </summary>
    private GameObject BuildCustomPlane(string name, string shaderName, Vector2[] uv)
    {
        GameObject goPlane = null;
        if (name == null || name.Length == 0) {
            goPlane = new GameObject("CustomPanel");
        } else {
            goPlane = new GameObject(name);
        }

        MeshRenderer meshRenderer = goPlane.AddComponent<MeshRenderer>();
        if (shaderName != null) {
            meshRenderer.material = new Material(Shader.Find(shaderName));
        }

        MeshFilter meshFilter = goPlane.AddComponent<MeshFilter>();
        meshFilter.mesh = new Mesh();
        Mesh mesh = meshFilter.sharedMesh;
        mesh.name = "CustomPanel";
        mesh.vertices = new Vector3[] {
            new Vector3(-0.5f, 0.5f, 0),
            new Vector3(0.5f, 0.5f, 0),
            new Vector3(0.5f, -0.5f, 0),
            new Vector3(-0.5f, -0.5f, 0),
        };
        // Two triangles, 0-1-2 and 2-3-0, cover the quad.
        mesh.triangles = new int[] { 0, 1, 2, 2, 3, 0 };
        mesh.uv = uv;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.Optimize();

        goPlane.transform.position = new Vector3(0, 0, 0);
        goPlane.transform.localScale = new Vector3(1, 1, 1);
        // Added after the mesh is set, so the collider is sized to the quad.
        goPlane.AddComponent(typeof(MeshCollider));

        return goPlane;
    }

    /// <summary>
    /// Tints through vertex colours on the plane's own mesh. Shaders that ignore vertex colour show
    /// no change.
    /// </summary>
    private void SetPlaneColor(GameObject gameObj, Color color)
    {
        MeshFilter meshFilter = gameObj.GetComponent<MeshFilter>();
        if (meshFilter != null) {
            Mesh mesh = meshFilter.sharedMesh;
            mesh.colors = new Color[] { color, color, color, color };
        }
    }

    /// <summary>
    /// Swaps the quad's UVs, which is how list items and name strips switch between lit and unlit
    /// artwork. A null object is ignored.
    /// </summary>
    private void ResetUv(GameObject go, Vector2[] uv)
    {
        if (go == null) {
            return;
        }
        MeshFilter meshFilter = go.GetComponent<MeshFilter>();
        meshFilter.mesh.uv = uv;
    }

    /// <summary>
    /// Frees unused assets and collects garbage before starting the quest-area API call.
    /// CheckResponse then polls it each frame.
    /// </summary>
    public void StartRequest()
    {
        questAreaRequest = null;
        Gui.LayoutManager.GetInstance().OpenIndicator();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        questAreaRequest = new ApiConnect();
        questAreaRequest.Init(ApiUrl.API_ID.QUEST_AREA_API, true, true, false);
        questAreaRequest.Start();
        mode = MODE.CheckRequest;
    }

    /// <summary>
    /// Counts down the pre-request wait, 0.5 s from Begin, then starts the request on the next
    /// frame.
    /// </summary>
    private void ProcessWaitRequest()
    {
        waitSeconds -= Time.deltaTime;
        if (waitSeconds <= 0) {
            waitSeconds = 0;
            mode = MODE.Request;
        }
    }

    /// <summary>
    /// 画像キャッシュを削除してデータ更新を促す.
    /// </summary>
    private void ClearCahce()
    {
        // Handles a reply or load failure that requires a cache reset. It parks the mode in
        // RequestError, unlocks the footer and closing, empties the texture cache and the disk
        // cache, and shows the data-update alert. Nothing here restarts the flow.
        mode = MODE.RequestError;
        isTocuhLock = false;
        lm.FooterTouchUnLock();
        lm.IsCloseLock = false;
        ReleaseTexture();
        lm.ClearCacheDisk();
        lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.DATA_UPDATE), null, null);
    }
}

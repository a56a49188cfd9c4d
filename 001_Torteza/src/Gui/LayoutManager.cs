using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Scene;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using PARTS_URL = Web.LayoutUrl.PARTS_URL;

namespace Gui
{
	/// <summary>
	/// Owns the web views (parts) of the hybrid screens and the scene changes the pages ask for.
	/// A layout is a numbered set of parts (main page, header, param, banner, footer), each with a
	/// page of Web.LayoutUrl / Web.LocalUrl and a rectangle on the 640x960 base screen; info,
	/// submain, alert, application menu and payment are views opened over any layout.
	/// Every part is one WebViewObject; the device reports back through Receive.
	/// </summary>
	public class LayoutManager
	{
		/// <summary>Direction of the game screen (saved by GameSetting as an int).</summary>
		public enum Direction
		{
			Vertical = 0,
			Landscape = 1,
		}

		//------------------------------------------------------------
		// Parts (web views). The ids are the ones the pages and the code name.
		public const int PART_MAIN		= 0;	// main page of the layout
		public const int PART_PARAM		= 1;	// status / command page at the bottom
		public const int PART_FOOTER	= 2;	// footer menu (banner page with the device's footer buttons)
		public const int PART_HEADER	= 3;	// header
		public const int PART_BANNER	= 4;	// banner above the footer
		public const int PART_SUBMAIN	= 5;	// sub main view
		public const int PART_MENU		= 6;	// application menu
		public const int PART_INFO		= 7;	// info view (also the loading page)
		public const int PART_ALERT		= 8;	// alert view
		public const int PART_PAYMENT	= 9;	// payment view
		public const int PART_MAX		= 10;

		/// <summary>The view the loading page is shown in.</summary>
		public const int SCENE_LOADING = PART_INFO;

		/// <summary>Screens named by the code.</summary>
		public static class SCREEN_TYPE
		{
			/// <summary>The screen an opened URL is loaded into.</summary>
			public const int COMMON = PART_MAIN;
		}

		/// <summary>Menus named by the code.</summary>
		public static class Menu
		{
			public const int APPLICAION = PART_MENU;
		}

		/// <summary>Part ids by the names the pages use (view=, jstarget=).</summary>
		public static Dictionary<string, int> PartIDs = new Dictionary<string, int>()
		{
			{ "main",		PART_MAIN		},
			{ "param",		PART_PARAM		},
			{ "footer",		PART_FOOTER		},
			{ "header",		PART_HEADER		},
			{ "banner",		PART_BANNER		},
			{ "submain",	PART_SUBMAIN	},
			{ "menu",		PART_MENU		},
			{ "info",		PART_INFO		},
			{ "alert",		PART_ALERT		},
			{ "payment",	PART_PAYMENT	},
		};

		/// <summary>Submain page to open with the next layout (submainurl of an appcommand).</summary>
		public static string submainPageUrlString = null;

		/// <summary>Background alpha of that submain (view_alpha).</summary>
		public static int submainAlpha = SUBMAIN_ALPHA_DEFAULT;

		private const int SUBMAIN_ALPHA_DEFAULT = 200;

		// Base screen of the layouts (height / width = 1.5, as Main letterboxes the cameras).
		private const float BASE_WIDTH = 640f;
		private const float BASE_HEIGHT = 960f;
		private const float BASE_ASPECT = BASE_HEIGHT / BASE_WIDTH;

		private const int LAYOUT_NONE = 0;

		private const string VIEW_OBJECT_NAME = "LayoutManagerWebView";

		// Rectangles on the base screen.
		private static readonly Rect RECT_FULL			= new Rect(0, 0, 640, 960);
		private static readonly Rect RECT_HEADER		= new Rect(0, 0, 640, 96);
		private static readonly Rect RECT_FOOTER		= new Rect(0, 864, 640, 96);
		private static readonly Rect RECT_BANNER		= new Rect(0, 764, 640, 100);
		private static readonly Rect RECT_BODY			= new Rect(0, 96, 640, 768);	// between header and footer
		private static readonly Rect RECT_BODY_NO_FOOTER = new Rect(0, 96, 640, 864);	// under the header
		private static readonly Rect RECT_BODY_SHORT	= new Rect(0, 96, 640, 568);	// between header and param above the footer
		private static readonly Rect RECT_PARAM_FOOTER	= new Rect(0, 664, 640, 200);	// param above the footer
		private static readonly Rect RECT_BODY_PARAM	= new Rect(0, 96, 640, 640);	// between header and param
		private static readonly Rect RECT_TOP_PARAM		= new Rect(0, 0, 640, 736);		// above the param, no header
		private static readonly Rect RECT_PARAM			= new Rect(0, 736, 640, 224);

		/// <summary>One part of a layout: its page (or the url given on opening) and its rectangle.</summary>
		private class PartSetting
		{
			public int partId;
			public PARTS_URL page;
			public bool isMain;
			public Rect rect;

			public PartSetting(int partId, PARTS_URL page, bool isMain, Rect rect)
			{
				this.partId = partId;
				this.page = page;
				this.isMain = isMain;
				this.rect = rect;
			}
		}

		private static PartSetting MainPart(PARTS_URL page, Rect rect)	{ return new PartSetting(PART_MAIN, page, true, rect); }
		private static PartSetting HeaderPart(PARTS_URL page)				{ return new PartSetting(PART_HEADER, page, false, RECT_HEADER); }
		private static PartSetting ParamPart(PARTS_URL page, Rect rect)	{ return new PartSetting(PART_PARAM, page, false, rect); }
		private static PartSetting BannerPart(PARTS_URL page)				{ return new PartSetting(PART_BANNER, page, false, RECT_BANNER); }
		private static PartSetting FooterPart()											{ return new PartSetting(PART_FOOTER, PARTS_URL.FOOTER_BANNER, false, RECT_FOOTER); }

		/// <summary>
		/// The layouts the code opens. A main part takes the url given to OpenLayout, or its own
		/// page when none is given (NONE: nothing). Layout letters of the pages: GetLayoutTypeForString.
		/// </summary>
		private static readonly Dictionary<int, PartSetting[]> layoutTable = new Dictionary<int, PartSetting[]>()
		{
			// web page with footer (layout "a", SceneWebMain)
			{ 1,	new PartSetting[] { HeaderPart(PARTS_URL.HEADER), MainPart(PARTS_URL.NONE, RECT_BODY), FooterPart() } },
			// raid boss top
			{ 2,	new PartSetting[] { HeaderPart(PARTS_URL.GUILD_HEADER), MainPart(PARTS_URL.ENCOUNTERED_BOSS, RECT_BODY), FooterPart() } },
			// my page
			{ 3,	new PartSetting[] { HeaderPart(PARTS_URL.HEADER), MainPart(PARTS_URL.MYPAGE_MAIN, RECT_BODY), BannerPart(PARTS_URL.MYPAGE_BANNER), FooterPart() } },
			// common page, whole screen (layout "d", SceneAlert, boot page, maintenance)
			{ 4,	new PartSetting[] { MainPart(PARTS_URL.NONE, RECT_FULL) } },
			// profile
			{ 5,	new PartSetting[] { HeaderPart(PARTS_URL.PROFILE_HEADER), MainPart(PARTS_URL.PROFILE_MAIN, RECT_BODY_SHORT), ParamPart(PARTS_URL.PROFILE_PARAM, RECT_PARAM_FOOTER), FooterPart() } },
			// page over a quest (clear, area clear, boss encounter)
			{ 6,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_HEADER), MainPart(PARTS_URL.NONE, RECT_BODY_NO_FOOTER) } },
			// raid: prepare, pause menu, lose, win
			{ 7,	new PartSetting[] { HeaderPart(PARTS_URL.RAID_HEADER), MainPart(PARTS_URL.RAID_PREPARE, RECT_BODY_PARAM), ParamPart(PARTS_URL.RAID_PARAM, RECT_PARAM) } },
			{ 9,	new PartSetting[] { HeaderPart(PARTS_URL.RAID_HEADER), ParamPart(PARTS_URL.RAID_PARAM_SKIP, RECT_PARAM) } },
			{ 10,	new PartSetting[] { MainPart(PARTS_URL.RAID_RESULT_LOSE, RECT_TOP_PARAM), ParamPart(PARTS_URL.RAID_PARAM_RESULT, RECT_PARAM) } },
			{ 11,	new PartSetting[] { MainPart(PARTS_URL.RAID_RESULT_WIN, RECT_TOP_PARAM), ParamPart(PARTS_URL.RAID_PARAM_RESULT, RECT_PARAM) } },
			// guild, boss appearing
			{ 8,	new PartSetting[] { HeaderPart(PARTS_URL.GUILD_HEADER), MainPart(PARTS_URL.GUILD_TOP, RECT_BODY_SHORT), ParamPart(PARTS_URL.GUILD_PARAM, RECT_PARAM_FOOTER), FooterPart() } },
			// tutorial page (layout "k", SceneTutorial)
			{ 12,	new PartSetting[] { HeaderPart(PARTS_URL.TUTORIAL_HEADER), MainPart(PARTS_URL.NONE, RECT_BODY), FooterPart() } },
			// tutorial quest
			{ 13,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_TUTORIAL_HEADER), ParamPart(PARTS_URL.QUEST_TUTORIAL_PARAM, RECT_PARAM) } },
			// tutorial raid: prepare and lose, pause menu, win
			{ 14,	new PartSetting[] { HeaderPart(PARTS_URL.RAID_HEADER_TUTORIAL), MainPart(PARTS_URL.RAID_PREPARE_TUTORIAL, RECT_BODY_PARAM), ParamPart(PARTS_URL.RAID_PARAM_TUTORIAL, RECT_PARAM) } },
			{ 15,	new PartSetting[] { HeaderPart(PARTS_URL.RAID_HEADER_TUTORIAL), ParamPart(PARTS_URL.RAID_PARAM_SKIP_TUTORIAL, RECT_PARAM) } },
			{ 16,	new PartSetting[] { MainPart(PARTS_URL.RAID_RESULT_WIN_TUTORIAL, RECT_TOP_PARAM), ParamPart(PARTS_URL.RAID_PARAM_TUTORIAL, RECT_PARAM) } },
			// tutorial guild
			{ 17,	new PartSetting[] { HeaderPart(PARTS_URL.GUILD_HEADER_TUTORIAL), MainPart(PARTS_URL.GUILD_MAIN_TUTORIAL, RECT_BODY_SHORT), ParamPart(PARTS_URL.GUILD_PARAM_TUTORIAL, RECT_PARAM_FOOTER), FooterPart() } },
			// new cloth
			{ 19,	new PartSetting[] { MainPart(PARTS_URL.NEWCLOTH_EFFECT, RECT_TOP_PARAM), ParamPart(PARTS_URL.NEWCLOTH_BUTTON, RECT_PARAM) } },
			{ 20,	new PartSetting[] { MainPart(PARTS_URL.NEWCLOTH_EFFECT_TUTORIAL, RECT_TOP_PARAM), ParamPart(PARTS_URL.NEWCLOTH_BUTTON, RECT_PARAM) } },
			// party
			{ 21,	new PartSetting[] { HeaderPart(PARTS_URL.PARTY_HEADER), MainPart(PARTS_URL.PARTY_MAIN, RECT_BODY_SHORT), ParamPart(PARTS_URL.PARTY_PARAM, RECT_PARAM_FOOTER), FooterPart() } },
			// quest
			{ 25,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_HEADER), ParamPart(PARTS_URL.QUEST_PARAM, RECT_PARAM) } },
			// boot camp quest
			{ 26,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_BOOT_CAMP_HEADER), ParamPart(PARTS_URL.QUEST_PARAM, RECT_PARAM) } },
			// native screen with header and footer (area select, gacha animation, parts box)
			{ 30,	new PartSetting[] { HeaderPart(PARTS_URL.HEADER), FooterPart() } },
			// tyrant: prepare, lose, win
			{ 40,	new PartSetting[] { HeaderPart(PARTS_URL.TYRANT_HEADER), MainPart(PARTS_URL.TYRANT_PREPARE, RECT_BODY_PARAM), ParamPart(PARTS_URL.TYRANT_PARAM_DEFAULT, RECT_PARAM) } },
			{ 42,	new PartSetting[] { MainPart(PARTS_URL.TYRANT_RESULT_LOSE, RECT_TOP_PARAM), ParamPart(PARTS_URL.TYRANT_PARAM_RESULT, RECT_PARAM) } },
			{ 43,	new PartSetting[] { MainPart(PARTS_URL.TYRANT_RESULT_WIN, RECT_TOP_PARAM), ParamPart(PARTS_URL.TYRANT_PARAM_RESULT, RECT_PARAM) } },
			// pet event show
			{ 50,	new PartSetting[] { MainPart(PARTS_URL.EVENT_PET_SHOW, RECT_FULL) } },
			// quest boss: prepare, message, battle, win, lose
			{ 61,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_BOSS_HEADER), MainPart(PARTS_URL.QUEST_BOSS_PREPARE, RECT_BODY_PARAM), ParamPart(PARTS_URL.QUEST_BOSS_PARAM_PREPARE_MENU, RECT_PARAM) } },
			{ 62,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_BOSS_HEADER), MainPart(PARTS_URL.NONE, RECT_BODY_NO_FOOTER) } },
			{ 63,	new PartSetting[] { HeaderPart(PARTS_URL.QUEST_BOSS_HEADER), ParamPart(PARTS_URL.QUEST_BOSS_PARAM_SPEED, RECT_PARAM) } },
			{ 64,	new PartSetting[] { MainPart(PARTS_URL.QUEST_BOSS_RESULT_WIN_3D, RECT_FULL) } },
			{ 65,	new PartSetting[] { MainPart(PARTS_URL.QUEST_BOSS_RESULT_LOSE_3D, RECT_FULL) } },
			// avatar theme show
			{ 70,	new PartSetting[] { MainPart(PARTS_URL.NONE, RECT_TOP_PARAM), ParamPart(PARTS_URL.AVATAR_SHOW_MENU, RECT_PARAM) } },
			// logged in on another device
			{ 98,	new PartSetting[] { MainPart(PARTS_URL.NONE, RECT_FULL) } },
			// guild
			{ 999,	new PartSetting[] { HeaderPart(PARTS_URL.GUILD_HEADER), MainPart(PARTS_URL.GUILD_MAIN, RECT_BODY_SHORT), ParamPart(PARTS_URL.GUILD_PARAM, RECT_PARAM_FOOTER), FooterPart() } },
		};

		/// <summary>Layout letters the pages and the server give (layout=).</summary>
		private static readonly Dictionary<string, int> layoutNameTable = new Dictionary<string, int>()
		{
			{ "a", 1 },		// page with footer
			{ "d", 4 },		// common page
			{ "k", 12 },	// tutorial page
		};

		/// <summary>The parts that belong to layouts (the others are opened over them).</summary>
		private static readonly int[] layoutPartIds = { PART_MAIN, PART_PARAM, PART_FOOTER, PART_HEADER, PART_BANNER };

		/// <summary>State of one web view.</summary>
		private class Part
		{
			public int id;
			public WebViewObject view;
			public string url;					// page shown or being loaded; null when closed
			public bool visible;
			public bool loading;
			public bool loadInNextView;			// the page loads in the hidden next view, swapped in when loaded
			public Rect rect;
			public int backgroundAlpha = -1;
			public Action loadedCallback;		// called once when the page has loaded
			public List<string> scripts = new List<string>();	// run once the page has loaded
			public List<string> history = new List<string>();	// pages shown before (info view)
		}

		private static LayoutManager instance = null;

		private Part[] parts;
		private bool isCreatedWebViews = false;
		private bool indicatorVisible = false;
		private bool footerTouchLock = false;
		private bool tutorialFinished = false;
		private string layoutMainUrl = null;
		private Hashtable nextSceneParams = null;
		private List<Action<WebViewObject>> pendingMainViewCalls = new List<Action<WebViewObject>>();
		private int appliedScreenWidth = 0;
		private int appliedScreenHeight = 0;

		// Background (BGMonoBehaviour's GUITexture).
		private Texture bgTexture = null;
		private bool bgActive = false;
		private Vector3 bgLocalPosition = new Vector3(0.5f, 0.5f, 0f);
		private Vector3 bgScale = new Vector3(1f, 1f, 0f);
		private IAssetLoader bgLoader = null;
		private string bgLoaderPath = null;
		private Vector3 bgLoaderPosition;
		private Vector3 bgLoaderScale;

		//------------------------------------------------------------
		// Values the pages and the scenes share.

		/// <summary>Page of SceneWebMain / SceneAlert / SceneTutorial (DIRECT: mainPageUrl).</summary>
		public PARTS_URL mainPageUrlID = PARTS_URL.NONE;
		public string mainPageUrl = null;
		/// <summary>Page command run when the tutorial ends (tutorialloginnewaccount).</summary>
		public string pageAppCommand = null;
		/// <summary>User id of SceneProfile, party id of SceneParty.</summary>
		public string pageParamId = null;

		// Quest of SceneInitQuest.
		public string QuestId { get; set; }
		public string TreasureId { get; set; }
		public bool TreasureResume { get; set; }
		public string questType = string.Empty;
		public int questLevel = 1;

		// Commands of the quest and battle pages.
		public string QuestCommand { get; set; }
		public string QuestOption { get; set; }
		public string QuestUrl { get; set; }
		public string RaidCommand { get; set; }
		public string RaidItemId { get; set; }
		public string RaidUrl { get; set; }
		public string RaidPointString { get; set; }
		public bool IsTyrant { get; set; }

		// Payment asked for by a page.
		public string PaymentItemId { get; set; }
		public string PaymentItemCount { get; set; }

		/// <summary>Answer of a page (input=, or a plain message of its script): "retry", "end".</summary>
		public string WebViewInput { get; set; }

		/// <summary>While true, the pages cannot change the scene.</summary>
		public bool IsCloseLock { get; set; }

		public bool MyPageRelogin { get; set; }
		public bool IsReloadUnityFileHash { get; set; }
		public bool DebugTutorialEnableFlag { get; set; }

		public DateTime debugGameFirstHomeTime;
		public DateTime debugWebHomeStartTime;
		public DateTime debugWebHomeEndTime;

		//------------------------------------------------------------

		public static LayoutManager GetInstance()
		{
			if (instance == null)
			{
				instance = new LayoutManager();
			}
			return instance;
		}

		private LayoutManager()
		{
			parts = new Part[PART_MAX];
			for (int i = 0; i < PART_MAX; ++i)
			{
				parts[i] = new Part();
				parts[i].id = i;
				parts[i].rect = RECT_FULL;
			}
			QuestId = string.Empty;
			TreasureId = string.Empty;
		}

		//------------------------------------------------------------
		// Web views

		/// <summary>Creates one web view for each part (Main.StartAds).</summary>
		public void CreateWebViews()
		{
			if (isCreatedWebViews)
			{
				return;
			}

			for (int i = 0; i < PART_MAX; ++i)
			{
				Part part = parts[i];
				GameObject obj = new GameObject(VIEW_OBJECT_NAME + i);
				WebViewObject view = obj.AddComponent<WebViewObject>();
				view.Init(i, 0, true, Receive);
				part.view = view;

				view.SetFinishedTutorialFlag(tutorialFinished);
				ApplyMargins(part);
				if (part.backgroundAlpha >= 0)
				{
					view.SetBackgroundAlpha(part.backgroundAlpha);
				}
				view.SetVisibility(part.visible, IsTouchLocked(part));
				// Pages asked for before the views existed are loaded now.
				if (part.url != null)
				{
					part.loading = true;
					StartLoad(part);
				}
			}
			isCreatedWebViews = true;

			WebViewObject mainView = parts[PART_MAIN].view;
			foreach (Action<WebViewObject> call in pendingMainViewCalls)
			{
				call(mainView);
			}
			pendingMainViewCalls.Clear();

			if (indicatorVisible)
			{
				mainView.OpenIndicator();
			}
		}

		public bool IsCreatedWebViews()
		{
			return isCreatedWebViews;
		}

		/// <summary>Called every frame by Main.</summary>
		public void Update()
		{
			// The screen size changed (rotation): the views are placed again.
			if (isCreatedWebViews && (appliedScreenWidth != ScreenWidth || appliedScreenHeight != ScreenHeight))
			{
				for (int i = 0; i < PART_MAX; ++i)
				{
					ApplyMargins(parts[i]);
				}
			}

			UpdateBgLoader();
		}

		/// <summary>
		/// Callback of every web view (WebViewObject.CallFrom*): 0 script message, 1 cookies, 2 URL to
		/// open, 3 footer button, 4 load finished (part id), 5 load started (part id), 6 payment,
		/// 7 payment closed, 8 SNS result, 9 capture succeeded, 10 capture failed.
		/// </summary>
		public static void Receive(int type, string text)
		{
			GetInstance().OnReceive(type, text);
		}

		private void OnReceive(int type, string text)
		{
			int partId;
			switch (type)
			{
			case 0:
				if (AppCommand.HasScheme(text))
				{
					ExecuteAppCommand(text);
				}
				else
				{
					WebViewInput = text;
				}
				break;
			case 1:
				OnReceiveCookie(text);
				break;
			case 2:
				if (AppCommand.HasScheme(text))
				{
					ExecuteAppCommand(text);
				}
				else if (!string.IsNullOrEmpty(text))
				{
					LoadMain(text);
				}
				break;
			case 3:
			case 6:
				// A footer button or the end of a payment leads to a page with the footer.
				if (AppCommand.HasScheme(text))
				{
					ExecuteAppCommand(text);
				}
				else if (!string.IsNullOrEmpty(text))
				{
					ChangeSceneWebmain(Web.LayoutUrl.GetUrl(text));
				}
				break;
			case 4:
				if (int.TryParse(text, out partId) && partId >= 0 && partId < PART_MAX)
				{
					OnLoadFinish(parts[partId]);
				}
				break;
			case 5:
				if (int.TryParse(text, out partId) && partId >= 0 && partId < PART_MAX)
				{
					OnLoadStart(parts[partId]);
				}
				break;
			case 7:
				CloseConnectPayment(text);
				break;
			case 8:
				OpenSnsResult(text);
				break;
			case 9:
				OpenInfo(Web.LocalUrl.GetLocalUrl(PARTS_URL.CAPTURE_ANDROID_OK));
				break;
			case 10:
				OpenInfo(Web.LocalUrl.GetLocalUrl(PARTS_URL.CAPTURE_ANDROID_ERROR));
				break;
			}
		}

		/// <summary>Runs an appcommand URL (appcommand://..., http://ea.appcommand.localhost?...); another URL opens as a page.</summary>
		public static void ExecuteAppCommand(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}
			if (!AppCommand.HasScheme(url))
			{
				GetInstance().ChangeSceneWebmain(Web.LayoutUrl.GetUrl(url));
				return;
			}

			AppCommand command = new AppCommand(url);
			string input = command.GetValueString(AppCommand.KEYWORD.INPUT);
			if (input != null)
			{
				GetInstance().WebViewInput = input;
			}
			command.Execute();
		}

		private void OnLoadStart(Part part)
		{
			// A page of a closed part is not waited for.
			if (part.url != null)
			{
				part.loading = true;
			}
		}

		private void OnLoadFinish(Part part)
		{
			if (!part.loading)
			{
				return;
			}
			part.loading = false;

			if (part.loadInNextView)
			{
				part.loadInNextView = false;
				part.view.SwapNextView();
			}

			List<string> scripts = new List<string>(part.scripts);
			part.scripts.Clear();
			foreach (string script in scripts)
			{
				part.view.EvaluateJS(script);
			}

			Action callback = part.loadedCallback;
			part.loadedCallback = null;
			if (callback != null)
			{
				callback();
			}
		}

		private void OnReceiveCookie(string cookies)
		{
			// The tutorial is over for this device once the pages set tutorialFinished=1 (as Http does).
			if (cookies != null && 0 <= cookies.IndexOf("tutorialFinished=1"))
			{
				SetTutorialFinished(true);
			}
		}

		private void OpenSnsResult(string result)
		{
			// "OK_1000", "ERROR_2001", ... name the local result pages SNS_OK_1000, SNS_ERROR_2001, ...
			if (string.IsNullOrEmpty(result))
			{
				return;
			}
			string name = "SNS_" + result.ToUpper();
			if (Enum.IsDefined(typeof(PARTS_URL), name))
			{
				PARTS_URL id = (PARTS_URL)Enum.Parse(typeof(PARTS_URL), name);
				OpenInfo(Web.LocalUrl.GetLocalUrl(id));
			}
			else
			{
				AppDebug.Log.Warning("[LayoutManager] unknown SNS result " + result);
			}
		}

		//------------------------------------------------------------
		// Parts

		private bool IsTouchLocked(Part part)
		{
			return part.id == PART_FOOTER && footerTouchLock;
		}

		private void StartLoad(Part part)
		{
			if (part.view == null)
			{
				// Loaded by CreateWebViews.
				return;
			}
			if (part.loadInNextView)
			{
				part.view.CreateNextView();
			}
			part.view.LoadURL(part.url, DrateDor.Controller.LoginID, DrateDor.Controller.ConnectSessionID);
		}

		private void LoadPart(Part part, string url, bool inNextView)
		{
			if (part.loading && part.view != null)
			{
				part.view.CancelLoad();
			}
			part.url = url;
			part.loading = true;
			part.loadInNextView = inNextView && part.visible;
			part.scripts.Clear();
			part.loadedCallback = null;
			StartLoad(part);
		}

		private void SetPartVisible(Part part, bool visible)
		{
			part.visible = visible;
			if (part.view != null)
			{
				part.view.SetVisibility(visible, IsTouchLocked(part));
			}
		}

		/// <summary>Shows a part at a rectangle with a page; the page is loaded again only when it changes or when asked to.</summary>
		private void ShowPart(Part part, Rect rect, string url, bool isReload, bool inNextView)
		{
			part.rect = rect;
			ApplyMargins(part);
			if (isReload || part.url == null || part.url != url)
			{
				LoadPart(part, url, inNextView);
			}
			SetPartVisible(part, true);
		}

		private void ClosePart(Part part)
		{
			if (part.loading && part.view != null)
			{
				part.view.CancelLoad();
			}
			part.url = null;
			part.loading = false;
			part.loadInNextView = false;
			part.scripts.Clear();
			part.loadedCallback = null;
			part.history.Clear();
			SetPartVisible(part, false);
		}

		private void ApplyMargins(Part part)
		{
			int screenWidth = ScreenWidth;
			int screenHeight = ScreenHeight;
			appliedScreenWidth = screenWidth;
			appliedScreenHeight = screenHeight;
			if (part.view == null)
			{
				return;
			}

			// The base screen is centred on the device screen at ScreenScale.
			float scale = ScreenScale;
			float offsetX = (screenWidth - BASE_WIDTH * scale) / 2f;
			float offsetY = (screenHeight - BASE_HEIGHT * scale) / 2f;
			Rect r = part.rect;
			int left = (int)Math.Round(offsetX + r.x * scale);
			int top = (int)Math.Round(offsetY + r.y * scale);
			int right = screenWidth - (int)Math.Round(offsetX + (r.x + r.width) * scale);
			int bottom = screenHeight - (int)Math.Round(offsetY + (r.y + r.height) * scale);
			part.view.SetMargins(left, top, right, bottom, false);
		}

		private static string AddGetParams(string url, IDictionary getParams)
		{
			if (url == null || getParams == null || getParams.Count == 0)
			{
				return url;
			}
			System.Text.StringBuilder sb = new System.Text.StringBuilder(url);
			bool hasQuery = url.IndexOf('?') >= 0;
			foreach (DictionaryEntry entry in getParams)
			{
				sb.Append(hasQuery ? "&" : "?");
				hasQuery = true;
				sb.Append(WWW.EscapeURL(entry.Key.ToString()));
				sb.Append("=");
				sb.Append(WWW.EscapeURL(entry.Value == null ? string.Empty : entry.Value.ToString()));
			}
			return sb.ToString();
		}

		private string GetPartPageUrl(PARTS_URL page)
		{
			// The footer shows the tutorial banner during the tutorial.
			if (page == PARTS_URL.FOOTER_BANNER && IsTutorial())
			{
				page = PARTS_URL.BANNER_TUTORIAL;
			}
			return Web.LayoutUrl.GetUrl(page);
		}

		private void OpenLayoutParts(int layoutType, string url, bool isReload, IDictionary getParams, bool mainInNextView)
		{
			PartSetting[] settings;
			if (!layoutTable.TryGetValue(layoutType, out settings))
			{
				// A layout number of no table entry shows its page alone.
				settings = new PartSetting[] { MainPart(PARTS_URL.NONE, RECT_FULL) };
			}

			layoutMainUrl = null;
			footerTouchLock = false;

			bool[] used = new bool[PART_MAX];
			foreach (PartSetting setting in settings)
			{
				string partUrl = null;
				if (setting.isMain && !string.IsNullOrEmpty(url))
				{
					partUrl = url;
				}
				else if (setting.page != PARTS_URL.NONE)
				{
					partUrl = GetPartPageUrl(setting.page);
				}
				if (partUrl == null)
				{
					continue;
				}
				partUrl = AddGetParams(partUrl, getParams);
				if (setting.isMain)
				{
					layoutMainUrl = partUrl;
				}

				used[setting.partId] = true;
				ShowPart(parts[setting.partId], setting.rect, partUrl, isReload, setting.isMain && mainInNextView);
			}

			foreach (int partId in layoutPartIds)
			{
				if (!used[partId] && parts[partId].url != null)
				{
					ClosePart(parts[partId]);
				}
			}

			// A submain asked for with the command that led here (submainurl) opens with the layout.
			if (submainPageUrlString != null)
			{
				string submainUrl = submainPageUrlString;
				int alpha = submainAlpha;
				submainPageUrlString = null;
				submainAlpha = SUBMAIN_ALPHA_DEFAULT;
				OpenSubmain(Web.LayoutUrl.GetUrl(submainUrl), alpha);
			}
		}

		/// <summary>Opens a layout; url is its main page. With isReload the pages shown already are loaded again.</summary>
		public void OpenLayout(int layoutType, string url = null, bool isReload = false, IDictionary getParams = null)
		{
			AppDebug.Log.Print("[LayoutManager] OpenLayout " + layoutType + " " + url);
			OpenLayoutParts(layoutType, url, isReload, getParams, false);
		}

		/// <summary>Opens a layout whose pages get these GET parameters.</summary>
		public void OpenLayoutWithGetParams(int layoutType, Dictionary<string, string> getParams)
		{
			OpenLayoutParts(layoutType, null, false, getParams, false);
		}

		/// <summary>Opens a layout whose main page loads behind the page shown and replaces it once loaded (layout "d").</summary>
		public void NextLayout(int layoutType, string url)
		{
			OpenLayoutParts(layoutType, url, false, null, true);
		}

		/// <summary>
		/// Closes the parts of the layout shown (not the views opened over it). With a url, only a
		/// layout showing that main page is closed. withScene also closes the scene's own display
		/// at once (SceneBase.OnCloseLayout).
		/// </summary>
		public void CloseLayout(string url, string reason, bool withScene = true)
		{
			AppDebug.Log.Print("[LayoutManager] CloseLayout " + reason);
			if (!string.IsNullOrEmpty(url) && url != layoutMainUrl)
			{
				return;
			}
			foreach (int partId in layoutPartIds)
			{
				ClosePart(parts[partId]);
			}
			layoutMainUrl = null;

			if (withScene)
			{
				SceneManager.CloseCurrentSceneLayout();
			}
		}

		/// <summary>Opens a page in one part, at the part's place in the layout shown; the script runs once it has loaded.</summary>
		public void OpenWebView(int partId, string url, string initScript = null)
		{
			Part part = parts[partId];
			Rect rect = (part.url != null) ? part.rect : GetDefaultRect(partId);
			ShowPart(part, rect, url, true, false);
			if (!string.IsNullOrEmpty(initScript))
			{
				part.scripts.Add(initScript);
			}
		}

		private static Rect GetDefaultRect(int partId)
		{
			switch (partId)
			{
			case PART_HEADER:	return RECT_HEADER;
			case PART_FOOTER:	return RECT_FOOTER;
			case PART_BANNER:	return RECT_BANNER;
			case PART_PARAM:	return RECT_PARAM;
			default:			return RECT_FULL;
			}
		}

		public void CloseParts(int partId, string reason)
		{
			AppDebug.Log.Print("[LayoutManager] CloseParts " + partId + " " + reason);
			ClosePart(parts[partId]);
		}

		/// <summary>Closes every view: the layout and the views over it.</summary>
		public void ClosePartsAll(string reason)
		{
			AppDebug.Log.Print("[LayoutManager] ClosePartsAll " + reason);
			for (int i = 0; i < PART_MAX; ++i)
			{
				ClosePart(parts[i]);
			}
			layoutMainUrl = null;
		}

		/// <summary>Loads the page shown in a part again.</summary>
		public void Reload(int partId)
		{
			Part part = parts[partId];
			if (part.url != null)
			{
				LoadPart(part, part.url, false);
			}
		}

		/// <summary>Loads every page shown again.</summary>
		public void ReloadForVisibleView()
		{
			for (int i = 0; i < PART_MAX; ++i)
			{
				if (parts[i].visible && parts[i].url != null)
				{
					LoadPart(parts[i], parts[i].url, false);
				}
			}
		}

		/// <summary>Loads the tutorial's common header in the header part.</summary>
		public void ReloadTutorialHeader()
		{
			ShowPart(parts[PART_HEADER], RECT_HEADER, Web.LayoutUrl.GetUrl(PARTS_URL.TUTORIAL_HEADER), true, false);
		}

		/// <summary>Opens a page in the main part.</summary>
		public void LoadMain(string url)
		{
			Part part = parts[PART_MAIN];
			Rect rect = (part.url != null) ? part.rect : RECT_FULL;
			string mainUrl = Web.LayoutUrl.GetUrl(url);
			ShowPart(part, rect, mainUrl, true, false);
			layoutMainUrl = mainUrl;
		}

		/// <summary>Runs a script in the page of a part (once it has loaded).</summary>
		public void CallWebPartsJavaScript(int partId, string script)
		{
			Part part = parts[partId];
			if (part.url == null)
			{
				AppDebug.Log.Warning("[LayoutManager] no page in part " + partId + " for " + script);
				return;
			}
			if (part.loading || part.view == null)
			{
				part.scripts.Add(script);
			}
			else
			{
				part.view.EvaluateJS(script);
			}
		}

		public bool IsLoadFinish(int partId)
		{
			return !parts[partId].loading;
		}

		public bool IsLoading(int partId)
		{
			return parts[partId].loading;
		}

		public bool IsLoadFinishedAll()
		{
			for (int i = 0; i < PART_MAX; ++i)
			{
				if (parts[i].loading)
				{
					return false;
				}
			}
			return true;
		}

		public bool Visibility(int partId)
		{
			return parts[partId].visible;
		}

		/// <summary>Layout number of a layout name of the pages ("a", "d", "k", or the number); 0 when unknown.</summary>
		public int GetLayoutTypeForString(string layoutName)
		{
			if (string.IsNullOrEmpty(layoutName))
			{
				return LAYOUT_NONE;
			}
			int layoutType;
			if (layoutNameTable.TryGetValue(layoutName, out layoutType))
			{
				return layoutType;
			}
			if (int.TryParse(layoutName, out layoutType) && layoutTable.ContainsKey(layoutType))
			{
				return layoutType;
			}
			return LAYOUT_NONE;
		}

		//------------------------------------------------------------
		// Views over the layout

		public void OpenInfo(string url)
		{
			Part part = parts[PART_INFO];
			// An info page opened from an info page goes back to it (GoBackInfo).
			if (part.visible && part.url != null)
			{
				part.history.Add(part.url);
			}
			ShowPart(part, RECT_FULL, url, true, false);
		}

		public void CloseInfo(string reason)
		{
			AppDebug.Log.Print("[LayoutManager] CloseInfo " + reason);
			ClosePart(parts[PART_INFO]);
		}

		/// <summary>Back key on the info view: the info page before, or closes it.</summary>
		public void GoBackInfo()
		{
			Part part = parts[PART_INFO];
			if (part.history.Count > 0)
			{
				string url = part.history[part.history.Count - 1];
				part.history.RemoveAt(part.history.Count - 1);
				LoadPart(part, url, false);
			}
			else
			{
				CloseInfo("GoBackInfo");
			}
		}

		public bool IsInfoVisibility()
		{
			return parts[PART_INFO].visible;
		}

		/// <summary>Opens the sub main view over the whole screen; alpha is its background's.</summary>
		public void OpenSubmain(string url, int alpha)
		{
			OpenSubmainAt(url, RECT_FULL, alpha);
		}

		/// <summary>Opens the sub main view at a rectangle of the base screen.</summary>
		public void OpenSubmainWithSize(string url, int x, int y, int width, int height)
		{
			OpenSubmainAt(url, new Rect(x, y, width, height), 0);
		}

		private void OpenSubmainAt(string url, Rect rect, int alpha)
		{
			Part part = parts[PART_SUBMAIN];
			part.backgroundAlpha = alpha;
			if (part.view != null)
			{
				part.view.SetBackgroundAlpha(alpha);
			}
			ShowPart(part, rect, url, true, false);
		}

		public void CloseSubmain(string reason)
		{
			AppDebug.Log.Print("[LayoutManager] CloseSubmain " + reason);
			ClosePart(parts[PART_SUBMAIN]);
		}

		public bool IsSubMainVisibility()
		{
			return parts[PART_SUBMAIN].visible;
		}

		/// <summary>Opens the alert view; loaded is called and script run once the page has loaded.</summary>
		public void OpenAlert(string url, Action loaded = null, string script = null)
		{
			Part part = parts[PART_ALERT];
			ShowPart(part, RECT_FULL, url, true, false);
			part.loadedCallback = loaded;
			if (!string.IsNullOrEmpty(script))
			{
				part.scripts.Add(script);
			}
		}

		public void CloseAlert(string reason)
		{
			AppDebug.Log.Print("[LayoutManager] CloseAlert " + reason);
			ClosePart(parts[PART_ALERT]);
		}

		public bool IsAlertVisibility()
		{
			return parts[PART_ALERT].visible;
		}

		/// <summary>Opens a data error page of the error code (assets/data_errorNNNN), the system error page for another code.</summary>
		public void OpenDataErrorAlert(int errorCode)
		{
			PARTS_URL id = PARTS_URL.SYSTEM_ERROR;
			string name = "DATAERROR_" + errorCode;
			if (Enum.IsDefined(typeof(PARTS_URL), name))
			{
				id = (PARTS_URL)Enum.Parse(typeof(PARTS_URL), name);
			}
			OpenAlert(Web.LocalUrl.GetLocalUrl(id), null, null);
		}

		public void OpenApplicationMenu(string url, Action loaded)
		{
			Part part = parts[PART_MENU];
			ShowPart(part, RECT_FULL, url, true, false);
			part.loadedCallback = loaded;
		}

		public void CloseApplicationMenu(string reason)
		{
			AppDebug.Log.Print("[LayoutManager] CloseApplicationMenu " + reason);
			ClosePart(parts[PART_MENU]);
		}

		/// <summary>The sound setting page of the alert view gets the settings: setValues(bgm, se, volume).</summary>
		public static void LoadedSoundSettingPage()
		{
			string script = "setValues(" + (SoundSetting.EnabledBgm ? 1 : 0) + "," + (SoundSetting.EnabledSe ? 1 : 0) + "," + SoundSetting.Volume + ")";
			GetInstance().CallWebPartsJavaScript(PART_ALERT, script);
		}

		/// <summary>The direction setting page of the alert view gets the direction: setValues(direction).</summary>
		public static void LoadedDirectionSettingPage()
		{
			GetInstance().CallWebPartsJavaScript(PART_ALERT, "setValues(" + (int)GameSetting.GetDirection() + ")");
		}

		/// <summary>The hardware acceleration page of the alert view gets the setting: setValues(enabled).</summary>
		public static void LoadedAndroidHardSettingPage()
		{
			bool enabled = NativeSystemInfo.GetInstance(AppConfig.BuildTarget).IsEnabledHardwareAcceleration();
			GetInstance().CallWebPartsJavaScript(PART_ALERT, "setValues(" + (enabled ? 1 : 0) + ")");
		}

		//------------------------------------------------------------
		// Indicator, footer, fade

		public void OpenIndicator()
		{
			indicatorVisible = true;
			if (isCreatedWebViews)
			{
				parts[PART_MAIN].view.OpenIndicator();
			}
		}

		public void CloseIndicator(string reason = null)
		{
			AppDebug.Log.Print("[LayoutManager] CloseIndicator " + reason);
			indicatorVisible = false;
			if (isCreatedWebViews)
			{
				parts[PART_MAIN].view.CloseIndicator();
			}
		}

		public bool IsIndicatorVisibility()
		{
			return indicatorVisible;
		}

		/// <summary>The footer shows but cannot be touched (until the next layout or FooterTouchUnLock).</summary>
		public void FooterTouchLock()
		{
			footerTouchLock = true;
			SetPartVisible(parts[PART_FOOTER], parts[PART_FOOTER].visible);
		}

		public void FooterTouchUnLock()
		{
			footerTouchLock = false;
			SetPartVisible(parts[PART_FOOTER], parts[PART_FOOTER].visible);
		}

		public bool IsOpenFooterMenu()
		{
			Part footer = parts[PART_FOOTER];
			return footer.view != null && footer.visible && footer.view.IsOpenFooterMenu();
		}

		public void CloseFooterMenu()
		{
			Part footer = parts[PART_FOOTER];
			if (footer.view != null)
			{
				footer.view.CloseFooterMenu();
			}
		}

		public void SetVisibleFooterButtonMark(int index, bool visible)
		{
			CallFooterView(delegate(WebViewObject view) { view.SetVisibleFooterButtonMark(index, visible); });
		}

		private void CallFooterView(Action<WebViewObject> call)
		{
			if (parts[PART_FOOTER].view != null)
			{
				call(parts[PART_FOOTER].view);
			}
		}

		public void ResetFade()
		{
			CallMainView(delegate(WebViewObject view) { view.ResetFade(); });
		}

		//------------------------------------------------------------
		// Cookies, cache, device

		/// <summary>Runs a call on the main view, or when the views are created.</summary>
		private void CallMainView(Action<WebViewObject> call)
		{
			if (isCreatedWebViews)
			{
				call(parts[PART_MAIN].view);
			}
			else
			{
				pendingMainViewCalls.Add(call);
			}
		}

		/// <summary>Sets cookies of the pages: "key=value", or several as a Cookie header reads ("k1=v1; k2=v2;").</summary>
		public void SetCookie(string cookies)
		{
			if (string.IsNullOrEmpty(cookies))
			{
				return;
			}
			foreach (string item in cookies.Split(';'))
			{
				string pair = item.Trim();
				int index = pair.IndexOf('=');
				if (index <= 0)
				{
					continue;
				}
				string key = pair.Substring(0, index);
				string val = pair.Substring(index + 1);
				CallMainView(delegate(WebViewObject view) { view.PutSetCookie(key, val, 0); });
			}
		}

		/// <summary>Sets a cookie of Connect's pages ("key=value").</summary>
		public void SetCookieToConnect(string cookie)
		{
			if (string.IsNullOrEmpty(cookie))
			{
				return;
			}
			int index = cookie.IndexOf('=');
			if (index <= 0)
			{
				return;
			}
			string key = cookie.Substring(0, index);
			string val = cookie.Substring(index + 1);
			CallMainView(delegate(WebViewObject view) { view.PutSetCookieToConnect(key, val, 0); });
		}

		public void ClearCookie(string key)
		{
			CallMainView(delegate(WebViewObject view) { view.ClearCookie(key, 0); });
		}

		/// <summary>Asks the pages' cookies; they come back through Receive (1).</summary>
		public void RequestCookie()
		{
			CallMainView(delegate(WebViewObject view) { view.RequestCookie(); });
		}

		public void ClearCacheDisk()
		{
			CallMainView(delegate(WebViewObject view) { view.ClearCacheDisk(); });
		}

		public void ClearCacheWebView()
		{
			for (int i = 0; i < PART_MAX; ++i)
			{
				if (parts[i].view != null)
				{
					parts[i].view.ClearCacheAll();
				}
			}
		}

		public void ClearWebCacheUrl(string url)
		{
			for (int i = 0; i < PART_MAX; ++i)
			{
				if (parts[i].view != null)
				{
					parts[i].view.ClearCacheUrl(url);
				}
			}
		}

		public void SetTutorialFinished(bool finished)
		{
			tutorialFinished = finished;
			for (int i = 0; i < PART_MAX; ++i)
			{
				if (parts[i].view != null)
				{
					parts[i].view.SetFinishedTutorialFlag(finished);
				}
			}
		}

		public bool IsTutorial()
		{
			return !tutorialFinished;
		}

		public bool CanUrlScheme(string scheme)
		{
			return isCreatedWebViews && parts[PART_MAIN].view.CanUrlScheme(scheme);
		}

		/// <summary>Opens another application through its URL scheme.</summary>
		public void OpenUrlScheme(string scheme)
		{
			if (!string.IsNullOrEmpty(scheme))
			{
				Application.OpenURL(scheme);
			}
		}

		public void StartPaymentObserver(string sessionId)
		{
			CallMainView(delegate(WebViewObject view) { view.StartPaymentObserver(sessionId); });
		}

		/// <summary>Opens the payment page for the item a page chose (state=payment).</summary>
		public void OpenPayment()
		{
			Dictionary<string, string> getParams = new Dictionary<string, string>();
			getParams.Add("salesitemid", PaymentItemId == null ? string.Empty : PaymentItemId);
			getParams.Add("salesitemcnt", PaymentItemCount == null ? string.Empty : PaymentItemCount);
			OpenPaymentView(getParams);
		}

		/// <summary>Opens Connect's payment page for a product ("restore": restores the purchases).</summary>
		public void OpenConnectPayment(string productId)
		{
			Dictionary<string, string> getParams = new Dictionary<string, string>();
			getParams.Add("productid", productId == null ? string.Empty : productId);
			OpenPaymentView(getParams);
		}

		private void OpenPaymentView(IDictionary getParams)
		{
			string url = AddGetParams(Web.LayoutUrl.GetUrl(PARTS_URL.CONNECT_PAYMENT), getParams);
			ShowPart(parts[PART_PAYMENT], RECT_FULL, url, true, false);
		}

		public void CloseConnectPayment(string param)
		{
			AppDebug.Log.Print("[LayoutManager] CloseConnectPayment " + param);
			ClosePart(parts[PART_PAYMENT]);
		}

		/// <summary>Screenshot asked by a page; the result comes back through Receive (9, 10).</summary>
		public static void ReceiveCapture()
		{
			LayoutManager lm = GetInstance();
			if (lm.isCreatedWebViews)
			{
				lm.parts[PART_MAIN].view.Capture();
			}
		}

		public static void SetDebugViewText(string text)
		{
			LayoutManager lm = GetInstance();
			if (lm.isCreatedWebViews)
			{
				lm.parts[PART_MAIN].view.SetDebugTextView(text);
			}
		}

		//------------------------------------------------------------
		// Screen

		/// <summary>Width of the device screen in pixels.</summary>
		public int ScreenWidth
		{
			get { return Screen.width; }
		}

		/// <summary>Height of the device screen in pixels.</summary>
		public int ScreenHeight
		{
			get { return Screen.height; }
		}

		/// <summary>Width of the web views' screen.</summary>
		public float ViewWidth
		{
			get { return (float)ScreenWidth; }
		}

		public float ViewHeight
		{
			get { return (float)ScreenHeight; }
		}

		/// <summary>View width against the 640 base width.</summary>
		public float ViewScale
		{
			get { return ViewWidth / BASE_WIDTH; }
		}

		/// <summary>Scale of the 640x960 base screen fitted in the device screen.</summary>
		public float ScreenScale
		{
			get { return Mathf.Min(ScreenWidth / BASE_WIDTH, ScreenHeight / BASE_HEIGHT); }
		}

		/// <summary>A screen wider than the base shape (tablets, 4:3).</summary>
		public bool IsTabletMode
		{
			get { return ((float)ScreenHeight / (float)ScreenWidth) < BASE_ASPECT; }
		}

		/// <summary>Field of view scale for a screen taller than the base shape.</summary>
		public float GetViewAspectScale()
		{
			float aspect = ViewHeight / ViewWidth;
			if (aspect > BASE_ASPECT)
			{
				return aspect / BASE_ASPECT;
			}
			return 1f;
		}

		public void ChangeDirection(Direction direction)
		{
			GameSetting.SetDirection(direction);
			GameSetting.Save();
			WebViewObject.SetViewDirection((int)direction);
			for (int i = 0; i < PART_MAX; ++i)
			{
				ApplyMargins(parts[i]);
			}
		}

		//------------------------------------------------------------
		// Background

		private void ApplyBg()
		{
			GUITexture guiTexture = BGMonoBehaviour.GetTexture();
			if (guiTexture == null)
			{
				return;
			}
			guiTexture.texture = bgTexture;
			guiTexture.transform.localPosition = bgLocalPosition;
			guiTexture.transform.localScale = bgScale;
			guiTexture.gameObject.SetActive(bgActive);
		}

		/// <summary>Sets the background texture; null hides the background.</summary>
		public void SetBgGUITexture(Texture texture)
		{
			bgTexture = texture;
			bgActive = (texture != null);
			ApplyBg();
		}

		/// <summary>Sets the background from a texture of the resources, at a position and scale of the viewport.</summary>
		public void SetBgGUITexture(string path, Vector3 position, Vector3 scale)
		{
			Texture texture = null;
			if (!string.IsNullOrEmpty(path))
			{
				texture = Resources.Load(path) as Texture;
			}
			bgLocalPosition = position;
			bgScale = scale;
			SetBgGUITexture(texture);
		}

		public void SetBgGUITextureActive(bool active)
		{
			bgActive = active;
			ApplyBg();
		}

		public void SetBgTransform(Vector3 position, Vector3 scale)
		{
			bgLocalPosition = position;
			bgScale = scale;
			ApplyBg();
		}

		public void SetBgLocalPosition(Vector3 position)
		{
			bgLocalPosition = position;
			ApplyBg();
		}

		public Vector3 GetBgLocalPosition()
		{
			return bgLocalPosition;
		}

		/// <summary>Puts the background's top left corner at a point of the base screen (pixels from the top left).</summary>
		public void SetBgLayoutPosition(float x, float y)
		{
			bgLocalPosition.x = x / BASE_WIDTH + bgScale.x / 2f;
			bgLocalPosition.y = 1f - y / BASE_HEIGHT - bgScale.y / 2f;
			ApplyBg();
		}

		/// <summary>Sets the background from an asset bundle (downloaded if not cached); it shows once loaded.</summary>
		public void LoadBgAssetTexture(string path, Vector3 position, Vector3 scale)
		{
			ReleaseBgLoader();
			bgLoaderPath = path;
			bgLoaderPosition = position;
			bgLoaderScale = scale;
			bgLoader = ResourceManager.LoadAssetCacheOrDownload(path);
		}

		private void UpdateBgLoader()
		{
			if (bgLoader == null || !bgLoader.IsDone)
			{
				return;
			}
			AssetBundle bundle = bgLoader.GetAsset as AssetBundle;
			Texture texture = (bundle != null) ? bundle.mainAsset as Texture : null;
			if (texture != null)
			{
				ResourceManager.UseAssetBundle(bgLoaderPath, bundle);
				bgLocalPosition = bgLoaderPosition;
				bgScale = bgLoaderScale;
				SetBgGUITexture(texture);
			}
			else
			{
				AppDebug.Log.Warning("[LayoutManager] background not loaded: " + bgLoaderPath);
			}
			ReleaseBgLoader();
		}

		private void ReleaseBgLoader()
		{
			if (bgLoader != null)
			{
				ResourceManager.RemoveActiveAssetLoader(bgLoader, false);
				bgLoader = null;
			}
		}

		//------------------------------------------------------------
		// Scene changes

		/// <summary>Parameters of the next scene change (SceneBase.Params).</summary>
		public void AddNextSceneParams(string key, object value)
		{
			if (nextSceneParams == null)
			{
				nextSceneParams = new Hashtable();
			}
			nextSceneParams[key] = value;
		}

		/// <summary>Takes the parameters of the next scene (SceneManager.Change); null when none.</summary>
		public IDictionary PopNextSceneParams()
		{
			Hashtable result = nextSceneParams;
			nextSceneParams = null;
			return result;
		}

		/// <summary>Clears the command values the pages set.</summary>
		public void ClearCommand()
		{
			RaidCommand = null;
			RaidItemId = null;
			RaidUrl = null;
			RaidPointString = null;
			QuestCommand = null;
			QuestOption = null;
			QuestUrl = null;
			if (Torteza.ea.GameVariables.tutorialData != null)
			{
				Torteza.ea.GameVariables.tutorialData.Command = string.Empty;
			}
		}

		/// <summary>Points the pages set for a raid command (point=).</summary>
		public int RaidPoint
		{
			get
			{
				int point;
				if (int.TryParse(RaidPointString, out point))
				{
					return point;
				}
				return 0;
			}
		}

		private bool ChangeScene(string sceneName)
		{
			if (IsCloseLock)
			{
				AppDebug.Log.Warning("[LayoutManager] scene change to " + sceneName + " refused: close lock");
				nextSceneParams = null;
				return false;
			}
			CloseLayout(null, "ChangeScene " + sceneName);
			return SceneManager.Change(sceneName);
		}

		/// <summary>Error scenes are changed to whatever lock is set.</summary>
		private bool ChangeErrorScene(string sceneName)
		{
			IsCloseLock = false;
			return ChangeScene(sceneName);
		}

		private bool ChangeSceneWebPage(PARTS_URL page, string sceneName)
		{
			mainPageUrlID = page;
			mainPageUrl = null;
			return ChangeScene(sceneName);
		}

		public void ChangeSceneTitle()
		{
			ChangeScene("SceneTitle");
		}

		public void ChangeSceneMypage()
		{
			ChangeScene(Torteza.ea.GameVariables.IsUsedNativeHome ? "SceneNativeHome" : "SceneWebHome");
		}

		/// <summary>Page with the footer (SceneWebMain).</summary>
		public void ChangeSceneWebmain(string url)
		{
			mainPageUrlID = PARTS_URL.DIRECT;
			mainPageUrl = url;
			ChangeScene("SceneWebMain");
		}

		public void ChangeSceneEquip()
		{
			ChangeSceneWebPage(PARTS_URL.EQUIP, "SceneWebMain");
		}

		/// <summary>The shop; the key shop when a quest waits for keys.</summary>
		public void ChangeSceneShop(bool isQuestResume)
		{
			ChangeSceneWebPage(isQuestResume ? PARTS_URL.KEYSHOP : PARTS_URL.SHOP, "SceneWebMain");
		}

		public void ChangeSceneJob()
		{
			ChangeSceneWebPage(PARTS_URL.JOB, "SceneWebMain");
		}

		public void ChangeSceneCollection()
		{
			ChangeSceneWebPage(PARTS_URL.COLLECTION, "SceneWebMain");
		}

		public void ChangeSceneLounge()
		{
			ChangeSceneWebPage(PARTS_URL.LOUNGE, "SceneWebMain");
		}

		public void ChangeSceneSetting()
		{
			ChangeSceneWebPage(PARTS_URL.SETTING, "SceneWebMain");
		}

		public void ChangeSceneHelp()
		{
			ChangeSceneWebPage(PARTS_URL.HELP, "SceneWebMain");
		}

		/// <summary>The gacha page, or the gacha page a page names.</summary>
		public void ChangeSceneGacha(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				ChangeSceneWebPage(PARTS_URL.GACHA, "SceneWebMain");
			}
			else
			{
				ChangeSceneWebmain(Web.LayoutUrl.GetUrl(url));
			}
		}

		/// <summary>Member change of a raid (team-partner).</summary>
		public void ChangeSceneRaidMemberChange()
		{
			ChangeSceneWebPage(PARTS_URL.GUILD_MEMBERCHANGE, "SceneWebMain");
		}

		/// <summary>The version up page, without footer (SceneAlert).</summary>
		public void ChangeSceneUpgrade()
		{
			ChangeSceneWebPage(PARTS_URL.UPGRADE, "SceneAlert");
		}

		public void ChangeSceneMaintenance()
		{
			ChangeScene("SceneMaintenance");
		}

		/// <summary>A tutorial page (layout "k"); without url the tutorial movie.</summary>
		public void ChangeSceneTutorial(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				mainPageUrlID = PARTS_URL.NONE;
				mainPageUrl = null;
			}
			else
			{
				mainPageUrlID = PARTS_URL.DIRECT;
				mainPageUrl = url;
			}
			ChangeScene("SceneTutorial");
		}

		/// <summary>Goes on with the tutorial from its movie; the pages read the progress from the cookies.</summary>
		public void ChangeTutorialContinue()
		{
			ChangeSceneWebPage(PARTS_URL.NONE, "SceneTutorial");
		}

		/// <summary>The login page ending the tutorial (tutorial skip).</summary>
		public void ChangeSceneTutorialFinishPage()
		{
			ChangeSceneWebPage(PARTS_URL.TUTORIAL_FINISH, "SceneTutorial");
		}

		/// <summary>Starts the tutorial quest (after the avatar is made), through the loading screen.</summary>
		public void ChangeSceneQuestTutorial()
		{
			Loading.parSceneQuest.CmdQuestId = string.Empty;
			Loading.parSceneQuest.CmdQuestType = string.Empty;
			Loading.parSceneQuest.CmdQuestLevel = 1;
			Loading.parSceneQuest.CmdTreasureId = string.Empty;
			Loading.parSceneQuest.CmdTreasureResume = false;
			Loading.parSceneQuest.CmdTutorialStep = Torteza.ea.GameVariables.tutorialData.CurrentStep;
			Loading.RequestSync(Loading.Type.Quest, (IsTutorial() == false));
		}

		/// <summary>A quest (SceneInitQuest reads these values).</summary>
		public void ChangeSceneQuest(string questId, string questType, string treasureId, bool treasureResume, string tutorialStep, int questLevel)
		{
			QuestId = (questId == null) ? string.Empty : questId;
			this.questType = (questType == null) ? string.Empty : questType;
			TreasureId = (treasureId == null) ? string.Empty : treasureId;
			TreasureResume = treasureResume;
			this.questLevel = questLevel;
			if (!string.IsNullOrEmpty(tutorialStep))
			{
				Torteza.ea.GameVariables.tutorialData.CurrentStep = tutorialStep;
			}
			ChangeScene("SceneInitQuest");
		}

		public void ChangeSceneAreaSelect(string subMainUrl)
		{
			if (!string.IsNullOrEmpty(subMainUrl))
			{
				submainPageUrlString = subMainUrl;
			}
			ChangeScene("SceneAreaSelect");
		}

		public void ChangeSceneRaidBossBattle(string serialId)
		{
			IsTyrant = false;
			if (!string.IsNullOrEmpty(serialId))
			{
				AddNextSceneParams("serialId", serialId);
			}
			ChangeScene("SceneInitBossBattle");
		}

		public void ChangeSceneRaidBossTop(string serialId)
		{
			if (!string.IsNullOrEmpty(serialId))
			{
				AddNextSceneParams("serialId", serialId);
			}
			ChangeScene("SceneRaidBossTop");
		}

		public void ChangeSceneTyrantTop()
		{
			ChangeScene("SceneTyrantTop");
		}

		public void ChangeSceneTyrantBattle()
		{
			IsTyrant = true;
			ChangeScene("SceneInitTyrantBattle");
		}

		/// <summary>A daily match battle through the loading screen (page=daily-match-battle).</summary>
		public void StartSceneMatchBattle(string serialId)
		{
			Hashtable loadParams = new Hashtable();
			if (!string.IsNullOrEmpty(serialId))
			{
				loadParams.Add("serialId", serialId);
			}
			Loading.RequestSync(Loading.Type.DailyMatch, (IsTutorial() == false), loadParams);
		}

		public void ChangeSceneMatchBattle(string serialId)
		{
			if (!string.IsNullOrEmpty(serialId))
			{
				AddNextSceneParams("serialId", serialId);
			}
			ChangeScene("SceneInitMatchBattle");
		}

		public void ChangeSceneEncounteredList()
		{
			ChangeScene("SceneGuild");
		}

		public void ChangeSceneGuildTutorial(string tutorialStep)
		{
			if (tutorialStep != null)
			{
				Torteza.ea.GameVariables.tutorialData.CurrentStep = tutorialStep;
			}
			ChangeScene("SceneGuildTutorial");
		}

		public void ChangeSceneProfile(string userId)
		{
			pageParamId = userId;
			ChangeScene("SceneProfile");
		}

		public void ChangeSceneParty(string partyId)
		{
			pageParamId = partyId;
			ChangeScene("SceneParty");
		}

		public void ChangeSceneEventPetTop(string eventId)
		{
			AddNextSceneParams("eventId", eventId);
			ChangeScene("SceneEventPetTop");
		}

		public void ChangeSceneEventPetShow(string eventId)
		{
			AddNextSceneParams("eventId", eventId);
			ChangeScene("SceneEventPetShow");
		}

		public void ChangeSceneGachaAnimation(string gachaId, string eventId)
		{
			if (gachaId != null)
			{
				AddNextSceneParams("gachaId", gachaId);
			}
			if (eventId != null)
			{
				AddNextSceneParams("eventId", eventId);
			}
			ChangeScene("SceneGachaAnimation");
		}

		public void ChangeSceneBootCampHome(bool isDebug)
		{
			AddNextSceneParams("isDebug", isDebug);
			ChangeScene("SceneBootCampHome");
		}

		/// <summary>The native boost screen for "weapon" or "ability" (weapons when null); isEvolution opens its evolution view.</summary>
		public void ChangeSceneBoost(string itemType, bool isEvolution)
		{
			AddNextSceneParams("itemType", itemType);
			AddNextSceneParams("isEvolution", isEvolution);
			ChangeScene("SceneBoost");
		}

		public void ChangeSceneArmorGetAnimation(string jobId, string clothId, string gender)
		{
			AddNextSceneParams("jobId", jobId);
			AddNextSceneParams("clothId", clothId);
			AddNextSceneParams("gender", gender);
			ChangeScene("SceneArmorGetAnimation");
		}

		public void ChangeSceneAvatarEquip(bool isDebug)
		{
			Torteza.ea.SceneAvatarEquip.IsDebugApi = isDebug;
			ChangeScene("SceneAvatarEquip");
		}

		public void ChangeSceneAvatarPartsBox(bool isDebug)
		{
			Torteza.ea.SceneAvatarPartsBox.IsDebugApi = isDebug;
			ChangeScene("SceneAvatarPartsBox");
		}

		public void ChangeSceneAvatarGachaAnimation(string gachaId, bool isDebug)
		{
			Torteza.ea.SceneAvatarGachaAnimation.IsDebugApi = isDebug;
			if (gachaId != null)
			{
				AddNextSceneParams("gachaId", gachaId);
			}
			ChangeScene("SceneAvatarGachaAnimation");
		}

		public void ChangeSceneAvatarTutorialMake(bool isDebug)
		{
			Torteza.ea.SceneAvatarTutorialMake.IsDebugApi = isDebug;
			ChangeScene("SceneAvatarTutorialMake");
		}

		/// <summary>Shows a theme (and gacha group) of avatar parts.</summary>
		public void ChangeSceneAvatarShowAnimation(string theme, string group, bool isDebug)
		{
			int value;
			Torteza.ea.SceneAvatarShowAnimation.ViewTheme = int.TryParse(theme, out value) ? value : 1;
			Torteza.ea.SceneAvatarShowAnimation.ViewGroup = int.TryParse(group, out value) ? value : -1;
			Torteza.ea.SceneAvatarShowAnimation.IsDebugApi = isDebug;
			ChangeScene("SceneAvatarShowAnimation");
		}

		public void ChangeSceneTestAvatarView()
		{
			ChangeScene("TestAvatarPreview");
		}

		public void ChangeSceneApiError(string apiName, string apiDetails = null)
		{
			AddNextSceneParams("apiName", apiName);
			if (apiDetails != null)
			{
				AddNextSceneParams("apiDetails", apiDetails);
			}
			ChangeErrorScene("SceneApiError");
		}

		public void ChangeSceneFileError(string fileName, string fileDetails)
		{
			AddNextSceneParams("fileName", fileName);
			AddNextSceneParams("fileDetails", fileDetails);
			ChangeErrorScene("SceneFileError");
		}

		public void ChangeSceneWebViewError(string error)
		{
			AddNextSceneParams("error", error);
			ChangeErrorScene("SceneWebViewError");
		}

		public bool ChangeSceneNetworkError()
		{
			return ChangeSceneNetworkError(string.Empty, null);
		}

		/// <summary>
		/// The network error scene. Returns false when no change is made: the error scene is shown
		/// already, or asked for already.
		/// </summary>
		public bool ChangeSceneNetworkError(string url, object details)
		{
			if (SceneManager.CurrentSceneName == "SceneNetworkError" || SceneManager.NextSceneName == "SceneNetworkError")
			{
				return false;
			}
			AddNextSceneParams("url", url);
			AddNextSceneParams("details", details);
			return ChangeErrorScene("SceneNetworkError");
		}
	}
}

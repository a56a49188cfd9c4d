/*
 * Parses a command string that starts with one of three scheme prefixes into a table of keyword
 * values, then acts on those values by calling layout, scene, sound, payment, notification and
 * account code. The constructor strips the prefix, splits on '&' and '=', URL-decodes most values
 * and keeps only keys found in the static key table; Execute then reads from that per-instance
 * table. Execute is rate-limited through a static timestamp shared by every instance. It routes by
 * the prefix of the state value to one handler, then applies the daily match, page or layout,
 * button, sub-main and scene values in that order. Clearing all caches is spread over frames by a
 * registered process that counts down a static frame counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Scene;

namespace Gui
{
	public class AppCommand
	{
		/// <summary>
		/// Keys under which parsed values are stored; more than one query name can map to the same
		/// member, as the key table shows for QUEST_OPTION.
		/// </summary>
		public enum KEYWORD
		{
			LAYOUT,
			URL,
			LOCAL_URL,
			SUB_MAIN_URL,
			SCHEME_URL,
			PAGE,
			STATE,
			INPUT,
			BUTTON,
			POINT,
			USER_ID,
			PARTY_ID,
			QUEST_ID,
			QUEST_TYPE,
			QUEST_LEVEL,
			MAP_MODEL_ID,
			TREASURE_ID,
			QUEST_OPTION,
			TUTORIAL_STEP,
			SALES_ITEM_ID,
			SALES_ITEM_CNT,
			JOB_ID,
			CLOTH_ID,
			GENDER,
			PRODUCT_ID,
			JS_TARGET,
			JS_COMMAND,
			CONNECT_ID,
			CONNECT_SESSION_ID,
			CONNECT_ACCOUNT_ID,
			CONNECT_ACCOUNT_PW,
			TREASURE_RESUME,
			HP_RECOVERED,
			AP_RECOVERED,
			MIGRATION_KEY,
			MESSAGE,
			APP_NAME,
			EVENT_ID,
			SERIAL_ID,
			VIEW,
			ERROR,
			VIEW_ALPHA,
			GACHA_ID,
			DAILY_MATCH_STATE,
			USE_SKILL_ID,
			THEME,
			GROUP,
			SCENE_VALUE,
			UNIQUE_ID,
			ITEM_TYPE
		}

		/// <summary>
		/// The three accepted prefixes; none is a prefix of another, so at most one of them can
		/// match a given string.
		/// </summary>
		private const string SCHEME_DEFAULT		= "appcommand://";
		private const string SCHEME_HTTP		= "http://ea.appcommand.localhost?";
		private const string SCHEME_HTTP_SLASH	= "http://ea.appcommand.localhost/?";

		/// <summary>
		/// Shared by all instances and updated on every Execute call; starting at MinValue makes
		/// the first measured span huge, so the first call is never blocked.
		/// </summary>
		private static DateTime beforeTime = DateTime.MinValue;
		/// <summary>
		/// Minimum gap in seconds between Execute calls; at the default 0 a call is blocked only if
		/// the measured span is negative.
		/// </summary>
		private static double spanSecond = 0;

		private static string[] Scheme = { SCHEME_DEFAULT, SCHEME_HTTP, SCHEME_HTTP_SLASH };
		/// <summary>
		/// Static countdown read by ProcessClearCacheAll; it is shared, so starting a second clear
		/// resets the wait for both.
		/// </summary>
		private static int waitFrame = 0;

		/// <summary>
		/// Holds one value per keyword for this command; the constructor fills it, and AddValue
		/// replaces an existing entry, so the last occurrence of a key in the string wins.
		/// </summary>
		private  Dictionary<KEYWORD, string> CmdKeywordHash = new Dictionary<KEYWORD, string>();

		/// <summary>
		/// Maps query names to keywords with the default case-sensitive comparer, so "eventId" is
		/// recognised but "eventid" is not. Query names missing here are dropped by the
		/// constructor. "key", "itemid" and "quest-option" all land on QUEST_OPTION, so whichever
		/// of them comes last in the string is the one kept.
		/// </summary>
		private static Dictionary<string, KEYWORD> CmdKeyTable = new Dictionary<string, KEYWORD>()
		{
			{ "layout",				KEYWORD.LAYOUT				},
			{ "url",				KEYWORD.URL					},
			{ "localurl",			KEYWORD.LOCAL_URL			},
			{ "submainurl",			KEYWORD.SUB_MAIN_URL		},
			{ "schemeurl",			KEYWORD.SCHEME_URL			},
			{ "page",				KEYWORD.PAGE				},
			{ "state",				KEYWORD.STATE				},
			{ "input",				KEYWORD.INPUT				},
			{ "button",				KEYWORD.BUTTON				},
			{ "point",				KEYWORD.POINT				},
			{ "userid",				KEYWORD.USER_ID				},
			{ "partyid",			KEYWORD.PARTY_ID			},
			{ "questid",			KEYWORD.QUEST_ID			},
			{ "questtype",			KEYWORD.QUEST_TYPE			},
			{ "questlevel",			KEYWORD.QUEST_LEVEL			},
			{ "mapmodelid",			KEYWORD.MAP_MODEL_ID		},
			{ "treasureid",			KEYWORD.TREASURE_ID			},
			{ "key",				KEYWORD.QUEST_OPTION		},
			{ "itemid",				KEYWORD.QUEST_OPTION		},
			{ "quest-option",		KEYWORD.QUEST_OPTION		},
			{ "tutorialstep",		KEYWORD.TUTORIAL_STEP		},
			{ "salesitemid",		KEYWORD.SALES_ITEM_ID		},
			{ "salesitemcnt",		KEYWORD.SALES_ITEM_CNT		},
			{ "jobid",				KEYWORD.JOB_ID				},
			{ "clothid",			KEYWORD.CLOTH_ID			},
			{ "gender",				KEYWORD.GENDER				},
			{ "productid",			KEYWORD.PRODUCT_ID			},
			{ "jstarget",			KEYWORD.JS_TARGET			},
			{ "jscommand",			KEYWORD.JS_COMMAND			},
			{ "connectid",			KEYWORD.CONNECT_ID			},
			{ "connectsessionid",	KEYWORD.CONNECT_SESSION_ID	},
			{ "connectaccountid",	KEYWORD.CONNECT_ACCOUNT_ID	},
			{ "connectaccountpw",	KEYWORD.CONNECT_ACCOUNT_PW	},
			{ "treasureresume",		KEYWORD.TREASURE_RESUME		},
			{ "hprecoveredat",		KEYWORD.HP_RECOVERED		},
			{ "aprecoveredat",		KEYWORD.AP_RECOVERED		},
			{ "migrationkey",		KEYWORD.MIGRATION_KEY		},
			{ "message",			KEYWORD.MESSAGE				},
			{ "appname",			KEYWORD.APP_NAME			},
			{ "eventId",			KEYWORD.EVENT_ID			},
			{ "serialId",			KEYWORD.SERIAL_ID			},
			{ "view",				KEYWORD.VIEW				},
			{ "error",				KEYWORD.ERROR				},
			{ "view_alpha",			KEYWORD.VIEW_ALPHA			},
			{ "gachaId",			KEYWORD.GACHA_ID			},
			{ "dailyMatchState",	KEYWORD.DAILY_MATCH_STATE	},
			{ "useSkillId",			KEYWORD.USE_SKILL_ID		},
			{ "theme",				KEYWORD.THEME				},
			{ "group",				KEYWORD.GROUP				},
			{ "sceneValue",			KEYWORD.SCENE_VALUE			},
			{ "uniqueId",			KEYWORD.UNIQUE_ID			},
			{ "itemType",			KEYWORD.ITEM_TYPE			}
		};

		/// <summary>
		/// Reset to false at the start of each Execute that is not blocked, and set once a page,
		/// layout or button step reports true. It stays false when the tutorial handler returns
		/// early.
		/// </summary>
		public bool IsChangedScene
		{
			get;
			private set;
		}

		/*-----------------------------------------------------------------------*/
		public static bool HasScheme(string url)
		{
			// Returns false for null or empty input; otherwise true when the string starts with
			// any accepted prefix, using the same StartsWith test as the constructor.
			if(string.IsNullOrEmpty(url))
			{
				return false;
			}

			for(int index = 0; index < Scheme.Length; ++index)
			{
				if(url.StartsWith(Scheme[index]))
				{
					// 見つかった
					return true;
				}
			}

			// 見つからなかった
			return false;
		}


		/// <summary>
		/// Sets the static interval that IsInSpanSeconds compares against; it applies to every
		/// instance.
		/// </summary>
		public static void SetExecuteSpanSecond(double sec)
		{
			spanSecond = sec;
		}

		/// <summary>
		/// Stores the current time on every call, even when the call is blocked, so the gap is
		/// measured from the last attempt. For example, with spanSecond 1.0 and calls at 0, 0.6 and
		/// 1.2 seconds, the second call is blocked (0.6 &lt; 1) and the third is blocked too (0.6
		/// since the second).
		/// </summary>
		private bool IsInSpanSeconds()
		{
			DateTime currentTime = DateTime.Now;

			TimeSpan span = currentTime - beforeTime;

			beforeTime = currentTime;

			if( span.TotalSeconds < spanSecond )
			{
				// 実行してはいけない
				return true;
			}

			// 実行してよい
			return false;
		}

		/// <summary>
		/// Returns false without doing anything when throttled. bRet is overwritten by each later
		/// step rather than combined. For example, state=infoclose sets it true, but a following
		/// button with an unknown page name makes ChangePage return false, and the whole call
		/// returns false.
		/// </summary>
		public bool Execute()
		{
			if( IsInSpanSeconds() )
			{
				return false;
			}

			IsChangedScene = false;

			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			// Each IndexOf(...) == 0 is a prefix test, and the first matching prefix wins. Any
			// state without one of these prefixes, such as "view_open" or "infoclose", goes to
			// ExecuteForOther.
			if(state != null)
			{
				if(state.IndexOf("raid") == 0)
				{
					// ステートレイドイベント
					bRet = ExecuteForRaid();
				}
				else if(state.IndexOf("quest") == 0)
				{
					// ステートクエストイベント
					bRet = ExecuteForQuest();
				}
				else if (state.IndexOf("tutorial") == 0)
				{
					// チュートリアルの進行
					bRet = ExecuteForTutorial();
					// When the tutorial handler reports true, the call ends here. The daily match,
					// page, layout, button, sub-main and scene value steps are all skipped, and
					// IsChangedScene stays false.
					if (bRet) {
						// チュートリアル関係はシーンを切り替えたいのでページ指定を無効にする
						return bRet;
					}
				}
				else if(state.IndexOf("connect") == 0)
				{
					// 共闘
					bRet = ExecuteForConnect();
				}
				else if(state.IndexOf("setting") == 0)
				{
					// 設定系
					bRet = ExecuteForSetting();
				}
				else
				{
					// その他
					bRet = ExecuteForOther();
				}
			}

			// Runs whatever the state was. ExecuteForDailyMatch always returns false, so this
			// resets any true result from the state handler.
			string dailyMatchState = GetValueString(KEYWORD.DAILY_MATCH_STATE);
			if(!string.IsNullOrEmpty(dailyMatchState))
			{
				bRet = ExecuteForDailyMatch();
			}

			string page = GetValueString(KEYWORD.PAGE);
			string layout = GetValueString(KEYWORD.LAYOUT);
			string url = GetValueString(KEYWORD.URL);
			string button = GetValueString(KEYWORD.BUTTON);
			string submainUrl = GetValueString(KEYWORD.SUB_MAIN_URL);
			string submainAlpha = GetValueString(KEYWORD.VIEW_ALPHA);

			// page takes precedence; layout is used only when there is no page and url is also
			// present.
			if(page != null)
			{
				// ページ変更
				bRet = ChangePage(page);
				if(IsChangedScene == false)
				{
					IsChangedScene = bRet;
				}
			}
			else if(layout != null && url != null)
			{
				// An unrecognised layout code leaves bRet as the earlier steps set it, and that
				// value still feeds IsChangedScene below.
				switch(layout)
				{
				// The "d" code preloads the page into layout slot 4 instead of switching scenes.
				case "d":
					// 共通(先にロードしておくページ)
					l_instance.NextLayout(4, Web.LayoutUrl.GetUrl(url));
					bRet = true;
					break;
				case "a":
					// フッターあり
					l_instance.ChangeSceneWebmain(url);
					bRet = true;
					break;
				case "k":
					// チュートリアル用ページ
					l_instance.ChangeSceneTutorial(url);
					bRet = true;
					break;
				}

				if(IsChangedScene == false)
				{
					IsChangedScene = bRet;
				}
			}

			// The button is handled even when page has already run, so ChangePage can be called
			// twice in one Execute.
			if(button != null)
			{
				// ボタンに対応するページ変更
				bRet = ChangePage(button);
				if(IsChangedScene == false)
				{
					IsChangedScene = bRet;
				}
			}

			// Cleared on every Execute that is not throttled, so a sub-main URL from an earlier
			// command is not carried over. submainAlpha is written only when view_alpha parses as
			// an integer; otherwise it keeps its previous static value.
			LayoutManager.submainPageUrlString = null;
			if(submainUrl != null)
			{
				LayoutManager.submainPageUrlString = submainUrl;

				if(submainAlpha != null)
				{
					int alpha;
					if(int.TryParse(submainAlpha, out alpha))
					{
						LayoutManager.submainAlpha = alpha;
					}
				}
			}
			// scene値の設定
			string sceneValue = GetValueString(KEYWORD.SCENE_VALUE);
			// Replaces the pending scene parameters with a single "value" entry and sends it.
			if (!string.IsNullOrEmpty(sceneValue)) {
				SceneManager.ClearSceneParam();
				SceneManager.PushSceneParam("value", sceneValue);
				SceneManager.SendSceneParam();
			}

			return bRet;
		}

		/// <summary>
		/// Copies point and item id to the layout manager when present. It sets RaidCommand only
		/// for the exact states listed below; other raid-prefixed states leave RaidCommand
		/// unchanged. It always returns false.
		/// </summary>
		bool ExecuteForRaid()
		{
			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			string point = GetValueString(KEYWORD.POINT);
			string questOption = GetValueString(KEYWORD.QUEST_OPTION);
			string url = GetValueString(KEYWORD.URL);

			if(point != null)
			{
				l_instance.RaidPointString = point;
			}
			if(questOption != null)
			{
				l_instance.RaidItemId = questOption;
			}

			if(string.Compare(state, "raidapset") == 0)
			{
				// apセット
				l_instance.RaidCommand = state;
			}
			if(string.Compare(state, "raidreturn") == 0)
			{
				// 帰還
				l_instance.RaidCommand = state;
			}
			if(string.Compare(state, "raidmemberchange") == 0)
			{
				// メンバー変更確定
				l_instance.RaidCommand = state;
			}
			if(string.Compare(state, "raidpotionuse") == 0)
			{
				// 回復薬
				l_instance.RaidCommand = state;
			}
			if(string.Compare(state, "raidbestequip") == 0)
			{
				// 最適装備
				l_instance.RaidCommand = state;
			}
			if (string.Compare(state, "raidequip") == 0)
			{
				// 装備画面
				l_instance.RaidCommand = state;
				// Only "raidequip" also forwards the URL, which may be null when none was given.
				l_instance.RaidUrl = url;
			}
			if( string.Compare(state, "raidrematch") == 0 )
			{
				// 再戦
				l_instance.RaidCommand = state;
			}
			if (string.Compare(state, "raidwinresult") == 0)
			{
				// 勝利結果の選択
				l_instance.RaidCommand = state;
			}
			if (string.Compare(state, "raidskip") == 0)
			{
				// スキップを押した
				l_instance.RaidCommand = state;
			}

			return bRet;
		}

		/// <summary>
		/// QuestCommand always receives the full state string. The quest option is preferred over
		/// the serial id, and empty values leave the earlier option and URL in place. It always
		/// returns false.
		/// </summary>
		bool ExecuteForQuest()
		{
			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			string questOption = GetValueString(KEYWORD.QUEST_OPTION);
			string serialId = GetValueString(KEYWORD.SERIAL_ID);
			string url = GetValueString(KEYWORD.URL);

			l_instance.QuestCommand = state;
			if(!string.IsNullOrEmpty(questOption))
			{
				l_instance.QuestOption = questOption;
			}
			else if(!string.IsNullOrEmpty(serialId))
			{
				l_instance.QuestOption = serialId;
			}
			if(!string.IsNullOrEmpty(url))
			{
				l_instance.QuestUrl = url;
			}

			return bRet;
		}

		/// <summary>
		/// Returns true only for "tutorialloginnewaccount" and "tutorialskip", which makes Execute
		/// return at once. The step and URL may be null and are stored as given.
		/// </summary>
		bool ExecuteForTutorial()
		{
			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			string step = GetValueString(KEYWORD.TUTORIAL_STEP);
			string url = GetValueString(KEYWORD.URL);
			string page = GetValueString(KEYWORD.PAGE);

			if (string.Compare(state, "tutorialguild") == 0) {
				Torteza.ea.GameVariables.tutorialData.Command		= state;
				Torteza.ea.GameVariables.tutorialData.CurrentStep	= step;
			}

			if (string.Compare(state, "tutoriallogin") == 0) {
				Torteza.ea.GameVariables.tutorialData.Command		= state;
				Torteza.ea.GameVariables.tutorialData.CurrentStep	= step;
				l_instance.mainPageUrl = url;
			}

			if (string.Compare(state, "tutorialloginnewaccount") == 0) {
				Torteza.ea.GameVariables.tutorialData.Command		= state;
				Torteza.ea.GameVariables.tutorialData.CurrentStep	= step;
				l_instance.mainPageUrl = url;
				l_instance.pageAppCommand = page;
				bRet = true;
			}
			if (string.Compare(state, "tutorialskip") == 0) {
				l_instance.ChangeSceneTutorialFinishPage();
				bRet = true;
			}
			return bRet;
		}
		/// <summary>
		/// Each state is compared exactly, so at most one branch runs. It always returns false.
		/// </summary>
		bool ExecuteForConnect()
		{
			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			string productId = GetValueString(KEYWORD.PRODUCT_ID);
			string connectAccountID = GetValueString(KEYWORD.CONNECT_ACCOUNT_ID);
			string connectAccountPW = GetValueString(KEYWORD.CONNECT_ACCOUNT_PW);
			string connectId = GetValueString(KEYWORD.CONNECT_ID);
			string connectSessionId = GetValueString(KEYWORD.CONNECT_SESSION_ID);

			if(string.Compare(state, "connectpayment") == 0)
			{
				// 課金演出
				l_instance.OpenConnectPayment(productId);
			}
			if(string.Compare(state, "connectpaymentfinish") == 0)
			{
				// 課金終了
				l_instance.CloseConnectPayment(null);
			}
			if(string.Compare(state, "connectrelogin") == 0)
			{
			}
			if(string.Compare(state, "connectsessionerror") == 0)
			{
				// セッションを切られた場合
				l_instance.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR), null, null);
			}
			if(string.Compare(state, "connectrestore") == 0)
			{
				// リストア課金
				l_instance.OpenConnectPayment("restore");
			}
			if(string.Compare(state, "connectpaymentobserverstart") == 0)
			{
				// 課金監視を開始
				string sessionId = DrateDor.Controller.ConnectSessionID;
				// The observer starts only if a session id is already stored, for example by an
				// earlier "connectlogin".
				if(sessionId != null)
				{
					l_instance.StartPaymentObserver(sessionId);
				}
			}
			if(string.Compare(state, "connectlogin") == 0)
			{
				// 再ログインデータ保存
				connectAccountID = System.Uri.UnescapeDataString(connectAccountID);
				connectAccountPW = System.Uri.UnescapeDataString(connectAccountPW);
				DrateDor.Controller.LoginID = connectId;
				DrateDor.Controller.ConnectSessionID = connectSessionId;
				DrateDor.Controller.SaveLoginData(new string[] { connectAccountID, connectAccountPW});
			}

			return bRet;
		}

		/// <summary>
		/// デイリー対戦イベント
		/// </summary>
		bool ExecuteForDailyMatch( )
		{
			// state is never null here, because Execute calls this only for a non-empty value. For
			// the numeric suffixes, Replace removes the prefix: "setting_people_2" becomes "2",
			// which is pushed as ("people", 2). A non-numeric suffix makes int.Parse throw a
			// FormatException. The method always returns false.
			bool bRet = false;
			var state = GetValueString(KEYWORD.DAILY_MATCH_STATE);
			var battleData = EaMatchBattleData.GetInstance();
			var layoutManager = LayoutManager.GetInstance();

			if( string.Compare( state, "used_skill" ) == 0 )
			{
				// スキルを使用した
				var useSkillId = GetValueString(KEYWORD.USE_SKILL_ID);
				if( !string.IsNullOrEmpty( useSkillId ) )
				{
					battleData.UsedSkill( useSkillId );
				}
			}
			else if( string.Compare( state, "reload" ) == 0 )
			{
				// 再読み込みして欲しい
				battleData.RequestReload();
			}

			else if( state.StartsWith( "setting_people_" ) )
			{
				int type = int.Parse( state.Replace( "setting_people_", string.Empty ) );
				battleData.PushSettingParam( "people", type );
			}
			else if( state.StartsWith( "setting_player_effect_" ) )
			{
				int flug = int.Parse( state.Replace( "setting_player_effect_", string.Empty ) );
				battleData.PushSettingParam( "playerEffect", flug );
			}
			else if( string.Compare( state, "setting_start" ) == 0 )
			{
				// 設定画面を開く
				string initScript = "setValues(" + (int)GameSetting.DmPeopleType + "," + GameSetting.DmEnabledPlayerEffect + ")";
				// Opens the daily match setting page in view slot 5 with a setValues(...) script
				// built from the current GameSetting values, so the page starts with the stored
				// choices.
				layoutManager.OpenWebView(5, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_DAILY_MATCH), initScript);
			}
			else if( string.Compare( state, "setting_finish" ) == 0 )
			{
				battleData.FinishSetting();
			}

			return bRet;
		}

		/// <summary>
		/// Independent exact comparisons, so each state triggers at most one branch. A volume state
		/// such as "setting_sound_volume_80" sets Volume to 80, and a non-numeric suffix makes
		/// int.Parse throw. It always returns false.
		/// </summary>
		bool ExecuteForSetting()
		{
			bool bRet = false;
			var state = GetValueString(KEYWORD.STATE);
			var volume = "";
			var layoutManager = LayoutManager.GetInstance();
			var info = NativeSystemInfo.GetInstance(AppConfig.BuildTarget);

			if(string.Compare(state, "setting_open_direction") == 0)
			{
				// 方向設定の表示
				layoutManager.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_DIRECTION), LayoutManager.LoadedDirectionSettingPage, null);
			}
			if(string.Compare(state, "setting_set_direction_vertical") == 0)
			{
				// 縦固定にする
				layoutManager.ChangeDirection(LayoutManager.Direction.Vertical);
			}
			if(string.Compare(state, "setting_set_direction_landscape") == 0)
			{
				// 横固定にする
				layoutManager.ChangeDirection(LayoutManager.Direction.Landscape);
			}
			if(string.Compare(state, "setting_cache_disk_clear") == 0)
			{
				// ディスクキャッシュ削除（web画像キャッシュ削除）
				layoutManager.ClearCacheDisk();

				// 削除しました
				layoutManager.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_CACHE_CLEAR_FINISH), null, null);
			}
			if(string.Compare(state, "setting_cache_all_clear") == 0)
			{
				// 全ロードキャッシュ削除
				StartClearCacheAll();
			}
			if(string.Compare(state, "setting_sound_open") == 0)
			{
				// サウンド設定の表示
				layoutManager.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_SOUND), LayoutManager.LoadedSoundSettingPage, null);
			}
			if(string.Compare(state, "setting_bgm_on") == 0)
			{
				SoundSetting.EnabledBgm = true;
			}
			if(string.Compare(state, "setting_bgm_off") == 0)
			{
				SoundSetting.EnabledBgm = false;
			}
			if(string.Compare(state, "setting_se_on") == 0)
			{
				SoundSetting.EnabledSe = true;
			}
			if(string.Compare(state, "setting_se_off") == 0)
			{
				SoundSetting.EnabledSe = false;
			}
			if(state.StartsWith("setting_sound_volume_"))
			{
				volume = state.Replace("setting_sound_volume_", string.Empty);
				SoundSetting.Volume = int.Parse(volume);
			}
			if(string.Compare(state, "setting_android_hard_open") == 0)
			{
				// 設定ハードウェアアクセラレーションの表示
				layoutManager.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_ANDROID_HARD), LayoutManager.LoadedAndroidHardSettingPage, null);
			}
			if(string.Compare(state, "setting_android_hardware_acceleration_on") == 0)
			{
				info.SaveHardwareAcceleration( true );
			}
			if(string.Compare(state, "setting_android_hardware_acceleration_off") == 0)
			{
				info.SaveHardwareAcceleration( false );
			}

			return bRet;
		}

		/// <summary>
		/// localurl is decoded and resolved to a local URL once, before any branch reads it. The
		/// branches below are independent exact comparisons on state.
		/// </summary>
		bool ExecuteForOther()
		{
			bool bRet = false;
			LayoutManager l_instance = LayoutManager.GetInstance();
			AppSNS l_appSns = AppSNS.GetInstance();

			string state = GetValueString(KEYWORD.STATE);
			string url = GetValueString(KEYWORD.URL);
			string scheme = GetValueString(KEYWORD.SCHEME_URL);
			string view = GetValueString(KEYWORD.VIEW);
			string error = GetValueString(KEYWORD.ERROR);
			string localurl = GetValueString(KEYWORD.LOCAL_URL);
			if(localurl != null)
			{
				localurl = WWW.UnEscapeURL(localurl);
				localurl = Web.LocalUrl.GetLocalUrlByString(localurl);
			}

			if( ( string.Compare(state, "view_open") == 0 ) && ( !string.IsNullOrEmpty(view) ) )
			{
				// The PartIDs indexer throws for a view name it does not contain, whereas "jscall"
				// below checks ContainsKey first.
				int partsId = LayoutManager.PartIDs[view];
				l_instance.OpenWebView(partsId, Web.LayoutUrl.GetUrl(url));
			}
			if( ( string.Compare(state, "view_close") == 0 ) && ( !string.IsNullOrEmpty(view) ) )
			{
				int partsId = LayoutManager.PartIDs[view];
				l_instance.CloseParts(partsId, "[LayoutManager.AppCommand] view close");
			}
			if( string.Compare(state, "infoopen") == 0 )
			{
				// "infoopen" requires a url value, because CompareTo is called on it directly.
				if(url.CompareTo("purchase") == 0)
				{
				}
				l_instance.OpenInfo(Web.LayoutUrl.GetUrl(url));
				bRet = true;
			}
			if( string.Compare(state, "infoclose") == 0 )
			{
				l_instance.CloseInfo("ExecuteForOther: " + state);
				bRet = true;
			}
			if( string.Compare(state, "infoclosewithmainreload") == 0 )
			{
				l_instance.CloseInfo("ExecuteForOther: " + state);
				l_instance.ReloadForVisibleView();
				bRet = true;
			}
			if( string.Compare(state, "alertclose") == 0 )
			{
				l_instance.CloseAlert("ExecuteForOther: " + state);
				bRet = true;
			}
			if( string.Compare(state, "application_menu_close") == 0 )
			{
				l_instance.CloseApplicationMenu("ExecuteForOther: " + state);
				bRet = true;
			}
			if( string.Compare(state, "indicatoropen") == 0 )
			{
				l_instance.OpenIndicator();
				bRet = true;
			}
			if( string.Compare(state, "indicatorclose") == 0 )
			{
				l_instance.CloseIndicator("[LayoutManager] ExecuteForOther");
				bRet = true;
			}
			// Alpha is chosen in this order: a local URL always opens at 200; otherwise a numeric
			// view_alpha is used. For example, 128 gives 128, while "abc" or a missing value gives
			// 200.
			if( string.Compare(state, "submainopen") == 0 )
			{
				string alpha = GetValueString(KEYWORD.VIEW_ALPHA);

				if(localurl != null)
				{
					l_instance.OpenSubmain(localurl, 200);
				}
				else if(!string.IsNullOrEmpty(alpha))
				{
					int submainAlpha;
					if(int.TryParse(alpha, out submainAlpha))
					{
						l_instance.OpenSubmain(Web.LayoutUrl.GetUrl(url), submainAlpha);
					}
					else
					{
						l_instance.OpenSubmain(Web.LayoutUrl.GetUrl(url), 200);
					}
				}
				else
				{
					l_instance.OpenSubmain(Web.LayoutUrl.GetUrl(url), 200);
				}

				bRet = true;
			}
			if( string.Compare(state, "submainclose") == 0 )
			{
				l_instance.CloseSubmain("ExecuteForOther: " + state);
				bRet = true;
			}
			if( string.Compare(state, "submainclosewithmainreload") == 0 )
			{
				l_instance.CloseSubmain("ExecuteForOther: " + state);
				l_instance.Reload(0);
				bRet = true;
			}
			if( string.Compare(state, "headerreload") == 0 )
			{
				l_instance.Reload(3);
				bRet = true;
			}
			// Writes "1" back into this command's table, so a page step later in the same Execute
			// reads TREASURE_RESUME as true in ChangePage.
			if(string.Compare(state, "treasureresume") == 0)
			{
				// 宝箱画面リジューム (treasureresume=1)
				AddValue(KEYWORD.TREASURE_RESUME, "1");
				bRet = true;
			}
			if(string.Compare(state, "payment") == 0)
			{
				// 課金画面を開く
				l_instance.PaymentItemId		= GetValueString(KEYWORD.SALES_ITEM_ID);
				l_instance.PaymentItemCount		= GetValueString(KEYWORD.SALES_ITEM_CNT);

				l_instance.OpenPayment();
				bRet = true;
			}
			if( string.Compare(state, "newclothanimation") == 0 )
			{
				// 新規装備ゲット特殊演出
				string jobId	= GetValueString(KEYWORD.JOB_ID);
				string clothId	= GetValueString(KEYWORD.CLOTH_ID);
				string gender	= GetValueString(KEYWORD.GENDER);

				l_instance.ChangeSceneArmorGetAnimation(jobId, clothId, gender);
				bRet = true;
			}
			// When an error text is present it is decoded and sent to the error log here;
			// otherwise the error scene receives null.
			if(string.Compare(state, "webnetworkerror") == 0)
			{
				// イベント発生時等の通信エラー関係
				string errorMessage = null;
				if(!string.IsNullOrEmpty(error))
				{
					errorMessage = WWW.UnEscapeURL(error);

					// Web側でエラーとして扱うのでNativeでは一度のみ送信
					Main.SendErrorLog(errorMessage, true);
				}

				l_instance.ChangeSceneWebViewError(errorMessage);
				bRet = true;
			}
			// Unlike "webnetworkerror", a missing error becomes an empty string, and bRet is not
			// set.
			if(string.Compare(state, "fileerror") == 0)
			{
				// ファイル取得エラー
				string errorMessage = string.Empty;
				if(!string.IsNullOrEmpty(error))
				{
					errorMessage = WWW.UnEscapeURL(error);
				}

				l_instance.ChangeSceneFileError(errorMessage, string.Empty);
			}
			if(string.Compare(state, "jscall") == 0)
			{
				// htmlのパーツに対してJS処理
				string jsTarget		= GetValueString(KEYWORD.JS_TARGET);
				string jsCommand	= GetValueString(KEYWORD.JS_COMMAND);

				// -1 marks an unknown target, so "jscall" does nothing when the target is not a
				// known part or the command is missing.
				int partsId			= -1;
				if(LayoutManager.PartIDs.ContainsKey(jsTarget))
				{
					partsId = LayoutManager.PartIDs[jsTarget];
				}

				if(partsId != -1 && jsCommand != null)
				{
					string jscommand = WWW.UnEscapeURL(jsCommand);
					l_instance.CallWebPartsJavaScript(partsId, jscommand);
				}
			}
			if(string.Compare(state, "userstatechange") == 0)
			{
				string hpRecovered = GetValueString(KEYWORD.HP_RECOVERED);
				string apRecovered = GetValueString(KEYWORD.AP_RECOVERED);

				// The constructor has already decoded these values once unless they end in "url",
				// so UnEscapeURL here is a second decoding pass.
				if(hpRecovered != null)
				{
					string timestamp = WWW.UnEscapeURL(hpRecovered);
					EaLocalNotification.RegistHpNotification(timestamp);
				}
				if(apRecovered != null)
				{
					string timestamp = WWW.UnEscapeURL(apRecovered);
					EaLocalNotification.RegistApNotification(timestamp);
				}
			}
			if(string.Compare(state, "capture") == 0)
			{
				// スクリーンショット発動
				LayoutManager.ReceiveCapture();
			}
			if(string.Compare(state, "captureforsns") == 0 && l_appSns != null)
			{
				// 各SNS共通画像用キャプチャ
				AppCapture.CaptureFullAsync(l_appSns.GetCaptureSaveFileFullPath(), Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SNS_CAPTURE_RUNNING));
			}
			if(string.Compare(state, "checkmailaddress") == 0)
			{
				// メールアドレスが登録されているかのチェック
				Torteza.ea.ConnectMigrationController.GetInstance().RequestGetConnectProfile();
			}
			if(string.Compare(state, "createmigrationkey") == 0)
			{
				// 機種変更用のマイグレーションキー発行
				string email = null;
				bool bResend = false;
				if(localurl != null)
				{
					email = localurl;
					bResend = true;
				}else if(url != null)
				{
					email = url;
				}
				email = WWW.UnEscapeURL(email);
				Torteza.ea.ConnectMigrationController.GetInstance().RequestCreateMigrationKey(email, bResend);
			}
			if(string.Compare(state, "getmigrationdata") == 0)
			{
				// マイグレーションキーからユーザーデータ取得
				string migrationKey = GetValueString(KEYWORD.MIGRATION_KEY);
				if(!string.IsNullOrEmpty(migrationKey))
				{
					Torteza.ea.ConnectMigrationController.GetInstance().RequestGetMigrationData(migrationKey);
				}
			}
			if(string.Compare(state, "snscaptureconfirm") == 0 && l_appSns != null)
			{
				// When a capture file exists, a confirm dialog opens with the decoded message;
				// otherwise a sub-main page opens at alpha 200.
				if(l_appSns.IsExitsCaptureSaveFile())
				{
					string message = GetValueString(KEYWORD.MESSAGE);
					if(message != null)
					{
						message = WWW.UnEscapeURL(message);
					}
					AppSNS.GetInstance().OpenConfirmPostCaptueTweet(message, l_appSns.GetCaptureSaveFileFullPath());
				}
				else
				{
					l_instance.OpenSubmain(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SNS_UPLOAD_NONE_FILE), 200);
				}
			}
			if(string.Compare(state, "twitterpostcapture") == 0)
			{
				// 画像付きツイート送信
				AppSNS.GetInstance().PostImageToTwitter();
			}
			if(string.Compare(state, "application_quit") == 0)
			{
				Application.Quit();
			}
			if(string.Compare(state, "application_boot_with_point") == 0)
			{
				// スキーム起動でクエストを起動する
				if(!string.IsNullOrEmpty(scheme))
				{
					// Needs a non-empty schemeurl. The app name is passed as stored, while the
					// scheme and url are decoded again.
					EaUrlScheme.GetInstance().ExecuteBootPoint(GetValueString(KEYWORD.APP_NAME), 
					                                           WWW.UnEscapeURL(scheme),
					                                           WWW.UnEscapeURL(url));
					bRet = true;
				}
			}
			// Login data, the tutorial file, sound settings and the whole storage cache are
			// deleted before the application quits.
			if(string.Compare(state, "application_initialize") == 0)
			{
				// 初期化
				DrateDor.Controller.DeleteLoginData();

				// チュートリアルで生成されたファイルを削除
				Torteza.ea.GameVariables.tutorialData.DeleteFile();
				SoundSetting.Delete();
				Torteza.Resource.StorageCache.DeleteAll();

				Application.Quit();
			}
			if(string.Compare(state, "noah_offer_open") == 0 && !string.IsNullOrEmpty(DrateDor.Controller.LoginID))
			{
			}
			// The state name itself is sent as the parameter key, with an empty value.
			if(string.Compare(state, "boot_page_close") == 0)
			{
				// 起動関連ページを終了する
				SceneManager.ClearSceneParam();
				SceneManager.PushSceneParam(state, string.Empty);
				SceneManager.SendSceneParam();
			}

			return bRet;
		}

		bool ChangePage(string page)
		{
			// Compares page against each name in separate ifs. Several branches change scenes
			// without setting bRet, among them gacha-animation, the avatar pages,
			// test-avatar-equip and boot-camp-questaction. For those the result stays false and
			// Execute does not mark IsChangedScene.
			bool bRet = false;

			LayoutManager l_instance = LayoutManager.GetInstance();

			string state			= GetValueString(KEYWORD.STATE);
			string mapModelId		= GetValueString(KEYWORD.MAP_MODEL_ID);
			string tutorialStep		= GetValueString(KEYWORD.TUTORIAL_STEP);
			string url				= GetValueString(KEYWORD.URL);
			string questId			= GetValueString(KEYWORD.QUEST_ID);
			// A missing quest type becomes an empty string. The level falls back to 1 when it is
			// absent or not an integer, so "abc" gives 1.
			string questType		= TryGetValueString(KEYWORD.QUEST_TYPE, string.Empty);
			int questLv				= GetValueInt(KEYWORD.QUEST_LEVEL, 1);
			string treasureId		= GetValueString(KEYWORD.TREASURE_ID);
			// True only when the stored value is exactly "1".
			bool treasureResume		= GetValueBool(KEYWORD.TREASURE_RESUME);
			string partyId			= GetValueString(KEYWORD.PARTY_ID);
			string userId			= GetValueString(KEYWORD.USER_ID);
			string subMainUrl		= GetValueString(KEYWORD.SUB_MAIN_URL);
			string gachaId			= GetValueString(KEYWORD.GACHA_ID);
			string eventId			= GetValueString(KEYWORD.EVENT_ID);
			string serialId			= GetValueString(KEYWORD.SERIAL_ID);
			string theme			= GetValueString(KEYWORD.THEME);
			string group			= GetValueString(KEYWORD.GROUP);
			string uniqueId			= GetValueString(KEYWORD.UNIQUE_ID);
			string itemType			= GetValueString(KEYWORD.ITEM_TYPE);
			// Only the "raid" branch fills this table, and only with a serial id.
			Hashtable hash			= new Hashtable();

			// An "alertclose" state releases the close lock before any page change is made.
			if( string.Compare(state, "alertclose") == 0)
			{
				l_instance.IsCloseLock = false;
			}
			if( string.Compare(page, "mypage") == 0)
			{
				// トップです
				l_instance.ChangeSceneMypage();
				bRet = true;
			}
			if( string.Compare(page, "home") == 0)
			{
				// トップです
				l_instance.ChangeSceneMypage();
				bRet = true;
			}
			if( string.Compare(page, "raid") == 0)
			{
				// マップ画面です
				hash.Clear();
				if(!string.IsNullOrEmpty(serialId))
				{
					hash.Add("serialId", serialId);
				}

				Loading.MapModelId = mapModelId;
				// The second argument is true only outside the tutorial.
				Loading.RequestSync(Loading.Type.Raid, (l_instance.IsTutorial() == false), hash);
				bRet = true;
			}
			if( string.Compare(page, "tutorial-raid") == 0)
			{
				// チュートリアル中のマップ画面です
				Torteza.ea.GameVariables.tutorialData.CurrentStep = "0";

				// The tutorial raid always loads this fixed map model id and ignores any
				// mapmodelid value.
				Loading.MapModelId = "9002";
				Loading.RequestSync(Loading.Type.Raid, false);
				bRet = true;
			}
			if( string.Compare(page, "tyrant") == 0)
			{
				// 暴君トップです
				l_instance.ChangeSceneTyrantTop();
				bRet = true;
			}
			if( string.Compare(page, "tyrant-battle") == 0)
			{
				// 暴君マップ画面です
				Loading.MapModelId = mapModelId;
				Loading.RequestSync(Loading.Type.Tyrant, (l_instance.IsTutorial() == false));
				bRet = true;
			}
			if( string.Compare(page, "daily-match-battle") == 0)
			{
				EaMatchBattleRequest.IsDebugMode = false;
				// デイリー対戦バトルです
				l_instance.StartSceneMatchBattle( serialId );
				bRet = true;
			}
			if( string.Compare(page, "guild") == 0)
			{
				// ギルド...嘘！俺はエンカウンタ
				if(string.Compare(state, "tutorialguild") == 0)
				{
					// チュートリアルの場合
					l_instance.ChangeSceneGuildTutorial(tutorialStep);
				}
				else
				{
					l_instance.ChangeSceneEncounteredList();
				}
				bRet = true;
			}
			if( string.Compare(page, "encountered-list") == 0)
			{
				// エンカウンターリストページ
				l_instance.ChangeSceneEncounteredList();
				bRet = true;
			}
			// "quest" and "questselect" lead to the same scene; subMainUrl may be null.
			if( string.Compare(page, "quest") == 0 || string.Compare(page, "questselect") == 0)
			{
				// クエスト画面です
				l_instance.ChangeSceneAreaSelect(subMainUrl);

				bRet = true;
			}
			if( string.Compare(page, "questaction") == 0)
			{
				// クエスト決定～鉱石ゲットまでの処理を行う画面です
				Loading.MapModelId				= mapModelId;
				Loading.parSceneQuest.CmdQuestId		= questId;
				Loading.parSceneQuest.CmdQuestType		= questType;
				Loading.parSceneQuest.CmdQuestLevel		= questLv;
				Loading.parSceneQuest.CmdTreasureId		= treasureId;
				Loading.parSceneQuest.CmdTreasureResume	= treasureResume;
				Loading.parSceneQuest.CmdTutorialStep	= tutorialStep;
				// The quest parameters are all set before RequestSync. QuestResume is cleared
				// afterwards.
				Loading.RequestSync(Loading.Type.Quest, (l_instance.IsTutorial() == false));

				// ここに来た時点でクエスト復帰状態ではない
				Torteza.ea.GameVariables.QuestResume = false;

				bRet = true;
			}
			if(string.Compare(page, "gacha") == 0)
			{
				// コインガチャページへ遷移
				l_instance.ChangeSceneGacha(url);

				bRet = true;
			}
			if(string.Compare(page, "gacha-animation") == 0)
			{
				// 演出確認用
				l_instance.ChangeSceneGachaAnimation(gachaId, eventId);
			}
			if(string.Compare(page, "avatar-equip") == 0)
			{
				// 装備画面への遷移。
				l_instance.ChangeSceneAvatarEquip(false);
			}
			if(string.Compare(page, "avatar-closet") == 0)
			{
				// 装備箱への遷移。
				l_instance.ChangeSceneAvatarPartsBox(false);
			}
			if(string.Compare(page, "avatar-gacha-animation") == 0)
			{
				// avarジャガチャの演出
				l_instance.ChangeSceneAvatarGachaAnimation(gachaId, false);
			}
			if(string.Compare(page, "avatar-tutorial-make") == 0)
			{
				l_instance.ChangeSceneAvatarTutorialMake(false);
			}
			if (string.Compare(page, "avatar-theme-animation") == 0)
			{
				// テーマ解放演出
				l_instance.ChangeSceneAvatarShowAnimation(theme, group, false);
			}
			if(string.Compare(page, "test-avatar-equip") == 0)
			{
				// Avatar表示試験
				l_instance.ChangeSceneTestAvatarView();
			}
			if(string.Compare(page, "equip") == 0)
			{
				// 装備画面へ遷移
				l_instance.ChangeSceneEquip();

				bRet = true;
			}
			if(string.Compare(page, "shop") == 0)
			{
				// ショップへ遷移
				// クエスト選択からショップ遷移でキー購入から戻る際にリジューム処理が必要
				Torteza.ea.GameVariables.QuestResume = false;
				// QuestResume is true only when state is "buykey", and the shop scene receives
				// that flag.
				if(string.Compare(state, "buykey") == 0)
				{
					// キーを購入するためのショップ
					Torteza.ea.GameVariables.QuestResume = true;
				}
				l_instance.ChangeSceneShop(Torteza.ea.GameVariables.QuestResume);

				bRet = true;
			}
			if(string.Compare(page, "party") == 0)
			{
				// パーティ編成画面へ遷移
				l_instance.ChangeSceneParty(partyId);

				bRet = true;
			}
			if(string.Compare(page, "job") == 0)
			{
				// ジョブ一覧へ遷移
				l_instance.ChangeSceneJob();

				bRet = true;
			}
			if(string.Compare(page, "collection") == 0)
			{
				// 図鑑一覧へ遷移
				l_instance.ChangeSceneCollection();

				bRet = true;
			}
			if(string.Compare(page, "commentlist") == 0)
			{
				// コメント（ラウンジ）一覧へ遷移
				l_instance.ChangeSceneLounge();

				bRet = true;
			}
			if(string.Compare(page, "setting") == 0)
			{
				// 設定一覧へ遷移
				l_instance.ChangeSceneSetting();

				bRet = true;
			}
			if(string.Compare(page, "help") == 0)
			{
				// ヘルプ画面へ遷移
				l_instance.ChangeSceneHelp();

				bRet = true;
			}
			if(string.Compare(page, "webmain") == 0)
			{
				// 汎用ページへ遷移
				l_instance.ChangeSceneWebmain(url);

				bRet = true;
			}
			if(string.Compare(page, "maintenance") == 0)
			{
				// メンテナンス確認画面へ遷移
				l_instance.ChangeSceneMaintenance();

				bRet = true;
			}
			if(string.Compare(page, "versionup") == 0)
			{
				// バージョンアップ確認画面へ遷移
				l_instance.ChangeSceneUpgrade();

				bRet = true;
			}
			if(string.Compare(page, "title") == 0)
			{
				// タイトルへ遷移
				l_instance.ChangeSceneTitle();
				bRet = true;
			}
			if(string.Compare(page, "profile") == 0)
			{
				// 一覧から見た他ユーザーのプロフィール画面へ遷移する
				l_instance.ChangeSceneProfile(userId);

				bRet = true;
			}
			if(string.Compare(page, "tutorial") == 0)
			{
				// チュートリアル解説ページ
				l_instance.ChangeSceneTutorial(url);
				bRet = true;
			}
			if(string.Compare(page, "event-pet-top") == 0)
			{
				// ペットイベント
				l_instance.ChangeSceneEventPetTop(GetValueString(KEYWORD.EVENT_ID));
				bRet = true;
			}
			if(string.Compare(page, "event-pet-show") == 0)
			{
				// ペットお披露目
				l_instance.ChangeSceneEventPetShow(GetValueString(KEYWORD.EVENT_ID));
				bRet = true;
			}
			if(string.Compare(page, "raid-top") == 0)
			{
				// バトルイベントTOP
				string localSerialId = GetValueString(KEYWORD.SERIAL_ID);
				l_instance.ChangeSceneRaidBossTop(localSerialId);
				bRet = true;
			}
			if(string.Compare(page, "boot-camp-home") == 0)
			{
				// 戦闘訓練トップ
				l_instance.ChangeSceneBootCampHome(false);
				bRet = true;
			}
			if(string.Compare(page, "boot-camp-questaction") == 0)
			{
				// 戦闘訓練クエスト
				if(string.IsNullOrEmpty(mapModelId))
				{
					// Without a mapmodelid the fixed boot camp map id is used. The quest id,
					// treasure and tutorial fields are cleared and the type is fixed, so those
					// values from an earlier questaction are not reused.
					Loading.MapModelId = "9001";
				}
				else
				{
					Loading.MapModelId = mapModelId;
				}
				Loading.parSceneQuest.CmdQuestId		= string.Empty;
				Loading.parSceneQuest.CmdQuestType		= "boot-camp";
				Loading.parSceneQuest.CmdTreasureId		= string.Empty;
				Loading.parSceneQuest.CmdTreasureResume	= false;
				Loading.parSceneQuest.CmdTutorialStep	= string.Empty;
				Loading.RequestSync(Loading.Type.Quest, true);
			}
			
			if (page.Equals("buildup") || page.Equals("buildup-weapon"))
			{
				// 武器装備強化
				l_instance.ChangeSceneWebmain("/buildup-weapon/index");
				bRet = true;
			}
			if (page.Equals("buildup-ability"))
			{
				// ジョブ装備強化
				l_instance.ChangeSceneWebmain("/buildup-ability/index");
				bRet = true;
			}
			if (page.Equals("evolution") || page.Equals("evolution-weapon"))
			{
				// 武器装備進化
				l_instance.ChangeSceneWebmain("/evolution-weapon/index");
				bRet = true;
			}
			if (page.Equals("evolution-ability"))
			{
				// ジョブ装備進化
				l_instance.ChangeSceneWebmain("/evolution-ability/index");
				bRet = true;
			}

			// During the tutorial the app returns to the title; otherwise the my-page relogin flag
			// is set before the my-page scene is opened.
			if( string.Compare(page, "relogin") == 0)
			{
				l_instance.IsCloseLock = false;

				if(l_instance.IsTutorial())
				{
					// チュートリアル中であれば最初からやり直す
					l_instance.ChangeSceneTitle();
				}
				else
				{
					l_instance.MyPageRelogin = true;
					l_instance.ChangeSceneMypage();
				}
				bRet = true;
			}
			if( string.Compare(page, "restart") == 0)
			{
				// Clears the lock and both last-modified strings and sets the reload flag. Alert,
				// info and sub-main are closed, and both notification instances are restarted when
				// they exist, all before the title scene is opened.
				l_instance.IsCloseLock = false;
				l_instance.IsReloadUnityFileHash = true;
				AppConfig.WebResourceLastModified = string.Empty;
				AppConfig.UnityResourceLastModified = string.Empty;

				l_instance.CloseAlert("AppCommand.ChangePage");
				l_instance.CloseInfo("AppCommand.ChangePage");
				l_instance.CloseSubmain("AppCommand.ChangePage");
				EaLocalNotification notification = EaLocalNotification.GetInstance();
				if(notification != null)
				{
					// スプラッシュまで戻る場合はローカル通知を消しておく
					notification.Restart();
				}
				AppRemoteNotification remoteNotification = AppRemoteNotification.GetInstance();
				if(remoteNotification != null)
				{
					// スプラッシュまで戻る
					remoteNotification.Restart();
				}
				l_instance.ChangeSceneTitle();
				bRet = true;
			}

			return bRet;
		}

		public bool GetValueBool(KEYWORD word)
		{
			// Absent keys and every value other than exactly "1" give false; "true" and an empty
			// value both give false.
			if(!CmdKeywordHash.ContainsKey(word))
			{
				return false;
			}

			string valuestr = CmdKeywordHash[word];

			if(valuestr.CompareTo("1") == 0)
			{
				return true;
			}

			return false;
		}

		public bool TryGetValueBool(KEYWORD word, bool defaultValue)
		{
			// The default applies only when the key is absent. A present value that is not "1"
			// still gives false, so default true with value "0" gives false.
			if(!CmdKeywordHash.ContainsKey(word))
			{
				return defaultValue;
			}

			return GetValueBool(word);
		}

		public string GetValueString(KEYWORD word)
		{
			// Null means the key was absent. An empty string means the key was present with no
			// value, as in "page=".
			if(!CmdKeywordHash.ContainsKey(word))
			{
				return null;
			}
			return CmdKeywordHash[word];
		}

		public string TryGetValueString(KEYWORD word, string defaultValue)
		{
			// The default is used only when the key is absent; a present empty value is returned
			// as an empty string.
			if(!CmdKeywordHash.ContainsKey(word))
			{
				return defaultValue;
			}

			return GetValueString(word);
		}

		public int GetValueInt(KEYWORD word, int defaultValue)
		{
			// The default is returned when the key is absent or the value does not parse: "12"
			// gives 12, while "" or "x" gives defaultValue.
			if(!CmdKeywordHash.ContainsKey(word))
			{
				return defaultValue;
			}

			int value = 0;

			string valuestr = CmdKeywordHash[word];
			if(int.TryParse(valuestr, out value))
			{
				return value;
			}

			return defaultValue;
		}

		private void AddValue(KEYWORD word, string val)
		{
			// Removing first lets a repeated key overwrite without Add throwing, so
			// "page=a&page=b" stores "b".
			if(CmdKeywordHash.ContainsKey(word))
			{
				CmdKeywordHash.Remove(word);
			}

			CmdKeywordHash.Add(word, val);
		}

		public AppCommand(string str)
		{
			// When no prefix matches, the table stays empty. Execute then skips every handler but
			// still updates the throttle time and clears the static sub-main URL.
			string paraStr = null;
			for(int index = 0; index < Scheme.Length; ++index)
			{
				if(str.StartsWith(Scheme[index]))
				{
					// 見つかった
					paraStr = str.Replace(Scheme[index], string.Empty);
					break;
				}
			}
			if(paraStr == null)
			{
				// 見つからなかった
				return;
			}

			string[] separator = { "&" };
			// Empty segments from "&&" or a trailing '&' are kept; they contain no '=' and are
			// skipped below.
			string[] para = paraStr.Split(separator, System.StringSplitOptions.None);

			CmdKeywordHash.Clear();

			foreach(string pair in para)
			{
				// Only the first '=' splits the pair, so "a=b=c" gives key "a" and value "b=c"; a
				// segment without '=' is ignored.
				int index = pair.IndexOf('=');
				if(index >= 0)
				{
					string key   = pair.Substring(0, index);
					string value = string.Empty;
					// "key=" keeps an empty value, and that value is not decoded.
					if(index < (pair.Length - 1))
					{
						value = pair.Substring(index + 1, pair.Length - (index + 1));

						// PlayerName等のデコードしなくてよい部分をはじく
						if(!value.EndsWith("url"))
						{
							// The test is on the value's ending, not the key: a value ending in
							// "url" stays encoded, and any other value is decoded once, for
							// example "a%20b" becomes "a b".
							string decodeValue = WWW.UnEscapeURL(value);
							if(!decodeValue.Equals(value))
							{
								value = decodeValue;
							}
						}
					}

					// Unknown or differently-cased keys are dropped without error.
					if(CmdKeyTable.ContainsKey(key))
					{
						KEYWORD word = CmdKeyTable[key];
						AddValue(word, value);
					}
				}
			}
		}

		/// <summary>
		/// 全キャッシュファイル削除を開始する
		/// </summary>
		private void StartClearCacheAll()
		{
			// Shows the in-progress alert and indicator and resets the shared countdown before the
			// deletion process is registered.
			waitFrame = 10;
			LayoutManager l_instance = LayoutManager.GetInstance();

			// 削除中ですページ
			l_instance.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_CACHE_CLEAR_PROCESS), null, null);
			l_instance.OpenIndicator();

			Main.RegistProceses(ProcessClearCacheAll);
		}

		/// <summary>
		/// 全キャッシュファイル削除
		/// </summary>
		private bool ProcessClearCacheAll()
		{
			// The first ten calls after a start return false, each lowering waitFrame by one. The
			// eleventh call does the deletion and returns true.
			if(waitFrame > 0)
			{
				// ページ表示後に少しまってからにしたいんだよね
				--waitFrame;
				return false;
			}

			LayoutManager l_instance = LayoutManager.GetInstance();

			// ディスクキャッシュ削除（web画像キャッシュ削除）
			l_instance.ClearCacheDisk();

			// アセットバンドルファイル削除(Webキャッシュ)
			Torteza.Resource.StorageCache.DeleteByType(Torteza.Resource.ResourceCacheData.FileType.ASSET_WEB);

			// アセットバンドルファイル削除(Unityキャッシュ)
			Torteza.Resource.StorageCache.DeleteByType(Torteza.Resource.ResourceCacheData.FileType.ASSET_UNITY);

			// デイリー対戦
			var battleData = EaMatchBattleData.GetInstance();
			// Daily match data is killed before the game variables are cleared, and the finish
			// alert is shown before the indicator closes.
			battleData.Kill();

			// ゲーム内変数初期化
			Torteza.ea.GameVariables.ClearObject();

			// 削除しましたページ
			l_instance.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_CACHE_CLEAR_FINISH), null, null);
			l_instance.CloseIndicator("ProcessClearCacheAll");

			return true;
		}

	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using Torteza;

namespace Web
{

	/// <summary>
	/// Holds no per-instance data. The only shared state is networkUrlList, which the static
	/// constructor writes and every method after that only reads, so a result depends on the table
	/// plus the domain AppConfig gives at call time.
	/// </summary>
	public static class LayoutUrl
	{
		/// <summary>
		/// Identifiers for the pages and page parts the views can show. Members take implicit
		/// values from 0 in declaration order, so inserting one shifts the numbers of all later
		/// members, and NONE sits last. Only the members listed in networkUrlList resolve to a
		/// server path; for the rest GetUrl defers to LocalUrl.GetLocalUrl, so a new member without
		/// a table entry gets whatever that method returns.
		/// </summary>
		public enum PARTS_URL
		{
			TITLE,
			HEADER,
			MYPAGE_INDEX,
			MYPAGE_MAIN,
			MYPAGE_BANNER,
			FOOTER_BANNER,
			INDICATOR,
			BANNER_TUTORIAL,
			GUILD_TOP,
			GUILD_HEADER,
			GUILD_MAIN,
			GUILD_PARAM,
			GUILD_HEADER_TUTORIAL,
			GUILD_MAIN_TUTORIAL,
			GUILD_PARAM_TUTORIAL,
			GUILD_HELP_TUTORIAL,
			GUILD_MEMBERCHANGE,
			RAID_HEADER,
			RAID_PREPARE,
			RAID_PARAM,
			RAID_PARAM_RESULT,
			RAID_PREPARE_TUTORIAL,
			RAID_HEADER_TUTORIAL,
			RAID_PARAM_TUTORIAL,
			RAID_PARAM_SKIP_TUTORIAL,
			RAID_RESULT_WIN_TUTORIAL,
			RAID_RESULT_LOSE_TUTORIAL,
			RAID_PARAM_SKIP,
			RAID_PARAM_SPEED,
			RAID_RESULT_WIN,
			RAID_RESULT_LOSE,
			TYRANT_HEADER,
			TYRANT_PREPARE,
			TYRANT_PARAM_DEFAULT,
			TYRANT_PARAM_RESULT,
			TYRANT_PARAM_SKIP,
			TYRANT_PARAM_SPEED,
			TYRANT_RESULT_WIN,
			TYRANT_RESULT_LOSE,
			DAILY_MATCH_HEADER,
			DAILY_MATCH_PREPARE,
			DAILY_MATCH_PARAM_DEFAULT,
			DAILY_MATCH_PARAM_RESULT,
			DAILY_MATCH_PARAM_SKIP,
			DAILY_MATCH_PARAM_SPEED,
			DAILY_MATCH_RESULT_WIN,
			DAILY_MATCH_RESULT_LOSE,
			QUEST_BOSS_ENCOUNTER,
			QUEST_BOSS_HEADER,
			QUEST_BOSS_PREPARE,
			QUEST_BOSS_MESSAGE_START,
			QUEST_BOSS_PARAM_SPEED,
			QUEST_BOSS_PARAM_PREPARE_MENU,
			QUEST_BOSS_MESSAGE_WIN,
			QUEST_BOSS_RESULT_WIN_3D,
			QUEST_BOSS_RESULT_WIN_FINAL,
			QUEST_BOSS_MESSAGE_LOSE,
			QUEST_BOSS_RESULT_LOSE_3D,
			QUEST_BOSS_RESULT_LOSE_FINAL,
			PROFILE_HEADER,
			PROFILE_MAIN,
			PROFILE_PARAM,
			QUEST_HEADER,
			QUEST_PARAM,
			QUEST_PARAM_BOSS,
			QUEST_PARAM_POINT,
			QUEST_PARAM_ETHER,
			QUEST_PARAM_DAILY_MATCH,
			QUEST_TUTORIAL_HEADER,
			QUEST_TUTORIAL_PARAM,
			QUEST_TUTORIAL_STARTINFO,
			QUEST_BOOT_CAMP_HEADER,
			GACHA,
			QUEST,
			QUEST_BOSSPOP,
			QUEST_POT,
			QUEST_FEVER,
			QUEST_BOSS_DROP_UP,
			QUEST_BOX,
			QUEST_RERABOX,
			QUEST_BOXRESULTOK,
			QUEST_BOXRESULTNG,
			PRESENT_TREASURE_RESULTOK,
			PRESENT_TREASURE_RESULTNG,
			PRESENT_TREASURE_PARAM,
			QUEST_LEVELUP,
			QUEST_LEVELUP_MAX,
			QUEST_CLEAR,
			QUEST_AREACREAR,
			QUEST_PARTY_MEMBER_TOP,
			TUTORIAL_MOVIE,
			TUTORIAL_HEADER,
			TUTORIAL_FINISH,
			QUEST_HP_LOW,
			QUEST_HP_RECOVERY,
			QUEST_RAID_LIST,
			QUEST_SKILL_LIST_EVENT,
			QUEST_AREA_CLEAR_EVENT,
			QUEST_HP_LOW_TUTORIAL,
			QUEST_BOX_TUTORIAL,
			QUEST_RERABOX_TUTORIAL,
			QUEST_BOSSPOP_TUTORIAL,
			QUEST_POT_TUTORIAL,
			QUEST_FEVER_TUTORIAL,
			QUEST_BOXRESULTOK_TUTORIAL,
			QUEST_BOXRESULTNG_TUTORIAL,
			QUEST_LEVELUP_TUTORIAL,
			QUEST_CLEAR_TUTORIAL,
			QUEST_AREACREAR_TUTORIAL,
			QUEST_HP_RECOVERY_TUTORIAL,
			QUEST_CLEAR_DAILY_MATCH,
			QUEST_CLEAR_BOOT_CAMP,
			QUEST_CLEAR_DAILY,
			QUEST_CLEAR_EMERGENCY,
			EQUIP,
			SHOP,
			KEYSHOP,
			ITEM,
			PARTY_HEADER,
			PARTY_PARAM,
			PARTY_MAIN,
			COLLECTION,
			LOUNGE,
			SETTING,
			HELP,
			JOB,
			MAINTENANCE,
			UPGRADE,
			IN_PREPARATION,
			CONNECT_VERSIONUP,
			CONNECT_MAINTENANCE,
			CONNECT_UNLAWFULACCESS,
			CONNECT_ERROR,
			CONNECT_SESSIONERROR,
			NETWORK_ERROR_TO_MYPAGE,
			NETWORK_ERROR_TO_TITLE,
			DATAERROR_2000,
			DATAERROR_2001,
			DATAERROR_2002,
			DATAERROR_2003,
			DATAERROR_2010,
			DATAERROR_2011,
			DATAERROR_2012,
			DATAERROR_2020,
			DATAERROR_1000,
			DATAERROR_1001,
			DATAERROR_1002,
			DATAERROR_1003,
			DATAERROR_1010,
			DATAERROR_1020,
			DATAERROR_1021,
			DATAERROR_1022,
			DATAERROR_1030,
			DATAERROR_1031,
			DATAERROR_1032,
			SNS_TEST,
			SNS_OK_1000,
			SNS_OK_2000,
			SNS_ERROR_1000,
			SNS_ERROR_1001,
			SNS_ERROR_1002,
			SNS_ERROR_2000,
			SNS_ERROR_2001,
			SNS_CAPTURE_RUNNING,
			RUNNING,
			CAPTURE_TEST,
			CAPTURE_IOS_OK,
			CAPTURE_IOS_ERROR,
			CAPTURE_ANDROID_OK,
			CAPTURE_ANDROID_ERROR,
			MIGRATION_TEST_TOP,
			MIGRATION_TEST_RUN,
			MIGRATION_TEST_PREPARATION,
			MIGRATION_OK,
			MIGRATION_ERROR,
			SNS_UPLOAD_CONFIRM,
			SNS_UPLOAD_NONE_FILE,
			ANDROID_TEST,
			CONNECT_SNS_TEST,
			SETTING_SOUND,
			SETTING_ANDROID_HARD,
			SETTING_CACHE_CLEAR_PROCESS,
			SETTING_CACHE_CLEAR_FINISH,
			SETTING_DIRECTION,
			SETTING_DAILY_MATCH,
			COMMON_DAILY_MATCH,
			COMMON_MESSAGE,
			ASSETS_HEADER,
			EMPTY,
			PAYMENT_RESULT,
			PAYMENT_RESULTKEY,
			DIRECT,
			LOADING,
			LOADING_AVATAR,
			AVATAR_SHOW_MENU,
			NEWCLOTH_EFFECT,
			NEWCLOTH_EFFECT_TUTORIAL,
			NEWCLOTH_BUTTON,
			LOCAL_HEADER,
			APP_NOTIFICATION,
			CONNECT_PAYMENT,
			ACCOUNT_TRANSFER,
			TYRANT_TOP,
			EVENT_PET_TOP,
			EVENT_PET_SHOW,
			EVENT_PET_REWARD_LEVEL_UP,
			EVENT_PET_REWARD_ELEMENTAL,
			ENCOUNTERED_LIST,
			ENCOUNTERED_BOSS,
			QUIT_CONFIRM,
			QUIT_CONFIRM_APPLICATION_MENU,
			ENGINEER_TEST,
			API_ERROR,
			FILE_ERROR,
			WEBVIEW_ERROR,
			API_TIMEOUT,
			HEADER_ERROR,
			DATA_UPDATE,
			SYSTEM_ERROR,
			NONE
		}

		/// <summary>
		/// Layout numbers that LayoutManager.GetLayoutTypeForString gives for a page's "layout":
		/// NONE when none is named, WEBMAIN for the web page with footer (layout "a").
		/// </summary>
		public enum LAYOUT
		{
			NONE = 0,
			WEBMAIN = 1,
		}

		/// <summary>
		/// Views that pages are shown in, for LayoutManager.CallWebPartsJavaScript.
		/// </summary>
		public static class PARTS_TYPE
		{
			/// <summary>The migration key page (opened with OpenSubmain).</summary>
			public const int MIGRATION_KEY = Gui.LayoutManager.PART_SUBMAIN;
		}

		/// <summary>
		/// ネットワークに有りのURL格納
		/// </summary>
		private static Dictionary<PARTS_URL, string> networkUrlList;

		/// <summary>
		/// `PARTS_URL`に定義されていればネットワークから,否ならローカルからファイル取得
		/// </summary>
		static LayoutUrl()
		{

			//URL取得
			networkUrlList = new Dictionary<PARTS_URL, string>
			{
				{ PARTS_URL.TITLE                  ,""                       },
				{ PARTS_URL.HEADER                 ,"widget/header"          },
				{ PARTS_URL.MYPAGE_INDEX           ,"mypage"                 },
				{ PARTS_URL.MYPAGE_MAIN            ,"mypage/main"            },
				{ PARTS_URL.GUILD_TOP              ,"team/main"              },
				{ PARTS_URL.GUILD_HEADER           ,"team/header"            },
				{ PARTS_URL.GUILD_PARAM            ,"team/boss-status"       },
				{ PARTS_URL.GUILD_MAIN             ,"team"                   },
				{ PARTS_URL.GUILD_HEADER_TUTORIAL  ,"tutorial_team/header"   },
				{ PARTS_URL.GUILD_PARAM_TUTORIAL   ,"tutorial_team/boss-status" },
				{ PARTS_URL.GUILD_MAIN_TUTORIAL    ,"tutorial_team"          },
				{ PARTS_URL.GUILD_HELP_TUTORIAL    ,"tutorial_team/help"     },
				{ PARTS_URL.GUILD_MEMBERCHANGE     ,"team-partner"     },
				{ PARTS_URL.GACHA                  ,"gacha"                  },
				{ PARTS_URL.QUEST                  ,"quest-area"             },
				{ PARTS_URL.QUEST_RERABOX          ,"quest-progress-treasure/rare" },
				{ PARTS_URL.QUEST_BOXRESULTOK      ,"quest-progress-treasure/success" },
				{ PARTS_URL.PRESENT_TREASURE_RESULTOK      ,"quest-progress-treasure/success?mode=present" },
				{ PARTS_URL.PRESENT_TREASURE_RESULTNG      ,"quest-progress-treasure/failure?mode=present" },
				{ PARTS_URL.PRESENT_TREASURE_PARAM     ,"quest-progress/present-treasure" },
				{ PARTS_URL.QUEST_CLEAR            ,"quest-progress/quest-clear" },
				{ PARTS_URL.QUEST_HP_LOW 		  ,"quest-progress/hp-shortage" },
				{ PARTS_URL.QUEST_RAID_LIST 		  ,"quest-progress-raid/raid-list" },
				{ PARTS_URL.QUEST_SKILL_LIST_EVENT 		  ,"event_quest-progress/skill-list" },
				{ PARTS_URL.QUEST_AREA_CLEAR_EVENT 		  ,"event_quest-progress/area-clear" },
				{ PARTS_URL.QUEST_TUTORIAL_HEADER  ,"tutorial_quest-progress/head" },
				{ PARTS_URL.QUEST_TUTORIAL_STARTINFO , "tutorial_quest-progress/start"},
				{ PARTS_URL.QUEST_HP_LOW_TUTORIAL  ,"tutorial_quest-progress/hp-shortage"},
				{ PARTS_URL.QUEST_BOX_TUTORIAL     ,"tutorial_quest-progress-treasure/normal" },
				{ PARTS_URL.QUEST_RERABOX_TUTORIAL ,"tutorial_quest-progress-treasure/rare"},
				{ PARTS_URL.QUEST_BOSSPOP_TUTORIAL ,"tutorial_quest-progress-raid/encounter"},
				{ PARTS_URL.QUEST_POT_TUTORIAL     ,"tutorial_quest-progress-raid/fairy-recovery"},
				{ PARTS_URL.QUEST_FEVER_TUTORIAL   ,"tutorial_quest-progress-raid/fairy-fever"},
				{ PARTS_URL.QUEST_BOXRESULTOK_TUTORIAL ,"tutorial_quest-progress-treasure/success"},
				{ PARTS_URL.QUEST_BOXRESULTNG_TUTORIAL ,"tutorial_quest-progress-treasure/failure"},
				{ PARTS_URL.QUEST_LEVELUP_TUTORIAL ,"tutorial_quest-progress/level-up-effect"},
				{ PARTS_URL.QUEST_CLEAR_TUTORIAL   ,"tutorial_quest-progress/quest-clear-effect"},
				{ PARTS_URL.QUEST_AREACREAR_TUTORIAL ,"tutorial_quest-progress/area-clear-effect"},
				{ PARTS_URL.QUEST_HP_RECOVERY_TUTORIAL,"tutorial_quest-progress/hp-recovery"},
				{ PARTS_URL.QUEST_CLEAR_DAILY_MATCH    ,"daily-match_quest-progress/quest-clear"},
				{ PARTS_URL.QUEST_CLEAR_BOOT_CAMP      ,"boot-camp_quest-progress/quest-clear"},
				{ PARTS_URL.QUEST_CLEAR_DAILY      ,"daily-quest_quest-progress/quest-clear"},
				{ PARTS_URL.QUEST_CLEAR_EMERGENCY  ,"emergency-quest_quest-progress/quest-clear"},
				{ PARTS_URL.QUEST_PARTY_MEMBER_TOP ,"quest-progress-party-member/top" },
				{ PARTS_URL.EQUIP                  ,"equipment"              },
				{ PARTS_URL.SHOP                   ,"shop"                   },
				{ PARTS_URL.KEYSHOP                   ,"shop?type=key"                   },
				{ PARTS_URL.ITEM                   ,"item"                   },
				{ PARTS_URL.COLLECTION             ,"catalog"                },
				{ PARTS_URL.LOUNGE                 ,"lounge"                 },
				{ PARTS_URL.HELP                   ,"help"                   },
				{ PARTS_URL.JOB                    ,"job"                   },
				{ PARTS_URL.MAINTENANCE            ,"error/maintenance"                  },
				{ PARTS_URL.UPGRADE                ,"error/upgrade"                      },
				{ PARTS_URL.IN_PREPARATION         ,"error/under-construction"           },
				{ PARTS_URL.MYPAGE_BANNER          ,"mypage/banner"          },
				{ PARTS_URL.FOOTER_BANNER          ,"menu/banner"            },
				{ PARTS_URL.RAID_HEADER            ,"raid/header"            },
				{ PARTS_URL.RAID_PREPARE           ,"raid/prepare"           },
				{ PARTS_URL.QUEST_HEADER           ,"quest-progress/head"      },
				{ PARTS_URL.QUEST_BOOT_CAMP_HEADER ,"boot-camp_quest-progress/head"      },
				{ PARTS_URL.RAID_RESULT_WIN        ,"raid/win"               },
				{ PARTS_URL.RAID_RESULT_LOSE       ,"raid/lose"              },
				{ PARTS_URL.RAID_PREPARE_TUTORIAL  ,"tutorial_raid/prepare"  },
				{ PARTS_URL.RAID_HEADER_TUTORIAL   ,"tutorial_raid/header"   },
				{ PARTS_URL.RAID_RESULT_WIN_TUTORIAL,"tutorial_raid/win"     },
				{ PARTS_URL.RAID_RESULT_LOSE_TUTORIAL,"tutorial_raid/lose"   },
				{ PARTS_URL.TYRANT_HEADER          ,"tyrant_battle-view/header"  },
				{ PARTS_URL.TYRANT_PREPARE         ,"tyrant_battle-view/prepare" },
				{ PARTS_URL.TYRANT_RESULT_WIN      ,"tyrant_battle-view/win"         },
				{ PARTS_URL.TYRANT_RESULT_LOSE     ,"tyrant_battle-view/lose"        },
				{ PARTS_URL.DAILY_MATCH_HEADER             ,"daily-match_battle-view/header"  },
				{ PARTS_URL.DAILY_MATCH_PREPARE            ,"daily-match_battle-view/prepare" },
				{ PARTS_URL.DAILY_MATCH_RESULT_WIN         ,"daily-match_battle-view/win"         },
				{ PARTS_URL.DAILY_MATCH_RESULT_LOSE        ,"daily-match_battle-view/lose"        },
				{ PARTS_URL.QUEST_BOSS_HEADER,"quest-boss/header"             },
				{ PARTS_URL.QUEST_BOSS_PREPARE,"quest-boss/prepare"           },
				{ PARTS_URL.QUEST_BOSS_MESSAGE_START,"quest-boss/message-start"},
				{ PARTS_URL.QUEST_BOSS_MESSAGE_WIN,"quest-boss/message-win"   },
				{ PARTS_URL.QUEST_BOSS_RESULT_WIN_3D,"quest-boss/result-win3d"},
				{ PARTS_URL.QUEST_BOSS_RESULT_WIN_FINAL,"quest-boss/result-win-final"},
				{ PARTS_URL.QUEST_BOSS_MESSAGE_LOSE,"quest-boss/message-lose" },
				{ PARTS_URL.QUEST_BOSS_RESULT_LOSE_3D,"quest-boss/result-lose3d"},
				{ PARTS_URL.QUEST_BOSS_RESULT_LOSE_FINAL,"quest-boss/result-lose-final"},
				{ PARTS_URL.PROFILE_HEADER         ,"widget/header"        },
				{ PARTS_URL.PROFILE_MAIN           ,"profile"      },
				{ PARTS_URL.PROFILE_PARAM       ,"profile/status"   },
				{ PARTS_URL.TUTORIAL_MOVIE      ,"tutorial_prologue"   },
				{ PARTS_URL.TUTORIAL_HEADER     ,"tutorial_widget"   },
				{ PARTS_URL.TUTORIAL_FINISH     ,"tutorial_login"   },
				{ PARTS_URL.PAYMENT_RESULT      ,"shop/finish"   },
				{ PARTS_URL.PAYMENT_RESULTKEY      ,"shop/finish?type=key"   },
				{ PARTS_URL.NEWCLOTH_EFFECT      ,"job-degree/brandnew-effect"   },
				{ PARTS_URL.NEWCLOTH_EFFECT_TUTORIAL      ,"tutorial_job-degree/brandnew-effect"   },
				{ PARTS_URL.PARTY_HEADER           ,"party_top/header"    },
				{ PARTS_URL.PARTY_PARAM            ,"party_top/status"     },
				{ PARTS_URL.PARTY_MAIN             ,"party_top"    },
				{ PARTS_URL.SETTING                ,"config"    },
				{ PARTS_URL.ACCOUNT_TRANSFER       ,"account_transfer"        },
				{ PARTS_URL.TYRANT_TOP             ,"tyrant_top"        },
				{ PARTS_URL.EVENT_PET_TOP          ,"event_pet"        },
				{ PARTS_URL.EVENT_PET_SHOW         ,"event_pet/show"        },
				{ PARTS_URL.EVENT_PET_REWARD_LEVEL_UP         ,"event_pet/receive-lv-reward"        },
				{ PARTS_URL.EVENT_PET_REWARD_ELEMENTAL         ,"event_pet/receive-element-reward"        },
				{ PARTS_URL.ENCOUNTERED_LIST       ,"team/encountered-list"        },
				{ PARTS_URL.ENCOUNTERED_BOSS       ,"team/encountered-boss"        },

			};
		}

		public static string GetUrl(PARTS_URL id)
		{
			// webUrl is returned as-is, so its value comes from exactly one of the three
			// assignments below. url stays null unless the lookup finds the id.
			string webUrl = null;
			string url = null;

			//ネットワーク側に有るならネットワークURL取得
			if (true == networkUrlList.ContainsKey(id))
			{
				// Every value in the table is a non-null literal, so after this step url is null
				// only when the id has no entry, which is what the null test below relies on.
				url = networkUrlList[id];
			}

			//networkUrlListに見つからなかったらローカルのURLを使う
			if (null == url)
			{
				// The local branch skips the domain entirely and hands back LocalUrl's result
				// unchanged.
				webUrl = LocalUrl.GetLocalUrl(id);
			}
			//networkUrlListに見つかったらドメインの名を付けて返す
			else
			{
				// The domain is read on every call rather than cached, so a change in what
				// AppConfig returns shows up in the next URL built.
				string domain = AppConfig.GetDomain();

				if (0 != url.IndexOf("http://"))
				{
					// Adds a slash only when one is missing, so both widget/header and
					// /widget/header end up as /widget/header before the domain is put in front.
					if (0 != url.IndexOf("/"))
					{
						url = "/" + url;
					}
					// The scheme is fixed here, whatever form the relative path had.
					webUrl = "https://" + domain + url;
				}
				else
				{
					// An absolute table entry is used without the domain, so such an entry can
					// point at any host.
					webUrl = url;
				}
			}

			return webUrl;
		}

		/// <returns>The get URL.</returns>
		/// <param name="url">URL.</param>
		public static string GetUrl(string url)
		{
			// Applies the same joining rule as the id overload, but to a path given by the caller.
			// The empty initial value is always overwritten by one of the two branches.
			string webUrl = string.Empty;
			// Unescaping comes first so the prefix tests see decoded text: an escaped
			// http%3A%2F%2F prefix is recognised as absolute, and a leading slash sent as %2F is
			// not given a second one. The decoded string, not the original, is what gets returned
			// or joined.
			url = WWW.UnEscapeURL(url);
			string domain = AppConfig.GetDomain();

			// もし渡されたURLにhttpが存在したら、ドメインに付与しない
			if (0 == url.IndexOf("http://") )
			{
				webUrl = url;
			}
			else
			{
				if (0 != url.IndexOf("/"))
				{
					url = "/" + url;
				}
				webUrl = "https://" + domain + url;
			}

			return webUrl;
		}

		/// <summary>
		/// 指定したURLからドメイン部分を取り除く
		/// </summary>
		/// <returns>The get URL.</returns>
		/// <param name="url">URL.</param>
		public static string ReplaceToNoneDomainUrl(string url)
		{
			// If the domain does not appear in the input, the unescaped input comes back with
			// nothing removed. The empty initial value is always replaced by one of the branches.
			string ret = string.Empty;
			string temp = WWW.UnEscapeURL(url);
			string domain = AppConfig.GetDomain();

			// The prefix test and the replacement both work on the unescaped copy.
			if (0 == temp.IndexOf("http://"))
			{
				ret = temp.Replace("http://" + domain + "/", string.Empty);
			}
			else
			{
				// For any other input only the domain plus a slash is removed, again at every
				// position. So the domain followed by /item/list gives item/list, and whatever
				// precedes the domain, such as a scheme, stays in the result.
				ret = temp.Replace(domain + "/", string.Empty);
			}

			return ret;
		}


	}
}

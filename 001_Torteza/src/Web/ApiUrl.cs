namespace Web{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public static class ApiUrl{

        /// <summary>
        /// All three URL methods read this table. It is assigned once at the end of the static
        /// constructor and never changed after that, so every caller sees the same table. A key
        /// with no entry makes the indexer throw KeyNotFoundException rather than return null.
        /// </summary>
        private static readonly Dictionary<API_ID, string> ApiDictionary;
        /// <summary>
        /// Runs once, before the first access to ApiUrl. Dictionary.Add throws ArgumentException on
        /// a repeated key, so listing the same API_ID twice would make this constructor fail. The
        /// whole class would then be unusable, and every later call would throw
        /// TypeInitializationException. The table is built in a local and stored in the field only
        /// at the end.
        /// </summary>
        static ApiUrl()
        {
            Dictionary<API_ID, string> map = new Dictionary<API_ID, string>();
            map.Add(API_ID.NONE, string.Empty);
            map.Add(API_ID.BOOT, "native-app/boot");
            map.Add(API_ID.FIRST_LOGIN, "native-app/first-login");
            map.Add(API_ID.QUEST_AREA_API, "quest-area-api");
            map.Add(API_ID.QUEST_EXECUTE, "quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME, "quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT, "quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY, "quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM, "quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE, "quest-progress-api/potion-use");
            map.Add(API_ID.QUEST_INIT, "quest-progress-api/init");
            map.Add(API_ID.QUEST_STATUS, "quest-progress-api/status");
            // The mode variants keep the action names of the plain quest paths and differ only in
            // a prefix ending in an underscore, such as tutorial_, event_, daily-match_,
            // boot-camp_, daily-quest_ and emergency-quest_. That underscore is where GetUrl
            // inserts "debug-" when asked for the debug form.
            map.Add(API_ID.QUEST_EXECUTE_TUTORIAL, "tutorial_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_TUTORIAL, "tutorial_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_TUTORIAL, "tutorial_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_TUTORIAL, "tutorial_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_TUTORIAL, "tutorial_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_TUTORIAL, "tutorial_quest-progress-api/potion-use");
            map.Add(API_ID.QUEST_INIT_TUTORIAL, "tutorial_quest-progress-api/init");
            map.Add(API_ID.QUEST_EXECUTE_EVENT, "event_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_EVENT, "event_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_EVENT, "event_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_EVENT, "event_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_EVENT, "event_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_EVENT, "event_quest-progress-api/potion-use");
            map.Add(API_ID.QUEST_STATUS_EVENT, "event_quest-progress-api/status");
            map.Add(API_ID.QUEST_EXECUTE_MATCH, "daily-match_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_MATCH, "daily-match_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_MATCH, "daily-match_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_MATCH, "daily-match_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_MATCH, "daily-match_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_MATCH, "daily-match_quest-progress-api/potion-use");

            map.Add(API_ID.QUEST_EXECUTE_BOOT_CAMP, "boot-camp_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_BOOT_CAMP, "boot-camp_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_BOOT_CAMP, "boot-camp_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_BOOT_CAMP, "boot-camp_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_BOOT_CAMP, "boot-camp_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_BOOT_CAMP, "boot-camp_quest-progress-api/potion-use");

            map.Add(API_ID.QUEST_EXECUTE_DAILY, "daily-quest_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_DAILY, "daily-quest_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_DAILY, "daily-quest_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_DAILY, "daily-quest_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_DAILY, "daily-quest_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_DAILY, "daily-quest_quest-progress-api/potion-use");
            // The daily and emergency groups are the only quest groups in this table that have
            // their own present-treasure receive and try paths. The unprefixed pair is added a few
            // entries further down.
            map.Add(API_ID.PRESENT_TREASURE_RECEIVE_DAILY, "daily-quest_present-treasure-api/receive");
            map.Add(API_ID.PRESENT_TREASURE_TRY_DAILY, "daily-quest_present-treasure-api/try");

            map.Add(API_ID.QUEST_EXECUTE_EMERGENCY, "emergency-quest_quest-progress-api/execute");
            map.Add(API_ID.QUEST_RESUME_EMERGENCY, "emergency-quest_quest-progress-api/resume");
            map.Add(API_ID.QUEST_RESULT_COMMIT_EMERGENCY, "emergency-quest_quest-progress-api/result-commit");
            map.Add(API_ID.QUEST_TREASURE_TRY_EMERGENCY, "emergency-quest_quest-progress-api/treasure-try");
            map.Add(API_ID.QUEST_TREASURE_INFORM_EMERGENCY, "emergency-quest_quest-progress-api/treasure-inform");
            map.Add(API_ID.QUEST_POTION_USE_EMERGENCY, "emergency-quest_quest-progress-api/potion-use");
            map.Add(API_ID.PRESENT_TREASURE_RECEIVE_EMERGENCY, "emergency-quest_present-treasure-api/receive");
            map.Add(API_ID.PRESENT_TREASURE_TRY_EMERGENCY, "emergency-quest_present-treasure-api/try");

            map.Add(API_ID.PRESENT_TREASURE_RECEIVE, "present-treasure-api/receive");
            map.Add(API_ID.PRESENT_TREASURE_TRY, "present-treasure-api/try");

            // Here, and in the tutorial raid and tyrant groups, the *_EXECUTE identifier maps to a
            // path ending in fight, so the enum name and the last path segment differ.
            map.Add(API_ID.RAID_EXECUTE, "raid-battle-api/fight");
            map.Add(API_ID.RAID_PREPARE, "raid-battle-api/prepare");
            map.Add(API_ID.RAID_POTION_USE, "raid-battle-api/potion-use");
            map.Add(API_ID.RAID_EQUIP_BEST, "raid-battle-api/equip-best");
            map.Add(API_ID.RAID_INIT, "raid-battle-api/init");
            map.Add(API_ID.RAID_REMATCH, "raid-battle-api/rematch");

            map.Add(API_ID.RAID_PREPARE_TUTORIAL, "tutorial_raid-battle-api/prepare");
            map.Add(API_ID.RAID_EXECUTE_TUTORIAL, "tutorial_raid-battle-api/fight");
            map.Add(API_ID.RAID_INIT_TUTORIAL, "tutorial_raid-battle-api/init");

            map.Add(API_ID.MYPAGE_START, "mypage-api/start");
            map.Add(API_ID.WIDGET_BANNER, "widget-api/banner-area-spec");
            map.Add(API_ID.TERM_START, "team-api/start");
            map.Add(API_ID.PROFILE_START, "profile-api/start");
            map.Add(API_ID.PARTY_START, "party-api/start");
            map.Add(API_ID.TERM_START_TUTORIAL, "tutorial_team-api/start");

            map.Add(API_ID.RESOURCE_LIST, "native-app/resource-list");
            map.Add(API_ID.RESOURCE_LIST_ALL, "native-app/resource-list-all");
            map.Add(API_ID.LOCAL_NOTIFICATION_SCHEDULE, "native-app/local-notification-schedule");
            map.Add(API_ID.ERROR_LOG, "native-app/error-log");
            map.Add(API_ID.PERFORMANCE_LOG, "native-app/performance-log");

            //EALoginView
            map.Add(API_ID.CONNECT_LOGIN, "ja/index.php?branchId=Relay&leafId=EncodeAuth");
            // The login, notification, profile and Twitter entries are paths with a query string
            // (index.php or index_api.php plus branchId and leafId). The URL methods join them to
            // the domain with a "/" and do no encoding, so the query reaches the request
            // unchanged.
            map.Add(API_ID.CONNECT_NEWLOGIN, "ja/index.php?branchId=Relay&leafId=ManualRegisterFromApplication");
            map.Add(API_ID.CONNECT_DEBUGLOGIN, "ja/index.php?branchId=Relay&leafId=AuthForApplication");


            //EANotification
            map.Add(API_ID.CONNECT_REGIST_NOTIFICATION, "index_api.php?branchId=ApplicationApi&leafId=PushRegister");
            map.Add(API_ID.CONNECT_TOUCH_NOTIFICATION, "index_api.php?branchId=SurveyLoggerApi&leafId=Push");

            //ConnectSystemPart
            map.Add(API_ID.CONNECT_GET_PROFILE, "index_api.php?branchId=ConnectApi&leafId=GetProfile");
            map.Add(API_ID.CONNECT_EDIT_PROFILE, "index_api.php?branchId=ConnectApi&leafId=EditProfile");
            map.Add(API_ID.CONNECT_CREATE_MIGRATION_KEY, "index_api.php?branchId=ConnectApi&leafId=CreateMigrationKey");
            map.Add(API_ID.CONNECT_GET_MIGRATION_DATA, "index_api.php?branchId=ConnectApi&leafId=GetMigrationData");

            //Twitter
            map.Add(API_ID.CONNECT_TWITTER_POST, "index_api.php?branchId=OS_TwitterApi&leafId=PostFeedApp");
            map.Add(API_ID.CONNECT_TWITTER_IS_EXITS, "index_api.php?branchId=OS_TwitterApi&leafId=ExistsAccessToken");

            //TwitterImagePost
            map.Add(API_ID.IMAGE_TWITTER_POST, "web-service_twitter-api/post");
            map.Add(API_ID.WIDGET_HEADER, "widget-api/header");

            //Tyrant
            map.Add(API_ID.TYRANT_TOP, "tyrant_display-api/start");
            map.Add(API_ID.TYRANT_EXECUTE, "tyrant_battle-api/fight");
            map.Add(API_ID.TYRANT_PREPARE, "tyrant_battle-api/prepare");
            map.Add(API_ID.TYRANT_POTION_USE, "tyrant_battle-api/potion-use");
            map.Add(API_ID.TYRANT_EQUIP_BEST, "tyrant_battle-api/equip-best");
            map.Add(API_ID.TYRANT_INIT, "tyrant_battle-api/init");

            //Match
            map.Add(API_ID.MATCH_INIT, "daily-match_battle-api/init");
            map.Add(API_ID.MATCH_PREPARE, "daily-match_battle-api/prepare");
            map.Add(API_ID.MATCH_HISTORY, "daily-match_battle-api/history");
            map.Add(API_ID.MATCH_CURRENT, "daily-match_battle-api/current");
            map.Add(API_ID.MATCH_ATTACK, "daily-match_battle-api/attack");
            map.Add(API_ID.MATCH_USED_SKILL, "daily-match_battle-api/use-skill");

            // These are exactly the paths GetUrl builds for the matching MATCH_* identifiers when
            // the debug flag is set. In daily-match_battle-api/init the last underscore follows
            // daily-match, so "debug-" goes in front of battle-api. Both ways of reaching a debug
            // match URL therefore give the same path.
            map.Add(API_ID.MATCH_INIT_DEBUG, "daily-match_debug-battle-api/init");
            map.Add(API_ID.MATCH_PREPARE_DEBUG, "daily-match_debug-battle-api/prepare");
            map.Add(API_ID.MATCH_HISTORY_DEBUG, "daily-match_debug-battle-api/history");
            map.Add(API_ID.MATCH_CURRENT_DEBUG, "daily-match_debug-battle-api/current");
            map.Add(API_ID.MATCH_ATTACK_DEBUG, "daily-match_debug-battle-api/attack");
            map.Add(API_ID.MATCH_USED_SKILL_DEBUG, "daily-match_debug-battle-api/use-skill");
            

            //AvatarEquip
            map.Add(API_ID.AVATAR_UPLOAD_PLAYER_ICON, "avatar_equipment-api/upload-action");
            map.Add(API_ID.AVATAR_EQUIP_INIT, "avatar_equipment-api/init");
            map.Add(API_ID.AVATAR_EQUIP_PLAYER_INFO, "avatar_equipment-api/player-info");
            map.Add(API_ID.AVATAR_EQUIP_PARTS_ONE_INFO, "avatar_equipment-api/parts-one-info");
            map.Add(API_ID.AVATAR_EQUIP_PARTS_ALL_INFO, "avatar_equipment-api/parts-all-info");
            map.Add(API_ID.AVATAR_EQUIP_SUBMIT, "avatar_equipment-api/submit");
            map.Add(API_ID.AVATAR_EQUIP_CHANGE, "avatar_equipment-api/change");

            //AvatarBox 
            map.Add(API_ID.AVATAR_BOX_INIT, "avatar_repository-api/init");
            map.Add(API_ID.AVATAR_BOX_PLAYER_INFO, "avatar_repository-api/player-info");
            map.Add(API_ID.AVATAR_BOX_PARTS_CLOSET, "avatar_repository-api/parts-all-info-from-closet");
            map.Add(API_ID.AVATAR_BOX_PARTS_REPOSITORY, "avatar_repository-api/parts-all-info-from-repository");
            map.Add(API_ID.AVATAR_BOX_SALE, "avatar_repository-api/parts-sale");
            map.Add(API_ID.AVATAR_BOX_MOVE_TO_REPOSITORY, "avatar_repository-api/parts-move-to-repository");
            map.Add(API_ID.AVATAR_BOX_MOVE_TO_CLOSET, "avatar_repository-api/parts-move-to-closet");

            //AvatarGacha
            map.Add(API_ID.AVATAR_GACHA_START, "avatar_gacha-api/start");

            //AvatarTutorial
            map.Add(API_ID.AVATAR_TUTORIAL_EQUIP_PARTS_ALL_INFO, "tutorial_equipment-api/parts-all-info");
            map.Add(API_ID.AVATAR_TUTORIAL_SUBMIT, "tutorial_avatar-api/submit");

            //AccessoriedShow
            map.Add(API_ID.AVATAR_SHOW_ANIMTION_INFO, "avatar_show-animation-api/avatar-info");

            map.Add(API_ID.CAMPAIGN_APP_BOOT_POINT, "campaign_app-boot-api/point");
            map.Add(API_ID.TEST_BATTLE_PREPARE, "test_raid-battle-api/prepare");
            map.Add(API_ID.QUEST_BOSS_FIGHT, "quest-boss-api/fight");

            // event_pet_api contains two underscores, and GetUrl's debug rewrite uses the last
            // one. event_pet_api/status therefore becomes event_pet_debug-api/status.
            map.Add(API_ID.EVENT_PET_STATUS, "event_pet_api/status");
            map.Add(API_ID.EVENT_PET_COMMIT, "event_pet_api/commit");
            map.Add(API_ID.NORMAL_GACHA_START, "gacha-api/start");
            map.Add(API_ID.EVENT_GACHA_START, "event_box-gacha-api/start");

            map.Add(API_ID.START_GAME, "native-app/start-game");

            map.Add(API_ID.BOOT_CAMP_HOME_INIT, "boot-camp_home-api/init");
            map.Add(API_ID.BOOT_CAMP_HOME_INFO, "boot-camp_home-api/view-info");
            map.Add(API_ID.BOOT_CAMP_HOME_MEMBERS, "boot-camp_home-api/members-info");
            map.Add(API_ID.BOOT_CAMP_GREET, "boot-camp_home-api/greet");
            map.Add(API_ID.BOOT_CAMP_GET_MISSION_BONUS, "boot-camp_home-api/get-mission-bonus");
            map.Add(API_ID.BOOT_CAMP_COMMENT, "boot-camp_home-api/party-comment");

            map.Add(API_ID.QUEST_AREA_INTERCEPT_API, "quest-area-interceptor-api");

            map.Add(API_ID.BOOST_ITEM_INIT, "native-buildup_api/init");
            map.Add(API_ID.BOOST_HAVE_ITEMS, "native-buildup_api/have-items");

            map.Add(API_ID.BOOST_WEAPON_BUILD_UP, "native-buildup_api/buildup-weapon");
            map.Add(API_ID.BOOST_ABILITY_BUILD_UP, "native-buildup_api/buildup-ability");

            map.Add(API_ID.BOOST_WEAPON_EVOLUTION, "native-buildup_api/evolution-weapon");
            map.Add(API_ID.BOOST_ABILITY_EVOLUTION, "native-buildup_api/evolution-ability");

            map.Add(API_ID.BOOST_ITEM_SALE, "native-buildup_api/sale");
            map.Add(API_ID.BOOST_SKILL_BUILD_UP, "native-buildup_api/buildup-skill");

            map.Add(API_ID.NATIVE_HOME_INIT, "native-mypage_api/init");
            map.Add(API_ID.NATIVE_HOME_MISSION, "native-mypage_api/mission");
            map.Add(API_ID.NATIVE_HOME_MEMBER, "native-mypage_api/members-info");
            map.Add(API_ID.NATIVE_HOME_RANKING, "native-mypage_api/ranking");
            map.Add(API_ID.NATIVE_HOME_USER_MENU, "native-mypage_api/user-menu");
            map.Add(API_ID.NATIVE_HOME_GET_MISSION_BONUS, "native-mypage_api/get-mission-bonus");
            map.Add(API_ID.NATIVE_HOME_COMMENT, "native-mypage_api/party-comment");
			map.Add(API_ID.NATIVE_HOME_CHANGE_DECK, "native-mypage_api/change-deck");

            // The field is set only after every entry has been added, so the table is complete
            // whenever a URL method reads it.
            ApiDictionary = map;
        }

        /// <summary>
        /// Members take consecutive integer values from 0 in declaration order, so NONE is 0 and
        /// inserting a member shifts the value of every later one. A new member needs a matching
        /// map.Add in the static constructor before a URL method is called with it.
        /// CONNECT_CONNECTION, CONNECT_EXISTLOGIN and END have no entry, and a lookup for any of
        /// them throws.
        /// </summary>
        public enum API_ID
        {
            NONE,
            BOOT,                                                       // 起動
            FIRST_LOGIN,                                                // 起動
            QUEST_AREA_API,
            QUEST_EXECUTE,
            QUEST_RESUME,
            QUEST_RESULT_COMMIT,
            QUEST_TREASURE_TRY,
            QUEST_TREASURE_INFORM,
            QUEST_POTION_USE,
            QUEST_INIT,
            QUEST_STATUS,
            QUEST_EXECUTE_TUTORIAL,
            QUEST_RESUME_TUTORIAL,
            QUEST_RESULT_COMMIT_TUTORIAL,
            QUEST_TREASURE_TRY_TUTORIAL,
            QUEST_TREASURE_INFORM_TUTORIAL,
            QUEST_POTION_USE_TUTORIAL,
            QUEST_INIT_TUTORIAL,
            QUEST_EXECUTE_EVENT,
            QUEST_RESUME_EVENT,
            QUEST_RESULT_COMMIT_EVENT,
            QUEST_TREASURE_TRY_EVENT,
            QUEST_TREASURE_INFORM_EVENT,
            QUEST_POTION_USE_EVENT,
            QUEST_STATUS_EVENT,
            QUEST_EXECUTE_MATCH,
            QUEST_RESUME_MATCH,
            QUEST_RESULT_COMMIT_MATCH,
            QUEST_TREASURE_TRY_MATCH,
            QUEST_TREASURE_INFORM_MATCH,
            QUEST_POTION_USE_MATCH,
            QUEST_EXECUTE_BOOT_CAMP,
            QUEST_RESUME_BOOT_CAMP,
            QUEST_RESULT_COMMIT_BOOT_CAMP,
            QUEST_TREASURE_TRY_BOOT_CAMP,
            QUEST_TREASURE_INFORM_BOOT_CAMP,
            QUEST_POTION_USE_BOOT_CAMP,
            QUEST_EXECUTE_DAILY,
            QUEST_RESUME_DAILY,
            QUEST_RESULT_COMMIT_DAILY,
            QUEST_TREASURE_TRY_DAILY,
            QUEST_TREASURE_INFORM_DAILY,
            QUEST_POTION_USE_DAILY,
            PRESENT_TREASURE_RECEIVE_DAILY,
            PRESENT_TREASURE_TRY_DAILY,
            QUEST_EXECUTE_EMERGENCY,
            QUEST_RESUME_EMERGENCY,
            QUEST_RESULT_COMMIT_EMERGENCY,
            QUEST_TREASURE_TRY_EMERGENCY,
            QUEST_TREASURE_INFORM_EMERGENCY,
            QUEST_POTION_USE_EMERGENCY,
            PRESENT_TREASURE_RECEIVE_EMERGENCY,
            PRESENT_TREASURE_TRY_EMERGENCY,
            PRESENT_TREASURE_RECEIVE,                                   // プレゼント宝物: 受け取り
            PRESENT_TREASURE_TRY,                                       // プレゼント宝物: 開く
            RAID_EXECUTE,
            RAID_PREPARE,
            RAID_POTION_USE,                                            // 戦闘回復薬(レイド戦闘画面)
            RAID_EQUIP_BEST,                                            // お任せ編成
            RAID_INIT,                                                  // レイドバトル準備画面
            RAID_REMATCH,
            RAID_PREPARE_TUTORIAL,
            RAID_EXECUTE_TUTORIAL,
            RAID_INIT_TUTORIAL,
            MYPAGE_START,                                               // ホーム画面
            WIDGET_BANNER,                                              // ウィジェット
            TERM_START,                                                 // タームページ
            PROFILE_START,                                              // プロフィールページ
            PARTY_START,
            TERM_START_TUTORIAL,
            RESOURCE_LIST,
            RESOURCE_LIST_ALL,
            LOCAL_NOTIFICATION_SCHEDULE,                                //通知スケジュール一覧
            ERROR_LOG,                                                  // エラーログ
            PERFORMANCE_LOG,                                            // パフォーマンスログ
            
            //EALoginView
            CONNECT_CONNECTION,
            CONNECT_LOGIN,                                              // ログイン
            CONNECT_NEWLOGIN,                                           //　新規ログイン
            CONNECT_EXISTLOGIN,                                         //　既存ログイン
            CONNECT_DEBUGLOGIN,

            //EANotification
            CONNECT_REGIST_NOTIFICATION,
            //EATouchNotification
            CONNECT_TOUCH_NOTIFICATION,
            //ConnectSystemPart
            CONNECT_GET_PROFILE,                                        // プロフィール取得
            CONNECT_EDIT_PROFILE,                                       // プロフィール編集
            CONNECT_CREATE_MIGRATION_KEY,                               // データ引き継ぎキー作成
            CONNECT_GET_MIGRATION_DATA,                                 // データ引き継ぎキー取得またはユーザーID取得

            // ツイッター
            CONNECT_TWITTER_POST,
            CONNECT_TWITTER_IS_EXITS,

            //Twitterイメージアップロード
            IMAGE_TWITTER_POST,

            WIDGET_HEADER,
            //Tyrant
            TYRANT_TOP,
            TYRANT_EXECUTE,
            TYRANT_PREPARE,
            TYRANT_POTION_USE,
            TYRANT_EQUIP_BEST,
            TYRANT_INIT,
            //Match
            MATCH_INIT,
            MATCH_PREPARE,
            MATCH_HISTORY,
            MATCH_CURRENT,
            MATCH_ATTACK,
            MATCH_USED_SKILL,

            //MatchDebug
            MATCH_INIT_DEBUG,
            MATCH_PREPARE_DEBUG,
            MATCH_HISTORY_DEBUG,
            MATCH_CURRENT_DEBUG,
            MATCH_ATTACK_DEBUG,
            MATCH_USED_SKILL_DEBUG,

            //AvatarEquip
            AVATAR_UPLOAD_PLAYER_ICON,
            AVATAR_EQUIP_INIT,
            AVATAR_EQUIP_PLAYER_INFO,
            AVATAR_EQUIP_PARTS_ONE_INFO,
            AVATAR_EQUIP_PARTS_ALL_INFO,
            AVATAR_EQUIP_SUBMIT,
            AVATAR_EQUIP_CHANGE,

            //AvatarBox
            AVATAR_BOX_INIT,
            AVATAR_BOX_PLAYER_INFO,
            AVATAR_BOX_PARTS_CLOSET,
            AVATAR_BOX_PARTS_REPOSITORY,
            AVATAR_BOX_SALE,
            AVATAR_BOX_MOVE_TO_REPOSITORY,
            AVATAR_BOX_MOVE_TO_CLOSET,

            //AvatarGacha
            AVATAR_GACHA_START,

            //AvatarTutorial
            AVATAR_TUTORIAL_EQUIP_PARTS_ALL_INFO,
            AVATAR_TUTORIAL_SUBMIT,

            //AccessoriedShow
            AVATAR_SHOW_ANIMTION_INFO,
            
            CAMPAIGN_APP_BOOT_POINT,                                    // ブーストキャンペーンポイントのゲット
            TEST_BATTLE_PREPARE,                                        // 簡易戦闘準備画面
            QUEST_BOSS_FIGHT,                                           // クエストボス戦闘

            EVENT_PET_STATUS,
            EVENT_PET_COMMIT,

            NORMAL_GACHA_START,
            EVENT_GACHA_START,

            START_GAME,

            // ブートキャンプ
            BOOT_CAMP_HOME_INIT,
            BOOT_CAMP_HOME_INFO,
            BOOT_CAMP_HOME_MEMBERS,
            BOOT_CAMP_GREET,
            BOOT_CAMP_GET_MISSION_BONUS,
            BOOT_CAMP_COMMENT,

            QUEST_AREA_INTERCEPT_API,

            // ブースト強化
            BOOST_ITEM_INIT,
            BOOST_HAVE_ITEMS,
            BOOST_WEAPON_BUILD_UP,
            BOOST_ABILITY_BUILD_UP,
            BOOST_WEAPON_EVOLUTION,
            BOOST_ABILITY_EVOLUTION,
            BOOST_ITEM_SALE,
            BOOST_SKILL_BUILD_UP,

            // ホーム画面
            NATIVE_HOME_INIT,
            NATIVE_HOME_MISSION,
            NATIVE_HOME_MEMBER,
            NATIVE_HOME_RANKING,
            NATIVE_HOME_USER_MENU,
            NATIVE_HOME_GET_MISSION_BONUS,
            NATIVE_HOME_COMMENT,
			NATIVE_HOME_CHANGE_DECK,

            /// <summary>
            /// END has no path in the table, so passing it to any of the three URL methods throws
            /// KeyNotFoundException.
            /// </summary>
            END
        }

        /// <summary>
        /// Builds the full URL for a game server endpoint. The _isDebug flag only rewrites the
        /// returned string and does not choose a different table entry. A debug call for MATCH_INIT
        /// and a plain call for MATCH_INIT_DEBUG therefore reach the same path.
        /// </summary>
        public static string GetUrl(API_ID apiID, bool _isDebug = false)
        {
            string url = string.Empty;
            // Throws KeyNotFoundException for an identifier with no table entry, and nothing in
            // this method catches it.
            string relativeUrl = ApiDictionary[apiID];

            if (relativeUrl.IndexOf("http://") == -1)
            {
                string authDomain = Torteza.AppConfig.GetDomain();
                // The scheme is always https here. The domain is fetched on every call rather than
                // cached, so whatever AppConfig.GetDomain returns at that moment is what the URL
                // uses.
                url = "https://" + authDomain + "/" + relativeUrl;
            }
            else
            {
                url = relativeUrl;
            }

            if(_isDebug)
            {
                // Both searches run over the whole URL, domain included. When there is an
                // underscore, "debug-" goes right after the last one; otherwise it goes right
                // after the last slash. For example, tutorial_quest-progress-api/execute becomes
                // tutorial_debug-quest-progress-api/execute, while native-app/boot has no
                // underscore and becomes native-app/debug-boot.
                int index = url.LastIndexOf("_");
                int slash = url.LastIndexOf("/");
                if (index != -1)
                {
                    // Moving one past the underscore puts the text after it. Inserting at the raw
                    // index would place it before, giving tutorialdebug-_quest-progress-api
                    // instead of tutorial_debug-quest-progress-api.
                    index++;
                    url = url.Insert(index, "debug-");
                }
                else if(slash != -1)
                {
                    // When the URL has no underscore, this branch always runs, because every URL
                    // that reaches here contains a slash: a built URL has one after the domain,
                    // and an absolute URL has "//" after "http:". The increment puts "debug-"
                    // after that slash.
                    slash++;
                    url = url.Insert(slash, "debug-");
                }
            }

            return url;
        }


        #region Connect URL の取得
        /// <summary>
        /// ApiID から Connect API の URL を取得する
        /// </summary>
        public static string GetConnectUrl(API_ID apiID)
        {
            string url = string.Empty;
            // Uses the same lookup as GetUrl, which fails the same way on a missing key, and the
            // same test for an already absolute value.
            string relativeUrl = ApiDictionary[apiID];

            if (relativeUrl.IndexOf("http://") == -1)
            {
                // The Connect domain is picked from Torteza.AppConfig.ConnectDomainList using the
                // current BuildTarget as the key.
                string authDomain = DrateDor.ConnectPlatform.GetConnectDomain(Torteza.AppConfig.ConnectDomainList[Torteza.AppConfig.BuildTarget]);
                // Unlike GetUrl, no scheme is added, so the string returned by GetConnectDomain
                // becomes the start of the URL as it is, and there is no debug rewrite. For
                // CONNECT_GET_PROFILE the result is that domain, a "/", then
                // index_api.php?branchId=ConnectApi&leafId=GetProfile.
                url = authDomain + "/" + relativeUrl;
            }
            else
            {
                url = relativeUrl;
            }

            return url;
        }
        /// <summary>
        /// Follows the same steps as GetConnectUrl but asks ConnectPlatform.GetApiConnectDomain for
        /// the domain, with the same per-build-target entry from ConnectDomainList as its argument.
        /// The table does not record which of the three methods an identifier belongs to, so the
        /// caller's choice of method decides the domain.
        /// </summary>
        public static string GetApiConnectUrl(API_ID apiID)
        {
            string url = string.Empty;
            string relativeUrl = ApiDictionary[apiID];

            if (relativeUrl.IndexOf("http://") == -1)
            {
                // No scheme is added here either. The returned domain and the stored path are
                // joined with a single "/", so a domain ending in "/" would produce a double
                // slash.
                string authDomain = DrateDor.ConnectPlatform.GetApiConnectDomain(Torteza.AppConfig.ConnectDomainList[Torteza.AppConfig.BuildTarget]);
                url = authDomain + "/" + relativeUrl;
            }
            else
            {
                url = relativeUrl;
            }

            return url;
        }
        #endregion
    }
}

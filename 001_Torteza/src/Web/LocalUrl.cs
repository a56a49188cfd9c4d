/*
 * Maps layout part ids to bundled page paths and rewrites those paths into file URLs. Each path
 * starts with "html/" or "assets/", and GetLocalUrlByString turns that prefix into a location.
 * "assets/" becomes the Android asset folder. "html/" becomes a folder under the resource cache
 * path. GetLocalUrl looks a path up and then rewrites it, and GetLocalPath returns the raw path
 * without rewriting it. HasUrl searches the raw table paths, not the rewritten URLs.
 */
using System.Collections.Generic;

namespace Web
{
	/// <summary>
  	/// ローカルURLの一覧
  	/// </summary>
	public static class LocalUrl
	{
		#region privat定数

		/// <summary>
		/// ファイルを選択していない場合の固定画像のパス
		/// </summary>
	    private const string FILE_NONE_IMAGE_PATH = "images/file_none.png";

		/// <summary>
		/// ローカルURL一覧
		/// </summary>
		private static Dictionary<LayoutUrl.PARTS_URL, string> localUrlList = new Dictionary<LayoutUrl.PARTS_URL, string>()
	    {
	        {LayoutUrl.PARTS_URL.CONNECT_PAYMENT,"view/connectpayment"},
	        {LayoutUrl.PARTS_URL.QUEST_PARAM,"html/status2"},
	        {LayoutUrl.PARTS_URL.QUEST_PARAM_BOSS,"html/status-questboss"},
	        {LayoutUrl.PARTS_URL.QUEST_PARAM_POINT,"html/status-point"},
	        {LayoutUrl.PARTS_URL.QUEST_PARAM_ETHER,"html/status-ether"},
	        {LayoutUrl.PARTS_URL.QUEST_PARAM_DAILY_MATCH,"html/status-match"},
	        {LayoutUrl.PARTS_URL.QUEST_TUTORIAL_PARAM,"html/status-tutorial"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM,"html/command"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM_RESULT,"html/command-result"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM_TUTORIAL, "html/command"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM_SKIP,"html/command-skip"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM_SPEED,"html/command-speed"},
	        {LayoutUrl.PARTS_URL.RAID_PARAM_SKIP_TUTORIAL,"html/command-skip"},
	        {LayoutUrl.PARTS_URL.NEWCLOTH_BUTTON,"html/newclothbutton"},
	        {LayoutUrl.PARTS_URL.LOCAL_HEADER,"html/header"},
	        {LayoutUrl.PARTS_URL.APP_NOTIFICATION,"html/app-notification"},
	        {LayoutUrl.PARTS_URL.QUEST_BOSSPOP,"html/quest/progress-raid-encounter"},
	        {LayoutUrl.PARTS_URL.QUEST_POT,"html/quest/progress-raid-fairy-recovery"},
	        {LayoutUrl.PARTS_URL.QUEST_FEVER,"html/quest/progress-raid-fairy-fever"},
	        {LayoutUrl.PARTS_URL.QUEST_BOSS_DROP_UP,"html/quest/progress-raid-fairy-boss-drop-up"},
	        {LayoutUrl.PARTS_URL.QUEST_BOX,"html/quest/progress-treasure-normal"},
			{LayoutUrl.PARTS_URL.QUEST_BOXRESULTNG,"html/quest/progress-treasure-failure"},
	        {LayoutUrl.PARTS_URL.QUEST_HP_RECOVERY,"html/quest/progress-hp-recovery"},
	        {LayoutUrl.PARTS_URL.QUEST_LEVELUP,"html/quest/progress-level-up"},
	        {LayoutUrl.PARTS_URL.QUEST_LEVELUP_MAX,"html/quest/progress-level-up-max"},
	        {LayoutUrl.PARTS_URL.QUEST_AREACREAR,"html/quest/progress-area-clear"},
			{LayoutUrl.PARTS_URL.QUIT_CONFIRM,"html/quit-confirm"},
			{LayoutUrl.PARTS_URL.QUIT_CONFIRM_APPLICATION_MENU,"html/quit-confirm-appmenu"},
			{LayoutUrl.PARTS_URL.TYRANT_PARAM_DEFAULT,"html/tyrant_battle-view/default"},
			{LayoutUrl.PARTS_URL.TYRANT_PARAM_RESULT,"html/tyrant_battle-view/result"},
			{LayoutUrl.PARTS_URL.TYRANT_PARAM_SKIP,"html/tyrant_battle-view/skip"},
			{LayoutUrl.PARTS_URL.TYRANT_PARAM_SPEED,"html/tyrant_battle-view/speed"},
			{LayoutUrl.PARTS_URL.DAILY_MATCH_PARAM_DEFAULT,"html/daily-match_battle-view/default"},
			{LayoutUrl.PARTS_URL.DAILY_MATCH_PARAM_RESULT,"html/daily-match_battle-view/result"},
			{LayoutUrl.PARTS_URL.DAILY_MATCH_PARAM_SKIP,"html/daily-match_battle-view/skip"},
			{LayoutUrl.PARTS_URL.DAILY_MATCH_PARAM_SPEED,"html/daily-match_battle-view/speed"},
			{LayoutUrl.PARTS_URL.QUEST_BOSS_ENCOUNTER,"html/quest/progress-pop-quest-boss"},
			{LayoutUrl.PARTS_URL.QUEST_BOSS_PARAM_SPEED,"html/quest/boss-speed"},
			{LayoutUrl.PARTS_URL.QUEST_BOSS_PARAM_PREPARE_MENU,"html/quest/boss-prepare-menu"},
			{LayoutUrl.PARTS_URL.LOADING_AVATAR,"html/loading/loading-avatar"},
			{LayoutUrl.PARTS_URL.AVATAR_SHOW_MENU, "html/avatar/show-menu"},
			{LayoutUrl.PARTS_URL.FOOTER_BANNER,"assets/banner"},
			{LayoutUrl.PARTS_URL.BANNER_TUTORIAL,"assets/banner"},
			{LayoutUrl.PARTS_URL.CONNECT_ERROR,"assets/connect_error"},
			{LayoutUrl.PARTS_URL.CONNECT_MAINTENANCE,"assets/maintenance"},
			{LayoutUrl.PARTS_URL.CONNECT_VERSIONUP,"assets/versionup"},
			{LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS,"assets/unlawful_access_title"},
			{LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR,"assets/session_error"},
			{LayoutUrl.PARTS_URL.NETWORK_ERROR_TO_MYPAGE,"assets/network_error"},
			{LayoutUrl.PARTS_URL.NETWORK_ERROR_TO_TITLE,"assets/network_error_tutorial"},
	        {LayoutUrl.PARTS_URL.DATAERROR_2000,"assets/data_error2000"},
	        {LayoutUrl.PARTS_URL.DATAERROR_2001,"assets/data_error2001"},
			{LayoutUrl.PARTS_URL.DATAERROR_2002,"assets/data_error2002"},
			{LayoutUrl.PARTS_URL.DATAERROR_2003,"assets/data_error2003"},
			{LayoutUrl.PARTS_URL.DATAERROR_2010,"assets/data_error2010"},
			{LayoutUrl.PARTS_URL.DATAERROR_2011,"assets/data_error2011"},
			{LayoutUrl.PARTS_URL.DATAERROR_2012,"assets/data_error2012"},
			{LayoutUrl.PARTS_URL.DATAERROR_2020,"assets/data_error2020"},
			{LayoutUrl.PARTS_URL.DATAERROR_1000,"assets/data_error1000"},
			{LayoutUrl.PARTS_URL.DATAERROR_1001,"assets/data_error1001"},
			{LayoutUrl.PARTS_URL.DATAERROR_1002,"assets/data_error1002"},
			{LayoutUrl.PARTS_URL.DATAERROR_1003,"assets/data_error1003"},
			{LayoutUrl.PARTS_URL.DATAERROR_1010,"assets/data_error1010"},
			{LayoutUrl.PARTS_URL.DATAERROR_1020,"assets/data_error1020"},
			{LayoutUrl.PARTS_URL.DATAERROR_1021,"assets/data_error1021"},
			{LayoutUrl.PARTS_URL.DATAERROR_1022,"assets/data_error1022"},
			{LayoutUrl.PARTS_URL.DATAERROR_1030,"assets/data_error1030"},
			{LayoutUrl.PARTS_URL.DATAERROR_1031,"assets/data_error1031"},
			{LayoutUrl.PARTS_URL.DATAERROR_1032,"assets/data_error1032"},
			{LayoutUrl.PARTS_URL.LOADING,"assets/loading"},
			{LayoutUrl.PARTS_URL.SNS_TEST,"assets/test_sns"},
			{LayoutUrl.PARTS_URL.SNS_OK_1000,"assets/sns_ok1000"},
			{LayoutUrl.PARTS_URL.SNS_OK_2000,"assets/sns_ok2000"},
			{LayoutUrl.PARTS_URL.SNS_ERROR_1000,"assets/sns_error1000"},
			{LayoutUrl.PARTS_URL.SNS_ERROR_1001,"assets/sns_error1001"},
			{LayoutUrl.PARTS_URL.SNS_ERROR_1002,"assets/sns_error1002"},
			{LayoutUrl.PARTS_URL.SNS_ERROR_2000,"assets/sns_error2000"},
			{LayoutUrl.PARTS_URL.SNS_ERROR_2001,"assets/sns_error2001"},
			{LayoutUrl.PARTS_URL.SNS_CAPTURE_RUNNING,"assets/sns_capture_running"},
			{LayoutUrl.PARTS_URL.SNS_UPLOAD_CONFIRM,"assets/sns_upload_confirmation"},
			{LayoutUrl.PARTS_URL.SNS_UPLOAD_NONE_FILE,"assets/sns_upload_none_file"},
			{LayoutUrl.PARTS_URL.RUNNING,"assets/running"},
			{LayoutUrl.PARTS_URL.CAPTURE_TEST,"assets/test_capture"},
			{LayoutUrl.PARTS_URL.CAPTURE_IOS_OK,"assets/capture_ios_ok"},
			{LayoutUrl.PARTS_URL.CAPTURE_IOS_ERROR,"assets/capture_ios_error"},
			{LayoutUrl.PARTS_URL.CAPTURE_ANDROID_OK,"assets/capture_android_ok"},
			{LayoutUrl.PARTS_URL.CAPTURE_ANDROID_ERROR,"assets/capture_android_error"},
			{LayoutUrl.PARTS_URL.MIGRATION_TEST_TOP,"assets/test_migration_top"},
			{LayoutUrl.PARTS_URL.MIGRATION_TEST_RUN,"assets/test_migration_run"},
			{LayoutUrl.PARTS_URL.MIGRATION_TEST_PREPARATION,"assets/test_migration_preparation"},
			{LayoutUrl.PARTS_URL.MIGRATION_OK,"assets/migration_ok"},
			{LayoutUrl.PARTS_URL.MIGRATION_ERROR,"assets/migration_error"},
			{LayoutUrl.PARTS_URL.ANDROID_TEST,"assets/test_android"},
			{LayoutUrl.PARTS_URL.CONNECT_SNS_TEST, "assets/test_connect_sns"},
			{LayoutUrl.PARTS_URL.SETTING_SOUND, "assets/sound_setting"},
			{LayoutUrl.PARTS_URL.SETTING_ANDROID_HARD, "assets/android_hardware_setting"},
			{LayoutUrl.PARTS_URL.SETTING_CACHE_CLEAR_PROCESS, "assets/cache_clear_process"},
			{LayoutUrl.PARTS_URL.SETTING_CACHE_CLEAR_FINISH, "assets/cache_clear_finish"},
			{LayoutUrl.PARTS_URL.SETTING_DIRECTION, "assets/direction_setting"},
			{LayoutUrl.PARTS_URL.SETTING_DAILY_MATCH, "assets/daily_match_setting"},
			{LayoutUrl.PARTS_URL.COMMON_DAILY_MATCH, "assets/daily_match_common"},
			{LayoutUrl.PARTS_URL.COMMON_MESSAGE, "assets/common_message"},
			{LayoutUrl.PARTS_URL.ASSETS_HEADER,"assets/local_header"},
			{LayoutUrl.PARTS_URL.EMPTY, "assets/empty"},
			{LayoutUrl.PARTS_URL.ENGINEER_TEST, "assets/test_engineer"},
			{LayoutUrl.PARTS_URL.API_ERROR,"assets/api_error"},
			{LayoutUrl.PARTS_URL.FILE_ERROR,"assets/file_error"},
			{LayoutUrl.PARTS_URL.WEBVIEW_ERROR,"assets/webview_error"},
			{LayoutUrl.PARTS_URL.API_TIMEOUT,"assets/api_timeout"},
			{LayoutUrl.PARTS_URL.HEADER_ERROR, "assets/header_error"},
			{LayoutUrl.PARTS_URL.DATA_UPDATE, "assets/data_update"},
			{LayoutUrl.PARTS_URL.SYSTEM_ERROR, "assets/system_error"},
		};

		#endregion privat定数

		#region public関数

		/*
		 * URIを取得
		 * 
		 * @param LayoutUrl.PARTS_URL id ローカルのURL
		 * 
		 * @return string 最終的なローカルURI
		 */
		public static string GetLocalUrl(LayoutUrl.PARTS_URL id)
		{
			// If the id is not in the table, the path stays null and is passed to
			// GetLocalUrlByString as is.
			string localFilePath = null;
			if(localUrlList.ContainsKey(id)) {
				localFilePath = localUrlList[id];
			}

			// ローカルURIの取得
			localFilePath = GetLocalUrlByString(localFilePath);

			return localFilePath;
		}

		/*
		 * ローカルURLの作成
		 * 
		 * @param string urlString ローカルURL
		 * 
		 * @return string 最終的なローカルURI
		 */
		public static string GetLocalUrlByString(string urlString)
		{
			// The cache path is joined to "html/" by plain string concatenation, with no separator
			// added.
			string baseDir = Torteza.Resource.ResourceManager.GetCachePath();

			urlString = urlString.Replace("assets/","file:///android_asset/");
			urlString = urlString.Replace("html/","file://" + baseDir + "html/");
			// ".html" is added to every input, including strings that match neither prefix.
			urlString = urlString + ".html";
			return urlString;
		}

		/**
		 * ローカルパスの取得
		 * 
		 * @param LayoutUrl.PARTS_URL id ローカルのURL
		 * 
		 * @return string ローカルのパス
		 */
		public static string GetLocalPath(LayoutUrl.PARTS_URL id)
		{
			// Returns the untouched table value, for example "html/header" for LOCAL_HEADER, or
			// null when the id is not in the table.
			string localFilePath = null;
			if(localUrlList.ContainsKey(id)) {
				localFilePath = localUrlList[id];
			}
			return localFilePath;
		}

		/*
		 * ローカルURLをチェックする
		 * 
		 * @param string url チェックするローカルのURL
		 * 
		 * @return bool ローカルのURLかどうか
		 */
		public static bool HasUrl(string url)
		{
			foreach(var urlEnum in localUrlList.Keys) {
				string localUrl = localUrlList[urlEnum];
				if(localUrl.IndexOf(url) != -1) {
					return true;
				}
			}
			return false;
		}

		/*
		 * ファイルが選択されていない場合に表示するファイルパスの取得
		 * 
		 * @return string サーバ上のファイルが選択されていないときのファイルパス
		 */
		public static string GetFileNoneImageUrl()
		{
			string baseDir = Torteza.Resource.ResourceManager.GetCachePath();
			string urlString = FILE_NONE_IMAGE_PATH;
			urlString = urlString.Replace("assets/","file:///android_asset/");
			urlString = urlString.Replace("images/","file://" + baseDir + "images/");
			return urlString;
		}

		#endregion public関数
	}
}

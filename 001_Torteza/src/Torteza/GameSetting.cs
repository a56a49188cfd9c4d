/*
 * Keeps the game's user settings in static fields and stores them in one binary settings file
 * through Storage. Most setters change a field and then call Save right away. Save rewrites the
 * whole file: a version number first, then every field in a fixed order. Load pops values back in
 * that same order, reading each later group only when the stored version is high enough.
 * Initialize has to run before use: it resets every field, fills the avatar time list, loads the
 * file, writes a new one if loading fails and deletes the old-format file. Device checks based on
 * the OS version string and screen size also live here.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

using AppDebug;
using Gui;
using Torteza.Utility;


namespace Torteza
{
	public class GameSetting
	{
		// 旧バージョンのデータも含んだファイル管理番号
		private const int CURRENT_VERSION = 8;

		// : 旧設定ファイルを読み込むため、旧設定ファイルのファイル名
		private const string FILE_OLD_NAME = "game_setting.dat";
		// : 現在の設定ファイルの名称
		private const string CURRENT_FILE_NAME = "game_setting_v2.dat";
		// : デイリー対戦の参加人数テーブル
		private static Dictionary<DailyMatchPeopleType, int> dmPeopleNumber = new Dictionary<DailyMatchPeopleType, int>() {
			{ DailyMatchPeopleType.Small, 3 },
			{ DailyMatchPeopleType.Medium, 5 },
			{ DailyMatchPeopleType.Large, 10 }
		};
		// : 現在のバージョン
		private static int version = CURRENT_VERSION;
		// : デバッグモード切替
		public static bool IsDebugMode { get; set; }

		// : 現在の戦闘速度
		public enum BattleSpeedMode
		{
			Normal = 0,
			Boost
		}
		private static BattleSpeedMode speedMode = BattleSpeedMode.Normal;
		/// <summary>
		/// Each assignment rewrites the whole settings file. IsBoostSpeedMode returns true only for
		/// Boost.
		/// </summary>
		public static BattleSpeedMode SpeedMode {
			get { return speedMode; }
			set {
				speedMode = value;
				Save();
			}
		}
		public static bool IsBoostSpeedMode ()
		{
			if (speedMode == BattleSpeedMode.Boost) {
				return true;
			}
			return false;
		}

		// ---------------------------------------


		// : 現在のゲーム表示方向
		private static LayoutManager.Direction direction = LayoutManager.Direction.Vertical;

		// : 方向セッター
		public static void SetDirection (LayoutManager.Direction _direction)
		{
			// Unlike the other setters, this one does not call Save, so a new direction reaches
			// the file only when Save next runs for some other reason.
			direction = _direction;
		}

		// : 方向ゲッター
		public static LayoutManager.Direction GetDirection ()
		{
			return direction;
		}

		// ---------------------------------------


		// : デイリー対戦の対戦参加人数
		public enum DailyMatchPeopleType
		{
			Small = 0,	// 3人
			Medium,		// 5人
			Large		// 10人
		}
		private static DailyMatchPeopleType dmPeopleType = DailyMatchPeopleType.Small;
		public static DailyMatchPeopleType DmPeopleType {
			get { return dmPeopleType; }
			set {
				dmPeopleType = value;
				Save();
			}
		}
		public static int GetDailyMatchPeopleNumber ()
		{
			// Load casts whatever int is stored, so the type may not be a key here. For example, a
			// stored 7 is missing from the table, so the type is reset to Large in memory (nothing
			// is saved) and 10 is returned.
			if (dmPeopleNumber.ContainsKey(dmPeopleType)) {
				return dmPeopleNumber[dmPeopleType];
			}
			// エラー防止策
			dmPeopleType = DailyMatchPeopleType.Large;
			return dmPeopleNumber[dmPeopleType];
		}

		// : デイリー対戦の対戦参加エフェクト
		// : 変数名がDm*****になっていますが、簡易戦闘でも使っています
		private static int dmEnabledPlayerEffect = 1;
		/// <summary>
		/// Stored and restored as a raw int with no range check. It defaults to 1.
		/// </summary>
		public static int DmEnabledPlayerEffect {
			get { return dmEnabledPlayerEffect; }
			set {
				dmEnabledPlayerEffect = value;
				Save();
			}
		}

		// B_WL移行対応
		// : 移行データのログインID
		private static string backUpLoginId = string.Empty;
		public static string BackUpLoginId {
			get { return backUpLoginId; }
			set {
				backUpLoginId = value;
				Save();
			}
		}

		// ---------------------------------------

		// : クエスト自動化フラグ
		private static bool isEnabledAutoQuest = false;
		public static bool IsEnabledAutoQuest ()
		{
			return isEnabledAutoQuest;
		}

		public static void SetEnabledAutoQuest (bool auto)
		{
			isEnabledAutoQuest = auto;
			Save();
		}

		// ---------------------------------------

		// : 前回起動時間の取得と保存
		private static DateTime lastBootTimeRead = DateTime.MinValue;
		private static DateTime lastBootTimeSave = DateTime.MinValue;
		/// <summary>
		/// Reads and writes use two separate fields. The getter returns the time read at the last
		/// Load, and the setter only changes what Save writes. So if a session sets 12:00, the
		/// getter keeps returning the earlier time until Load runs again.
		/// </summary>
		public static DateTime LastBootTime {
			get { return lastBootTimeRead; }
			set {
				lastBootTimeSave = value; 
				Save();
			}
		}

		// ---------------------------------------

		// : 最後のアバター装備変更時間（種類別）
		public enum AvatarEquipTimeType
		{
			Weapon = 0,			// 武器
			DetailParts,		// 詳細装備
			Max					//カウント用
		}
		/// <summary>
		/// Initialize and Load leave this list with exactly (int)Max = 2 entries, indexed by
		/// (int)AvatarEquipTimeType.
		/// </summary>
		private static List<DateTime> lastAvatarEquipTimeList = new List<DateTime>();

		public static void ResetAvatarEquipTime ()
		{
			// Each entry is replaced in place by removing it and inserting at the same index, so
			// the count and order stay the same. On an empty list the loop does nothing, but Save
			// still runs.
			for (int i = 0; i < lastAvatarEquipTimeList.Count; i++) {
				lastAvatarEquipTimeList.RemoveAt( i );
				lastAvatarEquipTimeList.Insert( i, DateTime.MinValue );
			}
			Save();
		}

		public static void SaveAvatarEquipTimeByType (AvatarEquipTimeType type, DateTime time)
		{
			int index = (int)type;
			// An index outside the list, such as (int)Max = 2, is ignored without saving.
			if (index < lastAvatarEquipTimeList.Count) {
				lastAvatarEquipTimeList.RemoveAt(index);
				lastAvatarEquipTimeList.Insert(index, time);
				Save();
			}
		}

		public static DateTime GetAvatarEquipTimeByType (AvatarEquipTimeType type)
		{
			int index = (int)type;
			// An out-of-range type returns MinValue, the same value as an entry that was never
			// set, so callers cannot tell the two apart.
			if (index < lastAvatarEquipTimeList.Count) {
				return lastAvatarEquipTimeList[index];
			}
			return DateTime.MinValue;
		}

		// ---------------------------------------

		// : ローカルフラグ保持用変数
		private static Dictionary<string,bool> localFlagTable = new Dictionary<string, bool>();
		/*
		キー情報
	   -----------------------------------------------------------------
		|関数         |キー                   |返り値  |影響箇所
	   -----------------------------------------------------------------
		GetLocalFlag   weapon_first_fusion      true    BuildupResultEffectControl
					仕様：初回武器強化を知らせるデモを見れたID

		GetLocalFlag   armour_first_fusion      true    BuildupResultEffectControl
					仕様：初回防具強化を知らせるデモを見れたID
	   */
		public static bool GetLocalFlag (string key)
		{
			// Keys that were never set read as false.
			if (localFlagTable.ContainsKey(key)) {
				return localFlagTable[key];
			}
			return false;
		}

		public static void SetLocalFlag (string key, bool value)
		{
			// Removing the key before adding it turns Add into an overwrite, so each key has one
			// entry.
			if (localFlagTable.ContainsKey(key)) {
				localFlagTable.Remove(key);
			}
			localFlagTable.Add(key, value);
			Save();
		}

		public static void ClearLocalFlag ()
		{
			localFlagTable.Clear();
			Save();
		}

		// ---------------------------------------

		// : 「強化」のリスト用変数
		//   ・強化ベースの並びのインデックスを保存しておく
		private static int buildupBaseSortIndex = 0;
		/// <summary>
		/// These sort indices are saved as given, with no range check. Only files of version 8 or
		/// later carry them.
		/// </summary>
		public static int BuildupBaseSortIndex {
			get {
				return buildupBaseSortIndex;
			}
			set {
				buildupBaseSortIndex = value;
				Save();
			}
		}

		//   ・強化素材の並びのインデックスを保存しておく
		private static int buildupMaterialSortIndex = 0;
		public static int BuildupMaterialSortIndex {
			get {
				return buildupMaterialSortIndex;
			}
			set {
				buildupMaterialSortIndex = value;
				Save();
			}
		}

		// : 「進化」のリスト用変数
		//   ・進化ベースの並びのインデックスを保存しておく
		private static int evolutionBaseSortIndex = 0;
		public static int EvolutionBaseSortIndex {
			get {
				return evolutionBaseSortIndex;
			}
			set {
				evolutionBaseSortIndex = value;
				Save();
			}
		}

		//   ・進化素材の並びのインデックスを保存しておく
		private static int evolutionMaterialSortIndex = 0;
		public static int EvolutionMaterialSortIndex {
			get {
				return evolutionMaterialSortIndex;
			}
			set {
				evolutionMaterialSortIndex = value;
				Save();
			}
		}

		// : 「売却」のリスト用変数
		//   ・売却ベースの並びのインデックスを保存しておく
		private static int saleSortIndex = 0;
		public static int SaleSortIndex {
			get {
				return saleSortIndex;
			}
			set {
				saleSortIndex = value;
				Save();
			}
		}

		// ---------------------------------------

		/// <summary>
		/// 初期化.
		/// </summary>
		public static void Initialize ()
		{
			// Defaults have to be set before Load, because Load only overwrites fields whose
			// groups exist in the file's version. A version 3 file, for example, leaves the
			// auto-quest flag, times, flags and sort indices at these values.
			speedMode = BattleSpeedMode.Normal;
			direction = LayoutManager.Direction.Vertical;
			backUpLoginId = string.Empty;
			dmPeopleType = DailyMatchPeopleType.Small;
			dmEnabledPlayerEffect = 1;
			isEnabledAutoQuest = false;
			lastBootTimeRead = DateTime.MinValue;
			lastBootTimeSave = DateTime.MinValue;
			lastAvatarEquipTimeList.Clear();
			// Save writes Max as the count and then every list entry, so the list is refilled to
			// exactly Max entries here.
			for (int i = 0; i < (int)AvatarEquipTimeType.Max; i++) {
				lastAvatarEquipTimeList.Add( DateTime.MinValue );
			}
			localFlagTable.Clear();

			// ゲーム設定読み込み
			bool result = Load();

			// ロードに失敗した場合は作る
			if (!result) {
				// Runs when the file is missing, unreadable, or throws while being read. It writes
				// the current values: defaults, plus anything Load assigned before it failed.
				Save();
			}

			// バージョン変更するタイミングで古い設定ファイルを消去
			const string FILE_NAME = "game_setting.dat";
			// Deletion happens on every Initialize, after the new file has been loaded or written,
			// in the same platform directory.
			string path = GetSettingFilePathWithName( FILE_NAME );
			if (File.Exists( path )) {
				File.Delete( path );
			}
		}

		/// <summary>
		/// 設定クリア
		/// ・設定ファイルを削除
		/// ・メンバ変数を初期化
		/// </summary>
		public static void Clear ()
		{
			// 設定ファイルを削除
			string path = GetSettingFilePathWithName( CURRENT_FILE_NAME );
			// With the file gone, the Initialize call below fails to load and writes a new file of
			// defaults.
			if (File.Exists( path )) {
				File.Delete( path );
			}
			// メンバ変数初期化
			Initialize();
		}

		/// <summary>
		/// データ保存
		/// </summary>
		/// <returns>成否</returns>
		public static bool Save ()
		{
			// The push order here is the file format. Any change must be matched by the pop order
			// in Load, and new fields must go at the end behind a higher CURRENT_VERSION.
			string path = GetSettingFilePath();

			Storage storage = new Storage( 512 );

			storage.init( path );

			// 設定に係わる変数を追加してください

			// バージョン番号
			storage.pushInt( CURRENT_VERSION );

			// 戦闘速度
			storage.pushInt( (int)speedMode );

			// Vertical or Horizontal
			storage.pushInt( (int)direction );

			// 移行データのログインID
			storage.pushString( backUpLoginId );

			// デイリー対戦の対戦参加人数
			storage.pushInt( (int)dmPeopleType );

			// デイリー対戦の対戦参加エフェクト
			storage.pushInt( dmEnabledPlayerEffect );
			
			// クエスト自動化フラグ
			storage.pushBoolean( isEnabledAutoQuest );
			
			// 前回起動時間の取得と保存
			storage.pushString( ConvertToTimeString( lastBootTimeSave ) );
			
			// 最後のアバター装備変更時間（種類別）
			storage.pushInt( (int)AvatarEquipTimeType.Max );
			// The count written is Max rather than the list size. The two match because Initialize
			// and Load keep the list at Max entries.
			foreach (DateTime time in lastAvatarEquipTimeList) {
				storage.pushString( ConvertToTimeString( time ) );
			}

			/* -------------- ローカルフラグ保持用変数 --------------
			 *  行数指定を後から変更できるフォーマットにしておく
			 *  1. 最初に件数(int)
			 *  2. そして、キー、値(string, bool)
			 * ------------------------------------------------------
			*/
			// キー情報に関してはSetLocalFlag / GetLocalFlagを見てください

			// 件数取得
			int count = localFlagTable.Count;
			// Flags are written as a count followed by key/value pairs, so Load knows how many
			// pairs to pop.
			storage.pushInt( count );
			// データ取り出し
			foreach (var data in localFlagTable) {
				storage.pushString( data.Key );
				storage.pushBoolean( data.Value );
			}

			// : 「強化」のリスト用変数 Save
			storage.pushInt( buildupBaseSortIndex );
			storage.pushInt( buildupMaterialSortIndex );

			// : 「進化」のリスト用変数 Save
			storage.pushInt( evolutionBaseSortIndex );
			storage.pushInt( evolutionMaterialSortIndex );

			// : 「売却」のリスト用変数 Save
			storage.pushInt( saleSortIndex );

			// Setters ignore this result, so a failed write leaves memory and file out of step
			// without notice.
			bool result = storage.save();

			return result;
		}

		/// <summary>
		/// データ読み込み
		/// </summary>
		/// <returns>成否</returns>
		public static bool Load ()
		{
			string path = GetSettingFilePath();

			if( File.Exists( path ) )
			{
				Storage storage = new Storage( 512 );

				storage.init( path );

				if( storage.load() )
				{
					try
					{
						// The version tells which later groups exist. Files older than 3 supply
						// only speed and direction.
						int fileVersion = storage.popInt();
						// 戦闘速度
						speedMode = (BattleSpeedMode)storage.popInt();
						// Vertical or Horizontal
						direction = (LayoutManager.Direction)storage.popInt();
						if (fileVersion >= 3) {
							backUpLoginId = storage.popString();
                            // 一定ライン以下のスペックはデフォルト小編成固定
                            if (fileVersion <= 4 && IsLowSpecDevice()) {
                                // The stored value is still popped, so the read position stays
                                // aligned for later fields. For version 3–4 files on a low-spec
                                // device, such as DeviceOs "4.1", the value is then discarded and
                                // Small is used.
                                storage.popInt();
                                dmPeopleType = DailyMatchPeopleType.Small;
                            } else {
                                // デイリー対戦の対戦参加人数
                                dmPeopleType = (DailyMatchPeopleType)storage.popInt();
                            }
                            // デイリー対戦の対戦参加エフェクト
                            dmEnabledPlayerEffect = storage.popInt();
						}
						if (fileVersion >= 4) {
							// クエスト自動化フラグ
							isEnabledAutoQuest = storage.popBoolean();
						}
						// The boot time is copied into both fields, so a Save that does not set
						// LastBootTime writes the same time back.
						if (fileVersion >= 6) {
							// 前回起動時間の取得と保存
							string time = storage.popString();
							lastBootTimeRead = ConvertToDateTime( time );
							lastBootTimeSave = lastBootTimeRead;

							// 最後のアバター装備変更時間（種類別）
							lastAvatarEquipTimeList.Clear();
							int count = storage.popInt();
							// The result always has Max entries. With a stored count of 1, entry 0
							// comes from the file and entry 1 becomes MinValue.
							for (int i = 0; i < (int)AvatarEquipTimeType.Max; i++) {
								if (i < count) {
									string str = storage.popString();
									lastAvatarEquipTimeList.Add( ConvertToDateTime(str) );
								}
								else {
									lastAvatarEquipTimeList.Add( DateTime.MinValue );
								}
							}
						}

						if (fileVersion >= 7) {
							// /* ------ ローカルフラグ保持用変数 Load ------ */
							localFlagTable.Clear();
							// 件数
							int count = storage.popInt();
							// データ取り出し
							for (int i = 0; i < count; i++) {
								 // A duplicate key makes Dictionary.Add throw, which the catch
								 // below turns into a failed load.
								 string key = storage.popString();
								 bool value = storage.popBoolean();
								 localFlagTable.Add(key, value);
							}
						}
						if (fileVersion >= 8) {
							// : 「強化」のリスト用変数 Load
							buildupBaseSortIndex = storage.popInt();
							buildupMaterialSortIndex = storage.popInt();

							// : 「進化」のリスト用変数 Load
							evolutionBaseSortIndex = storage.popInt();
							evolutionMaterialSortIndex = storage.popInt();

							// : 「売却」のリスト用変数 Load
							saleSortIndex = storage.popInt();
						}
					}
					catch( Exception e )
					{
						// Any exception thrown while reading ends the load, for example a
						// FormatException from ConvertToDateTime. Fields assigned before it keep
						// their new values, and Initialize then saves them.
						Log.Warning( "[GameSetting] warnning load " + e.StackTrace );
						return false;
					}
					return true;
				}
			}
			// Also reached when storage.load() fails on a file that exists.
			return false;
		}

		/// <summary>
		/// 設定ファイルの場所を求める
		/// </summary>
		/// <returns>設定ファイルのパス</returns>
		private static string GetSettingFilePath()
		{
			// The directory depends on the platform. Android uses the native data path, or
			// persistentDataPath when that is null. In the editor, "Assets" is cut from the end of
			// dataPath, so "/work/proj/Assets" gives "/work/proj/Save/game_setting_v2.dat".
			string path = null;

			// iPhoneバージョン
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return NativeSystemInfo.DocumentsPath + "/" + CURRENT_FILE_NAME;
			}
			// Androidバージョン
			else if (Application.platform == RuntimePlatform.Android) {
				path = NativeSystemInfo.GetInstance(AppConfig.BuildTarget).GetAndroidDataPath();
				if (path == null) {
					return Application.persistentDataPath + "/" + CURRENT_FILE_NAME;
				}
				else {
					return path + "/" + CURRENT_FILE_NAME;
				}
			}
			// 動作確認用エディタバージョン
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + CURRENT_FILE_NAME;
		}

		/// <summary>
		/// 設定ファイルの場所を求める
		/// </summary>
		/// <returns>設定ファイルのパス</returns>
		private static string GetSettingFilePathWithName( string fileName )
		{
			// Same platform rules as GetSettingFilePath, with the caller's file name. Initialize
			// and Clear use it to delete files.
			string path = null;

			// iPhoneバージョン
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				return NativeSystemInfo.DocumentsPath + "/" + fileName;
			}
			// Androidバージョン
			else if (Application.platform == RuntimePlatform.Android) {
				path = NativeSystemInfo.GetInstance(AppConfig.BuildTarget).GetAndroidDataPath();
				if (path == null) {
					return Application.persistentDataPath + "/" + fileName;
				}
				else {
					return path + "/" + fileName;
				}
			}
			// 動作確認用エディタバージョン
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + fileName;
		}

		/// <summary>
		/// 設定の情報を文字列にして返す
		/// </summary>
		/// <returns>文字列</returns>
		private static string GetSettingInfoString()
		{
			// データ取り出し
			string returnStr = string.Empty;
			// Builds "name:value" lines joined by "\n", with no newline after the last one. For
			// example, all zeros gives five lines ending in "saleSortIndex:0".
			string str;
			
			// : 「強化」のリスト用変数 Load
			str = returnStr + "buildupBaseSortIndex:" + buildupBaseSortIndex + "\n";
			returnStr = str;
			str = returnStr + "buildupMaterialSortIndex:" + buildupMaterialSortIndex + "\n";
			returnStr = str;
			
			// : 「進化」のリスト用変数 Load
			str = returnStr + "evolutionBaseSortIndex:" + evolutionBaseSortIndex + "\n";
			returnStr = str;
			str = returnStr + "evolutionMaterialSortIndex:" + evolutionMaterialSortIndex + "\n";
			returnStr = str;
			
			// : 「売却」のリスト用変数 Load
			str = returnStr + "saleSortIndex:" + saleSortIndex;

			return str;
		}

		/// <summary>
		/// HDテクスチャのロードを行いたくない場合（ローあるいはミディアムスペックデバイス）でメモリエラーを回避するために
		/// 画像をSD画質版に差し替える。
		/// 重要 : この切り替え処理は、PackageLIstController.LoadImageSub() しか通らない！！！
		/// もし、LoadImageSub()処理が重複して２回同じパスで呼ばれたとすると。。。
		/// 二重読み込みによるメモリエラーとなってしまう。
		/// </summary>
		/// <returns>SD版に切り替え　true</returns>
		public static bool IsLowSpecDevice() {
			// A minimum-spec device, meaning below 4.0 or with an unknown OS string, always counts
			// as low spec.
			if (IsMinimumSpecDevice()) {
				return true;
			}
			string device = NativeSystemInfo.DeviceOs;
			if( !string.IsNullOrEmpty( device ) )
			{
				// 以下、Android端末のスペックでの処理
				// Androidで端末種の判定
				Version version = new Version( device );
				// DeviceOs is parsed as System.Version. "4.1.2" is below 4.2 and returns true,
				// while "4.2" equals the target and returns false. A string with fewer than two
				// numeric parts makes the Version constructor throw.
				Version target = new Version( "4.2" );

				// 4.2と比べて値が小さい（古い）デバイスはSD取得
				if( version < target ) {
					return true;
				}
				else {
					return false;
				}
			}
			// A null or empty OS string is treated as low spec.
			return true;
		}

		/// <summary>
		/// あまりに性能が低い場合はHDリソースすら使うのは無理なので、SDしか使わないようにして使用しない
		/// このメソッドで「最小構成デバイス」を定義する
		/// </summary>
		/// <returns><c>true</c>, if minimum spec device was ised, <c>false</c> otherwise.</returns>
		public static bool IsMinimumSpecDevice()
		{
			
			string device = NativeSystemInfo.DeviceOs;
			if( !string.IsNullOrEmpty( device ) )
			{
				// Androidで端末種の判定
				Version version = new Version( device );
				// The threshold is lower than in IsLowSpecDevice. "3.2" returns true here, while
				// "4.1" returns false here but true there.
				Version target = new Version( "4.0" );
				
				// 4.0と比べて値が小さい（古い）デバイスはSD取得
				if( version < target ) {
					return true;
				}
				else {
					return false;
				}
			}
			return true;
		}

		public static bool IsOverHDScreen() {
			// Both sides must be strictly larger. 1080x1920 passes, while 720x1280 and a landscape
			// 1920x1080 (height 1080 ≤ 1280) do not.
			if (Screen.width > 720 && Screen.height > 1280) {
				return true;
			}
			return false;
		}

		// : 時間をStringに
		private static string ConvertToTimeString(DateTime time)
		{
			// Seconds are the finest unit, so sub-second parts are lost on a round trip. MinValue
			// is written as "0001-01-01 00:00:00".
			string str = time.ToString( "yyyy-MM-dd HH:mm:ss" );
			return str;
		}

		// : Stringを時間に
		private static DateTime ConvertToDateTime(string str)
		{
			// A null provider means the current culture. Text that doesn't match the exact pattern
			// throws FormatException, which Load catches.
			DateTime time = DateTime.ParseExact(str, "yyyy-MM-dd HH:mm:ss", null);
			return time;
		}
	}
}

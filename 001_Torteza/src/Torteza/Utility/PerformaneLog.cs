using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;

namespace Torteza.Utility {
	/// <summary>
	/// Buffers timing-overrun text and writes it to a per-platform log file; Start and End do
	/// nothing.
	/// </summary>
	public class PerformaneLog {
		/// <summary>
		/// タイムオーバーのログを表示しない
		/// false : 動作時の負荷がかかるけど全てのログを常に観れる.
		/// true  : とにかく負荷がかかるので開発するなら必要な時ぐらいしか使わない.
		/// </summary>
		private const bool LOCAL_LOG_FLAG = false;

		private const double TIME_OVER_DEFAULT_SECONDS = 3.0;
		/// <summary>
		/// 一度に表示できるタイムオーバーログの表示数.
		/// </summary>
		private const int TIME_OVER_LIMIT_LINE = 200;
		/// <summary>
		/// 最大ログ保存数(スレッド処理を5秒に1回するなら保存数は30件以上にした方がいい): 15072 * 30 ＝ 452160 Byte.
		/// 実データだとこれの倍ぐらい（文字コード分の差があるから）.
		/// </summary>
		private const int TIME_OVER_BUFFER_MAX = 30;

		/// <summary>
		/// ログファイルのファイル名ベース文字列.
		/// </summary>
		private const string DEBUG_BASE_NAME = "performane";

		/// <summary>
		/// タイムオーバーログの名前.
		/// </summary>
		private const string TIME_OVER_NAME = "time_over";

		/// <summary>
		/// ログテーブル.
		/// </summary>
		private static Hashtable logTable = new Hashtable();

		/// <summary>
		/// タイムオーバーログを残すテーブル.
		/// </summary>
		private static Hashtable timeOverLogTable = new Hashtable();

		/// <summary>
		/// デバック出力用バッファ.
		/// DEBUG時にのみ有効.
		/// </summary>
		private static StringBuilder debugLogBuilder = new StringBuilder();

		/// <summary>
		/// タイムオーバーログを保存するバッファ.
		/// </summary>
		private static StringBuilder timeOverLogBuilder = new StringBuilder ();

		/// <summary>
		/// デバック時かどうか決めるフラグ.
		/// </summary>
		private static bool isDebug = false;

		/// <summary>
		/// タイムオーバーログのバッファを貯めた回数.
		/// </summary>
		private static int timeOverLogCount = 0;

		/// <summary>
		/// 判定時間のタイムオーバーを設定する（秒）.
		/// </summary>
		private static double timeOverSeconds = TIME_OVER_DEFAULT_SECONDS;

		/// <summary>
		/// 初期化処理.
		/// </summary>
		public static void Initialize()
		{
			timeOverLogCount = 0;
			timeOverSeconds = TIME_OVER_DEFAULT_SECONDS;
		}

		/// <summary>
		/// ログを開始します.
		/// </summary>
		/// <param name="logKey">ログのキーを設定します.</param>
		public static void Start(string logKey) {
		}

		/// <summary>
		/// ログを終了します.
		/// </summary>
		/// <param name="logKey">ログのキーを設定します.</param>
		/// <param name="size">データを処理する際に同時に処理するデータのサイズを設定することでログをより詳細を出力できます.</param>
		public static void End(string logKey, long size = 0) {
		}

		/// <summary>
		/// デフォルトの判定時間(タイムオーバー)を指定の秒数に変更する.
		/// </summary>
		/// <param name="sec">Sec.</param>
		public static void SetTimeOverSeconds(double sec) {
			timeOverSeconds = sec;
		}

		/// <summary>
		/// 保存処理.
		/// </summary>
		public static void SaveAll() {
			if (isDebug) {
				//ファイル保存
				string path = GetDebugSettingFilePath ();
				// Debug log files are overwritten, but each name carries a timestamp, so each save
				// makes a new file.
				System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false, Encoding.UTF8);
				sw.Write (debugLogBuilder.ToString ());
				sw.Close();
				debugLogBuilder = new StringBuilder ();

				LocalDebugLog("[PerformanceLog] success save " + path);
			}

			// Runs regardless of isDebug, so the overrun file is always appended to, even with an
			// empty buffer.
			SaveTimeOverLog();
		}

		/// <summary>
		/// タイムオーバーログを書き込み処理.
		/// </summary>
		private static void SaveTimeOverLog ()
		{
			//ファイル保存
			string path = GetTimeOverFilePath();
			// Appends, so the file grows across saves until ClearTimeOverLog truncates it.
			StreamWriter sw = new System.IO.StreamWriter(path, true, Encoding.UTF8);
			sw.Write (timeOverLogBuilder.ToString ());
			sw.Close();
			sw = null;
			timeOverLogBuilder = new StringBuilder ();
			timeOverLogCount = 0;
		}

		/// <summary>
		/// タイムオーバーログをクリアする処理.
		/// </summary>
		public static void ClearTimeOverLog()
		{
			//ファイル保存
			string path = GetTimeOverFilePath();
			if(File.Exists(path)) {
				File.Delete(path);
			}
			
			// Recreates an empty file so later reads find it present.
			StreamWriter sw = new System.IO.StreamWriter(path, false, Encoding.UTF8);
			sw.Write (string.Empty);
			sw.Close();
			timeOverLogBuilder = new StringBuilder ();
			timeOverLogCount = 0;
		}

		/// <summary>
		/// タイムオーバーログを取り出します.
		/// </summary>
		public static string PopTimeOverLog(int limitLine = TIME_OVER_LIMIT_LINE) {
			string path = GetTimeOverFilePath();
			if (!File.Exists(path)) return string.Empty;
			StreamReader sr = new System.IO.StreamReader(path, Encoding.UTF8);
			if(sr != null) {
				string resStr = sr.ReadToEnd();
				sr.Close();
				if(string.IsNullOrEmpty(resStr)) {
					return string.Empty;
				}
				// A trailing newline yields a final empty element, which counts against the line
				// limit.
				string[] lines = resStr.Split('\n');

				// Keeps the last limitLine lines; e.g. 250 lines with a limit of 200 start at
				// index 50.
				int startIndex = lines.Length - limitLine;
				if(startIndex < 0) {
					startIndex = 0;
				}
                int endIndex = startIndex + (limitLine-1);
				endIndex = Math.Min(endIndex, lines.Length - 1);
                
				//最終行から表示上限文の値を設定する.
				StringBuilder targetLog = new StringBuilder();
				for(int i = startIndex; i <= endIndex; i++) {
					targetLog.Append(lines[i] + "\n");
				}
				return targetLog.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Gets the debug setting file path.
		/// </summary>
		/// <returns>The debug setting file path.</returns>
		private static string GetDebugSettingFilePath() {
			string outPath = null;
			string fileName = "performane_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				outPath = NativeSystemInfo.DocumentsPath + "/" + fileName;
				return outPath;
			}
			else
			if(Application.platform == RuntimePlatform.Android) {
				outPath = Application.persistentDataPath + "/" + fileName;
				return outPath;
			} else {
				// In the editor and desktop the file goes in a Save folder beside Assets, which
				// must already exist.
				return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + fileName;
			}
		}

		/// <summary>
		/// Gets the time over file path.
		/// </summary>
		/// <returns>The time over file path.</returns>
		private static string GetTimeOverFilePath() {
			string outPath = null;
			string fileName = TIME_OVER_NAME + ".txt";
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				outPath = NativeSystemInfo.DocumentsPath + "/" + fileName;
				return outPath;
			}
			else
			if(Application.platform == RuntimePlatform.Android) {
				outPath = Application.persistentDataPath + "/" + fileName;
				return outPath;
			} else {
				return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + fileName;
			}
		}

		/// <summary>
		/// Locals the debug log.
		/// </summary>
		/// <param name="log">Log.</param>
		private static void LocalDebugLog(string log) {
		}

	}
}

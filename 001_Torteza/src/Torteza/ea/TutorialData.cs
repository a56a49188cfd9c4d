/*
 * Holds tutorial progress and new-player choices (name, invite code, gender, job, save progress)
 * and keeps them in step with a local save file and with web cookies. Each public setter stores
 * the value, pushes play data and progress into cookies through the layout manager, and rewrites
 * the file. Initialize clears the fields, deletes the older file, and loads the current file or
 * writes a fresh one. It then marks the tutorial finished when account data already exists. Server
 * JSON updates fields through ParseApiJson or SetPlayData, but only ParseApiJson then writes
 * cookies and file.
 */
using System;
using System.IO;
using UnityEngine;
using Torteza.Utility;

namespace Torteza.ea
{
	/// <summary>
	/// チュートリアルのセーブを担うクラス
	/// </summary>
	public class TutorialData
	{
		/// <summary>
		/// Name of the older save file; it is only ever deleted, never read.
		/// </summary>
		private const string OLD_FILE_NAME = "tutorial.dat";
		private const string FILE_NAME_VERSION_2 = "tutorial_v2.dat";

		/// <summary>
		/// Format number written at the start of every save; Load understands formats 2 and 3.
		/// </summary>
		private const int SAVE_VERSION = 3;

		// SaveProgress
		public const string SAVE_INIT = "";
		public const string SAVE_MAKE_AVATAR = "make-avatar";
		public const string SAVE_QUEST = "quest";
		public const string SAVE_RAID_BATTLE = "raid-battle";
		public const string SAVE_RAID_RESULT = "raid-result";
		public const string SAVE_GUILD = "guild";
		/// <summary>
		/// A format 2 save holding this value loads as SAVE_END.
		/// </summary>
		public const string SAVE_FINISH_PAGE = "finish-page";
		public const string SAVE_GAME_LOGIN = "game-login";
		public const string SAVE_AVATAR = "save-avatar";
		/// <summary>
		/// The only progress value that makes Load set Finished.
		/// </summary>
		public const string SAVE_END = "end";

    	/// <summary>
    	/// セーブデータのバージョン管理用    
    	/// </summary>
    	public int saveVersion = SAVE_VERSION;

		/// <summary>
		/// InitApi.parameter.description.command
		/// </summary>
		public string Command;

		/// <summary>
		/// InitApi.parameter.description.currentStep
		/// </summary>
		public string CurrentStep;

		/// <summary>
		/// チュートリアル終了
		/// </summary>
		public bool Finished;

		/// <summary>
		/// サーバーへのAPIコール数: 解析用
		/// </summary>
		public int TeamApiCount;

		/// <summary>
		/// プレイヤー名
		///  - NoNameガードは APIで処理
		///  - 名前の入力には、L2GもL10Nもありえる
		/// </summary>
		private string playerName = string.Empty;
		/// <summary>
		/// Every setter in this class writes both cookies and the save file, so setting several
		/// fields in a row rewrites the file each time.
		/// </summary>
		public string PlayerName
		{
			get {return playerName;}
			set 
			{
				playerName = value;
				
				// Cookie設定
				SetToCookie();

				// ローカルファイルに保存
				Save();
			}
		}

		/// <summary>
		/// inviteCode(F7966B93 のような文字列が入る) 
		///  - レスポンス: description
		///  - 招待コードの入力には、L2GもL10Nもありえる
		/// </summary>
		private string inviteCode = string.Empty;
		public string InviteCode
		{
			get {return inviteCode;}
			set 
			{
				inviteCode = value;

				// Cookie設定
				SetToCookie();

				// ローカルファイルに保存
				Save();
			}
		}

		/// <summary>
		/// InitAPI.parameter.description の情報
		///  - サーバーの画面の都合上、webがどこまで進行したを進捗に合わせて更新
		///  - 現在の進捗状況を更新している
		/// </summary>
		private string saveProgress = string.Empty;
		public string SaveProgress
		{
			get {return saveProgress;}
			set
			{
				saveProgress = value;

				// Cookie設定
				SetToCookie();

				// ローカルファイルに保存
				Save();
			}
		}

    	private CharInfo.Sexs gender = CharInfo.Sexs.Male;
		public CharInfo.Sexs Gender
		{
			get {return gender;}
			set
			{
				gender = value;

				// Cookie設定
				SetToCookie();

				// ローカルファイルに保存
				Save();
			}
		}

    	private CharInfo.Jobs jobId = CharInfo.Jobs.Fighter;
		public CharInfo.Jobs JobId
		{
			get {return jobId;}
			set
			{
				jobId = value;

				// Cookie設定
				SetToCookie();

				// ローカルファイルに保存
				Save();
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Initialize()
		{
			// 変数の初期化
			Clear();
			
			// 古いファイルは削除
			string filepath = GetFilePath(OLD_FILE_NAME);
			// Removing the old-name file first means only the current file is ever loaded.
			if( System.IO.File.Exists( filepath ) )
			{
				System.IO.File.Delete(filepath);				
			}

			// 新しいファイルからロード
			// なければ保存
			if( ! Load() )
			{
				// A missing or unreadable file is replaced by one holding the defaults Clear just
				// set.
				Save();
			}

			
			// アカウントファイルで、はじめからやり直しているか確認
			if (DrateDor.Controller.ExitsAccountData())
			{
				// Existing account data forces the tutorial to count as finished and saves that,
				// whatever the file held; cookies are not updated here.
				saveProgress = SAVE_END;
				Finished = true;

				// ローカルファイルに保存
				Save();
			}
		}

		/// <summary>
		/// JSONObjectの内容を解析して設定
		/// </summary>
		/// <param name="jObj">JObj.</param>
		public void ParseApiJson(JSONObject jObj)
		{
			var jData = new JSONObjectWrapper( jObj );

            // Missing or empty names and codes keep their current values, yet cookies and the file
            // are written even when nothing changed.
            if (jData.ContainsKey("playerName"))
            {
                string work = jData.GetUnicodeString("playerName", string.Empty);
                if (!string.IsNullOrEmpty(work))
                {
                    playerName = work;
                }
            }

            if (jData.ContainsKey("inviteCode"))
            {
                string work = jData.GetUnicodeString("inviteCode", string.Empty);
                if (!string.IsNullOrEmpty(work))
                {
                    inviteCode = work;
                }
            }

            // Cookie設定
            SetToCookie();

            // ローカルファイルに保存
            Save();

		}

		/// <summary>
		/// アバターの作成
		/// - シーン遷移では使えないので、シーン開始時にやる
		/// - インスタンスを削除すると、MyAvatarObjectも消えてしまう
		/// </summary>
		public bool LoadAvatarObject()
		{
			AvatarInfo avatarInfo = LoadAvatarInfo();
			if( avatarInfo != null)
			{
				AvatarObject avatarObj = GameVariables.LoadAvatarObject(0, avatarInfo );
				if(avatarObj!=null)
				{
					// 名前は外部に保存データがある
					avatarObj.GetInfo().PlayerInfo.Name = playerName;
				}

				// True whenever local avatar info loads, even if no avatar object is returned.
				return true;
			}

			return false;
		}

		/// <summary>
		/// アバターのの作成
		/// - ローカルファイル
		/// - なければパーツの使いまわし
		/// </summary>
		public AvatarInfo LoadAvatarInfo()
		{
			var avatarInfo = new AvatarInfo();
			// Null when no local avatar data loads.
			if( avatarInfo.LoadLocal() )
			{
				return avatarInfo;
			}

			return null;
		}

		/// <summary>
		/// TutorialのInit APIレスポンスを元にプレイデータファイルの値を変更する
		/// </summary>
		public void SetPlayData(string data)
		{
			// Updates fields only: neither cookies nor the file change until a setter or Save
			// runs.
			var jo = new JSONObject(data, -2, false, false);

			var jd = new JSONObjectWrapper(jo);
			
			// プレイヤー名
            if (jd.ContainsKey("player_name"))
            {
                // Values arrive URL-escaped and are unescaped; an empty result keeps the current
                // value.
                string work = UnityEngine.WWW.UnEscapeURL(jd.GetUnicodeString("player_name", string.Empty));
                if (!string.IsNullOrEmpty(work))
                {
                    playerName = work;
                }
            }
			
			// 招待コード
            if (jd.ContainsKey("invite_code"))
            {
                string work = UnityEngine.WWW.UnEscapeURL(jd.GetUnicodeString("invite_code", string.Empty));
                if (!string.IsNullOrEmpty(work))
                {
                    inviteCode = work;
                }
            }

			// 性別
            if (jd.ContainsKey("gender"))
            {
                int work = jd.GetInt("gender", 0);
                // A gender of 0 or less, or a missing key, keeps the current gender.
                if (work > 0)
                {
                    gender = (CharInfo.Sexs)work;
                }
            }

			// 職業
			int jobIdValue = 0;
            // jobId wins over job_id even when it is 0, and 0 or less keeps the current job; e.g.
            // jobId 0 with job_id 3 leaves the job unchanged, while job_id 3 alone sets job 3.
            if (jd.ContainsKey("jobId"))
            {
                jobIdValue = jd.GetInt("jobId", 0);
            }
			else
			if (jd.ContainsKey("job_id"))
            {
                jobIdValue = jd.GetInt("job_id", 0);
            }

			if (jobIdValue > 0)
            {
                jobId = (CharInfo.Jobs)jobIdValue;
            }
			
		}

		/// <summary>
		/// プレイデータファイルに保存するJSONを作成
		/// </summary>
		public string GetPlayData()
		{
			var jo = new JSONObject();       

			// 現時点の最新情報
			if (GameVariables.IsUsedAvatar)
			{
				// The job key follows IsUsedAvatar, job_id when true and jobId otherwise;
				// SetPlayData accepts both.
				jo.AddField("job_id", (int)jobId);
			}
			else
			{
				jo.AddField("jobId", (int)jobId);
			}
			jo.AddField("gender", (int)gender);
			// Name and code are URL-escaped and SetPlayData unescapes them, so the values
			// round-trip.
			jo.AddField("player_name", UnityEngine.WWW.EscapeURL( PlayerName ));
			jo.AddField("invite_code", UnityEngine.WWW.EscapeURL(InviteCode));

			return jo.ToString();
		}

		/// <summary>
		/// プレイヤー情報をCookieに保持
		/// </summary>
		public void SetToCookie()
		{
			// Nothing is written when no layout manager exists; play data JSON and raw progress go
			// into separate cookies.
			var lm = Gui.LayoutManager.GetInstance();
			if(lm != null )
			{
				string data = GetPlayData();

				// webに値を渡すためのCookieの設定
				lm.SetCookie("tutorialData=" + data);
				lm.SetCookie("tutorialSaveProgress=" + saveProgress);
			}
		}

		/// <summary>
		/// データのクリア
		/// </summary>
		public void Clear()
		{
			// ゲームデータ
			Command = string.Empty;
			// Clear changes fields only; DeleteFile follows it with SetToCookie, and Initialize
			// with Load or Save.
			CurrentStep = string.Empty;
			Finished = false;
			TeamApiCount = 0;
			
            // NoNameガードの対策として、プレイデータファイルが破損した場合のみ設定
			// TutorialInitは、SaveProgress/SaveFinishやPlayDataの値を正とする
			playerName = "No Name";
			inviteCode = string.Empty;

			// セーブデータで使用する値の初期化
			saveProgress = string.Empty;	
			gender = CharInfo.Sexs.Male;
			jobId = CharInfo.Jobs.Fighter;
		}

		/// <summary>
		/// ファイルの削除
		/// </summary>
		public void DeleteFile()
		{
			// 古いファイルは削除
			{
				string filepath = GetFilePath(OLD_FILE_NAME);
				if( System.IO.File.Exists( filepath ) )
				{
					System.IO.File.Delete(filepath);				
				}
			}

			// 新しいファイルを削除
			{
				// After both deletions no file is written, so Load returns false until the next
				// Save.
				string filepath = GetFilePath(FILE_NAME_VERSION_2);
				if( System.IO.File.Exists( filepath ) )
				{
					System.IO.File.Delete(filepath);				
				}
			}

			// 変数初期化
			Clear();

			// Cookieの初期化
			SetToCookie();
		}

		/// <summary>
		/// データのセーブ
		/// </summary>
		public bool Save()
		{
			string filepath = GetFilePath(FILE_NAME_VERSION_2);

			Storage storage = new Storage(128);
			storage.init(filepath);
			{
				// Fields are pushed in a fixed order that Load pops in turn: version, name, code,
				// progress, gender, job; changing one side means changing the other and the format
				// number.
				storage.pushInt(saveVersion);
				storage.pushString(playerName);
				storage.pushString(inviteCode);
				storage.pushString(saveProgress);
				storage.pushInt((int)gender);
				storage.pushInt((int)jobId);
			}
			bool success = storage.save(); 

            return success;
		}

		/// <summary>
		/// データのロード
		/// </summary>
		public bool Load()
		{
			bool success = false;

			// ■NEWファイルから読み込み
			{
				string filepath = GetFilePath(FILE_NAME_VERSION_2);
				if (System.IO.File.Exists(filepath) == true)
				{
					Storage storage = new Storage(128);
					storage.init(filepath);
		            if (storage.load())
		            {
						// Format 2 has no gender or job, so those keep their values, and its
						// finish-page progress becomes SAVE_END; an unknown format reads nothing
						// more yet still counts as a successful load.
						int version = storage.popInt();
		                switch (version)
		                {
		                    case 2:
		                        {
		                            playerName = storage.popString();
		                            inviteCode = storage.popString();
									saveProgress = storage.popString();
		                            if (saveProgress.Equals(SAVE_FINISH_PAGE))
									{
										saveProgress = SAVE_END;
									}
		                        }
		                        break;
		                    case 3:
		                        {
		                            playerName = storage.popString();
		                            inviteCode = storage.popString();
									saveProgress = storage.popString();
		                            gender = (CharInfo.Sexs)storage.popInt();
		                            jobId = (CharInfo.Jobs)storage.popInt();
		                        }
		                        break;
		                    default:
		                        break;
		                }
						
						// Finishの更新
						if (saveProgress.Equals(SAVE_END))
						{
							// Finished is rebuilt from progress on every successful load rather
							// than stored in the file.
							Finished = true;
						}
						else
						{
							Finished = false;
						}
						
						success = true;
					}
				}
			}
			
			return success;
		}
		
		private string GetFilePath(string fileName = FILE_NAME_VERSION_2)
		{
			// iOS uses the native documents path and Android the native data path, or
			// persistentDataPath when that is null; elsewhere the file goes in a Save folder
			// beside Assets, e.g. /proj/Assets gives /proj/Save/tutorial_v2.dat.
			string androidDataPath = null;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return NativeSystemInfo.DocumentsPath + "/" + fileName;
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				androidDataPath = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1).GetAndroidDataPath();
				
				if (androidDataPath == null)
				{
					return Application.persistentDataPath + "/" + fileName;
				}
				else
				{
					return androidDataPath + "/" + fileName;
				}
			}
			else
			{
				return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + fileName;
			}
		}

		private string GetSaveInfo()
		{
			// Builds a one-line summary of the saved fields, with enums printed by name.
			string ret = string.Empty;
			
			ret += (" PlayerName : " + this.playerName);
			ret += (" InviteCode : " + this.inviteCode);
			ret += (" SaveProgress : " + this.saveProgress);
			ret += (" Gender : " + this.gender);
			ret += (" JobID : " + this.jobId);
			
			return ret;
		}
	}
}

/*
 * Drives the delivery-raid battle API. Each Request method sets up the shared ApiConnect with an
 * endpoint, posts its parameters, starts the call and records which request is pending; it uses
 * the _DEBUG endpoint when IsDebugMode is set. Callers then poll IsDone each frame. On a
 * successful reply, IsDone passes the JSON to the matching parser, which refreshes the history
 * pack, the per-team battle, boss and member data, or the player's attack or skill action, and
 * keeps a copy of the raw text. On failure it stores a normalized error code, and
 * GetCurrentErrorInfo turns that code into a title and message from a table loaded once from JSON.
 * Initialize must run before any request, and starting a new request overwrites the pending type,
 * error code and result flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 納品討伐　戦闘APIリクエスト
/// </summary>
public class EaMatchBattleRequest
{

	/// <summary>
	/// IsDone remaps server codes 2000 and 2001 to ERROR_CODE_BOSS_DIE.
	/// </summary>
	public const int ERROR_CODE_RAID_2000 = 2000;
	public const int ERROR_CODE_RAID_2001 = 2001;
	/// <summary>
	/// Tags the pending request so IsDone knows which parser receives the reply. None means nothing
	/// is pending, and IsDone then skips polling the connection.
	/// </summary>
	private enum RequestType
	{
		None = 0,
		History	,		// 履歴
		Attack,			// 攻撃
		Current,		// 現在の状態
		UsedSkill,		// スキル使用
	}

	/// <summary>
	/// Title and message shown for one error code. The constructor's defaults remain whenever the
	/// JSON entry lacks a field or leaves it empty.
	/// </summary>
	public class ErrorInfo
	{
		public string errorCode;
		public string title;
		public string message;

		public ErrorInfo()
		{
			this.errorCode = string.Empty;
			this.title		= "エラー";
			this.message	= "エラーが発生しため拠点に戻ります";
		}
	}

	public const int ERROR_CODE_NONE	= 0;
	public const int ERROR_CODE_TIME_OUT 			= 3000;	// タイムアウト
	public const int ERROR_CODE_BOSS_DIE 			= 3001;	// 討伐失敗（ボスが死亡)
	public const int ERROR_CODE_FORCED_TERMINATION 	= 3002;	// 強制終了
	public const int ERROR_CODE_NOT_USE_SKILL		= 3003; // スキルを使わず終了
	/// <summary>
	/// Boundary for remapping: IsDone maps response codes from 1 to 2999 onto the 3000-range codes
	/// above, and passes codes of 3000 and higher through unchanged.
	/// </summary>
	public const int ERROR_CODE_TOP = 3000;

	private Torteza.Net.ApiConnect 	api;
	private RequestType 				currentRequestType;
	/// <summary>
	/// Zero means no error. IsDone sets it from a failed response code, and every Request method
	/// resets it.
	/// </summary>
	private int							errorCode;
	/// <summary>
	/// Cached result that IsDone returns while no request is pending. It therefore stays true after
	/// completion until the next Request method resets it.
	/// </summary>
	private bool						isDone;

	// 全体で使うデータ
	private EaMatchHistoryDataPack 		historyDataPack = new EaMatchHistoryDataPack();
	private EaMatchBattleData.CommonData		battleCommonData = new EaMatchBattleData.CommonData();
	private EaMatchBattleData.BattleData	myTeamBattleData = new EaMatchBattleData.BattleData();
	/// <summary>
	/// Null whenever the last parsed currentInfo had no bossInfo for my team, or had a null one.
	/// </summary>
	private EaMatchBattleData.BossData		myTeamBossData;
	private EaMatchTeamData			myTeamData;
	private EaMatchBattleData.BattleData	otherTeamBattleData = new EaMatchBattleData.BattleData();
	private EaMatchBattleData.BossData		otherTeamBossData;
	private EaMatchTeamData			otherTeamData;

	// 行動で使うデータ
	private EaMatchBattleHistoryData.BaseAttackAction	playerAttackAction = null;
	/// <summary>
	/// Set by ParseUseSkill and cleared at its start, so it reflects only the latest skill reply.
	/// </summary>
	private EaMatchBattleHistoryData.UseSkillAction		playerSkillAction = null;

	// エラーメッセージのデータ
	private ErrorInfo commonInfo = new ErrorInfo();
	/// <summary>
	/// Copy of the last successful response body. Every Request method clears it, so it is empty
	/// while a request is pending or after a failure.
	/// </summary>
	private string jsonString = string.Empty;

	/// <summary>
	/// Static, so it applies to every instance. Each Request method reads it when choosing between
	/// the normal and the _DEBUG API id.
	/// </summary>
	public static bool IsDebugMode = false;
	private Dictionary<Web.ApiUrl.API_ID, string> debugApiUrlTable;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public EaMatchBattleRequest()
    {
        var newTable = new Dictionary<Web.ApiUrl.API_ID, string>();
        newTable.Add(Web.ApiUrl.API_ID.MATCH_INIT, "daily-match_debug-battle-api/init");
        newTable.Add(Web.ApiUrl.API_ID.MATCH_PREPARE, "daily-match_debug-battle-api/prepare");
        newTable.Add(Web.ApiUrl.API_ID.MATCH_HISTORY, "daily-match_debug-battle-api/history");
        newTable.Add(Web.ApiUrl.API_ID.MATCH_CURRENT, "daily-match_debug-battle-api/current");
        newTable.Add(Web.ApiUrl.API_ID.MATCH_ATTACK, "daily-match_debug-battle-api/attack");
        newTable.Add(Web.ApiUrl.API_ID.MATCH_USED_SKILL, "daily-match_debug-battle-api/use-skill");
        debugApiUrlTable = newTable;
    }

	/// <summary>
	/// Shared by all instances and filled at most once by LoadErrorMessage. GetErrorInfo reads it
	/// directly, so Initialize or LoadErrorMessage must have run before any error lookup.
	/// </summary>
	private static Dictionary<string, ErrorInfo> errorInfoTable = null;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		// Every Request method uses api without a null check, so this must run first.
		api = new Torteza.Net.ApiConnect();
		LoadErrorMessage();
	}

	/// <summary>
	/// 戦闘履歴のリクエスト
	/// </summary>
	public void RequestHistory()
	{
		Web.ApiUrl.API_ID	apiID	=	Web.ApiUrl.API_ID.MATCH_HISTORY;
		if (	IsDebugMode	)		{
			apiID	=	Web.ApiUrl.API_ID.MATCH_HISTORY_DEBUG;
		}
		// The order is Init, then AddPostParam, then Start; parameters are added between Init and
		// Start.
		api.Init( apiID , true, true, false );
		var	dataObject = EaMatchBattleData.GetInstance();
		// identifier is posted only when non-empty. lastHistory is posted only when LastHistoryId
		// is 0 or higher, so a negative id asks for history without it.
		var identifier = dataObject.GetCommonData().identifier;
		if(!string.IsNullOrEmpty(identifier))
		{
			api.AddPostParam("identifier",identifier);
		}
		if(dataObject.LastHistoryId >= 0)
		{
			api.AddPostParam("lastHistory", dataObject.LastHistoryId);
		}
		api.Start();
		// The pending type and flags are reset after Start, so the next IsDone poll treats this as
		// a fresh request with no error and no JSON.
		currentRequestType = RequestType.History;
		errorCode = 0;
		isDone = false;
		jsonString = string.Empty;
	}

	/// <summary>
	/// 現在の戦闘状況のリクエスト
	/// </summary>
	public void RequestCurrent()
	{
		Web.ApiUrl.API_ID	apiID	=	Web.ApiUrl.API_ID.MATCH_CURRENT;
		if (	IsDebugMode	)		{
			apiID	=	Web.ApiUrl.API_ID.MATCH_CURRENT_DEBUG;
		}
		api.Init( apiID, true, true, false );
		var	dataObject = EaMatchBattleData.GetInstance();
		var identifier = dataObject.GetCommonData().identifier;
		if(!string.IsNullOrEmpty(identifier))
		{
			api.AddPostParam("identifier",identifier);
		}
		api.Start();
		currentRequestType = RequestType.Current;
		errorCode = 0;
		isDone = false;
		jsonString = string.Empty;
	}

	/// <summary>
	/// 攻撃
	/// </summary>
	/// <param name="bossSerial">Boss serial.</param>
	/// <param name="attakNumber">Attack number.</param>
	public void RequestAttack( string bossSerial, int attakNumber )
	{
		Web.ApiUrl.API_ID apiID = Web.ApiUrl.API_ID.MATCH_ATTACK;
		if ( IsDebugMode )
		{
			apiID = Web.ApiUrl.API_ID.MATCH_ATTACK_DEBUG;
		}
		api.Init( apiID, true, true, false );
		var dataObject = EaMatchBattleData.GetInstance();
		var identifier = dataObject.GetCommonData().identifier;
		if(!string.IsNullOrEmpty(identifier))
		{
			api.AddPostParam("identifier",identifier);
		}
		// bossSerial and attackNumber are posted as given, with no check on their values.
		api.AddPostParam("bossSerial", bossSerial );
		api.AddPostParam("attackNumber", attakNumber );
		api.Start();
		currentRequestType = RequestType.Attack;
		errorCode = 0;
		isDone = false;
		jsonString = string.Empty;
	}

	/// <summary>
	/// Unlike the other requests, this one posts no identifier. It sends only the skill id taken
	/// from EaMatchBattleData.
	/// </summary>
	public void RequestUsedSkill()
	{
		var dataObject = EaMatchBattleData.GetInstance();
		Web.ApiUrl.API_ID apiID = Web.ApiUrl.API_ID.MATCH_USED_SKILL;
		if ( IsDebugMode )
		{
			apiID = Web.ApiUrl.API_ID.MATCH_USED_SKILL_DEBUG;
		}
		api.Init( apiID, true, true, false );
		api.AddPostParam( "useSkillId", dataObject.GetUsedSkillID() );
		api.Start();

		currentRequestType = RequestType.UsedSkill;
		errorCode = 0;
		isDone = false;
		jsonString = string.Empty;
	}

	/// <summary>
	/// Call once per frame after a Request method. It advances the connection with Process and
	/// returns true once the pending request has ended, either parsed or with an error. Completion
	/// clears currentRequestType, so later calls skip Process and return the cached flag.
	/// </summary>
	public bool IsDone()
	{
		if ( this.api != null && this.currentRequestType != RequestType.None )
		{
			api.Process();
			if ( api.IsDone )
			{
				if (api.ResponseCode == Torteza.Net.ApiConnect.RESPONSE_CODE_SUCCESS) {
					// A 200 reply counts as finished only in STATE_SUCCESS; in any other state, polling
					// continues on later calls.
					if ( api.State == Torteza.Net.ApiConnect.STATE_SUCCESS )
					{
						// Parse runs while currentRequestType still names the request, because
						// that value selects the parser; the type is cleared only afterwards.
						this.Parse(this.currentRequestType, this.api.ResponseJson);
						jsonString = string.Copy(api.ResponseJson);

						this.currentRequestType = RequestType.None;
						this.isDone = true;
					}
                    else
                    {
						this.isDone = false;
                    }
				} else {
					// Worked examples: 404 lies below 3000 and becomes 3002; 2001 becomes 3001;
					// 3000, the timeout code, stays as it is. A code of zero or below is stored
					// unchanged, and HasErrorCode then reports false.
					errorCode = api.ResponseCode;
					if ( errorCode > 0 && errorCode < ERROR_CODE_TOP )
					{
						switch (errorCode)
						{
						case ERROR_CODE_RAID_2000:
						case ERROR_CODE_RAID_2001:
							errorCode = ERROR_CODE_BOSS_DIE;
							break;
						default:
							errorCode = ERROR_CODE_FORCED_TERMINATION;
							break;
						}
					}
					this.currentRequestType = RequestType.None;
					this.isDone = true;
				}
            }
            else
            {
				this.isDone = false;
            }
        }
        return this.isDone;

	}

	/// <summary>
	/// Only positive codes count as errors, matching the zero-means-none convention of errorCode.
	/// </summary>
	public bool HasErrorCode()
	{
		if(this.errorCode > 0)
		{
			return true;
		}
		return false;
	}

	public int GetErrorCode()
	{
		return this.errorCode;
	}

	public string GetJsonString()
	{
		return this.jsonString;
	}

	public EaMatchBattleHistoryData.BaseAttackAction GetPlayerAttackAction()
	{
		return playerAttackAction;
	}

	public EaMatchBattleHistoryData.UseSkillAction GetPlayerUsedSkillAction()
	{
		return playerSkillAction;
	}

	/// <summary>
	/// Builds a new action on each call with member 0, type 10 and skill 1. The result is not
	/// stored in playerSkillAction.
	/// </summary>
	public EaMatchBattleHistoryData.UseSkillAction GetPlayerUsedDummySkillAction()
	{
		EaMatchBattleHistoryData.UseSkillAction action = new EaMatchBattleHistoryData.UseSkillAction();
		action.actionMember = 0;
		action.actionType = 10;
		action.skillNumber = 1;
		return action;
	}

	public EaMatchHistoryDataPack GetHistoryDataPack()
	{
		return historyDataPack;
	}

	/// <summary>
	/// Both this getter and GetTalkHistoryData read from historyDataPack, which only a History
	/// reply refreshes.
	/// </summary>
	public EaMatchBattleHistoryData GetBattleHistoryData()
	{
		return historyDataPack.GetBattleData();
	}

	public EaMatchTalkHistoryData GetTalkHistoryData()
	{
		return historyDataPack.GetTalkData();
	}

	public EaMatchBattleData.CommonData GetCommonBattleData()
	{
		return battleCommonData;
	}

	public EaMatchBattleData.BattleData GetMyTeamBattleData()
	{
		return myTeamBattleData;
	}

	public EaMatchBattleData.BossData GetMyTeamBossData()
	{
		return myTeamBossData;
	}

	public EaMatchTeamData GetMyTeamData()
	{
		return myTeamData;
	}

	public EaMatchBattleData.BattleData GetOtherTeamBattleData()
	{
		return otherTeamBattleData;
	}

	public EaMatchBattleData.BossData GetOtherTeamBossData()
	{
		return otherTeamBossData;
	}

	public EaMatchTeamData GetOtherTeamData()
	{
		return otherTeamData;
	}

	/// <summary>
	/// 解析
	/// </summary>
	/// <param name="type">Type.</param>
	/// <param name="json">Json.</param>
	private void Parse(RequestType type, string json)
	{
		// MiniJSON returns a dictionary for a JSON object. The cast throws if the top level of the
		// reply is not an object.
		System.Collections.IDictionary parseData = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(json);

		switch (type)
		{
		case RequestType.History:
			this.ParseHistory(parseData);
			break;
		case RequestType.Current:
			this.ParseCurrent(parseData);
			break;
		case RequestType.Attack:
			this.ParseAttack(parseData);
			break;
		case RequestType.UsedSkill:
			this.ParseUseSkill(parseData);
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// 履歴情報の解析
	/// </summary>
	/// <param name="data">Data.</param>
	private void ParseHistory(System.Collections.IDictionary data)
	{
		historyDataPack.Parse( data );
	}

	/// <summary>
	/// Reads data["currentInfo"]. A Current reply calls it directly, and ParseAttack and
	/// ParseUseSkill call it with their whole reply. battleCommonData is set to null first, so a
	/// reply without commonInfo leaves it null rather than stale.
	/// </summary>
	private void ParseCurrent(System.Collections.IDictionary data)
	{
		if(data.Contains("currentInfo"))
		{
			System.Collections.IDictionary currentData = data["currentInfo"] as System.Collections.IDictionary;
			battleCommonData = null;
			if(currentData.Contains("commonInfo"))
			{
				var data1 = currentData["commonInfo"] as System.Collections.IDictionary;
				battleCommonData = new EaMatchBattleData.CommonData();
				battleCommonData.Parse(data1);
			}
			if(currentData.Contains("myTeam"))
			{
				var teamData = currentData["myTeam"] as System.Collections.IDictionary;
				if(teamData.Contains("battleInfo"))
				{
					var battleData = teamData["battleInfo"] as System.Collections.IDictionary;
					// The existing battle data object is updated in place rather than replaced.
					myTeamBattleData.Parse(battleData);
				}
				// Cleared before the key check, so a reply whose myTeam lacks bossInfo leaves my
				// team's boss null.
				myTeamBossData = null;
				if(teamData.Contains("bossInfo"))
				{
					var bossData = teamData["bossInfo"] as System.Collections.IDictionary;
					if(bossData == null)
					{
						myTeamBossData = null;
					}
					else
					{
						myTeamBossData = new EaMatchBattleData.BossData(bossData);
					}
				}
				// A null memberStatus clears the team data, while an absent key keeps the previous
				// team data.
				if(teamData.Contains("memberStatus"))
				{
					var memberData = teamData["memberStatus"] as System.Collections.IDictionary;
					if(memberData == null)
					{
						myTeamData = null;
					}
					else
					{
						myTeamData = new EaMatchTeamData();
						myTeamData.InitializeMemberStatus(memberData);
					}
				}
			}
			if(currentData.Contains("otherTeam"))
			{
				var teamData = currentData["otherTeam"] as System.Collections.IDictionary;
				if(teamData.Contains("battleInfo"))
				{
					var battleData = teamData["battleInfo"] as System.Collections.IDictionary;
					otherTeamBattleData.Parse(battleData);
				}
				// Unlike my team's boss, this one is not reset beforehand, so when otherTeam lacks
				// bossInfo the other team's boss keeps its previous value.
				if(teamData.Contains("bossInfo"))
				{
					var bossData = teamData["bossInfo"] as System.Collections.IDictionary;
					if(bossData == null)
					{
						otherTeamBossData = null;
					}
					else
					{
						otherTeamBossData = new EaMatchBattleData.BossData(bossData);
					}
				}
				if(teamData.Contains("memberStatus"))
				{
					var memberData = teamData["memberStatus"] as System.Collections.IDictionary;
					if(memberData == null)
					{
						otherTeamData = null;
					}
					else
					{
						otherTeamData = new EaMatchTeamData();
						otherTeamData.InitializeMemberStatus(memberData);
					}
				}
			}
		}

	}

	private void ParseAttack(System.Collections.IDictionary data)
	{
		// Cleared first, so a reply without attackInfo, or with an actionType that does not parse
		// as an integer, leaves no action.
		playerAttackAction = null;

		if ( data.Contains("currentInfo") )
		{
			ParseCurrent(data);
		}
		if ( data.Contains("attackInfo") )
		{
			System.Collections.IDictionary attacData = data["attackInfo"] as System.Collections.IDictionary;
			int type;
			if ( int.TryParse(attacData["actionType"].ToString(), out type) )
			{
				// actionType 1 creates a BestAttackAction; any other integer creates a
				// BaseAttackAction. SetData fills whichever one was created.
				if ( type == 1 )
				{
					playerAttackAction = new EaMatchBattleHistoryData.BestAttackAction();
				}
				else
				{
					playerAttackAction = new EaMatchBattleHistoryData.BaseAttackAction();
				}
				playerAttackAction.SetData(attacData);
			}
		}
	}

	private void ParseUseSkill(System.Collections.IDictionary data)
	{
		playerSkillAction = null;
		if ( data.Contains("currentInfo") )
		{
			ParseCurrent(data);
		}
		if ( data.Contains("skillInfo") )
		{
			System.Collections.IDictionary skillData = data["skillInfo"] as System.Collections.IDictionary;
			playerSkillAction = new EaMatchBattleHistoryData.UseSkillAction();
			playerSkillAction.SetData(skillData);
		}
	}

	//--------------------------------------------------

	public void LoadErrorMessage()
	{
		// The table is static, so only the first call reads the file; later calls from any
		// instance return at once.
		if(errorInfoTable != null)
		{
			return;
		}
		string resourcePath = "json/daily-match-error-message.json";
		string staticPath = "text/daily-match-error-message";
		string jsonTxt;
		// A cached copy takes precedence over the text asset bundled in Resources.
		if(Torteza.Resource.ResourceManager.ExitsCache(resourcePath))
		{
			byte[] loadObj = Torteza.Resource.ResourceManager.LoadCache(resourcePath);
			jsonTxt = System.Text.Encoding.UTF8.GetString(loadObj);
		}
		else
		{
			var loadObj = Resources.Load(staticPath) as TextAsset;
			jsonTxt = loadObj.text;
		}
		System.Collections.IDictionary dictionary = MiniJSON.Json.Deserialize(jsonTxt) as System.Collections.IDictionary;
		if(dictionary != null)
		{
			errorInfoTable = new Dictionary<string, ErrorInfo>();
			foreach(string key in dictionary.Keys)
			{
				System.Collections.IDictionary data = dictionary[key] as System.Collections.IDictionary;
				if(data != null)
				{
					// A key such as "error3001" becomes "3001", which matches the int-to-string
					// lookup in GetErrorInfo. Two keys that strip to the same code make Add throw.
					string errorCode = key.Replace("error", string.Empty);
					string title = string.Empty;
					if(data.Contains("title"))
					{
						title = data["title"].ToString();
					}
					string message = string.Empty;
					if(data.Contains("message"))
					{
						message = data["message"].ToString();
					}
					ErrorInfo info = new ErrorInfo();
					info.errorCode = errorCode;
					// A missing or empty title or message keeps the ErrorInfo default.
					if(!string.IsNullOrEmpty(title))
					{
						info.title = title;
					}
					if(!string.IsNullOrEmpty(message))
					{
						info.message = message;
					}
					errorInfoTable.Add(errorCode, info);
				}
			}
		}
	}

	/// <summary>
	/// With no error, the code 0 is looked up as "0"; if the table has no such entry, the shared
	/// commonInfo is returned.
	/// </summary>
	public ErrorInfo GetCurrentErrorInfo()
	{
		string errorCode = this.errorCode.ToString();
		return GetErrorInfo(errorCode);
	}

	public ErrorInfo GetErrorInfo(int errorCode)
	{
		return GetErrorInfo(errorCode.ToString());
	}

	private ErrorInfo GetErrorInfo(string errorCode)
	{
		// An empty code uses the "Common" entry when the JSON defines one. Any code missing from
		// the table gets the built-in commonInfo.
		string commonKey = "Common";
		if(string.IsNullOrEmpty(errorCode))
		{
			if(errorInfoTable.ContainsKey(commonKey))
			{
				return errorInfoTable[commonKey];
			}
			else
			{
				return commonInfo;
			}
		}

		if(errorInfoTable.ContainsKey(errorCode))
		{
			return errorInfoTable[errorCode];
		}

		return commonInfo;
	}

}

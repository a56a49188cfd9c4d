using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// Sends the requests of one quest type. The base table is the normal quest's (no prefix); each
/// quest type's loader maps the commands to its own request ids through GetApiId. A command that
/// maps to NONE sends nothing.
/// </summary>
public class EaQuestBaseLoader
{
    public enum ApiType
    {
        NORMAL,
        TUTORIAL,
        EVENT,
        MATCH,
        BOOT_CAMP,
        DAILY,
        EMERGENCY,
    }

    public enum ApiCommand
    {
        EXECUTE,                    // 進む
        RESUME,                     // 途中から
        RESULT_COMMIT,              // 結果の確定
        TREASURE_TRY,               // 宝箱を開ける
        TREASURE_INFORM,            // 宝箱を持ち帰る
        POTION_USE,                 // 回復薬
        STATUS,                     // 状態の取得
        PRESENT_TREASURE_RECEIVE,   // プレゼント宝物: 受け取り
        PRESENT_TREASURE_TRY,       // プレゼント宝物: 開く
    }

    /// <summary>
    /// The raid boss the committed result made appear (bossInfo of the result-commit reply).
    /// </summary>
    public class CommitUserInfo
    {
        public string serialId = string.Empty;
        public string bossName = string.Empty;
        public int bossLevel;
        public long bossHp;
        public long bossMaxHp;

        public CommitUserInfo()
        {
        }

        public CommitUserInfo(IDictionary data)
        {
            IDictionary bossInfo = (data != null) ? data["bossInfo"] as IDictionary : null;
            if (bossInfo == null)
            {
                return;
            }
            serialId = Torteza.JsonAccessor.TryGetValueJ(bossInfo, "serialId", string.Empty);
            bossName = Torteza.JsonAccessor.TryGetValueJ(bossInfo, "bossName", string.Empty);
            bossLevel = Torteza.JsonAccessor.TryGetValueJ(bossInfo, "bossLevel", 1);
            bossHp = (long)Torteza.JsonAccessor.TryGetValueJ(bossInfo, "raidBossHp", 0.0);
            bossMaxHp = (long)Torteza.JsonAccessor.TryGetValueJ(bossInfo, "raidBossMaxHp", 0.0);
        }

        public bool HasBoss()
        {
            return !string.IsNullOrEmpty(serialId);
        }

        /// <summary>
        /// Script for the boss encounter page. The tutorial page is fixed and takes no values.
        /// </summary>
        public string GetBossJS(bool isTutorial)
        {
            if (isTutorial || !HasBoss())
            {
                return string.Empty;
            }
            // e.g. setParams("Golem",5,3000,3000)
            return "setParams(\"" + EscapeJsString(bossName) + "\"," + bossLevel + "," + bossHp + "," + bossMaxHp + ")";
        }

        private static string EscapeJsString(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }

    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> normalCommandList;

    protected ApiType apiType = ApiType.NORMAL;

    private Torteza.Net.ApiConnect connect = null;

    private ApiCommand command;

    /// <summary>Reply of the last request; null while it runs or when it ended without one.</summary>
    public IDictionary response { get; private set; }

    /// <summary>What the last result-commit returned.</summary>
    public CommitUserInfo commitUserInfo { get; private set; }

    public EaQuestBaseLoader()
    {
        this.normalCommandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.QUEST_STATUS      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY    },
        };
        this.commitUserInfo = new CommitUserInfo();
    }

    public ApiType GetApiType()
    {
        return apiType;
    }

    protected virtual Web.ApiUrl.API_ID GetApiId(ApiCommand cmd)
    {
        if( normalCommandList.ContainsKey(cmd) )
        {
            return normalCommandList[cmd];
        }
        return Web.ApiUrl.API_ID.NONE;
    }

    /// <summary>
    /// Forgets the last reply and the committed boss (a new quest starts).
    /// </summary>
    public void Clear()
    {
        connect = null;
        response = null;
        commitUserInfo = new CommitUserInfo();
    }

    /// <summary>
    /// Starts a request. Returns false, sending nothing, when this quest type has no request for
    /// the command.
    /// </summary>
    public bool Request(ApiCommand cmd, IDictionary postParams)
    {
        Web.ApiUrl.API_ID apiId = GetApiId(cmd);
        command = cmd;
        response = null;
        if (apiId == Web.ApiUrl.API_ID.NONE)
        {
            connect = null;
            return false;
        }

        connect = new Torteza.Net.ApiConnect();
        connect.Init(apiId, true, true);
        if (postParams != null)
        {
            foreach (DictionaryEntry e in postParams)
            {
                connect.AddPostParam(e.Key.ToString(), e.Value);
            }
        }
        connect.Start();
        return true;
    }

    public bool IsRequesting()
    {
        return connect != null;
    }

    /// <summary>
    /// Runs the request; true once it has ended (or when none runs). A reply is kept in response.
    /// </summary>
    public bool Process()
    {
        if (connect == null)
        {
            return true;
        }
        connect.Process();
        if (!connect.IsDone)
        {
            return false;
        }

        if (connect.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
        {
            response = Json.Deserialize(connect.ResponseJson) as IDictionary;
            if (command == ApiCommand.RESULT_COMMIT && IsSuccess())
            {
                commitUserInfo = new CommitUserInfo(response);
            }
        }
        connect = null;
        return true;
    }

    /// <summary>
    /// The last request got a reply with resultCode 1.
    /// </summary>
    public bool IsSuccess()
    {
        return response != null && Torteza.JsonAccessor.TryGetValueJ(response, "resultCode", 0) == 1;
    }

    /// <summary>
    /// errorCode of the last reply; -1 when there is none.
    /// </summary>
    public int GetErrorCode()
    {
        if (response == null)
        {
            return -1;
        }
        return Torteza.JsonAccessor.TryGetValueJ(response, "errorCode", -1);
    }
}

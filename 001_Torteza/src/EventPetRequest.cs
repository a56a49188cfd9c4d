/*
 * Requests an event pet's status, or commits elemental to grow it, through ApiConnect, and turns
 * the JSON reply into a ResponceResult. A caller starts one request with ExecuteStatus or
 * ExecuteCommit and then calls Process repeatedly. Process drives the connection, and once an HTTP
 * 200 reply arrives it either fills the intercept fields or builds a new result and sets IsDone.
 * The public flags are reset at each start, while result and resultOld persist across requests, so
 * the previous reply stays available for comparison. ResponceResult's nested MonsterInfo derives
 * the pet's level, growth stage and level cap from the parsed table.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using MiniJSON;
using Torteza;
using Gui;
using Torteza.Net;
using Torteza.Scene;

public class EventPetRequest
{
    /// <summary>
    /// 各API呼び出し処理
    /// </summary>
    ApiConnect connect = new ApiConnect();

    /// <summary>
    /// 処理が終了したかを取得
    /// </summary>
    public bool IsDone = false;

    /// <summary>
    /// 異常終了したかを取得
    /// </summary>
    public bool IsError = false;

    /// <summary>
    /// Used only in Process, to turn an intercept's layout string into InterceptLayoutType.
    /// </summary>
    LayoutManager lm = LayoutManager.GetInstance();

    /// <summary>
    /// 割り込みが発生するかを取得
    /// </summary>
    public bool HasIntercept = false;

    /// <summary>
    /// 割り込み発生時、くるURL先のレイアウトタイプを取得
    /// </summary>
    public int InterceptLayoutType = -1;

    /// <summary>
    /// 割り込み発生時、くづURL先
    /// </summary>
    public string InterceptUrl = string.Empty;

    /// <summary>
    /// 割り込み発生時、Unityコマンド
    /// </summary>
    public string InterceptCommand = string.Empty;

    // IDictionaryで返ってくるレスポンス
    private IDictionary apiResponce;

    // デバッグ中かを保存
    private bool debugMode;


    // ひとつ前の結果を保持
    private ResponceResult resultOld;

    /// <summary>
    /// ひとつ前のレスポンスの結果を取得
    /// </summary>
    public ResponceResult ResultOld
    {
        // Equals Result after the first reply, and holds the reply before the current one after
        // any later non-debug reply.
        get { return this.resultOld; }
    }

    // レスポンスの結果
    private ResponceResult result;

    /// <summary>
    /// レスポンスの結果を取得
    /// </summary>
    public ResponceResult Result
    {
        get { return this.result; }
    }

    /// <summary>
    /// レスポンスの結果格納クラス
    /// </summary>
    public class ResponceResult
    {
        /// <summary>
        /// イベントが有効かどうかを取得
        /// </summary>
        public bool IsEnabled = true;

        /// <summary>
        /// プレイヤー情報
        /// </summary>
        public PlayerInfo Player = new PlayerInfo();

        /// <summary>
        /// プレイヤー情報格納クラス
        /// </summary>
        public class PlayerInfo
        {
            /// <summary>
            /// URL-decoded from the reply's partyName; empty when the key is absent.
            /// </summary>
            public string   PartyName;

            /// <summary>
            /// 所持エレメンタル値を取得
            /// </summary>
            public int      HaveElemental;

            /// <summary>
            /// 消費エレメンタル値を取得
            /// </summary>
            public int      GiveElemental;

            /// <summary>
            /// レベルアップ報酬の受取可能数を取得
            /// </summary>
            public int      LevelUpBonusCount;

            /// <summary>
            /// エレメンタル取得報酬の受取可能数を取得
            /// </summary>
            public int      ElementalBonusCount;
        }

        /// <summary>
        /// モンスター情報
        /// </summary>
        public MonsterInfo Monster = new MonsterInfo();

        /// <summary>
        /// モンスター情報格納クラス
        /// </summary>
        public class MonsterInfo
        {
            /// <summary>
            /// モンスターの名前を取得
            /// </summary>
            public string	Name;

            /// <summary>
            /// モンスターの属性を取得
            /// </summary>
            public int		Attribute;

            /// <summary>
            /// モンスターの成長状態を取得
            /// </summary>
            public int		GiveElemental;

            /// <summary>
            /// モンスターのレベルごとに必要なエレメンタル値を取得
            /// </summary>
            public int[]	ElementalTable;

            /// <summary>
            /// 成長タイプの数を取得
            /// </summary>
            public int		GrowthTypeCount;

            /// <summary>
            /// 各成長タイプのコメントを取得
            /// </summary>
            public string[]	GrowthStatus;

            /// <summary>
            /// 成長タイプごとのペット情報を取得
            /// </summary>
            public EventPetInfo[]	PetInfos;

            /// <summary>
            /// 上限レベルを取得
            /// </summary>
            public int		LimitLevel = -1;

            /// <summary>
            /// Level is the 1-based index of the table bracket that holds GiveElemental. With
            /// ElementalTable [0, 10, 30], a GiveElemental of 15 matches i = 1 (10 ≤ 15 &lt; 30)
            /// and gives level 2. A value of 40 matches no bracket, so the loop falls through to
            /// the table length, 3. The bracket test relies on the table being in ascending order.
            /// </summary>
            public int GetCurrentLevel()
            {
                int limitLevel = ElementalTable.Length;

                for (int i = 0; i < ElementalTable.Length - 1; ++i)
                {
                    if (GiveElemental >= ElementalTable[i] && GiveElemental < ElementalTable[i + 1])
                    {
                        return i + 1;
                    }
                }

                return limitLevel;
            }

            /// <summary>
            /// Returns the index of the first PetInfos entry whose LevelFrom–LevelTo range contains
            /// the current level, so with ranges 1–3 and 4–6 a level of 5 gives 1. When no range
            /// matches, it falls back to stage 0. PetShowUIScript uses the index into GrowthStatus,
            /// so both arrays need the same order.
            /// </summary>
            public int GetGrowthLevel()
            {
                int level = GetCurrentLevel();

                for (int i = 0; i < PetInfos.Length; ++i)
                {
                    if (level >= PetInfos[i].LevelFrom && level <= PetInfos[i].LevelTo)
                    {
                        return i;
                    }
                }

                return 0;
            }

            /// <summary>
            /// A positive limitLevel from the reply overrides the cap; the default -1, kept when
            /// the key is missing, falls back to the number of table entries.
            /// </summary>
            public int GetLimitLevel()
            {
                if (LimitLevel > 0)
                {
                    return LimitLevel;
                }

                return ElementalTable.Length;
            }
        }

        /// <summary>
        /// 規約ページURL
        /// </summary>
        public string	AboutUrl = string.Empty;

        /// <summary>
        /// Each section is parsed only if its key is present, so a missing section leaves the
        /// defaults: empty strings, zeros and IsEnabled true. Any exception inside is caught below,
        /// logged, and turns IsEnabled false, which Process reports as IsError. Examples are a
        /// missing nested table, a missing indexN key or a non-numeric entry. Fields parsed before
        /// the failure keep their values.
        /// </summary>
        public ResponceResult(IDictionary data)
        {
            try
            {
                // プレイヤー情報解析
                if (data.Contains("playerInfo"))
                {
                    IDictionary playerInfo  = data["playerInfo"] as IDictionary;
                    Player.PartyName        = WWW.UnEscapeURL(JsonAccessor.TryGetValueJ(playerInfo, "partyName", string.Empty));
                    Player.HaveElemental    = JsonAccessor.TryGetValueJ(playerInfo, "haveElemental", 0);
                    Player.GiveElemental    = JsonAccessor.TryGetValueJ(playerInfo, "giveElemental", 0);
                    Player.LevelUpBonusCount    = JsonAccessor.TryGetValueJ(playerInfo, "levelUpBonusCount", 0);
                    Player.ElementalBonusCount  = JsonAccessor.TryGetValueJ(playerInfo, "elementalBonusCount", 0);
                }

                // モンスター情報解析
                if (data.Contains("monsterInfo"))
                {
                    IDictionary monsterInfo = data["monsterInfo"] as IDictionary;

                    if (monsterInfo != null)
                    {
                        Monster.Name = WWW.UnEscapeURL(JsonAccessor.TryGetValueJ(monsterInfo, "name", string.Empty));
                        Monster.Attribute           = JsonAccessor.TryGetValueJ(monsterInfo, "attribute", 0);
                        Monster.GiveElemental       = JsonAccessor.TryGetValueJ(monsterInfo, "giveElemental", 0);


                        // エレメンタルテーブル
                        var elementalTable = monsterInfo["elementalTable"] as IDictionary;
                        // The three nested tables are dictionaries keyed "index0" to "indexN-1", N
                        // being the entry count; for example, {"index0":0,"index1":10} becomes [0,
                        // 10]. A gap in the numbering makes a lookup fail into the catch below.
                        var elementalTableNum = elementalTable.Count;
                        Monster.ElementalTable      = new int[elementalTableNum];
                        for (int i = 0; i < elementalTableNum; ++i)
                        {
                            Monster.ElementalTable[i] = int.Parse(elementalTable["index" + i].ToString());
                        }

                        // 成長ステータスメッセージ
                        var growthStatus = monsterInfo["growthStatus"] as IDictionary;
                        var growthStatusNum = growthStatus.Count;
                        Monster.GrowthStatus        = new string[growthStatusNum];
                        for (int i = 0; i < growthStatusNum; ++i)
                        {
                            Monster.GrowthStatus[i] = string.Copy(WWW.UnEscapeURL(growthStatus["index" + i].ToString()));
                        }

                        // ペットモデル情報
                        var modelInfo = monsterInfo["modelInfo"] as IDictionary;
                        var modelInfoNum = modelInfo.Count;
                        // Each EventPetInfo also receives its position i, the same index
                        // GetGrowthLevel later returns.
                        Monster.PetInfos = new EventPetInfo[modelInfoNum];
                        for (int i = 0; i < modelInfoNum; ++i)
                        {
                            var info = modelInfo["index" + i] as IDictionary;
                            Monster.PetInfos[i] = new EventPetInfo(info, i);
                        }

                        if (monsterInfo.Contains("limitLevel"))
                        {
                            Monster.LimitLevel  = int.Parse(monsterInfo["limitLevel"].ToString());
                        }
                    }

                }

                // 規約ページURL
                if (data.Contains("aboutUrl"))
                {
                    // Unlike the other strings, the URL is decoded with an explicit UTF-8
                    // encoding.
                    AboutUrl    = WWW.UnEscapeURL(JsonAccessor.TryGetValueJ(data, "aboutUrl", string.Empty), Encoding.UTF8);
                }
            }
            catch (System.Exception ex)
            {
                Main.SendErrorLog("[EventPetRequest] Exception : " + ex.ToString(), true);
                IsEnabled = false;
            }
        }
    };

    /// <summary>
    /// 現在の成長度を獲得した場合のステータス情報取得
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="sceneName"></param>
    /// <param name="_debugMode"></param>
    public void ExecuteStatus(string eventId, string sceneName, bool _debugMode = false)
    {
        // Stored for Process: while it is true, replies after the first are not kept as the
        // result.
        debugMode = _debugMode;

        // 通信初期化
        connect.Init(Web.ApiUrl.API_ID.EVENT_PET_STATUS, true, true, false);

        // 設定
        connect.AddGetParam("eventId", eventId);
        connect.AddGetParam("scene", sceneName);

        // デバッグの場合
        if (debugMode)
        {
            connect.AddGetParam("debug", 1);
        }

        // 開始
        connect.Start();

        // 状態変数の初期化
        IsDone              = false;

        // The flags are cleared after Start so that a previous request's IsDone, IsError or
        // intercept data are not read as this one's; Result and ResultOld are not cleared.
        IsError             = false;

        HasIntercept        = false;
        InterceptLayoutType = -1;
        InterceptUrl        = string.Empty;
        InterceptCommand    = string.Empty;
    }

    /// <summary>
    /// エレメンタル値を消費してペットを成長させる際の処理
    /// </summary>
    /// <param name="eventId"></param>
    /// <param name="sceneName"></param>
    /// <param name="giveElemental"></param>
    /// <param name="_debugMode"></param>
    public void ExecuteCommit(string eventId, string sceneName, int giveElemental, bool _debugMode = false)
    {
        // Same sequence as ExecuteStatus apart from its API id and the extra elemental parameter
        // carrying the amount to give.
        debugMode = _debugMode;

        // 通信初期化
        connect.Init(Web.ApiUrl.API_ID.EVENT_PET_COMMIT, true, true, false);

        // 設定
        connect.AddGetParam("eventId", eventId);
        connect.AddGetParam("scene", sceneName);
        connect.AddGetParam("elemental", giveElemental);

        // デバッグの場合
        if (debugMode)
        {
            connect.AddGetParam("debug", 1);
        }

        // 開始
        connect.Start();

        // 状態変数の初期化
        IsDone              = false;

        IsError             = false;
        
        HasIntercept        = false;
        InterceptLayoutType = -1;
        InterceptUrl        = string.Empty;
        InterceptCommand    = string.Empty;
    }
    

    /// <summary>
    /// データ解析
    /// </summary>
    public void Process()
    {
        // Advances the connection one step, so Process is polled until one of IsDone, IsError or
        // HasIntercept turns true.
        connect.Process();

        // Process waits for an HTTP 200 response. Other codes set IsError once the call is done.
        if (connect.IsDone && connect.ResponseCode == ApiConnect.RESPONSE_CODE_SUCCESS)
        {
            apiResponce = Json.Deserialize(connect.ResponseJson) as IDictionary;

            int intercept       = JsonAccessor.TryGetValueJ (apiResponce, "intercept", 0);

            // An intercept reply replaces the normal payload: no ResponceResult is built and
            // IsDone stays false. An appcommand takes priority over layout and url, and if neither
            // is present IsError is set instead.
            if (intercept == 1)
            {
                HasIntercept    = true;
                
                string layout       = JsonAccessor.TryGetValueJ (apiResponce, "layout", string.Empty);
                string url          = JsonAccessor.TryGetValueJ (apiResponce, "url", string.Empty);
                
                string appCommand   = JsonAccessor.TryGetValueJ (apiResponce, "appcommand", string.Empty);

                if (!string.IsNullOrEmpty(appCommand))
                {
                    InterceptCommand = WWW.UnEscapeURL(appCommand);
                }
                else 
                {
                    if (!string.IsNullOrEmpty (layout))
                    {
                        // url is used only when a layout is present, and the layout string is
                        // mapped through LayoutManager.
                        InterceptLayoutType = lm.GetLayoutTypeForString (layout);
                        InterceptUrl        = WWW.UnEscapeURL(url);
                    }
                    else 
                    {
                        IsError    = true;
                    }
                }
            }
            else 
            {
                // 初回の場合
                if (result == null)
                {
                    // On the first reply both references point to the same object, so ResultOld is
                    // never null after any reply has been parsed.
                    result = new ResponceResult(apiResponce);
                    resultOld = result;
                }

                // デバッグ中でない場合のみ結果を更新する
                else if (!debugMode)
                {
                    // The current result moves to resultOld before it is replaced. In debug mode
                    // this branch is skipped, so result keeps the first reply and the IsEnabled
                    // check below reads that reply, not the new one.
                    resultOld = result;
                    result = new ResponceResult(apiResponce);
                }

                // A parse failure inside ResponceResult surfaces here as IsError rather than as an
                // exception.
                if (!result.IsEnabled)
                {
                    IsError    = true;
                }
                else 
                {
                    IsDone = true;
                }
            }
        }
        else if (connect.IsDone)
        {
            IsError = true;
        }
    }
}

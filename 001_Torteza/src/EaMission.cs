/*
 * Holds mission records and NPC face icon records parsed from JSON. EaMissionInfo.Parse fills the
 * mission fields and builds a bonus item list from a nested object. IsClearedNew then combines the
 * clear flag with the two reward flags. EaNpcDialogIconInfo reads three numbers from a dictionary
 * and turns them into an image path.
 */
using System;
using System.Collections.Generic;
using Torteza;

/// <summary>
/// ミッション情報クラス.
/// </summary>
public class EaMissionInfo
{
    /// <summary>ミッションタイプ - ストーリー別ミッション </summary>
    public const int TYPE_SINGLE = 0;
    /// <summary>ミッションタイプ - デイリーミッション .</summary>
    public const int TYPE_DAILY = 1;
    /// <summary>ミッションタイプ - パーティミッション .</summary>
    public const int TYPE_PARTY = 2;
    /// <summary>ミッションタイプ - 新人研修ミッション .</summary>
    public const int TYPE_BOOT_CAMP = 3;
    /// <summary>ミッションタイプ - その他ミッション .</summary>
    public const int TYPE_ETC = 4;

    /// <summary>ミッションID</summary>
    public int missionId;
    /// <summary>ミッションの種類</summary>
    public int missionType;
    /// <summary>ミッションタイトル</summary>
    public string title;
    /// <summary>達成度</summary>
    public int progressCurrent;
    /// <summary>満了度</summary>
    public int progressMax;
    /// <summary>クリアフラグ</summary>
    public bool isCleared;
    /// <summary>報酬アイテム受け取り済みフラグ</summary>
    public bool isAcquiredBonus;
    /// <summary>報酬アイテムリスト</summary>
    public List<BonusItemInfo> bonusItemList;
    /// <summary>個別に報酬を受け取った時のフラグ</summary>
    public bool isManualReceivedBonus;
    /// <summary>
    /// 報酬アイテム情報格納クラス.
    /// </summary>
    public struct BonusItemInfo
    {
        /// <summary>アイコンパターン</summary>
        public int iconPattern;
        /// <summary>アイコン画像ファイル名</summary>
        public string iconFileName;
       
        /// <summary>アイテム数量</summary>
        public int count;

        /// <summary>
        /// パース処理.
        /// </summary>
        /// <param name="jObj">Json Object.</param>
        public void Parse(JSONObject jObj)
        {
            JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);

            // Missing keys give 0, an empty file name and a count of 0.
            iconPattern = wrappedJson.GetInt("iconPattern", 0);
            iconFileName = wrappedJson.GetUnicodeString("iconFileName", string.Empty);
            count = wrappedJson.GetInt("count", 0);
        }
    }

    /// <summary>
    /// パース処理.
    /// </summary>
    /// <param name="jObj">Json Object.</param>
    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);

        missionId = wrappedJson.GetInt("missionId", 0);
        missionType = wrappedJson.GetInt("missionType", 0);
        title = wrappedJson.GetUnicodeString("title", string.Empty);
        progressCurrent = wrappedJson.GetInt("progressCurrent", 0);
        // Missing values fall back to 0, an empty title and false flags, except progressMax, which
        // defaults to 1.
        progressMax = wrappedJson.GetInt("progressMax", 1);
        isCleared = wrappedJson.GetBoolFromInt("isCleared", false);
        isAcquiredBonus = wrappedJson.GetBoolFromInt("isAcquiredBonus", false);

        // 報酬アイテム
        JSONObject bonusItems = wrappedJson.GetJsonObject("bonusItems");
        // When "bonusItems" is absent, bonusItemList is left as it was: null on a first parse, and
        // the previous list on a repeated parse.
        if (bonusItems != null)
        {
            bonusItemList = new List<BonusItemInfo>();
            JSONObjectWrapper objectHash = new JSONObjectWrapper(bonusItems);
            // Every key of the nested object counts as one item whatever its text, and the list
            // follows the order of the key collection.
            System.Collections.ICollection keyCollection = objectHash.GetKeys();
            foreach (string key in keyCollection)
            {
                JSONObject itemObj = objectHash.GetJsonObject(key);
                BonusItemInfo bonusItem = new BonusItemInfo();
                bonusItem.Parse(itemObj);
                bonusItemList.Add(bonusItem);
            }
        }

        // 個別に報酬受け取りフラグ
        isManualReceivedBonus = false;
    }

    /// <summary>
    /// クリア状態取得.<br />
    /// 個別に受け取ったならFalse
    /// </summary>
    /// <returns></returns>
    public bool IsClearedNew()
    {
        // Either reward flag hides the clear: isCleared true with both flags false returns true,
        // and setting isManualReceivedBonus then turns the result to false.
        if (isAcquiredBonus || isManualReceivedBonus)
        {
            return false;
        }

        return isCleared;
    }
}

/// <summary>
/// NPC顔アイコン情報クラス.
/// </summary>
public class EaNpcDialogIconInfo
{
    /// <summary>個性</summary>
    public int npcCharactor = 1;
    /// <summary>表情</summary>
    public int npcFace = 1;
    /// <summary>画像サイズ</summary>
    public int npcImageSizeType = 1;

    /// <summary>
    /// パース.
    /// </summary>
    /// <param name="jObj">Json Object.</param>
    public void Parse(System.Collections.IDictionary jObj)
    {
        MiniJSONWrapper wrappedJson = new MiniJSONWrapper(jObj);

        // Each value defaults to 1 when its key is missing, the same as the field initializers.
        npcCharactor = wrappedJson.GetInt("npcCharactor", 1);
        npcFace = wrappedJson.GetInt("npcFace", 1);
        npcImageSizeType = wrappedJson.GetInt("npcImageSizeType", 1);
    }

    /// <summary>
    /// 画像のファイルパスを取得.
    /// </summary>
    /// <returns>パス</returns>
    public string GetPath()
    {
        string sizeString = GetSizeString();
        // Size type 2, charactor 3 and face 5 give "npc/m/npc_m_3_5.png".
        string path = "npc/" + sizeString + "/npc_" + sizeString + "_" +
                    npcCharactor.ToString() + "_" + npcFace.ToString() + ".png";

        return path;
    }

    /// <summary>
    /// サイズ判定.
    /// </summary>
    /// <returns>サイズ文字列</returns>
    private string GetSizeString()
    {
        // Only 2 selects "m"; 1 and every other value, such as 0 or 3, give "s".
        switch (npcImageSizeType)
        {
            case 1:
                return "s";
            case 2:
                return "m";
            default:
                return "s";
        }
    }
}

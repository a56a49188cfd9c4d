/*
 * Describes one special item. Parse resets the fields and then fills them from JSON, and Clone
 * builds a new instance carrying the same values. IsWizardStone checks the type together with a
 * numeric id.
 */
using System;

using UnityEngine;
using Torteza;

/// <summary>
/// スぺ所実アイテム情報クラス.
/// </summary>
public class EaSpecialItemInfo
{
    /// <summary>ファイル名</summary>
    public string fileName = string.Empty;
    
    /// <summary>アイテム数量</summary>
    public int count = 1;
    
    /// <summary>アイテムID</summary>
    public string itemId;

    /// <summary>アイテム種別</summary>
    public int itemType;

    /// <summary>アイテム名称</summary>
    public string itemName;
    
    /// <summary>アイコンパターン</summary>
    public int iconPattern;
    
    /// <summary>経験値</summary>
    public int exp;

    /// <summary>ゴールド</summary>
    public ulong gold;

    /// <summary>レアリティ</summary>
    public int rarity;

    /// <summary>最大所持数</summary>
    public int tempCountMax;
    
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public EaSpecialItemInfo()
    {
    }

    /// <summary>
    /// クリア.
    /// </summary>
    private void Clear()
    {
        itemType = 0;
        itemId = string.Empty;
        itemName = string.Empty;
        iconPattern = 0;
        fileName = string.Empty;
        count = 1;
        this.exp = 0;
        this.gold = 0;
        this.rarity = 1;
    }

    /// <summary>
    /// パース処理.
    /// </summary>
    /// <param name="jObj">Json Object.</param>
    public void Parse(JSONObject jObj)
    {
        // Clear sets defaults first; each field it sets is then overwritten by Parse, with the key
        // defaults below applying when keys are missing.
        Clear();

        JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);

        itemId = wrappedJson.GetString("itemId");
        itemType = wrappedJson.GetIntFormString("itemType", 0);
        itemName = wrappedJson.GetUnicodeString("itemName", string.Empty);
        iconPattern = wrappedJson.GetInt("iconPattern", 0);
        fileName = wrappedJson.GetString("fileName");
        // A missing "count" gives 0 here, unlike the field initializer and Clear, which use 1.
        count = wrappedJson.GetInt("count", 0);
        exp = wrappedJson.GetInt("exp", 0);
        gold = wrappedJson.GetUlong("gold", 0);
        rarity = wrappedJson.GetInt("rarity", 1);
    }

    /// <summary>
    /// クローンを返す
    /// </summary>
    /// <returns></returns>
    public EaSpecialItemInfo Clone()
    {
        // Values are assigned one by one onto a new instance, and the string references are shared
        // between the two objects.
        EaSpecialItemInfo itemInfo = new EaSpecialItemInfo();
        itemInfo.itemType = this.itemType;
        itemInfo.itemId = this.itemId;
        itemInfo.itemName = this.itemName;
        itemInfo.iconPattern = this.iconPattern;
        itemInfo.fileName = this.fileName;
        itemInfo.count = this.count;
        itemInfo.exp = this.exp;
        itemInfo.gold = this.gold;
        itemInfo.rarity = this.rarity;

        return itemInfo;
    }

    /// <summary>
    /// 魔石かどうかの判定
    /// </summary>
    /// <returns>魔石はtrue</returns>
    public bool IsWizardStone()
    {
        int id = -1;
        // A null or non-numeric itemId fails to parse, so a warning is logged and the result is
        // false.
        if (int.TryParse(this.itemId, out id) == false)
        {
            AppDebug.Log.Warning("[EaSpecialItemInfo] Error ItemId - " + this.itemId);
            return false;
        }

        // True only for itemType 5 with a parsed id of 100: itemId "100" with itemType 5 gives
        // true, while itemType 4 gives false.
        if (this.itemType == 5 && id == 100)
        {
            return true;
        }
        return false;
    }
}

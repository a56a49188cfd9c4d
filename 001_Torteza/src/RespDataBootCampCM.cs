/*
 * Decodes BootCamp response JSON into plain data objects: a party with optional comment and assist
 * entries, a premium gacha banner with its tickets, quest rank and progress results, and the
 * ranking entries just above and below the player. Each class reads its object through a
 * JSONObjectWrapper in its Parse method. Nested objects are handed to the child class's own Parse,
 * so a response is decoded from the top down. Missing keys fall back to the defaults passed to the
 * wrapper getters, such as empty strings, 0, or -1 for the boss IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// レスポンスBootCamp(戦闘記録送信)
/// </summary>
public class BootCampPartyInfo
{
    public string name = null;
    public EaPartyCommentInfo commentInfo = null;
    public EaAssistedInfo assistedInfo = null;

    public BootCampPartyInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        this.name = wrap.GetUnicodeString("name", string.Empty);
        // Comment and assisted sections are read from the same raw object as the name, so either
        // helper can also be called on its own to refresh just that part.
        this.ParseComment(jObj);
        this.ParseAssisted(jObj);
    }

    public void ParseComment(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        JSONObject job = wrap.GetJsonObject("commentInfo");
        // A missing commentInfo sets the field back to null, so callers test for null to know
        // whether the party has a comment.
        if (job != null)
        {
            this.commentInfo = new EaPartyCommentInfo();
            this.commentInfo.Parse(job);
        }
        else
        {
            this.commentInfo = null;
        }
    }

    public void ParseAssisted(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        JSONObject job = wrap.GetJsonObject("assistedInfo");
        // Same rule as the comment: no assistedInfo object means assistedInfo becomes null.
        if (job != null)
        {
            this.assistedInfo = new EaAssistedInfo();
            this.assistedInfo.Parse(job);
        }
        else
        {
            this.assistedInfo = null;
        }
    }
}

public class BootCampPremiumGachaInfo
{
    public string bannerImageFullPath = null;
    public System.Collections.Generic.List<BootCampTicketInfo> ticketInfoList = null;

    public BootCampPremiumGachaInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        this.bannerImageFullPath = wrap.GetUrlEncodeString("bannerImageFullPath", string.Empty);
        // ticketInfo is a keyed object, not an array; every value under it becomes one
        // BootCampTicketInfo, added in the order GetKeys yields the keys.
        JSONObjectWrapper ticket = wrap.GetJsonWrapper("ticketInfo");
        // When ticketInfo is absent, ticketInfoList keeps its previous value (null on a fresh
        // instance); otherwise a new list replaces it.
        if (ticket != null)
        {
            this.ticketInfoList = new System.Collections.Generic.List<BootCampTicketInfo>();
            System.Collections.ICollection errKeys = ticket.GetKeys();
            foreach (string key in errKeys)
            {
                JSONObject job = ticket.GetJsonObject(key);
                BootCampTicketInfo info = new BootCampTicketInfo();
                info.Parse(job);
                this.ticketInfoList.Add(info);
            }
        }
    }
}

public class BootCampQuestInfo
{
    public int oldRankNumber = 0;
    public int nowRankNumber = 0;
    public int oldRankLevel = 0;
    public int nowRankLevel = 0;
    public System.UInt64 dp = 0;
    public int floorCount = 0;
    public int normalBossCount = 0;
    public int myselfBossSerialId;
    public int myselfBossModelId;

    public BootCampQuestInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        // Clearing first lets one instance be reused for a new response without counts from the
        // previous one.
        this.Clear();
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        this.oldRankNumber = wrap.GetInt("oldRankNumber", 0);
        this.nowRankNumber = wrap.GetInt("nowRankNumber", 0);
        this.oldRankLevel = wrap.GetInt("oldRankLevel", 0);
        this.nowRankLevel = wrap.GetInt("nowRankLevel", 0);
        // dp arrives as a string and is read as an unsigned 64-bit value, 0 when missing.
        this.dp = wrap.GetUlongFromString("dp", 0);
        this.floorCount = wrap.GetInt("floorCount", 0);
        this.normalBossCount = wrap.GetInt("normalBossCount", 0);
        // Both boss IDs fall back to -1 when the key is missing.
        this.myselfBossSerialId = wrap.GetInt("myselfBossSerialId", -1);
        this.myselfBossModelId = wrap.GetInt("myselfBossModelId", -1);
    }
    
    public void Clear()
    {
        this.oldRankNumber = 0;
        this.nowRankNumber = 0;
        this.oldRankLevel = 0;
        this.nowRankLevel = 0;
        this.dp = 0;
        this.floorCount = 0;
        this.normalBossCount = 0;
        this.myselfBossModelId = -1;
    }
}

public class BootCampRankingInfo
{
    /// <summary>
    /// One ranking neighbour; its dp is read from a string as an unsigned 64-bit value, like the
    /// quest result.
    /// </summary>
    public class UserInfo
    {
        public string userId;
        public string userName;
        public ulong dp;

        public UserInfo()
        {
        }

        public void Parse(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
            this.userId = wrap.GetString("userId");
            this.userName = wrap.GetUnicodeString("userName", string.Empty);
            this.dp = wrap.GetUlongFromString("dp", 0);
        }
    }

    public UserInfo upperOneUserInfo = null;
    public UserInfo underOneUserInfo = null;

    public BootCampRankingInfo()
    {
    }

    /// <summary>
    /// Each neighbour stays as it was (null on a fresh instance) unless its key exists and holds an
    /// object.
    /// </summary>
    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("upperOneUserInfo"))
        {
            JSONObject job = wrap.GetJsonObject("upperOneUserInfo");
            if (job != null)
            {
                this.upperOneUserInfo = new UserInfo();
                this.upperOneUserInfo.Parse(job);
            }
        }

        if (wrap.ContainsKey("underOneUserInfo"))
        {
            JSONObject job = wrap.GetJsonObject("underOneUserInfo");
            if (job != null)
            {
                this.underOneUserInfo = new UserInfo();
                this.underOneUserInfo.Parse(job);
            }
        }
    }
}

public class BootCampTicketInfo
{
    public string name = null;
    public int iconPattern = 0;
    public string iconFileName = null;
    public int count = 0;

    public BootCampTicketInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        // Missing text fields become empty strings and missing numbers 0.
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        this.name = wrap.GetUnicodeString("name", string.Empty);
        this.iconPattern = wrap.GetInt("iconPattern", 0);
        this.iconFileName = wrap.GetUnicodeString("iconFileName", string.Empty);
        this.count = wrap.GetInt("count", 0);
    }
}

/*
 * Decodes the home-screen response into objects the home UI reads. NativeHomeMainInfo.Parse clears
 * its lists and then builds the myself entry, an optional guest, quest commands, daily match,
 * party, missions, ranking and link commands, each through the owning class's Parse.
 * ParseMemberInfo and ParseUserMenuInfo take separate JSON afterwards and add guild members and
 * user menu data to the same instance, so they must run after Parse. The member list is shared
 * state: Parse puts myself first and the guest next, while ParseMemberInfo appends members, merges
 * a member who is the guest into the guest entry, and caps memberModelMax by the list size.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Torteza;

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// HomeMemberInfo
/// </summary>
public class HomeMemberInfo
{
    /// <summary>
    /// Values come straight from the fairyStatus integer; ParseParams casts it without a range
    /// check, so an integer other than 0 to 2 is kept as an unnamed enum value.
    /// </summary>
    public enum FairyStatus
    {
        CanExecute = 0, // 実行可能（未報酬取得状態）
        Playing, // 実行中
        Complete, // 完了（報酬取得済み状態）
    }

    /// <summary>
    /// Never read from JSON: NativeHomeMainInfo sets it after Parse, with Myself for the own entry,
    /// Guest for guestInfo, Member for guild members, and GuestAndMember when the guest also
    /// appears among the members.
    /// </summary>
    public enum MemberType
    {
        Member = 0,

        Myself,
        Guest,
        GuestAndMember,
    }

    public AvatarInfo avatarInfo = null;
    public string userId;
    public string userCode;
    public string userName;
    public int userLevel;
    public int jobId;
    public int jobLevel;
    public System.Int64 atklTotal;
    public System.Int64 defTotal;
    public System.Int64 paramsTotal;
    public int attribute;
    public string assistedSerialId;
    public int assistedBossRarity;
    public string assistedBossName;
    public FairyStatus fairyStatus;
    public int fairyRemainingSeconds;
    public string profileComment;
    public int friendPoint;
    public bool isOnline = false;
    public MemberType memberType = MemberType.Member;

    public string tapLinkUrl = string.Empty; // コミュニティタップ

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);

        // After Parse avatarInfo is never null: a missing avatarInfo object yields a default
        // AvatarInfo.
        var avatarJson = wrap.GetJsonObject("avatarInfo");
        if (avatarJson != null)
        {
            avatarInfo = new AvatarInfo(avatarJson, true);
        }
        else
        {
            avatarInfo = new AvatarInfo();
        }

        this.ParseParams(wrap);
    }

    private void ParseParams(BaseJsonWrapper wrap)
    {
        this.userId = wrap.GetString("userId");
        this.userCode = wrap.GetString("userCode");
        this.userName = wrap.GetUnicodeString("userName", string.Empty);
        // Level, job ID and job level default to 1 rather than 0 when absent, as does
        // assistedBossRarity.
        this.userLevel = wrap.GetInt("userLevel", 1);
        this.jobId = wrap.GetInt("jobId", 1);
        this.jobLevel = wrap.GetInt("jobLevel", 1);
        // The JSON key is atkTotal, stored in the field atklTotal.
        this.atklTotal = wrap.GetLong("atkTotal", 0);
        this.defTotal = wrap.GetLong("defTotal", 0);
        this.paramsTotal = wrap.GetLong("paramsTotal", 0);
        this.attribute = wrap.GetInt("attribute", 0);
        this.assistedSerialId = wrap.GetString("assistedSerialId");
        this.assistedBossRarity = wrap.GetInt("assistedBossRarity", 1);
        this.assistedBossName = wrap.GetUnicodeString("assistedBossName", string.Empty);
        // A missing fairyStatus gives CanExecute (0).
        this.fairyStatus = (FairyStatus)wrap.GetInt("fairyStatus", (int)FairyStatus.CanExecute);
        this.fairyRemainingSeconds = wrap.GetInt("fairyRemainingSeconds", 0);
        this.friendPoint = wrap.GetInt("friendPoint", 0);
        this.profileComment = wrap.GetUnicodeString("profileComment", string.Empty);
        this.tapLinkUrl = wrap.GetUrlEncodeString("tapLinkUrl", string.Empty);
        // isOnline is sent as an integer and converted to bool.
        this.isOnline = wrap.GetBoolFromInt("isOnline", false);
    }

    public bool HasAssistedInfo()
    {
        // The assisted serial ID is the marker: null or empty means this member has no assist
        // boss.
        return !string.IsNullOrEmpty(this.assistedSerialId);
    }

    public bool IsMyself()
    {
        if (memberType == MemberType.Myself)
        {
            return true;
        }

        return false;
    }

    public bool IsGuest()
    {
        // GuestAndMember counts as a guest too, so a guest who is also a guild member passes this
        // check.
        if (memberType == MemberType.Guest || memberType == MemberType.GuestAndMember)
        {
            return true;
        }

        return false;
    }

    public bool IsMember()
    {
        // True for Myself, Member and GuestAndMember; only a pure Guest is excluded.
        if (memberType != MemberType.Guest)
        {
            return true;
        }

        return false;
    }
}

public class NativeHomeBannerInfo
{
    public class ViewInfo
    {
        public string linkUrl;
        public string imageFullPath;
        public string text;

        public ViewInfo(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);

            this.linkUrl = wrap.GetUrlEncodeString("linkUrl", string.Empty);
            this.imageFullPath = wrap.GetUrlEncodeString("imageFullPath", string.Empty);
            this.text = wrap.GetUnicodeString("text", string.Empty);
        }
    }

    public List<ViewInfo> viewInfoList = new List<ViewInfo>();

    public NativeHomeBannerInfo()
    {
    }

    /// <summary>
    /// A null object leaves viewInfoList untouched; otherwise each value under the banner object's
    /// keys is appended as one ViewInfo, so repeated calls on one instance accumulate entries.
    /// </summary>
    public void Parse(JSONObject jObj)
    {
        if (jObj == null)
        {
            return;
        }

        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        System.Collections.ICollection errKeys = wrap.GetKeys();
        foreach (string key in errKeys)
        {
            JSONObject job = wrap.GetJsonObject(key);
            ViewInfo viewInfo = new ViewInfo(job);
            this.viewInfoList.Add(viewInfo);
        }
    }
}

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// NativeHomeDailyMatchInfo
/// </summary>
public class NativeHomeDailyMatchInfo
{
    public NativeHomeDailyMatchInfo()
    {
    }

    /// <summary>
    /// Every property is written only by Parse; the next battle start and end times are kept as raw
    /// strings.
    /// </summary>
    public string myPartyName { get; private set; }

    public int myPartyRank { get; private set; }

    public int myPartyRate { get; private set; }

    public string otherPartyName { get; private set; }

    public int otherPartyRank { get; private set; }

    public bool isInSession { get; private set; }

    public int nextBattleRound { get; private set; }

    public string nextBattleStartTime { get; private set; }

    public string nextBattleEndTime { get; private set; }

    public int nextBattleWinRate { get; private set; }

    public int nextBattleLoseRate { get; private set; }

    public int toRemainingSeconds { get; private set; }

    public int myselfWinCount { get; private set; }

    public int myselfLoseCount { get; private set; }

    public int myselfTotalPoint { get; private set; }

    public int myselfToBonus { get; private set; }

    public int myselfBonusIconPattern { get; private set; }

    public string myselfBonusIconFileName { get; private set; }

    public void Parse(JSONObject jObj)
    {
        // Names default to empty strings and numbers to 0; isInSession is read from an integer.
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        this.myPartyName = wrap.GetUnicodeString("myPartyName", string.Empty);
        this.myPartyRank = wrap.GetInt("myPartyRank", 0);
        this.myPartyRate = wrap.GetInt("myPartyRate", 0);
        this.otherPartyName = wrap.GetUnicodeString("otherPartyName", string.Empty);
        this.otherPartyRank = wrap.GetInt("otherPartyRank", 0);
        this.isInSession = wrap.GetBoolFromInt("isInSession", false);
        this.nextBattleRound = wrap.GetInt("nextBattleRound", 0);
        this.nextBattleStartTime = wrap.GetString("nextBattleStartTime");
        this.nextBattleEndTime = wrap.GetString("nextBattleEndTime");
        this.nextBattleWinRate = wrap.GetInt("nextBattleWinRate", 0);
        this.nextBattleLoseRate = wrap.GetInt("nextBattleLoseRate", 0);
        this.toRemainingSeconds = wrap.GetInt("toRemainingSeconds", 0);
        this.myselfWinCount = wrap.GetInt("myselfWinCount", 0);
        this.myselfLoseCount = wrap.GetInt("myselfLoseCount", 0);
        this.myselfTotalPoint = wrap.GetInt("myselfTotalPoint", 0);
        this.myselfToBonus = wrap.GetInt("myselfToBonus", 0);
        this.myselfBonusIconPattern = wrap.GetInt("myselfBonusIconPattern", 0);
        this.myselfBonusIconFileName = wrap.GetUnicodeString("myselfBonusIconFileName", string.Empty);
    }
}

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// </summary>
public class NativeHomeMainInfo : BaseNativeHomeInfo
{
    /// <summary>
    /// App command strings for home shortcuts; ParseLinkCommand fills only presentBox, quest and
    /// boss, so every other member stays null.
    /// </summary>
    public struct LinkCommand
    {
        public string presentBox; // 受け取りBOX
        public string bonusList; // ボーナスリスト
        public string rule; // ルール
        public string systemInfo; // システム（お知らせ）
        public string quest; // クエスト開始
        public string boss;
        public string party; // パーティ変更
        public string profile; // ケミィページ
        public string assistedList; // アシスト一覧
        public string mission;
        public string boxGacha; // ボックスガチャ
        public string premiumGacha; // プレミアムガチャ
        public string job; // ジョブ
        public string equipment; // 装備
        public string boost; // ブースト
        public string avatarEquipment; // アバター着脱
        public string avatarCloset; // ケミィ着せ替え
        public string avatarGacha;
        public string dailyMatch; // デイリーマッチ
        public string fairy; // フェアリー
        public string shop; // ショップ
        public string evolution; // 進化
        public string promoter; // 限界突破
        public string egg; // タマゴ
        public string eggExchange; // タマゴ交換
    }

    public int newsCount;
    public int presentBoxCount;
    public int advPattern;
    public NativeHomeBannerInfo bannerInfo;
    public List<HomeMemberInfo> memberInfoList = new List<HomeMemberInfo>();
    public NativeHomeCommandInfo questInfo;
    public NativeHomeDailyMatchInfo dailyMatchInfo;
    public NativeHomePartyInfo partyInfo;
    /// <summary>
    /// Set true by ParseMission once a missionInfo object is read; Clear resets it at the start of
    /// each Parse.
    /// </summary>
    public bool isReceivedMission = false;
    public NativeHomeRankingInfo rankingInfo;
    public NativeHomeUserItemInfo userItemInfo;
    public NativeHomeUserBoostInfo userBoostInfo;
    public NativeHomeUserEquipmentInfo userEquipmentInfo;
    /// <summary>
    /// mapModelId starts at 1 but Parse sets it to 0 when homeInfo lacks it; memberModelMax is
    /// overwritten by Parse with baseModelMax and recomputed by ParseMemberInfo.
    /// </summary>
    public int mapModelId = 1;
    public int pedestalModelId = 1;
    public int memberModelMax = 1;
    public LinkCommand linkCommand = default(LinkCommand);
    public List<EaMissionInfo> missionInfoList = new List<EaMissionInfo>();

    /// <summary>
    /// guestMemberInfo is kept so ParseMemberInfo can recognise the guest among guild members;
    /// baseModelMax counts the myself and guest models.
    /// </summary>
    private HomeMemberInfo guestMemberInfo = null;
    private int baseModelMax = 1;

    public NativeHomeMainInfo()
    {
    }

    /// <summary>
    /// Only the lists, the guest reference and the mission flag are reset; the single-object fields
    /// and baseModelMax are replaced only when their keys appear in the next response.
    /// </summary>
    private void Clear()
    {
        this.memberInfoList.Clear();
        this.guestMemberInfo = null;
        this.isReceivedMission = false;
        this.missionInfoList.Clear();
    }

    /// <summary>
    /// Index 0 is the myself entry when the response had myselfInfo, because Parse adds it first
    /// after clearing; without myselfInfo index 0 may be the guest or a member, and an empty list
    /// gives null.
    /// </summary>
    public string GetMyselfUserId()
    {
        if (this.memberInfoList != null && this.memberInfoList.Count > 0)
        {
            HomeMemberInfo meberInfo = memberInfoList[0];
            return meberInfo.userId;
        }
        return null;
    }

    public string GetMyselfName()
    {
        if (this.memberInfoList != null && this.memberInfoList.Count > 0)
        {
            HomeMemberInfo meberInfo = memberInfoList[0];
            return meberInfo.userName;
        }
        return null;
    }

    public HomeMemberInfo GetMyselfInfo()
    {
        if (this.memberInfoList != null && this.memberInfoList.Count > 0)
        {
            HomeMemberInfo memberInfo = memberInfoList[0];
            return memberInfo;
        }
        return null;
    }

    public AvatarInfo GetMyselfAvatarInfo()
    {
        if (this.memberInfoList != null && this.memberInfoList.Count > 0)
        {
            HomeMemberInfo memberInfo = memberInfoList[0];
            return memberInfo.avatarInfo;
        }
        return null;
    }

    /// <summary>
    /// ゲスト用のアバター情報を取得
    /// </summary>
    public AvatarInfo GetGuestAvatarInfo()
    {
        // Returns the avatar of the first entry IsGuest accepts, which includes a guest marked
        // GuestAndMember; null when there is none.
        if (this.memberInfoList != null && this.memberInfoList.Count > 0)
        {
            foreach (HomeMemberInfo memberInfo in memberInfoList)
            {
                if (memberInfo.IsGuest()) return memberInfo.avatarInfo;
            }
        }
        return null;
    }

    public void Parse(JSONObject jObj)
    {
        // Clearing drops members added by an earlier ParseMemberInfo, so members must be parsed
        // again after every Parse.
        this.Clear();
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("homeInfo"))
        {
            JSONObjectWrapper homeInfo = wrap.GetJsonWrapper("homeInfo");
            this.newsCount = homeInfo.GetInt("newsCount", 0);
            this.presentBoxCount = homeInfo.GetInt("presentBoxCount", 0);
            // advPattern falls back to -1; bannerInfo is replaced only when homeInfo has a
            // bannerInfo key.
            this.advPattern = homeInfo.GetInt("advPattern", -1);
            this.mapModelId = homeInfo.GetInt("mapModelId", 0);
            if (homeInfo.ContainsKey("bannerInfo"))
            {
                this.bannerInfo = new NativeHomeBannerInfo();
                this.bannerInfo.Parse(homeInfo.GetJsonObject("bannerInfo"));
            }
        }

        if (wrap.ContainsKey("myselfInfo"))
        {
            JSONObject myselfJson = wrap.GetJsonObject("myselfInfo");
            HomeMemberInfo info = new HomeMemberInfo();
            info.Parse (myselfJson);
            // memberType is set after Parse because HomeMemberInfo.Parse never reads it.
            info.memberType = HomeMemberInfo.MemberType.Myself;
            this.memberInfoList.Add(info);
            // baseModelMax is reset to 1 here only when myselfInfo is present; the guest branch
            // below adds one more, giving 2 with both.
            this.baseModelMax = 1;
        }

        // A guest entry is added only when guestInfo passes ContainsKeyWithData and yields a
        // non-null object; baseModelMax then grows by one.
        if (wrap.ContainsKeyWithData("guestInfo"))
        {
            JSONObject guestJong = wrap.GetJsonObject("guestInfo");
            if (guestJong != null)
            {
                guestMemberInfo = new HomeMemberInfo();
                guestMemberInfo.Parse(guestJong);
                guestMemberInfo.memberType = HomeMemberInfo.MemberType.Guest;
                this.memberInfoList.Add(guestMemberInfo);
                this.baseModelMax++;
            }
        }

        if (wrap.ContainsKey("questInfo"))
        {
            var questJson = wrap.GetJsonObject("questInfo");
            this.questInfo = new NativeHomeCommandInfo();
            this.questInfo.Parse(questJson);
        }

        if (wrap.ContainsKey("dailyMatchInfo"))
        {
            var jobj = wrap.GetJsonObject("dailyMatchInfo");
            this.dailyMatchInfo = new NativeHomeDailyMatchInfo();
            this.dailyMatchInfo.Parse(jobj);
        }

        if (wrap.ContainsKey("partyInfo"))
        {
            var partyJson = wrap.GetJsonObject("partyInfo");
            this.partyInfo = new NativeHomePartyInfo();
            this.partyInfo.Parse(partyJson);
        }

        // Missions and ranking are read from the root object through their own public methods,
        // which can also be called alone with another response.
        this.ParseMission(jObj);
        this.ParseRankingInfo(jObj); // ランキング

        // At the end of Parse memberModelMax is set to baseModelMax: 1 for myself alone, 2 with a
        // guest.
        if (wrap.ContainsKey("linkAppcommandInfo"))
        {
            this.ParseLinkCommand(wrap.GetJsonObject("linkAppcommandInfo"));
        }

        // ボードの最大数
        this.memberModelMax = this.baseModelMax;
    }

    /// <summary>
    /// ミッション情報解析
    /// </summary>
    public void ParseMission(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("missionInfo"))
        {
            // The list is cleared only when missionInfo is present, so a separate call without it
            // keeps the earlier missions.
            this.missionInfoList.Clear();
            JSONObjectWrapper mission = wrap.GetJsonWrapper("missionInfo");
            if (mission != null)
            {
                System.Collections.ICollection errKeys = mission.GetKeys();
                foreach (string key in errKeys)
                {
                    JSONObject job = mission.GetJsonObject(key);
                    if (job != null)
                    {
                        EaMissionInfo eventMission = new EaMissionInfo();
                        eventMission.Parse(job);
                        this.missionInfoList.Add(eventMission);
                    }
                }
                // Final order comes from BootCampMissionComparer, not from the JSON key order.
                this.missionInfoList.Sort(new BootCampMissionComparer()); // ソート
                this.isReceivedMission = true;
            }
        }
    }

    /// <summary>
    /// ランキング情報を解析
    /// </summary>
    public void ParseRankingInfo(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("rankingInfo"))
        {
            JSONObject rankingJson = wrap.GetJsonObject("rankingInfo");
            if (rankingJson != null)
            {
                this.rankingInfo = new NativeHomeRankingInfo();
                this.rankingInfo.Parse(rankingJson);
            }
        }
    }

    /// <summary>
    /// メンバー情報を解析
    /// </summary>
    public void ParseMemberInfo(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        // Members are appended after myself and guest, and nothing here clears the list, so two
        // calls without a Parse in between add every member twice.
        if (wrap.ContainsKeyWithData("members"))
        {
            JSONObjectWrapper members = wrap.GetJsonWrapper("members");
            if (members != null)
            {
                // The model cap starts at 9 guild member slots, or 3 on a low-spec device, and
                // baseModelMax is added to it.
                this.memberModelMax = 9;
                if (GameSetting.IsLowSpecDevice() == true)
                {
                    this.memberModelMax = 3;
                }
                else if (GameSetting.IsLowSpecDevice() == true)
                {
                    this.memberModelMax = 5;
                }



                // Example: a normal device with myself and a guest gives 9 + 2 = 11; if the
                // response adds 4 members the list holds 6 entries, and the Min below lowers
                // memberModelMax to 6.
                this.memberModelMax += this.baseModelMax;

                System.Collections.ICollection errKeys = members.GetKeys();
                foreach (string key in errKeys)
                {
                    JSONObject job = members.GetJsonObject(key);
                    if (job != null)
                    {
                        HomeMemberInfo memberInfo = new HomeMemberInfo();
                        memberInfo.Parse (job);

                        // A member whose userId equals the guest's is not added again; the
                        // existing guest entry becomes GuestAndMember, so that user appears once
                        // in the list.
                        if (guestMemberInfo != null)
                        {
                            if (!guestMemberInfo.userId.Equals(memberInfo.userId))
                            {
                                memberInfo.memberType = HomeMemberInfo.MemberType.Member;
                                this.memberInfoList.Add(memberInfo);
                            }
                            else
                            {
                                guestMemberInfo.memberType = HomeMemberInfo.MemberType.GuestAndMember;
                            }
                        }
                        else
                        {
                            memberInfo.memberType = HomeMemberInfo.MemberType.Member;
                            this.memberInfoList.Add(memberInfo);
                        }
                    }
                }

                // 実際のギルドメンバー数の方が少なければ、そっちを採用
                memberModelMax = Mathf.Min(memberModelMax, memberInfoList.Count);
            }
        }
    }

    /// <summary>
    /// ユーザーメニュー解析
    /// </summary>
    public void ParseUserMenuInfo(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        // Without userMenuInfo the three user menu objects keep their previous values; each one is
        // replaced only when its own key is present.
        if (!wrap.ContainsKey("userMenuInfo"))
        {
            return;
        }

        JSONObjectWrapper userMenu = wrap.GetJsonWrapper("userMenuInfo");
        if (userMenu.ContainsKey("itemInfo"))
        {
            this.userItemInfo = new NativeHomeUserItemInfo();
            this.userItemInfo.Parse(userMenu.GetJsonObject("itemInfo"));
        }

        if (userMenu.ContainsKey("boostInfo"))
        {
            this.userBoostInfo = new NativeHomeUserBoostInfo();
            this.userBoostInfo.Parse(userMenu.GetJsonObject("boostInfo"));
        }

        if (userMenu.ContainsKey("equipmentInfo"))
        {
            this.userEquipmentInfo = new NativeHomeUserEquipmentInfo();
            this.userEquipmentInfo.Parse(userMenu.GetJsonObject("equipmentInfo"));
        }
    }

    /// <summary>
    /// コマンド解析
    /// </summary>
    private void ParseLinkCommand(JSONObject jObj)
    {
        // Only presentBox, quest and boss are copied into linkCommand; a key that is absent leaves
        // that member's earlier value.
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("presentBox"))
        {
            this.linkCommand.presentBox = wrap.GetUrlEncodeString("presentBox", string.Empty);
        }

        if (wrap.ContainsKey("quest"))
        {
            this.linkCommand.quest = wrap.GetUrlEncodeString("quest", string.Empty);
        }

        if (wrap.ContainsKey("boss"))
        {
            this.linkCommand.boss = wrap.GetUrlEncodeString("boss", string.Empty);
        }
    }

    /// <summary>
    /// ミッション：未受け取り報酬チェック
    /// </summary>
    public bool HasNotAcquiredBonusInMission()
    {
        // Returns true at the first cleared mission with neither an acquired nor a manually
        // received bonus; uncleared missions are skipped, and an empty list gives false.
        foreach (EaMissionInfo mission in missionInfoList)
        {
            if (mission.isCleared)
            {
                if (mission.isAcquiredBonus || mission.isManualReceivedBonus)
                {
                    continue;
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// アシスト情報あるか
    /// </summary>
    public bool HasAssistedInfo()
    {
        // partyInfo is filled by Parse only when the response has partyInfo, and its assistedInfo
        // is null when that party had no assist object.
        if (partyInfo != null && partyInfo.assistedInfo != null) return true;
        return false;
    }

    /// <summary>
    /// パーティコメントあるか
    /// </summary>
    public bool HasCommentInfo()
    {
        if (partyInfo != null && partyInfo.commentInfo != null) return true;
        return false;
    }
}

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// NativeHomePartyInfo
/// </summary>
public class NativeHomePartyInfo
{
    public string name = null;
    public EaPartyCommentInfo commentInfo = null;
    public EaAssistedInfo assistedInfo = null;

    public NativeHomePartyInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        // commentInfo and assistedInfo are reset to null when their objects are missing, so
        // NativeHomeMainInfo's HasCommentInfo and HasAssistedInfo can rely on null checks.
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        // パーティ名
        this.name = wrap.GetUnicodeString("name", string.Empty);
        // パーティコメント
        this.ParseComment(jObj);
        // アシスト情報
        this.ParseAssisted(jObj);
    }

    public void ParseComment(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        JSONObject job = wrap.GetJsonObject("commentInfo");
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

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// NativeHomeCommandInfo
/// </summary>
public class NativeHomeCommandInfo
{
    public class Command
    {
        public int type;
        public string imageFullPath;
        public string title;
        public int remainingSeconds;
        public string appCommand;

        /// <summary>
        /// Named values for type.
        /// </summary>
        public int TYPE_EVENT = 1;
        public int TYPE_DAILY = 2;
        public int TYPE_EMERGENCY = 3;

        public Command()
        {
        }

        public void Parse(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
            // type is read from the questType key; remainingSeconds falls back to -1 when absent.
            this.type = wrap.GetInt("questType", 0);
            this.imageFullPath = wrap.GetUrlEncodeString("imageFullPath", string.Empty);
            this.title = wrap.GetUnicodeString("title", string.Empty);
            this.remainingSeconds = wrap.GetInt("remainingSeconds", -1);
            this.appCommand = wrap.GetUrlEncodeString("appCommand", string.Empty);
        }
    }

    public List<Command> commandList = new List<Command>();

    public NativeHomeCommandInfo()
    {
    }

    /// <summary>
    /// Each value under the quest object's keys becomes one Command appended to commandList, in the
    /// order GetKeys yields the keys.
    /// </summary>
    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        System.Collections.ICollection errKeys = wrap.GetKeys();
        foreach (string key in errKeys)
        {
            JSONObject job = wrap.GetJsonObject(key);
            Command command = new Command();
            command.Parse(job);
            this.commandList.Add(command);
        }
    }
}

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// NativeHomeRankingInfo
/// </summary>
public class NativeHomeRankingInfo
{
    public class UserInfo
    {
        public string userId;
        public string userName;
        public int level;
        public int totalParams;
        public int jobId;

        public UserInfo()
        {
        }

        public void Parse(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
            this.userId = wrap.GetString("userId");
            this.userName = wrap.GetUnicodeString("userName", string.Empty);
            this.level = wrap.GetInt("level", 0);
            this.totalParams = wrap.GetInt("totalParams", 0);
            this.jobId = wrap.GetInt("jobId", 0);
        }
    }

    public List<UserInfo> userInfoList = new List<UserInfo>();

    public NativeHomeRankingInfo()
    {
    }

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        // userInfoList is filled from a keyed object, not an array; entries are appended, so a
        // second Parse on the same instance adds to the earlier ones.
        if (wrap.ContainsKey("userInfoList"))
        {
            JSONObjectWrapper userInfo = wrap.GetJsonWrapper("userInfoList");
            if (userInfo != null)
            {
                System.Collections.ICollection errKeys = userInfo.GetKeys();
                foreach (string key in errKeys)
                {
                    JSONObject job = userInfo.GetJsonObject(key);
                    UserInfo info = new UserInfo();
                    info.Parse(job);
                    this.userInfoList.Add(info);
                }
            }
        }
    }
}

/// <summary>
/// レスポンスNativeHome(HOMEトップ情報)
/// NativeHomeUserBoostInfo
/// </summary>
public class NativeHomeUserBoostInfo
{
    public class ItemInfo
    {
        public int buildUpRarityN;
        public int buildUpRarityR;
        public int buildUpRaritySR;
        public int evolutionTotal;
        public int promoterTotal;
        public int skillTotal;

        public ItemInfo(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
            // The buildup, evolution and promoter sub-objects are read without a null check,
            // whereas skill is optional and leaves skillTotal at 0 when absent.
            JSONObjectWrapper buildUp = wrap.GetJsonWrapper("buildup");
            this.buildUpRarityN = buildUp.GetInt("rarityN", 0);
            this.buildUpRarityR = buildUp.GetInt("rarityR", 0);
            this.buildUpRaritySR = buildUp.GetInt("raritySR", 0);

            JSONObjectWrapper evolution = wrap.GetJsonWrapper("evolution");
            this.evolutionTotal = evolution.GetInt("total", 0);
            JSONObjectWrapper promoter = wrap.GetJsonWrapper("promoter");
            this.promoterTotal = promoter.GetInt("total", 0);

            JSONObjectWrapper skill = wrap.GetJsonWrapper("skill");
            if (skill != null)
            {
                this.skillTotal = skill.GetInt("total", 0);
            }
        }
    }

    public class EggInfo
    {
        public int weaponCount;
        public int abilityCount;

        public EggInfo(JSONObject jObj)
        {
            JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
            this.weaponCount = wrap.GetInt("weaponCount", 0);
            this.abilityCount = wrap.GetInt("abilityCount", 0);
        }
    }

    public ItemInfo weaponInfo;
    public ItemInfo abilityInfo;
    public EggInfo eggInfo;

    public NativeHomeUserBoostInfo()
    {
    }

    /// <summary>
    /// Each of the three parts is created only when its key is present; otherwise that field keeps
    /// its previous value, null on a fresh instance.
    /// </summary>
    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
        if (wrap.ContainsKey("weaponItemInfo"))
        {
            this.weaponInfo = new ItemInfo(wrap.GetJsonObject("weaponItemInfo"));
        }

        if (wrap.ContainsKey("abilityItemInfo"))
        {
            this.abilityInfo = new ItemInfo(wrap.GetJsonObject("abilityItemInfo"));
        }

        if (wrap.ContainsKey("eggInfo"))
        {
            this.eggInfo = new EggInfo(wrap.GetJsonObject("eggInfo"));
        }
    }
}

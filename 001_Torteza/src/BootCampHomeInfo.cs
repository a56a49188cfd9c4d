using System.Collections.Generic;

/// <summary>
/// レスポンスBootCamp(ホームトップ情報)
/// The boot camp home replies: the player, missions, party, the premium and avatar gacha
/// tickets, the quest results, ranking, job and equipment (BOOT_CAMP_HOME_INIT), the home block
/// (BOOT_CAMP_HOME_INFO) and the party members after the player (BOOT_CAMP_HOME_MEMBERS).
/// </summary>
public class BootCampHomeInfo
{
	/// <summary>
	/// The home shows at most this many avatars, the player included (BootCampHomeUI's
	/// AVATAR_MEMBER_MAX); each of them takes one shared player slot.
	/// </summary>
	private const int MEMBER_MAX = 10;

	public int presentBoxCount;
	public int advPattern = -1;
	public int systemHelpPattern;
	public double remainingSeconds;
	/// <summary>The home's map; none for 0.</summary>
	public int mapModelId;
	/// <summary>Index 0 is the player (myselfInfo), the party members follow.</summary>
	public List<HomeMemberInfo> memberInfoList = new List<HomeMemberInfo>();
	public List<EaMissionInfo> missionInfoList = new List<EaMissionInfo>();
	public BootCampPartyInfo partyInfo;
	public BootCampPremiumGachaInfo premiumGachaInfo;
	public BootCampPremiumGachaInfo avatarGachaInfo;
	public BootCampQuestInfo questInfo;
	public BootCampRankingInfo rankingInfo;
	public BootCampJobInfo jobInfo;
	/// <summary>Entry 0 is the weapon, entry 1 the ability.</summary>
	public List<EaEquipmentItemInfo> equipmentInfoList = new List<EaEquipmentItemInfo>();

	public BootCampHomeInfo()
	{
	}

	public void Parse(JSONObject jObj)
	{
		this.memberInfoList.Clear();
		this.missionInfoList.Clear();
		this.equipmentInfoList.Clear();

		JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
		HomeMemberInfo myself = null;
		if (wrap.ContainsKey("myselfInfo"))
		{
			myself = new HomeMemberInfo();
			myself.Parse(wrap.GetJsonObject("myselfInfo"));
			myself.memberType = HomeMemberInfo.MemberType.Myself;
			this.memberInfoList.Add(myself);
		}

		if (wrap.ContainsKeyWithData("missionInfo"))
		{
			JSONObjectWrapper mission = wrap.GetJsonWrapper("missionInfo");
			foreach (string key in mission.GetKeys())
			{
				JSONObject job = mission.GetJsonObject(key);
				if (job != null)
				{
					EaMissionInfo missionInfo = new EaMissionInfo();
					missionInfo.Parse(job);
					this.missionInfoList.Add(missionInfo);
				}
			}
			// BootCampMissonMenu shows the list in the order given.
			this.missionInfoList.Sort(new BootCampMissionComparer());
		}

		if (wrap.ContainsKey("partyInfo"))
		{
			this.partyInfo = new BootCampPartyInfo();
			this.partyInfo.Parse(wrap.GetJsonObject("partyInfo"));
		}

		if (wrap.ContainsKey("premiumGachaInfo"))
		{
			this.premiumGachaInfo = new BootCampPremiumGachaInfo();
			this.premiumGachaInfo.Parse(wrap.GetJsonObject("premiumGachaInfo"));
		}

		if (wrap.ContainsKey("avatarGachaInfo"))
		{
			this.avatarGachaInfo = new BootCampPremiumGachaInfo();
			this.avatarGachaInfo.Parse(wrap.GetJsonObject("avatarGachaInfo"));
		}

		if (wrap.ContainsKey("questInfo"))
		{
			this.questInfo = new BootCampQuestInfo();
			this.questInfo.Parse(wrap.GetJsonObject("questInfo"));
		}

		if (wrap.ContainsKey("rankingInfo"))
		{
			this.rankingInfo = new BootCampRankingInfo();
			this.rankingInfo.Parse(wrap.GetJsonObject("rankingInfo"));
		}

		if (wrap.ContainsKey("jobInfo"))
		{
			this.jobInfo = new BootCampJobInfo();
			this.jobInfo.Parse(wrap.GetJsonObject("jobInfo"));
			// The job panel shows the player's job, level and totals.
			this.jobInfo.myselfInfo = myself;
		}

		if (wrap.ContainsKeyWithData("equipmentInfo"))
		{
			JSONObjectWrapper equipment = wrap.GetJsonWrapper("equipmentInfo");
			foreach (string key in equipment.GetKeys())
			{
				JSONObject job = equipment.GetJsonObject(key);
				if (job != null)
				{
					EaEquipmentItemInfo item = new EaEquipmentItemInfo();
					item.Parse(job);
					this.equipmentInfoList.Add(item);
				}
			}
		}
	}

	/// <summary>
	/// The home's view (BOOT_CAMP_HOME_INFO): the present box count, the intro and help patterns,
	/// the time left and the map.
	/// </summary>
	public void ParseHomeInfo(JSONObject jObj)
	{
		JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
		if (wrap.ContainsKey("homeInfo"))
		{
			JSONObjectWrapper homeInfo = wrap.GetJsonWrapper("homeInfo");
			this.presentBoxCount = homeInfo.GetInt("presentBoxCount", 0);
			this.advPattern = homeInfo.GetInt("advPattern", -1);
			this.systemHelpPattern = homeInfo.GetInt("systemHelpPattern", 0);
			this.remainingSeconds = homeInfo.GetLong("remainingSeconds", 0);
			this.mapModelId = homeInfo.GetInt("mapModelId", 0);
		}
	}

	/// <summary>
	/// The party members (BOOT_CAMP_HOME_MEMBERS), after the player.
	/// </summary>
	public void ParseMemberInfo(JSONObject jObj)
	{
		JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
		if (wrap.ContainsKeyWithData("members"))
		{
			JSONObjectWrapper members = wrap.GetJsonWrapper("members");
			foreach (string key in members.GetKeys())
			{
				if (this.memberInfoList.Count >= MEMBER_MAX)
				{
					break;
				}
				JSONObject job = members.GetJsonObject(key);
				if (job != null)
				{
					HomeMemberInfo member = new HomeMemberInfo();
					member.Parse(job);
					member.memberType = HomeMemberInfo.MemberType.Member;
					this.memberInfoList.Add(member);
				}
			}
		}
	}

	/// <summary>
	/// ランキング：順位が上がったか
	/// True when the player holds a place now and either had none before (0) or had a lower one
	/// (a larger number).
	/// </summary>
	public bool IsUpRankingNumber()
	{
		if (questInfo == null || questInfo.nowRankNumber <= 0)
		{
			return false;
		}
		return (questInfo.oldRankNumber <= 0 || questInfo.nowRankNumber < questInfo.oldRankNumber);
	}

	/// <summary>
	/// ミッション：未受け取り報酬チェック
	/// </summary>
	public bool HasNotAcquiredBonusInMission()
	{
		foreach (EaMissionInfo mission in missionInfoList)
		{
			if (mission.IsClearedNew())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// アシスト情報あるか
	/// </summary>
	public bool HasAssistedInfo()
	{
		return (partyInfo != null && partyInfo.assistedInfo != null);
	}

	/// <summary>
	/// パーティコメントあるか
	/// </summary>
	public bool HasCommentInfo()
	{
		return (partyInfo != null && partyInfo.commentInfo != null);
	}
}

/// <summary>
/// レスポンスBootCamp(ジョブ情報)
/// The player's job: the level of the next job bonus, the progress to it (0 to 100) and the
/// bonus items.
/// </summary>
public class BootCampJobInfo
{
	public int nextJobItemLevel;
	public int nextJobPercent;
	public List<EaMissionInfo.BonusItemInfo> bonusItemList = new List<EaMissionInfo.BonusItemInfo>();
	/// <summary>The player's record (BootCampHomeInfo's myselfInfo); null when the reply had none.</summary>
	public HomeMemberInfo myselfInfo;

	public BootCampJobInfo()
	{
	}

	public void Parse(JSONObject jObj)
	{
		JSONObjectWrapper wrap = new JSONObjectWrapper(jObj);
		this.nextJobItemLevel = wrap.GetInt("nextJobItemLevel", 0);
		this.nextJobPercent = wrap.GetInt("nextJobPercent", 0);

		this.bonusItemList.Clear();
		if (wrap.ContainsKeyWithData("bonusItems"))
		{
			JSONObjectWrapper items = wrap.GetJsonWrapper("bonusItems");
			foreach (string key in items.GetKeys())
			{
				JSONObject job = items.GetJsonObject(key);
				if (job != null)
				{
					EaMissionInfo.BonusItemInfo item = new EaMissionInfo.BonusItemInfo();
					item.Parse(job);
					this.bonusItemList.Add(item);
				}
			}
		}
	}
}

/*
 * Reports raid-boss kill counts and quest-area clears to the platform leaderboards and
 * achievements through AppGameCenter. Initialize must run first. It instantiates the GameCenter
 * prefab, and that prefab's Start initializes AppGameCenter. Every public sender returns early
 * while gameObj is still null. Raid-boss achievements are tiered by one shared threshold table,
 * and area achievements use a two-digit area suffix.
 */
using UnityEngine;
using System.Collections;
using Gui;

public class EaGameCenter : MonoBehaviour {
#region KEY
	private const string leaderNormalId 				= "jp.co.torteza.ea001.ranking_normal";
	private const string leaderRareId 				= "jp.co.torteza.ea001.ranking_rare";
	private const string achievmentAreaPrefix 		= "area_clear_";
	private const string achievmentNormalRaidPrefix 	= "normal_raid_boss_";
	private const string achievmentRareRaidPrefix 	= "rare_raid_boss_";
#endregion


	/// <summary>
	/// Set once by Initialize and used as the ready flag by every sender; nothing in this class
	/// clears it.
	/// </summary>
	private static Object gameObj = null;


	/// <summary>
	/// Thresholds are ascending, and SendAchievementRaidBoss depends on that order to stop at the
	/// first threshold above the count.
	/// </summary>
	private static int[] achievmentRaidBossCounts = {1, 10, 20, 40, 60, 100, 250, 500, 750, 1000};
	private static ArrayList workAchievmentIdList = new ArrayList();
	

	public static void Initialize() {
		if (gameObj == null) {
			Object original = Resources.Load("prefabs/GameCenter");
			gameObj = Instantiate(original) as GameObject;
			gameObj.name = "GameCenter";
		}
	}

	private void Start () {
		AppGameCenter.Initialize();
	}


	// ランキング
	public static void SendLeaderboardScoreRaidBoss(int normalCnt, int rareCnt) {
		if (gameObj == null) return;
		AppGameCenter.SendLeaderboardScore(leaderNormalId, normalCnt);
		AppGameCenter.SendLeaderboardScore(leaderRareId, rareCnt);
	}


	//====================================================
	public static void SendAchievementForNormalRaidBoss(int normalCnt) {
		if (gameObj == null) return;
		SendAchievementRaidBoss(achievmentNormalRaidPrefix, normalCnt);
	}
	public static void SendAchievementForRareRaidBoss(int rareCnt) {
		if (gameObj == null) return;
		SendAchievementRaidBoss(achievmentRareRaidPrefix, rareCnt);
	}
	private static void SendAchievementRaidBoss(string achievmentPrefix, int count) {
		if (gameObj == null) return;
		int i = 0;
		workAchievmentIdList.Clear();
		// Example: a count of 25 with the normal prefix walks thresholds 1, 10 and 20, breaks at
		// 40, and queues normal_raid_boss_1, normal_raid_boss_10 and normal_raid_boss_20 unless
		// they are already completed. A count of 0 breaks at once and sends nothing.
		for ( ; i<achievmentRaidBossCounts.Length; i++) {
			string id = achievmentPrefix + achievmentRaidBossCounts[i];
			if (count < achievmentRaidBossCounts[i]) {
				break;
			}
			if (!AppGameCenter.HasCompletedAchievement(id)) {
				// まだ実績報告していない倒したボスの数なら、実績報告
				workAchievmentIdList.Add(id);
			}
		}
		foreach (string id in workAchievmentIdList) {
			AppGameCenter.SendAchievement(id, 100);
		}
		workAchievmentIdList.Clear();
	}


	public static void SendAchievementForQuest(int questAreaId) {
		if (gameObj == null) return;
		if (questAreaId <= 0) return;
		
		string achievmentId = achievmentAreaPrefix + questAreaId.ToString("D2"); //2桁表示。クエストIDが01, 02, .. 10, 11といった数字が振ってあるので
		if (!AppGameCenter.HasCompletedAchievement(achievmentId)) {
			AppGameCenter.SendAchievement(achievmentId, 100);
		}
	}
}

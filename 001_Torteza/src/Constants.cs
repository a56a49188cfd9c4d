/// <summary>
/// Values the server and the client share.
/// </summary>
public static class Constants
{
	/// <summary>
	/// Finish events of a quest step (finishEvents) that only the tower event sends. They follow
	/// the ids of QuestResult.Result.FINISH_EVENT_ID_* (1 to 6).
	/// </summary>
	public enum QUEST_AREA_EVENT
	{
		TOWER_FLOOR_CLEAR = 7,	// 塔: フロアクリア
		TOWER_FINISH = 8,		// 塔: 踏破
	}

	/// <summary>
	/// Raid boss kinds (bossType of a raid boss step), as QuestResult.RaidBoss.BOSS_TYPE_*.
	/// </summary>
	public enum BossDataType
	{
		TOWER = 4,				// 塔のボス
	}
}

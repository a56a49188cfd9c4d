/*
 * Static entry points for achievements and leaderboards whose method bodies are all empty, so
 * every call returns at once with no effect. The two queries, IsUserAuthenticated and
 * HasCompletedAchievement, always answer false. The nested AchievementInfo only pairs an id with a
 * completion percentage.
 */
using UnityEngine;

public class AppGameCenter
{
	private class AchievementInfo
	{
		public string id = string.Empty;
		public double percent;
		
		public AchievementInfo( string _id, double _percent )
		{
			id = _id;
			percent = _percent;
		}
	}
	//////////////////////////////////////////////////////////////////////
	
	public static bool initialized = false;
	
	public static void Initialize()
	{
	}
	
	
	public static void Resume()
	{
	}
	
	/// <summary>
	/// Fixed false, so any caller that gates on sign-in takes its signed-out path.
	/// </summary>
	public static bool IsUserAuthenticated()
	{
		return false;
	}

	/// <summary>
	/// アチーブメント画面を表示する。
	/// </summary>
	public static void ShowAchievementUI()
	{
	}
	
	public static void ShowLeaderboardUI()
	{
	}

	/// <summary>
	/// ランキング送信
	/// </summary>
	public static void SendLeaderboardScore(string leaderboardId, long score)
	{
	}

	/// <summary>
	/// 実績（アチーブメント）を記録する。
	/// </summary>
	public static void SendAchievement(string achievementId, double percent = 100.0 )
	{
	}
	
	public static void ResetAchievement()
	{
	}
	
	/// <summary>
	/// Returns false for every id, null included, since the argument is never read.
	/// </summary>
	public static bool HasCompletedAchievement(string achievementId)
	{
		return false;
	}
	
	private static void AddCompletedAchievement(string achievementId)
	{
	}
	
	/// <summary>
	/// アチーブメントを更新する。
	/// </summary>
	private static void RequestAchievements( System.Action<UnityEngine.SocialPlatforms.IAchievement[]> callback = null )
	{
	}
	
	/// <summary>
	/// アチーブメントの説明文を更新する。
	/// </summary>
	private static void RequestAchievementDescriptions()
	{
	}


}

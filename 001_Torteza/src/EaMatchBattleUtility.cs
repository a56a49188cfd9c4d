/*
 * Static helpers that turn fixed-width time strings into TimeSpan values, format a TimeSpan as
 * minutes and seconds, and build a monster key string.
 */
using UnityEngine;
using System;

public class EaMatchBattleUtility
{

	/// <summary>
	/// 文字列からTimeSpanを取得する.文字列はHH:mm:ss　または　HHmmss
	/// </summary>
	/// <returns>The time span.</returns>
	/// <param name="timeStr">Time string.</param>
	public static TimeSpan ConvertTimeSpanHHMMSS(string timeStr)
	{
		if(string.IsNullOrEmpty(timeStr))
		{
			return TimeSpan.Zero;
		}
		// Colons are removed and the first six characters are read as two-digit fields, so
		// "12:34:56" gives 12h 34m 56s. Input shorter than six characters gives zero.
		timeStr = timeStr.Replace(":", string.Empty);
		if(timeStr.Length < 6)
		{
			return TimeSpan.Zero;
		}
		int hour = int.Parse(timeStr.Substring(0,  2));
		int min = int.Parse(timeStr.Substring(2, 2));
		int sec = int.Parse(timeStr.Substring(4, 2));
		var ts = new TimeSpan(hour, min, sec);
		return ts;
	}

	public static TimeSpan ConvertTimeSpanMMSS(string timeStr)
	{
		if(string.IsNullOrEmpty(timeStr))
		{
			return TimeSpan.Zero;
		}
		timeStr = timeStr.Replace(":", string.Empty);
		if(timeStr.Length < 4)
		{
			return TimeSpan.Zero;
		}

		int min = int.Parse(timeStr.Substring(0, 2));
		int sec = int.Parse(timeStr.Substring(2, 2));
		var ts = new TimeSpan(0, min, sec);
		return ts;

	}

	public static string GetStringMMSS(TimeSpan time)
	{
		int min = 0;
		int sec = 0;
		if(time.TotalSeconds < 0)
		{
			min = 0;
			sec = 0;
		}
		else
		{
			// Minutes are not capped at 59. 125.7 s gives min 2 and sec 5, so "02:05"; 3725 s
			// gives "62:05". Negative spans give "00:00".
			min = (int)Math.Floor(time.TotalMinutes);
			sec = (int)Math.Floor(time.TotalSeconds) - min * 60;
		}

		string str = string.Format("{0:D2}:{1:D2}", min, sec);
		return str;
	}

	public static string GetMonsterKey(int bossType, int bossId)
	{
		return "monster_" + bossType + "_" + bossId;
	}
}

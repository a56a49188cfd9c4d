/*
 * Fills the daily match panel of the home menu from the home info's dailyMatchInfo and keeps a
 * countdown to the next battle running. SetInfo writes each label and sprite once and, when no
 * battle is in session, stores an absolute target time. Update then calls UpdateTime every frame
 * while isUpdateTime is set, and SetRemainingTime renders the remaining seconds as HH:MM:SS. The
 * countdown stops itself once the target time passes.
 */
using UnityEngine;

public class NativeHomeDailyMatchMenu : BaseHomeFlickMenuPanel
{

	public UISprite topMyPartyRankSprite;
	public UILabel topMyPartyNameLabel;
	public UILabel topMyPartyRateLabel;

	public UISprite nextBattleRoundSprite;
	public UILabel nextBattleTimeLabel;
	public UISprite nextBattleMyPartyRankSprite;
	public UILabel nextBattleMyPartyNameLabel;
	public UISprite nextBattleOtherPartyRankSprite;
	public UILabel nextBattleOtherPartyNameLabel;
	public UILabel nextBattleRateLabel;
	public UILabel nextBattleToTimeLabel;

	public UILabel myselfResultLabel;
	public UILabel myselfScoreLabel;
	public UILabel myselfToBonusLabel;
	public EaItemIcon myselfBonusIcon;

	private NativeHomeDailyMatchInfo info;
	/// <summary>
	/// Countdown target in local time. Until SetInfo sets it, Update measures a span of far more
	/// than 100 hours, so the label shows 99:59:59.
	/// </summary>
	private System.DateTime nextBattleDateTime = System.DateTime.MaxValue;
	private bool isUpdateTime = true;

	public void SetInfo(NativeHomeMainInfo homeInfo) {
		info = homeInfo.dailyMatchInfo;

		// A null dailyMatchInfo leaves every widget and the countdown state as they were.
		if (info != null) {

			// マイチーム
			topMyPartyRankSprite.spriteName = "team_self_" + info.myPartyRank;
			topMyPartyNameLabel.text = info.myPartyName;
			topMyPartyRateLabel.text = string.Format(
				Torteza.Localize.GetWord("native_home_daily_match_my_party_rate"),
				info.myPartyRate
			);

			// 次回バトル情報
			nextBattleRoundSprite.spriteName = "result_round" + info.nextBattleRound;
			nextBattleTimeLabel.text = info.nextBattleStartTime + "～" + info.nextBattleEndTime;

			nextBattleMyPartyRankSprite.spriteName = "team_self_" + info.myPartyRank;
			nextBattleMyPartyNameLabel.text = info.myPartyName;
			// With no opponent name, the rival side shows the first rival sprite, a dash
			// placeholder and no rate.
			if (string.IsNullOrEmpty(info.otherPartyName)) {
				nextBattleOtherPartyRankSprite.spriteName = "team_rival_1";
				nextBattleOtherPartyNameLabel.text = "-------";
				nextBattleRateLabel.text = string.Empty;
			}
			else {
				nextBattleOtherPartyRankSprite.spriteName = "team_rival_" + info.otherPartyRank;
				nextBattleOtherPartyNameLabel.text = info.otherPartyName;
				nextBattleRateLabel.text = string.Format(
					Torteza.Localize.GetWord("native_home_daily_match_battle_rate"),
					info.nextBattleWinRate,
					info.nextBattleLoseRate
				);
			}

			if (info.isInSession) {
				nextBattleToTimeLabel.text = Torteza.Localize.GetWord("native_home_daily_match_in_session");
				isUpdateTime = false;
			} else {
				// The remaining seconds become an absolute time once, so later frames subtract
				// from Now instead of summing deltas. UpdateTime runs at once so the label is
				// correct before the next frame.
				nextBattleDateTime = System.DateTime.Now.AddSeconds(info.toRemainingSeconds);
				isUpdateTime = true;
				UpdateTime();
			}

			// 自分の戦果
			myselfResultLabel.text = string.Format(
				Torteza.Localize.GetWord("native_home_daily_match_myself_result"),
				info.myselfWinCount,
				info.myselfLoseCount
			);
			myselfScoreLabel.text = info.myselfTotalPoint.ToString();
			myselfToBonusLabel.text = string.Format(
				Torteza.Localize.GetWord("native_home_daily_match_myself_to_bonus"),
				info.myselfToBonus
			);
			myselfBonusIcon.Load(
				info.myselfBonusIconPattern,
				info.myselfBonusIconFileName,
				1
			);
		}
	}

	void Update() {
		if (isUpdateTime) {
			UpdateTime();
		}
	}

	private void UpdateTime() {
		System.DateTime now = System.DateTime.Now;
		// Once the target is reached, the label is pinned to 00:00:00 and the per-frame updates
		// stop.
		if (nextBattleDateTime > now) {
			System.TimeSpan timeSpan = nextBattleDateTime.Subtract(now);
			SetRemainingTime(timeSpan.TotalSeconds);
		} else {
			SetRemainingTime(0d);
			isUpdateTime = false;
		}
	}

	private void SetRemainingTime(double seconds) {
		System.TimeSpan span = System.TimeSpan.FromSeconds(seconds);
		int hours, mins, secs;
		// Negative spans show zeros, and spans of 100 hours or more clamp to 99:59:59 so the
		// two-digit hour never overflows. Example: 3725 seconds gives hours 1, minutes 62 - 60 = 2
		// and seconds 3725 - 3600 - 120 = 5, shown as 01:02:05.
		if (span.TotalSeconds < 0d) {
			hours = 0;
			mins = 0;
			secs = 0;
		} else if (span.TotalHours >= 100d) {
			hours = 99;
			mins = 59;
			secs = 59;
		} else {
			hours = (int)System.Math.Floor(span.TotalHours);
			mins = (int)(System.Math.Floor(span.TotalMinutes) - hours * 60);
			secs = (int)(System.Math.Floor(span.TotalSeconds) - hours * 60 * 60 - mins * 60);
		}
		nextBattleToTimeLabel.text = Torteza.Localize.GetWord("native_home_daily_match_to_battle_time") + string.Format("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs);
	}
}

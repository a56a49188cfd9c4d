/*
 * Bundles one match's battle and talk histories with optional team snapshots. Parse fills both
 * histories from the same dictionary, battle first and then talk. Team data is read only when the
 * caller also invokes ParseMyTeamData or ParseOtherTeamData.
 */
using System.Collections;

public class EaMatchHistoryDataPack {
	public EaMatchTeamData	myTeamData;
	public EaMatchTeamData	otherTeamData;
	/// <summary>
	/// Created once and kept; each Parse clears and refills these objects instead of replacing
	/// them.
	/// </summary>
	public EaMatchBattleHistoryData battleData = new EaMatchBattleHistoryData();
	public EaMatchTalkHistoryData talkData = new EaMatchTalkHistoryData();

	/*
	 * コンストラクタ
	 */
	public EaMatchHistoryDataPack() {

	}

	/*
	 * 解析
	 */
	public void Parse(IDictionary data) {
		ParseBattleData(data);
		ParseTalkData(data);
	}

	/*
	 * バトルデータの解析
	 */
	public void ParseBattleData(IDictionary data) {
		battleData.Parse(data);
	}

	/*
	 * トークデータの解析
	 */
	public void ParseTalkData(IDictionary data) {
		talkData.Parse(data);
	}

	/*
	 * 自分のチームデータ情報解析
	 */
	public void ParseMyTeamData(IDictionary data) {
		// Reset to null so that a dictionary without myTeam leaves no team data from an earlier
		// call.
		myTeamData = null;	// 初期化

		if (data.Contains("myTeam")) {
			myTeamData = new EaMatchTeamData();

			IDictionary myTeamDict = data["myTeam"] as IDictionary;

			// 選手状態
			if (myTeamDict.Contains("memberStatus")) {
				// 対戦チーム状態
				var memberStatusList = myTeamDict["memberStatus"] as IDictionary;
				// A team object still exists when memberStatus is missing or not a dictionary,
				// just without member status.
				if (memberStatusList != null) {
					this.myTeamData.InitializeMemberStatus(memberStatusList);
				}
			}
		}
	}

	/*
	 * 相手のチーム情報解析
	 */
	public void ParseOtherTeamData(IDictionary data) {
		otherTeamData = null;	// 初期化

		// Follows the same steps as ParseMyTeamData, but for the otherTeam key.
		if (data.Contains("otherTeam")) {
			otherTeamData = new EaMatchTeamData();

			IDictionary otherTeamDict = data["otherTeam"] as IDictionary;

			// 選手状態
			if (otherTeamDict.Contains("memberStatus")) {
				// 対戦チーム状態
				var memberStatusList = otherTeamDict["memberStatus"] as IDictionary;
				if (memberStatusList != null) {
					this.otherTeamData.InitializeMemberStatus(memberStatusList);
				}
			}
		}
	}

	/**
	 * アクセサ
	 */
	public EaMatchBattleHistoryData GetBattleData() {
		return battleData;
	}
	public EaMatchTalkHistoryData GetTalkData() {
		return talkData;
	}
}

/*
 * Turns a match's talk history dictionary into a list of speaker and message pairs. Parse clears
 * the list and reads entries keyed history0 upward, the same key scheme as the battle history, and
 * GetData returns the live list.
 */
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class EaMatchTalkHistoryData {

	private List<TalkData> historyList = new List<TalkData>();

	// コンストラクタ
	public EaMatchTalkHistoryData() {
		
	}

	// 表示用データ取得
	public List<TalkData> GetData() {
		return historyList;
	}

	// json->データ解析
	public void Parse(IDictionary data) {
		historyList.Clear();
		// With no talkHistorys dictionary the list is left empty.
		var talkHistoryListData = data["talkHistorys"] as IDictionary;
		if (talkHistoryListData == null) {
			return;
		}

		var count = talkHistoryListData.Count;
		for (int i = 0; i < count; ++i) {
			var key = string.Concat("history", i);

			var historyData = talkHistoryListData[key] as IDictionary;
			// Every dictionary entry is kept, even one that has neither field.
			if (historyData != null) {
				TalkData talkData = new TalkData();
				talkData.SetData(historyData);
				historyList.Add(talkData);
			}
		}
	}

	public class TalkData {
		public string playerName;	// String 発言プレイヤー名
		public string talk;			// String 発言内容

		public TalkData() {
		}
		// 設定
		public void SetData(IDictionary data) {
			// Absent fields become empty strings rather than null.
			playerName = JsonAccessor.TryGetValueJ(data, "playerName", string.Empty);	// 発言プレイヤー名
			talk = JsonAccessor.TryGetValueJ(data, "talk", string.Empty);	// 発言内容
		}
	}
}

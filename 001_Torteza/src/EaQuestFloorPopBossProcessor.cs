/*
 * Shows the boss page for a fixed time as a lazily created singleton; Initialize must run first,
 * since Update uses the LayoutManager and start time it stores.
 */
using UnityEngine;
using Gui;
using Torteza.ea;

/// <summary>
/// 塔イベント: フロアボス出現の演出。呼び出し側が開いた「BOSS出現」ページに塔の状態を渡し、
/// 読み込み後しばらく表示してから閉じる。Update が true を返したら終了。
/// </summary>
public class EaQuestFloorPopBossProcessor
{
	private const float SHOW_TIME = 2.0f;	// 読み込み後の表示時間

	private static EaQuestFloorPopBossProcessor instance = null;

	private LayoutManager lm;
	private string towerStatus;
	private bool isSentStatus;
	private float startTime;

	public static EaQuestFloorPopBossProcessor GetInstance()
	{
		if (instance == null)
		{
			instance = new EaQuestFloorPopBossProcessor();
		}
		return instance;
	}

	public void Initialize(SceneEventQuest scene, string status)
	{
		lm = LayoutManager.GetInstance();
		towerStatus = status;
		isSentStatus = false;
		startTime = Time.time;
	}

	/// <summary>
	/// 表示の処理。終わったら true。
	/// </summary>
	public bool Update()
	{
		// 読み込み中の時間は数えない
		if (!lm.IsLoadFinishedAll())
		{
			// Each loading frame moves the start forward, so the two seconds begin when loading
			// ends: loaded at 3.4 s, closed on the first frame from 5.4 s.
			startTime = Time.time;
			return false;
		}
		if (!isSentStatus)
		{
			// An empty status sends no script, but the sound still plays and the timer still runs.
			if (!string.IsNullOrEmpty(towerStatus))
			{
				lm.CallWebPartsJavaScript(LayoutManager.PART_MAIN, towerStatus);
			}
			CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.Encount24_2);
			isSentStatus = true;
		}
		if (Time.time - startTime < SHOW_TIME)
		{
			return false;
		}
		lm.CloseLayout(null, "[EaQuestFloorPopBossProcessor]", false);
		return true;
	}
}

/*
 * Plays a team-specific hearts-gained animation and hides that team's boss info on the main UI
 * when it starts. When Update sees the animation has stopped, it deactivates this object and
 * passes team, hearts and callback to the main UI's count-up. The callback is handed over once and
 * then cleared.
 */
using System;
using UnityEngine;

/**
 * @brief H獲得時の演出管理クラス
 */
public class EaMatchHeartsGetAnimation : MonoBehaviour
{
	/**
	 * @brief チームナンバー
	 */
	int teamNumber = 0;
	/**
	 * @brief アニメーション再生中かどうか
	 */
	bool isPlaying = false;
	string animeName;
	private Action callbackComplete;
	private int hearts;

	public void Play(int _teamNumber, int _hearts, Action callback=null)
	{
		gameObject.SetActive (true);
		teamNumber = _teamNumber;
		hearts = _hearts;
		callbackComplete = callback;
		int animeTeamNumber = teamNumber;
		// D2 pads the team number to two digits: team 3 gives "match_gui_get_hearts_03".
		animeName = string.Format ("match_gui_get_hearts_{0:D2}", animeTeamNumber);
		animation.Play (animeName);
		isPlaying = true;
		// bossのHPを0にするためにここで処理してしまう
		EaMatchBattleMainUI mainUi = EaMatchBattleMainUI.GetInstance ();
		if (mainUi != null) {
			mainUi.SetVisibleBossInfo (teamNumber, false);
		}
	}

	private void Update ()
	{
		// Animation再生終了監視
		if(isPlaying && !animation.IsPlaying(animeName)){
			isPlaying = false;
			// Deactivating stops further Update calls; Play reactivates the object.
			gameObject.SetActive(false);
			// 中間処理させておく
			EaMatchBattleMainUI mainUi = EaMatchBattleMainUI.GetInstance();
			if(mainUi!=null){
				mainUi.PlayCountUpHearts(teamNumber,hearts,callbackComplete);
				// The callback is cleared only when the main UI exists; otherwise it remains until
				// the next Play replaces it.
				callbackComplete=null;
			}
		}
	}
}

/*
 * Fades a boss in over half a second. Start reads bossData and isHistory and hides the quest mark.
 * For history playback it clears any boss the team already has before registering the new one, and
 * ends at once if the data is missing. The fade runs through the controller's ValueToTween,
 * raising alpha from 0 to 1. Its completion restores the normal shader and sets a flag; the next
 * Update then shows the boss info on the history path and ends.
 */
using UnityEngine;
using System.Collections;


/// <summary>
/// ボスの出現の処理
/// </summary>
public class MatchBossActionPop : MatchActionBase
{
	#region Variables

	private Vector3 endPos;


	// 出現するボスの種類
	private EaMatchBattleData.BossData bossData;


	// 履歴からの再生かどうか
	bool isHistory = true;


	/// <summary>
	/// Set only by CompleteTween; Update ends the action once it is true.
	/// </summary>
	private bool isEndValue;


	#endregion


	#region Starts

	public override void Start()
	{
		// 必要なパラメータを取得する
		bossData = GetParamObject("bossData") as EaMatchBattleData.BossData;
		isHistory = GetParamBool("isHistory");

		// 変数初期化
		isEndValue = false;


		// 非表示にする
		teamManager.SetVisibleBossQuestMark(false);

		// 履歴からの再生時はデータを参照する
		if(isHistory == true)
		{
			if(bossData == null)
			{
				// This path ends without showing the monster or starting a fade.
				AppDebug.Log.Warning("[MatchBossActionPop] Boss Data Null!!");
				EndAction();
			}
			else
			{
				// 現在、ボスデータが登録されている場合は登録解除、ゲージを初期化する
				EaMatchTeamData teamData = EaMatchBattleData.GetInstance().GetTeamDataAtIndex(teamNumber);
				if(teamData.GetBossData() != null) {
					teamData.ClearBossData();
				}


				StartPop();
			}

		}
		else
		{
			StartPop();
		}
	}
	#endregion


	#region Updates

	public override void Update()
	{
		if(this.isEndValue == true)
		{
			// 最新状態の場合様々な情報を更新する
			if(this.isHistory == true)
			{

				EaMatchBattleMainUI mainUi = EaMatchBattleMainUI.GetInstance();
				mainUi.SetVisibleBossInfo(teamNumber, true);
				mainUi.SetupCurrentBossData(teamNumber);
			}
			EndAction();
		}
	}

	#endregion


	#region TweenAnimation

	public override void CompleteTween()
	{
		// ボスのシェーダを戻して、α適用シェーダにしない
		monsterObj.ChangeShaderNormal();


		isEndValue = true;
	}




	public override void UpdateValueTween(float value)
	{
		monsterObj.SetMaterialAlpha(value);


		base.UpdateValueTween(value);
	}




	/// <summary>
	/// 相手の出現開始
	/// </summary>
	private void StartPop()
	{
		// 最新時の場合はボスのデータを登録してから始める
		if(isHistory == true)
		{
			// ボスの情報を登録する
			EaMatchBattleData battleData = EaMatchBattleData.GetInstance();
			battleData.SetBossDataByTeamIndex(teamNumber, bossData);
		}


		monsterObj.obj.SetActive(true);
		monsterObj.SetVisible(true);


		// ボスの出現演出開始
		monsterObj.ChangeShaderAlpha();
		// Alpha starts at 0 so the boss stays invisible until the first tween update.
		monsterObj.SetMaterialAlpha(0.0f);

		monsterObj.PlayIdling();



		// フェード効果のように、再生を開始する
		Hashtable table = iTween.Hash(
										new object[] {
															"from", 0.0f, "to", 1.0f, "time", 0.5f,
														}
									);

		ValueToTween(this, table);
		this.isEndValue = false;
	}

	#endregion
}

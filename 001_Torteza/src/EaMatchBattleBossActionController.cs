/*
 * Boss-side controller in which each Play method builds a preset list, queues it on the base stack
 * and returns it so the caller can attach an end callback. A list may start with a wait and then
 * holds one boss action. The reset methods move the monster's parent object back to the stored
 * defaults. In auto mode every finished queue leads to another attack after a fixed span.
 */
using UnityEngine;
using System.Collections;
using Torteza.ea;


/// <summary>
/// マッチキャラ、ボスのアクション関数郡
/// キャラ、モンスターのポインタを取得して、様々なアクションを再生する関数郡
/// 
/// キャラに使用されるもの : EaMatchBattleCharActionController
/// ボスに使用されるもの :   EaMatchBattleBossActionController
/// </summary>
public class EaMatchBattleBossActionController : EaMatchBattleBaseActionController
{
	#region Constants

	// 自動アクションの場合の時間間隔
	private const double AUTO_ACTION_SPAN_TIME = 3.0;

	#endregion


	#region Sets

	/// <summary>
	/// デフォルトのモーションにセットアップ
	/// </summary>
	public void SetDefaultMotion()
	{
		// The normal shader is restored before idling, undoing the alpha shader that the pop and
		// defeat fades switch to.
		if(monsterObj != null) {
			this.monsterObj.ChangeShaderNormal();
			monsterObj.PlayIdling(0.0f);
		}
	}


	public void SetDefaultShader()
	{
		if(monsterObj != null) {
			this.monsterObj.ChangeShaderNormal();
		}
	}



	/// <summary>
	/// 行動時に戻る場所を設定する
	/// </summary>
	public override void ResetPosition()
	{
		if(this.monsterObj != null) {
			// This writes localPosition on the monster's parent object, so the default is relative
			// to that object's own parent.
			this.monsterObj.transform.parent.gameObject.transform.localPosition = this.defaultPosition;
		}
	}


	/// <summary>
	/// 戻る回転を設定する
	/// </summary>
	public override void ResetRotation()
	{
		if(this.monsterObj != null) {
			// defaultRotation holds Euler angles in degrees.
			this.monsterObj.transform.parent.gameObject.transform.localRotation = Quaternion.Euler(defaultRotation);
		}
	}

	#endregion





	#region Gets

	#region Plays

	/// <summary>
	/// ボス攻撃アクション
	/// </summary>
	/// <param name="delay"></param>
	/// <param name="paramTable"></param>
	public ArrayList PlayAttack(float delay=0.0f, Hashtable paramTable=null)
	{
		// プリセットアクション開始時のクラス作成
		ArrayList presetList = new ArrayList();



		// 前後アクションがある場合はディレイ、終了までの時間指定等、
		// 時間調整を行う
		if(delay > 0.0f) {
			// A delay of zero or less adds no wait action.
			this.AddWaitAction(presetList, delay);
		}


		presetList.Add(CreateActionProcess(typeof(MatchBossActionAttack)));
		actionPresetStack.Add(presetList);

		return presetList;
	}



	/// <summary>
	/// 指定した座標から、ボスの出現アクション
	/// </summary>
	/// <param name="action"></param>
	/// <param name="delay"></param>
	public ArrayList PlayPop(EaMatchBattleHistoryData.EnemyPopAction action, float delay=0.0f)
	{
		// History replays always pass isHistory as true.
		return PlayPop(action.bossData, delay, true);
	}



	/// <summary>
	/// 指定した座標から、ボスの出現アクション
	/// </summary>
	/// <param name="bossData"></param>
	/// <param name="delay"></param>
	/// <param name="isHistory"></param>
	public ArrayList PlayPop(EaMatchBattleData.BossData bossData, float delay=0.0f, bool isHistory=true)
	{
		// プリセットアクション開始時のクラス作成
		ArrayList presetList = new ArrayList();


		// 前後アクションがある場合はディレイ、終了までの時間指定等、
		// 時間調整を行う
		if(delay > 0.0f) {
			this.AddWaitAction(presetList, delay);
		}

		// The boss data and history flag travel in the param table that MatchBossActionPop.Start
		// reads.
		presetList.Add(CreateActionProcess(typeof(MatchBossActionPop), new Hashtable() {{ "bossData", bossData }, { "isHistory", isHistory }}, true));
		actionPresetStack.Add(presetList);

		return presetList;
	}



	/// <summary>
	/// ボスがダメージを受ける
	/// </summary>
	/// <param name="damage"></param>
	/// <param name="delay"></param>
	/// <param name="paramTable"></param>
	public ArrayList PlayDamageMyself(long damage, float delay=0.0f, Hashtable paramTable=null)
	{
		// プリセットアクション開始時のクラス作成
		ArrayList presetList = new ArrayList();


		// パラメータが未指定の場合は計算する
		if(paramTable == null) {
			// A supplied table is used as given and the damage argument is ignored, which is why
			// the overload below passes 0.
			paramTable = new Hashtable() {{ "damage", damage }};
		}


		// 前後アクションがある場合はディレイ、終了までの時間指定等、
		// 時間調整を行う
		if(delay > 0.0f) {
			this.AddWaitAction(presetList, delay);
		}


		presetList.Add(CreateActionProcess(typeof(MatchBossActionDamageMyself), paramTable, true));
		actionPresetStack.Add(presetList);



		return presetList;
	}



	/// <summary>
	/// 攻撃履歴からプレイする
	/// </summary>
	/// <param name="action"></param>
	/// <param name="delay"></param>
	public ArrayList PlayDamageMyself(EaMatchBattleHistoryData.BaseAttackAction action, float delay=0.0f)
	{
		// These keys are the ones MatchBossActionDamageMyself reads; bossHearts is only read after
		// a defeat.
		Hashtable table = new Hashtable() {
			{ "damage", action.damage },
			{ "combo", action.combo },
			{ "atkUp", action.atkUp},
			{ "bossAfterHp", action.bossAfterHp },
			{ "bossHearts", action.bossHearts },
		};
		return this.PlayDamageMyself(0, delay, table);
	}

	#endregion


	protected override double OnAutoAction()
	{
		PlayAttack();

		return AUTO_ACTION_SPAN_TIME;
	}
	#endregion
}

/*
 * Builds timed action sequences for one player character in the match battle and controls whether
 * that character and its quest mark are shown. Each Play method fills an ArrayList with steps from
 * CreateActionProcess, adds that list to the inherited actionPresetStack, and returns the same
 * list to the caller. Attack and skill steps receive their values through a Hashtable keyed by
 * strings such as "damage", "combo" and "isBest". The history overloads copy those values out of a
 * recorded action. Visibility follows the member's PlayerStatus, and OffAll hides everything.
 */
using UnityEngine;
using System.Collections;
using System;

public class EaMatchBattlePlayerActionController : EaMatchBattleBaseActionController
{
	/// <summary>
	/// クエストマーク
	/// </summary>
	public GameObject questMarkObj;

	/// <summary>
	/// クエストマークの設定
	/// </summary>
	public void SetQuestMarkObject(GameObject _obj)
	{
		// The mark can stay null; every use of questMarkObj below checks for null first.
		this.questMarkObj = _obj;
	}

	/// <summary>
	/// 初期位置にリセットする
	/// </summary>
	public override void ResetPosition()
	{
		if (this.charRootGameObj != null) {
			this.charRootGameObj.transform.localPosition = this.defaultPosition;
		}
	}

	/// <summary>
	/// 初期回転にリセットする
	/// </summary>
	public override void ResetRotation()
	{
		if (this.charRootGameObj != null) {
			this.charRootGameObj.transform.localRotation = Quaternion.Euler(this.defaultRotation);
		}
	}

	/// <summary>
	/// シェーダーと着色をリセットする
	/// </summary>
	public void ResetShader()
	{
		if (this.charObj != null) {
			this.charObj.ChangeShaderNormal();
			this.charObj.SetMaterialColor(Color.white);
		}
	}

	/// <summary>
	/// 通常攻撃を再生する
	/// </summary>
	/// <param name="damage">与えるダメージ</param>
	/// <param name="delay">待ち時間</param>
	/// <param name="paramTable">パラメータ</param>
	public ArrayList PlayNormalAttack(long damage, float delay = 0.0f, Hashtable paramTable = null)
	{
		ArrayList actionStack = new ArrayList();

		if (paramTable == null) {
			// A default table is built only when none is passed. If a caller supplies its own
			// table, the damage argument is ignored, which is why the history overload passes 0.
			paramTable = new Hashtable() { {"damage",damage } };
		}

		// 待ち
		if (delay > 0) {
			// A delay of zero or less adds no wait step, so the sequence starts with the approach.
			this.AddWaitAction(actionStack,delay);
		}
		
		// モンスターに近づく
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionMoveToMonster),null,true));
		// 攻撃
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionAttack),paramTable));
		// 元の位置に戻る
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionBackStep),new Hashtable(){{"endPosition",this.charRootGameObj.transform.localPosition}}));

		// The BackStep target is the root's local position at the time this list is built, not
		// when the step runs. Vector3 is a struct, so later moves of the root do not change it.
		this.actionPresetStack.Add(actionStack);

		return actionStack;
	}

	public ArrayList PlayNormalAttack(EaMatchBattleHistoryData.BaseAttackAction action, float delay = 0.0f)
	{
		Hashtable table = new Hashtable() {
			{"damage",action.damage},
			{"combo",action.combo},
			{"atkUp",action.atkUp},
			{"bossAfterHp",action.bossAfterHp},
			{"bossHearts",action.bossHearts},
		};

		// The real damage travels in the table, so the 0 here is never used.
		return this.PlayNormalAttack(0,delay,table);
	}

	/// <summary>
	/// 通常攻撃を再生する（自分自身に）
	/// </summary>
	/// <param name="action"></param>
	/// <param name="delay">待ち時間</param>
	public ArrayList PlayNormalAttackByMyself(EaMatchBattleHistoryData.BaseAttackAction action, float delay = 0.0f)
	{
		// The self-targeted variant has no BackStep step and ends with a fixed 1.0 second wait.
		// Its table also carries "usedTp", which the other attack tables lack.
		ArrayList actionStack = new ArrayList();
		Hashtable table = new Hashtable() {
			{"damage",action.damage},
			{"combo",action.combo},
			{"atkUp",action.atkUp},
			{"bossAfterHp",action.bossAfterHp},
			{"bossHearts",action.bossHearts},
			{"usedTp",action.usedTp},
		};
		
		// 待ち
		if (delay > 0) {
			this.AddWaitAction(actionStack,delay);
		}
		
		// モンスターに近づく
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionMoveToMonster),null,true));
		// 攻撃
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionAttackMyself),table));

		this.AddWaitAction(actionStack,1.0f);

		this.actionPresetStack.Add(actionStack);

		return actionStack;
	}

	/// <summary>
	/// 会心の一撃を再生する
	/// </summary>
	/// <param name="damage">与えるダメージ</param>
	/// <param name="delay">待ち時間</param>
	/// <param name="paramTable">パラメータ</param>
	public ArrayList PlayBestAttack(long damage, float delay = 0.0f, Hashtable paramTable = null)
	{
		ArrayList actionStack = new ArrayList();

		if (paramTable == null) {
			// "isBest" is what separates this attack from a normal one; the steps are the same as
			// in PlayNormalAttack.
			paramTable = new Hashtable() { {"damage",damage }, {"isBest",true} };
		}

		// 待ち
		if (delay > 0) {
			this.AddWaitAction(actionStack,delay);
		}
		
		// モンスターに近づく
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionMoveToMonster),null,true));
		// 攻撃
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionAttack),paramTable));
		// 元の位置に戻る
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionBackStep),new Hashtable(){{"endPosition",this.charRootGameObj.transform.localPosition}}));

		this.actionPresetStack.Add(actionStack);
		
		return actionStack;
	}

	public ArrayList PlayBestAttack(EaMatchBattleHistoryData.BaseAttackAction action, float delay = 0.0f)
	{
		Hashtable table = new Hashtable() {
			{"damage",action.damage},
			{"combo",action.combo},
			{"atkUp",action.atkUp},
			{"bossAfterHp",action.bossAfterHp},
			{"bossHearts",action.bossHearts},
			{"isBest",true},
		};
		
		// As in the normal-attack overload, the damage comes from the table and the 0 is unused.
		return this.PlayBestAttack(0,delay,table);
	}

	/// <summary>
	/// 会心の一撃を再生する（自分自身に）
	/// </summary>
	/// <param name="action"></param>
	/// <param name="delay">待ち時間</param>
	public ArrayList PlayBestAttackByMyself(EaMatchBattleHistoryData.BaseAttackAction action, float delay = 0.0f)
	{
		ArrayList actionStack = new ArrayList();
		Hashtable table = new Hashtable() {
			{"damage",action.damage},
			{"combo",action.combo},
			{"atkUp",action.atkUp},
			{"bossAfterHp",action.bossAfterHp},
			{"bossHearts",action.bossHearts},
			{"usedTp",action.usedTp},
			{"isBest",true},
		};

		// 待ち
		if (delay > 0) {
			// The order is: optional delay, effect pose, a 0.5 second wait, approach, self attack,
			// then a 1.0 second wait. So a self-targeted critical hit takes at least 1.5 seconds
			// longer than its delay.
			this.AddWaitAction(actionStack,delay);
		}

		// ポーズ
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionPlayerAttackEffect),null,true));
		
		// ウェイト
		this.AddWaitAction(actionStack,0.5f);

		// モンスターに近づく
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionMoveToMonster),null,true));
		// 攻撃
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionAttackMyself),table));
		
		this.AddWaitAction(actionStack,1.0f);

		this.actionPresetStack.Add(actionStack);

		return actionStack;
	}

	/// <summary>
	/// スキルを再生する
	/// </summary>
	/// <param name="useSkillData">スキル使用データ</param>
	/// <param name="delay">待ち時間</param>
	/// <param name="_callback">コールバック</param>
	public ArrayList PlayUseSkill(EaMatchBattleHistoryData.UseSkillAction useSkillData, float delay = 0.0f, Action<object> _callback = null, bool isMyself = false)
	{	
		ArrayList actionStack = new ArrayList();

		Hashtable table = null;

		if (table == null) {
			table = new Hashtable(){
				{"skillNumber",useSkillData.skillNumber},
				{"skillLevel",useSkillData.skillLevel},
				{"skillRarity",useSkillData.skillRarity},
				{"skillUseMessage",useSkillData.skillUseMessage},
				{"skillResultMessage",useSkillData.skillResultMessage},
				{"isCritical",useSkillData.isCritical},
				{"beforeHearts",useSkillData.beforeHearts},
				{"afterHearts",useSkillData.afterHearts},
				{"beforeBossHp",useSkillData.beforeBossHp},
				{"afterBossHp",useSkillData.afterBossHp},
				{"isMyself",isMyself},
			};

			if (useSkillData.currentSkillDatas != null) {
				// The "currentSkillDatas" key exists only when the source list is non-null. Code
				// that reads this table must check for the key rather than expect a null value.
				table.Add("currentSkillDatas",useSkillData.currentSkillDatas);
			}
		}

		// 待ち
		if (delay > 0) {
			this.AddWaitAction(actionStack,delay);
		}

		// スキル
		actionStack.Add(this.CreateActionProcess(typeof(MatchActionSkill),table,true));
		
		this.actionPresetStack.Add(actionStack);

		return actionStack;
	}

	public void PlayUseSkillByMyself(EaMatchBattleHistoryData.UseSkillAction skillData, float delay = 0.0f)
	{
		// Stopping the current action first lets the skill start right away instead of waiting
		// behind queued attacks. The returned list is discarded.
		this.StopAction();
		this.PlayUseSkill(skillData,delay,null,true);
	}

	/// <summary>
	/// 何もすることがなくなった時に呼ばれます。
	/// </summary>
	protected override double OnAutoAction()
	{
		// When the queue runs empty, a normal attack with zero damage and the default table is
		// queued. The base class's return value is passed through unchanged.
		this.PlayNormalAttack(0,0,null);

		return base.OnAutoAction();
	}

	/// <summary>
	/// ジャンプを再生する
	/// </summary>
	/// <param name="fadeTime">フェードする秒数</param>
	public void PlayJump(float fadeTime = 0)
	{
		this.charObj.PlayJump(fadeTime,true,1);
	}

	/// <summary>
	/// ダメージを受けた時のモーションを再生する
	/// </summary>
	/// <param name="fadeTime">フェードする秒数</param>
	public void PlayDamage(float fadeTime = 0)
	{
		this.charObj.Play(Torteza.ea.CharObject.Motions.Damage,0,false,1);
	}

	/// <summary>
	/// アイドリング中かどうか
	/// </summary>
	/// <returns></returns>
	public bool IsPlayingIdling()
	{
		return this.charObj.IsPlayingIdling(true);
	}

	/// <summary>
	/// メンバーのステータスをセットする
	/// </summary>
	/// <param name="status">ステータス</param>
	public void SetMemberStatus(EaMatchTeamData.MemberStatus status)
	{
		// A null status leaves the current visibility as it is.
		if (status == null) {
			return;
		}

		if (status.IsEnabledView()) {
			this.SetMemberPlayerStatus(status.playerStatus);
		}else{
			// When the status does not allow viewing, both the character and the quest mark are
			// hidden, whatever the player status is.
			this.OffAll();
		}
	}

	/// <summary>
	/// プレイヤーステータスをセットする
	/// </summary>
	/// <param name="playerStatus">プレイヤーステータス</param>
	public void SetMemberPlayerStatus(EaMatchTeamData.MemberStatus.PlayerStatus playerStatus)
	{
		// Nonparticipation hides the character and the mark. Participation shows the character
		// without the mark. Quest shows both. Any other value changes nothing.
		switch (playerStatus) {
		case EaMatchTeamData.MemberStatus.PlayerStatus.Nonparticipation:
			this.charObj.SetVisible(false);
			if (this.questMarkObj != null) {
				this.questMarkObj.SetActive(false);
			}
			break;

		case EaMatchTeamData.MemberStatus.PlayerStatus.Participation:
			this.charObj.SetVisible(true);
			if (this.questMarkObj != null) {
				this.questMarkObj.SetActive(false);
			}
			break;

		case EaMatchTeamData.MemberStatus.PlayerStatus.Quest:
			this.charObj.SetVisible(true);
			if (this.questMarkObj != null) {
				this.questMarkObj.SetActive(true);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// 表示の設定をする
	/// </summary>
	public void SetVisible(bool visible,EaMatchTeamData.MemberStatus status)
	{
		// The character's visibility is set before the null check, so a null status still shows or
		// hides the model.
		this.charObj.SetVisible(visible);

		if (status == null) {
			return;
		}

		if (visible) {
			// Applying the status again can hide the character that was just made visible, for
			// example when the member is marked Nonparticipation.
			this.SetMemberStatus(status);
		} else {
			this.OffAll();
		}
	}

	/// <summary>
	/// すべてOFFにする
	/// </summary>
	private void OffAll()
	{
		this.charObj.SetVisible(false);
		if (this.questMarkObj != null) {
			this.questMarkObj.SetActive(false);
		}
	}
}

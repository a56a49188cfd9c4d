/*
 * Shows one hit on the boss and, if that hit defeats it, plays its death. Start plays the damage
 * motion, hit effect and sound. When damage is positive, Start also updates the boss gauge with
 * combo data and records whether HP after the hit is zero or less. Update waits 0.2 s, then either
 * hands off to WaitToEnd or runs the defeat sequence: death motion, a wait for it, then a
 * one-second alpha fade through the controller's ValueToTween. The fade's completion hides the
 * boss, plays the heart animation, clears the team's boss data and ends the action.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ボスに対するダメージの処理
/// </summary>
public class MatchBossActionDamageMyself : MatchActionBase
{
	#region Variables

	private enum AttackState : int
	{
		/// <summary>
		/// Action is value 0, so a new instance starts in the timed state without explicit setup.
		/// </summary>
		Action,
		BossDead,
	}

	private enum BossDeadState : int {
		/// <summary>
		/// StartAnimation is value 0, so the defeat sequence begins here without setup.
		/// </summary>
		StartAnimation = 0,
		WaitAnimation,
		StartFade,
		WaitFade,
		End
	}

	private Torteza.ea.ActionConfig actionConfig;

	// 残時間
	private float attackTime = 0.2f;

	// 撃破の場合はアニメーションに移行する
	private AttackState state;


	/// <summary>
	/// Set in Start when the boss HP after this damage reaches zero; otherwise the flow takes
	/// the WaitToEnd branch.
	/// </summary>
	private bool isBossDead;
	private BossDeadState bossDeadState;

	#endregion


	#region Starts

	public override void Start()
	{
		monsterObj.Play(Torteza.ea.MonsterObject.Motions.Damage1, 0.0f);
		monsterObj.PlayIdling(0.5f);


		// 攻撃エフェクトの再生
		Torteza.ea.ActionConfig config = Torteza.ea.AbilityInfo.getWeaponEffectConfig(Torteza.ea.WeaponObject.Types.Sword, 1, 0);
		// The hit effect and sound come from one fixed weapon config.
		AddEffectByActionConfig(monsterObj.obj, config, config.HitEffectName, 0.0f, null);
		CntlAudio.GetInstance().playSe(config.seId);


		// ボスのパラメータ表示を更新する
		long damage = this.GetParamLong("damage");
		int combo = this.GetParamInt("combo");
		string comboSpanTime = this.GetParamString("comboSpanTime");
		float atkUp = this.GetParamFloat("atkUp");
		long afterHp = this.GetParamLong("bossAfterHp");
		// With damage of zero or less, isBossDead stays false.
		if(damage > 0)
		{
			this.isBossDead = (afterHp <= 0);
			EaMatchBattleMainUI mainUi = EaMatchBattleMainUI.GetInstance();
			if(mainUi != null)
			{
				// ダメージ演出の表示先の座標を変更
				Camera camera =EaMatchBattleCamera.GetInstance().GetTeamCamera(teamNumber);
				// A zero-size team camera viewport skips moving the damage display, leaving its
				// previous position.
				if(camera.rect.width > 0.0f && camera.rect.height > 0.0f)
				{
					Vector3 damageIconPos = GetMonsterDamagePosition(camera, monsterObj.transform.position);
					mainUi.SetDamageAnimationPosition(teamNumber, damageIconPos);
				}
				
				// Example: damage 300 with bossAfterHp 0 animates the gauge and marks the boss as
				// dead.
				mainUi.PlayBossGaugeAnimationWithCombo(teamNumber, damage, combo, atkUp, afterHp, 1.0f);
			}
		}
	}


	#endregion


	#region Updates

	public override void Update()
	{
		switch(state)
		{
		// アクション中
		case AttackState.Action:
			UpdateAction();
			break;

		// 撃破
		case AttackState.BossDead:
			UpdateDeadBoss();
			break;
		}
	}



	/// <summary>
	/// アクション中の更新
	/// </summary>
	private void UpdateAction()
	{
		// 攻撃が終了した場合は終了
		if(this.attackTime > 0.0f)
		{
			// Example: 0.2 s at 60 fps runs out after about 12 frames.
			this.attackTime -= Time.deltaTime;
			if(this.attackTime <= 0.0f)
			{
				// 撃破演出に移動する
				if(this.isBossDead == true)
				{
					state = AttackState.BossDead;
				}

				// 撃破使用でないならアクション終了まで待つ
				else
				{
					this.WaitToEnd(0.6f);
				}
			}

			// Once the timer has passed zero this method does nothing, so finishing depends on
			// WaitToEnd.
			return ;
		}
	}




	/// <summary>
	/// 死亡アニメーションの更新
	/// </summary>
	private void UpdateDeadBoss()
	{
		switch(bossDeadState)
		{
		// 死亡アニメーション再生
		case BossDeadState.StartAnimation:
			StartDeadBossAnimation();
			bossDeadState = BossDeadState.WaitAnimation;
			break;

		// 死亡アニメーション終了待ち
		case BossDeadState.WaitAnimation:
			WaitDeadBossAnimation();
			break;

		// フェード処理の開始
		case BossDeadState.StartFade:
			StartDeadBossFade();
			bossDeadState = BossDeadState.WaitFade;
			break;

		// フェード終了待ち
		case BossDeadState.WaitFade:
			WaitDeadBossFade();
			break;
		}
	}



	private void StartDeadBossAnimation()
	{
		monsterObj.PlayDeath();

	}


	
	private void WaitDeadBossAnimation()
	{
		// 死亡アニメーション終了待ち
		if(monsterObj.IsPlaying(Torteza.ea.MonsterObject.Motions.Death) == false )
		{
			// 死亡アニメーション終了後はフェードアニメーションを開始
			bossDeadState = BossDeadState.StartFade;
		}
	}




	/// <summary>
	/// ボスのフェードアニメーションの開始
	/// </summary>
	private void StartDeadBossFade()
	{
		// シェーダを変更して、α適用モードにする
		monsterObj.ChangeShaderAlpha();



		// フェード効果のように、再生を開始する
		Hashtable table = iTween.Hash(
										new object[] {
															"from", 1.0f, "to", 0.0f, "time", 1.0f,
															"easetype", iTween.EaseType.easeOutQuad
														}
									);


		// Passing this makes the controller forward each value to UpdateValueTween and the end of
		// the tween to CompleteTween below.
		ValueToTween(this, table);
	}




	/// <summary>
	/// This state is driven entirely by tween messages, so it has no per-frame work.
	/// </summary>
	private void WaitDeadBossFade()
	{
	}


	public override void UpdateValueTween(float value)
	{
		monsterObj.SetMaterialAlpha(value);
	}
	
	public override void CompleteTween()
	{
		if(isBossDead == true)
		{
			// シェーダを戻して非表示にする
			monsterObj.ChangeShaderNormal();
			monsterObj.SetVisible(false);
			
			
			// ハート再生
			EaMatchBattleMainUI mainUi = EaMatchBattleMainUI.GetInstance();
			if(mainUi != null)
			{
				int hearts = GetParamInt("bossHearts");
				mainUi.PlayGetHeartsAnimation(teamNumber, hearts);


				// ボスデータ初期化
				EaMatchBattleData battleData = EaMatchBattleData.GetInstance();
				// The team's stored boss data is cleared only after the heart animation has been
				// started.
				battleData.ClearBossDataByTeamIndex(teamNumber);


				// カーソルを移動させる
				teamData.BattleManager.PlayJumpMemberAll();
			}
		}

		// EndAction runs even when the UI instance is missing.
		EndAction();
	}

	#endregion
}

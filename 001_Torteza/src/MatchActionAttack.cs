/*
 * Plays one attack by a team member on the boss as a per-frame state machine. Start chooses
 * between striking at once and, when the hit kills the boss on my team, first moving the camera
 * and running a cut-in. After a 0.2 s delay the hit motion, effects, sound and damage numbers
 * play. A surviving boss ends through WaitToEnd; a dead boss plays its death motion and an alpha
 * fade, then the hearts animation, whose callback restores the view and calls EndAction. Damage,
 * remaining HP, combo and hearts all come from the action's parameters.
 */
using UnityEngine;
using System.Collections;
using Torteza;

/// <summary>
/// マッチ行動 攻撃
/// </summary>
public class MatchActionAttack : MatchActionBase
{
	/// <summary>
	/// In Update, only ActionFirst, BossDeadDefault, WaitChangeCamera and WaitAttackCamera do work.
	/// WaitHeartsCount and the other states wait for callbacks or do nothing.
	/// </summary>
	protected enum AttackState
	{
		ActionFirst = 0,
		ActionSecond,
		ActionThird,
		BossDeadDefault,
		BossMoveToBack,
		BossDeadBack,
		WaitHeartsCount,
		WaitChangeCamera,
		WaitAttackCamera,
		WaitEnd,
		End,
	}

	private enum BossDeadState
	{
		StartAnimation = 0,
		WaitAnimation,
		StartFade,
		WaitFade,
		End,
	}

	private Torteza.ea.ActionConfig actionConfig;
	/// <summary>
	/// One-shot delay before the hit lands. It counts down once and is never reset, so the hit
	/// plays a single time.
	/// </summary>
	private float attackTime = 0.2f;
	private float cameraTime = 0.5f;
	/// <summary>
	/// Set only on the camera cut-in path. CompleteHeartsCountUp restores the camera and member
	/// visibility only when it is true.
	/// </summary>
	private bool isPlayingTeamAction = false;

	protected bool isBossDead = false;
	protected bool isMyself = false;
	protected AttackState state = AttackState.ActionFirst;
	private BossDeadState bossDeadState = BossDeadState.StartAnimation;

	public MatchActionAttack()
	{
	}

	public override void Start()
	{
		// A remaining HP of 0 or less means this attack kills the boss.
		if(GetParamLong("bossAfterHp") <= 0L)
		{
			isBossDead = true;
		}

		if(isBossDead && IsMyTeam())
		{
			charObj.SetVisiblePlayerName(true, true);
			var battleCamera = EaMatchBattleCamera.GetInstance();
			// The view change lasts 2.0 s, and UpdateWaitChangeCamera polls for its end before
			// starting the cut-in.
			battleCamera.ChangeViewWithAnimation(EaMatchBattleCamera.ViewType.Left, null, 2.0f);
			state = AttackState.WaitChangeCamera;
			isPlayingTeamAction = true;
		}
		else
		{
			PlayAttack(0);
			state = AttackState.ActionFirst;
		}
	}

	public override void Update()
	{
		switch(state)
		{
		case AttackState.ActionFirst:
			UpdateActionFirst();
			break;
		case AttackState.BossDeadDefault:
			UpdateDeadBossDefault();
			break;
		case AttackState.WaitChangeCamera:
			UpdateWaitChangeCamera();
			break;
		case AttackState.WaitAttackCamera:
			UpdateWaitAttackCamera();
			break;
		case AttackState.WaitHeartsCount:
			break;
		default:
			break;
		}
	}

	private void UpdateActionFirst()
	{
		if(attackTime > 0)
		{
			attackTime -= Time.deltaTime;
			// Once the 0.2 s have elapsed, the hit plays. A killed boss then moves into the death
			// sequence; otherwise the action ends 0.6 s later through WaitToEnd.
			if(attackTime <= 0)
			{
				PlayEffectToMonster();
				if(isBossDead)
				{
					state = AttackState.BossDeadDefault;
				}
				else
				{
					WaitToEnd(0.6f);
				}
			}
		}
	}


	private void UpdateWaitChangeCamera()
	{
		var battleCamera = EaMatchBattleCamera.GetInstance();
		if(battleCamera.IsEndChangeView())
		{
			// Hides everyone except this member before the cut-in attack plays.
			teamData.BattleManager.SetVisibleOtherThanMember(false, new int[] { memberIndex });
			battleCamera.PlayCutInAttack(charRootGameObj);
			cameraTime = 0.5f;
			state = AttackState.WaitAttackCamera;
		}
	}

	private void UpdateWaitAttackCamera()
	{
		// Waits 0.5 s after the cut-in starts, then plays the attack and rejoins the normal hit
		// path.
		cameraTime -= Time.deltaTime;
		if(cameraTime <= 0.0f)
		{
			PlayAttack(0);
			state = AttackState.ActionFirst;
			cameraTime = 0.0f;
		}
	}

	/// <summary>
	/// 攻撃再生
	/// </summary>
	/// <param name="attackNo"></param>
	/// <param name="speed"></param>
	protected void PlayAttack(int attackNo, float speed = 1.0f)
	{
		charObj.PlayAttack(0.0f, attackNo, speed, true);

		// キャラ武器からエフェクトを読み込む
		actionConfig = Torteza.ea.AbilityInfo.getWeaponEffectConfig( charObj.Info.Weapon.weaponType,  charObj.Info.Weapon.weaponRarity, 0);
		// Effects appear only when this setting equals 1; the attack motion plays regardless.
		if(GameSetting.DmEnabledPlayerEffect == 1)
		{
			// A best attack shows the R-variant cast and impact effects aimed at the monster. A
			// normal attack shows only the cast effect, with no target.
			if(IsBestAttack())
			{
				// キャストエフェクトを表示
				string castRName	= actionConfig.castEffectNameR;
				if(	!string.IsNullOrEmpty( castRName ))
				{
					AddEffectByActionConfig( charObj.obj, actionConfig, castRName, 0.0f, this.monsterObj.obj );
				}
				// ヒットエフェクトを表示
				string impactRName	= actionConfig.impactEffectNameR;
				if(	!string.IsNullOrEmpty( impactRName ))
				{
					AddEffectByActionConfig( charObj.obj, actionConfig, impactRName, 0.0f, this.monsterObj.obj );
				}
			}
			else
			{
				string castName = actionConfig.CastEffectName;
				if(	!string.IsNullOrEmpty( castName ))
				{
					AddEffectByActionConfig( charObj.obj, actionConfig, castName, 0.0f, null );
				}
			}
		}
	}

	protected void WaitHeartsCount()
	{
		this.state = AttackState.WaitHeartsCount;
	}

	/// <summary>
	/// ダメージ表示
	/// </summary>
	/// <param name="damageNumberScale"></param>
	protected void PlayEffectToMonster(float damageNumberScale = 1.0f)
	{

		// 被ダメージモーション
		PlayDamageMonsterMotion();

		// ヒットエフェクト、音
		PlayDamageEffect();

		//　ダメージ表示
		PlayDamageNumberAnimation(damageNumberScale);
	}

	/// <summary>
	/// ダメージ対象の被ダメージモーション
	/// </summary>
	protected void PlayDamageMonsterMotion()
	{
		monsterObj.Play(Torteza.ea.MonsterObject.Motions.Damage1, 0.0f, false, 2.0f);
		monsterObj.PlayIdling(0.5f);
	}

	/// <summary>
	///  ダメージ対象の纏うエフェクトとSE
	/// </summary>
	protected void PlayDamageEffect()
	{
		AddEffectByActionConfig(monsterObj.obj, actionConfig, actionConfig.HitEffectName, 0.0f, null );

		CntlAudio audio = CntlAudio.GetInstance();
		audio.playSe(actionConfig.seId, 1.5f);

	}

	/// <summary>
	/// ダメージ表示
	/// </summary>
	/// <param name="animeScale"></param>
	protected void PlayDamageNumberAnimation(float animeScale = 1.0f)
	{
		long damageValue = GetParamLong("damage");
		int combo = GetParamInt("combo");
		string comboSpanTime = GetParamString("comboSpanTime");
		float atkUp = GetParamFloat("atkUp");
		long hpValue = GetParamLong("bossAfterHp");
		// Nothing is shown when damage is 0 or less, or when no main UI instance exists.
		if(damageValue > 0)
		{
			var mainUI = EaMatchBattleMainUI.GetInstance();
			if(mainUI != null)
			{
				var teamCamera = EaMatchBattleCamera.GetInstance().GetTeamCamera(teamNumber);
				// The damage number is repositioned only when the team camera's viewport has a
				// positive size; the gauge animation plays either way.
				if(teamCamera.rect.width > 0 && teamCamera.rect.height > 0)
				{
					Vector3 damagePosition = GetMonsterDamagePosition(teamCamera, monsterObj.transform.position);
					mainUI.SetDamageAnimationPosition(teamNumber, damagePosition);
				}
				mainUI.PlayBossGaugeAnimationWithCombo(teamNumber, damageValue, combo, atkUp, hpValue, animeScale);
			}
		}
	}

	/// <summary>
	/// 会心の一撃かどうか
	/// </summary>
	/// <returns><c>true</c>, if best attack was ised, <c>false</c> otherwise.</returns>
	protected bool IsBestAttack()
	{
		// A missing isBest parameter counts as a normal attack.
		if(ContainsParam("isBest") && GetParamBool("isBest"))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// 死んじゃった
	/// </summary>
	protected void UpdateDeadBossDefault()
	{
		// Advances one step per Update. WaitFade does nothing, because the tween's CompleteTween
		// callback finishes the sequence.
		switch(bossDeadState)
		{
		case BossDeadState.StartAnimation:
			StartDeadBossAnimation();
			bossDeadState = BossDeadState.WaitAnimation;
			break;
		case BossDeadState.WaitAnimation:
			WaitDeadBossAnimation();
			break;
		case BossDeadState.StartFade:
			StartDeadBossFade();
			bossDeadState = BossDeadState.WaitFade;
			break;
		case BossDeadState.WaitFade:
			WaitDeadBossFade();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// ボス死亡のアニメーション開始
	/// </summary>
	private void StartDeadBossAnimation()
	{
		monsterObj.PlayDeath(0.0f, 1.5f);
	}

	/// <summary>
	/// ボス死亡のアニメーション待ち
	/// </summary>
	private void WaitDeadBossAnimation()
	{
		if(!monsterObj.IsPlaying(Torteza.ea.MonsterObject.Motions.Death))
		{
			bossDeadState = BossDeadState.StartFade;
		}
	}

	/// <summary>
	/// ボスのフェード開始
	/// </summary>
	private void StartDeadBossFade()
	{
		monsterObj.ChangeShaderAlpha();
		// Fades alpha from 1 to 0 over 1 s with easeOutQuad. Each value goes to UpdateValueTween,
		// and completion calls CompleteTween.
		Hashtable parm = iTween.Hash("from", 1.0f, "to", 0f, "time", 1f, "easetype", iTween.EaseType.easeOutQuad);
		ValueToTween(this, parm, true);
	}

	/// <summary>
	/// ボスのフェード待ち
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
		// A killed boss is restored to its normal shader and hidden, its team's boss data is
		// cleared, and the state waits for the hearts animation to call CompleteHeartsCountUp.
		if(isBossDead)
		{
			monsterObj.ChangeShaderNormal();
			monsterObj.SetVisible(false);

			var mainUI = EaMatchBattleMainUI.GetInstance();
			if(mainUI != null)
			{
				int hearts = GetParamInt("bossHearts");
				mainUI.PlayGetHeartsAnimation(teamNumber, hearts, this.CompleteHeartsCountUp);
				EaMatchBattleData battleData = EaMatchBattleData.GetInstance();
				battleData.ClearBossDataByTeamIndex(teamNumber);
				teamData.BattleManager.PlayJumpMemberAll();
				WaitHeartsCount();
			}
		}
		else
		{
			EndAction();
		}
	}

	protected void CompleteHeartsCountUp()
	{
		// The camera and member visibility are restored only on the cut-in path. The player name
		// is hidden again only when isMyself is set.
		if(isPlayingTeamAction)
		{
			var battleCamera = EaMatchBattleCamera.GetInstance();
			battleCamera.ChangeDefaultView();
			teamData.BattleManager.SetVisibleMemberAll(true);
			if(isMyself)
			{
				charObj.SetVisiblePlayerName(false, true);
			}
		}
		EndAction();
	}
}

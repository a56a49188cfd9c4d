/*
 * Runs the attack sequence for the player's own character against the team's boss and decides how
 * the boss leaves the screen. Start reads "bossAfterHp", where a missing or non-positive value
 * marks the boss as dead. It then plays the first attack motion and uses IsBestAttack to decide
 * whether hit effects fire. Update dispatches on the inherited state each frame. Each action stage
 * counts attackTime down, fires its hit feedback once, and at zero either plays the next motion or
 * finishes. Tween callbacks then fade out a dead boss or return a live one to idle.
 */
using UnityEngine;
using System.Collections;
using Torteza.ea;
using AppDebug;

public class MatchActionAttackMyself : MatchActionAttack
{
	/// <summary>
	/// Each chained stage lasts this long, and its hit feedback fires when 0.2 - 0.08 = 0.12
	/// seconds remain, i.e. 0.08 seconds into the stage.
	/// </summary>
	private const float ATTACK_BEST_TIME = 0.2f;
	private const float ATTACK_BEST_SPEED = 2f;

	private bool isHitSlow = false;
	/// <summary>
	/// Latches the per-stage hit feedback so it fires only once. It is set in Start only for a best
	/// attack and re-armed when each chained stage begins.
	/// </summary>
	private bool isUseEffect = false;

	/// <summary>
	/// The first stage lasts 0.4 seconds, so its feedback fires after 0.28 seconds. Later stages
	/// reset this to ATTACK_BEST_TIME.
	/// </summary>
	private float attackTime = 0.4f;

	public MatchActionAttackMyself()
	{

	}

	public override void Start()
	{
		if ( GetParamLong( "bossAfterHp" ) <= 0 )
		{
			isBossDead = true;
		}
		PlayAttack( 0, ATTACK_BEST_SPEED );
		isHitSlow = IsBestAttack();
		isUseEffect = isHitSlow;
		isMyself = true;
		charObj.SetVisiblePlayerName( true );
	}
	
	public override void Update()
	{
		switch ( state )
		{
			case AttackState.ActionFirst:
				UpdateActionFirst();
				break;
			case AttackState.ActionSecond:
				UpdateActionSecond();
				break;
			case AttackState.ActionThird:
				UpdateActionThird();
				break;
			case AttackState.BossDeadDefault:
				UpdateDeadBossDefault();
				break;
			case AttackState.BossMoveToBack:
				UpdateBossMoveToBack();
				break;
			case AttackState.BossDeadBack:
				break;
		}
	}
	
	private void UpdateActionFirst()
	{
		// The zero branch below runs only once, because this guard stops further countdown after
		// attackTime drops to or below zero.
		if ( this.attackTime > 0f )
		{
			this.attackTime -= Time.deltaTime;
			
			// PlayDamageEffect runs whenever the latch is set, but camera shake and the monster's
			// damage motion need IsBestAttack to hold again here.
			if ( this.attackTime <= (ATTACK_BEST_TIME - 0.08f) && isUseEffect )
			{
				if ( IsBestAttack() )
				{
					EaMatchBattleCamera cam = EaMatchBattleCamera.GetInstance();
					cam.PlayShakeAttack();
					this.PlayDamageMonsterMotion();
				}
				
				this.PlayDamageEffect();
				this.isUseEffect = false;
			
			}
			if ( this.attackTime <= 0 )
			{
				// A best attack chains First, Second, Third, and each stage plays the next motion
				// index. Any other attack finishes after this first stage.
				if ( IsBestAttack() )
				{
					PlayAttack( 1, ATTACK_BEST_SPEED );
					attackTime = ATTACK_BEST_TIME;
					isUseEffect = true;
					state = AttackState.ActionSecond;
				}
				else
				{
					PlayEffectToMonster( 1f );
				
					if ( isBossDead )
					{
						state = AttackState.BossDeadDefault;
					}
					else
					{
						//NON MOVE ACTION
						WaitToEnd( 0.6f );
					}
				}
			}
		}
	}
	
	private void UpdateActionSecond()
	{
		if ( this.attackTime > 0f )
		{
			this.attackTime -= Time.deltaTime;
			
			if ( this.attackTime <= (ATTACK_BEST_TIME - 0.08f) && isUseEffect )
			{
				EaMatchBattleCamera cam = EaMatchBattleCamera.GetInstance();
				cam.PlayShakeAttack();
				this.PlayDamageMonsterMotion();
				
				this.PlayDamageEffect();
				this.isUseEffect = false;
			}
			if ( this.attackTime <= 0 )
			{
				PlayAttack( 2, ATTACK_BEST_SPEED );
				attackTime = ATTACK_BEST_TIME;
				isUseEffect = true;
				state = AttackState.ActionThird;
			}
		}
	}
	
	private void UpdateActionThird()
	{
		if ( this.attackTime > 0f )
		{
			this.attackTime -= Time.deltaTime;
			
			if ( this.attackTime <= (ATTACK_BEST_TIME - 0.08f) && isUseEffect )
			{
				EaMatchBattleCamera cam = EaMatchBattleCamera.GetInstance();
				cam.PlayShakeAttack();
				this.PlayDamageMonsterMotion();
				
				this.PlayDamageEffect();
				this.isUseEffect = false;
			}
			if ( this.attackTime <= 0 )
			{
				PlayEffectToMonster( 2f );
				charObj.ChangeShaderNormal();
			
				// A dead boss hands off to the inherited BossDeadDefault handling. Otherwise
				// WaitToEnd stops Update calls and ends the action one second later.
				if ( isBossDead )
				{
					state = AttackState.BossDeadDefault;
				}
				else
				{
					//NON MOVE ACTION
					WaitToEnd( 1f );
				}
			}
		}
	}
	

	/// <summary>
	/// Slides the monster root over 0.6 seconds to a fixed local point while tilting it -60 degrees
	/// on x, with the camera following for the same duration.
	/// </summary>
	protected void MoveToMonsterOfBest()
	{
		monsterObj.StopMotion();
		
		float duration = 0.6f;
		
		Hashtable ht = iTween.Hash("islocal", true, "x", 400f, "y", 280f, "z", -1580f, "time",  duration, "easetype", iTween.EaseType.easeOutQuad);
		this.MoveToTween( this, monsterRootGameObj, ht );
	 	iTween.RotateTo( monsterRootGameObj, iTween.Hash("islocal", true, "x", -60f, "time",  duration, "easetype", iTween.EaseType.easeOutQuad) );
		
		EaMatchBattleCamera cam = EaMatchBattleCamera.GetInstance();
		cam.PlayMoveBackMonsterCamera( monsterRootGameObj.transform, duration );
	}
	
	private void UpdateBossMoveToBack()
	{
	}
	
	private void StartDeadBackBossFade()
	{
		monsterObj.ChangeShaderAlpha();

		// Fades from 1 to 0 over one second after a one-second delay. UpdateValueTween applies
		// each value as the monster's material alpha.
		Hashtable ht = iTween.Hash("from", 1f, "to", 0f, "time", 1f, "delay", 1f, "easetype", iTween.EaseType.easeOutQuad);
		this.ValueToTween( this, ht, true );
	}
	
	public override void UpdateValueTween(float value)
    {
        switch (state)
        {
            case AttackState.BossDeadBack:
                monsterObj.SetMaterialAlpha( value );
			    break;
            default:
                base.UpdateValueTween( value );
	            break;
	    }
	}

	public override void CompleteTween()
	{
		switch ( state )
		{
			case AttackState.BossMoveToBack:
				// In BossMoveToBack, finishing the move tween shows the damage numbers. A dead
				// boss then starts the fade, and a live one returns to normal shading and idle
				// before ending 0.3 seconds later.
				PlayDamageNumberAnimation( 1.5f );
				if ( this.isBossDead )
				{
					this.StartDeadBackBossFade();
					state = AttackState.BossDeadBack;
				}
				else
				{
					monsterObj.ChangeShaderNormal();
					monsterObj.PlayIdling( 0f );
					WaitToEnd( 0.3f );
				}
				break;
			case AttackState.BossDeadBack:
				EndBossDead();
				break;
			default:
				base.CompleteTween();
				break;
		}
	}

	/// <summary>
	/// Hides the monster once its fade completes. The hearts animation, the clearing of the team's
	/// boss data and the hearts wait all run only when a main UI instance exists.
	/// </summary>
	private void EndBossDead()
	{
		monsterObj.ChangeShaderNormal();
		monsterObj.SetVisible( false );

		EaMatchBattleMainUI mainUI = EaMatchBattleMainUI.GetInstance();
		if ( mainUI != null )
		{
			int bossHearts = GetParamInt( "bossHearts" );
			mainUI.PlayGetHeartsAnimation( teamNumber, bossHearts, CompleteHeartsCountUp );

			EaMatchBattleData battleData = EaMatchBattleData.GetInstance();
			battleData.ClearBossDataByTeamIndex( teamNumber );
			WaitHeartsCount();
		}
	}
}

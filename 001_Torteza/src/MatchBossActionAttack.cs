/*
 * Plays the boss's first attack motion and, once the monster is back in idle, ends the action and
 * has the battle manager damage every team member; with no monster it ends at once.
 */
using UnityEngine;

/// <summary>
/// ボス攻撃の処理
/// </summary>
public class MatchBossActionAttack : MatchActionBase
{
	#region Variables

	private Torteza.ea.ActionConfig actionConfig;

	// 残時間
	private float attackTime = 0.2f;
	
	#endregion


	#region Starts

	public override void Start()
	{
		// モンスターがいない場合は終了
		if(monsterObj == null)
		{
			EndAction();
			return ;
		}

		
		// 攻撃開始
		monsterObj.PlayAttack1();
	}

	#endregion


	#region Updates

	public override void Update()
	{
		// モンスターがいない場合は終了
		if(monsterObj == null)
		{
			EndAction();
			return ;
		}

		// 攻撃が終了した場合は終了
		if(monsterObj.IsPlayingIdling() == true)
		{
			EndAction();

			// メンバー全員にダメージを与える
			teamData.BattleManager.PlayDamageMemberAll();
		}
	}

	#endregion
}

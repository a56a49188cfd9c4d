/*
 * Plays a character's special-skill action, either as a direct effect or as a staged cut-in. Start
 * reads the skill parameters. For team 0 with a caster that is not the player, it posts the talk
 * lines and enters a cut-in state machine; otherwise it plays sound, motion, effect and gauge
 * animations at once. Update then either counts down a fixed 12 seconds before ending, or advances
 * the cut-in. The cut-in moves the camera, waits for it, hides the other members and the boss, and
 * plays the cut-in. Once both camera and UI report done, it restores visibility and the default
 * view and then ends.
 */
using UnityEngine;

/// <summary>
/// 必殺技発動時のアクション処理 
/// </summary>
public class MatchActionSkill : MatchActionBase
{
	#region Enums

	/// <summary>
	/// None selects the plain timed path; End is the resting state after EndAction, where Update
	/// does nothing more.
	/// </summary>
	private enum SkillCutInState : int {
		None = 0,
		Start,
		WaitCamera,
		Playing,
		End
	}

	#endregion


	#region Constants
	
	/// <summary>
	/// Length of the plain path in seconds, counted down with deltaActionTime.
	/// </summary>
	private const double ACTION_TIME = 12.0;
	
	#endregion


	#region Variables

	private int skillNumber = 0;			// 必殺技の番号
	private int skillLevel = 0;				// 必殺技のレベル
	private int skillRarity = 0;			// 必殺技のレア度
	private bool isCritical;				// クリティカルヒットフラグ
	private bool isMyself;					// 自分フラグ

	private string effectName;
	private string skillUseMessage = string.Empty;			// 必殺技発動時のセリフ
	private string skillResultMessage = string.Empty;		// 必殺技発動結果時のセリフ


	private double actionTime = 0.0;

	// マイチームの場合は必殺技演出をプレイする
	private SkillCutInState cutInState = SkillCutInState.None;


	// 参照変数
	private EaMatchBattleMainUI mainUiScript;
	private EaMatchBattleCamera battleCamera;


	// ハート数
	private int beforeHearts = -1;
	/// <summary>
	/// PlayAction animates the heart count only when both values are zero or more, so a negative
	/// value skips it.
	/// </summary>
	private int afterHearts = -1;


	// ボス距離
	private int beforeBossHp = -1;
	/// <summary>
	/// The boss gauge animation likewise needs both values to be zero or more.
	/// </summary>
	private int afterBossHp = -1;

	#endregion


	#region Starts

	public override void Start()
	{
		// 参照クラスへのポインタを取得する
		mainUiScript = EaMatchBattleMainUI.GetInstance();
		battleCamera = EaMatchBattleCamera.GetInstance();


		// アクションに必要なパラメータを取得する
		skillNumber = GetParamInt("skillNumber");
		skillLevel = GetParamInt("skillLevel");
		skillRarity = GetParamInt("skillRarity");
		skillUseMessage = GetParamString("skillUseMessage");
		skillResultMessage = GetParamString("skillResultMessage");
		
		isCritical = GetParamBool("isCritical");

		beforeHearts = GetParamInt("beforeHearts");
		afterHearts = GetParamInt("afterHearts");

		beforeBossHp = GetParamInt("beforeBossHp");
		afterBossHp = GetParamInt("afterBossHp");

		isMyself = GetParamBool("isMyself");


		// 設定
		actionTime = ACTION_TIME;										// 行動終了までの時間
		// The reset makes Update take the plain path unless the branch below switches to the
		// cut-in.
		cutInState = SkillCutInState.None;								// 必殺技演出の進行状態


		// 必殺技発動時のセリフ表示 (マイチームの場合は、必殺技演出開始時用のセリフに変更する)
		if(teamNumber == 0 && isMyself == false)
		{
			EaMatchBattleMainUI mainUiScript = EaMatchBattleMainUI.GetInstance();

			if(string.IsNullOrEmpty(skillUseMessage) == false)
				mainUiScript.AddTalk(charInfo.Name, skillUseMessage);

			if(string.IsNullOrEmpty(skillResultMessage) == false)
				mainUiScript.AddTalk(charInfo.Name, skillResultMessage);


			// From here actionTime is no longer counted; the action ends only when
			// UpdateProcessPlaySkillCutIn sees both animations finished.
			cutInState = SkillCutInState.Start;
		}

		// マイチームではない場合はアクションを再生する
		else
		{
			PlayAction();
		}
	}

	#endregion


	#region Updates

	public override void Update()
	{
		// マイチームで必殺技演出中でない場合は通常演出を行う
		if(cutInState == SkillCutInState.None)
		{
			actionTime -= deltaActionTime;							// 経過時間を更新する
		
			// 経過時間に合わせて次の行動を開始する
			if(actionTime <= 0.0)
				EndAction();
		}
		// マイチーム専用の演出
		else
		{
			UpdateSkillCutIn();
		}
	}




	// 必殺技発動時のカットイン演出の更新
	private void UpdateSkillCutIn()
	{
		switch(cutInState)
		{
		// 与ダメージの表示から開始
		case SkillCutInState.Start:
			battleCamera.ChangeViewWithAnimation(EaMatchBattleCamera.ViewType.Left);
			// The camera move is started once; later frames only poll it.
			cutInState = SkillCutInState.WaitCamera;
			break;

		// カメラのアニメーション終了を待つ
		case SkillCutInState.WaitCamera:
			if(battleCamera.IsEndChangeView() == true)
			{
				// 演出開始
				PlaySkillCutInByMyTeam();
				cutInState = SkillCutInState.Playing;
			}
			break;

		// 演出開始
		case SkillCutInState.Playing:
			UpdateProcessPlaySkillCutIn();
			break;
		}
	}
	#endregion


	#region Actions

	/// <summary>
	/// アクションを再生する
	/// </summary>
	private void PlayAction()
	{
		// 必殺技発動時のSE (仮置き)
		CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.HIT_ABILITY_LIGHT);
		charObj.PlaySkill(2);


		// SEの後に、エフェクトを表示する (仮置き)
		PlayEffect();


		// ゲージ増加演出再生 (仮置き)
		if(beforeHearts >= 0 && afterHearts >= 0)
			mainUiScript.PlayCountUpHearts(teamNumber, beforeHearts, afterHearts);


		// ボスに与ダメージが発生していて、ボスが生存していた場合はボスゲージ演出を再生する
		if(beforeBossHp >= 0 && afterBossHp >= 0)
		{
			// Example: beforeBossHp 800 and afterBossHp 500 animate this team's boss gauge from
			// 800 down to 500.
			mainUiScript.PlayBossGaugeAnimation(teamNumber, beforeBossHp, afterBossHp);
		}
	}


	/// <summary>
	/// 専用のエフェクトを再生する
	/// </summary>
	private void PlayEffect()
	{
		string effectName = string.Empty;

		// 自分
		if(isMyself == true)
		{
			effectName = "effect_skill_0001_01";
		}
		// 味方
		else
		{
			effectName = "effect_skill_0002_01";
		}
		
		// エフェクトの表示
		AddEffectByName(charObj.obj, effectName, 0.0f);
	}

	#endregion


	#region CutIn

	/// <summary>
	/// 味方の必殺技カットイン演出の再生開始
	/// </summary>
	private void PlaySkillCutInByMyTeam()
	{
		EaMatchBattleData battleInstance = EaMatchBattleData.GetInstance();
		
		
		// Every member except this one is hidden, and the boss too, so the cut-in camera shows
		// only the caster.
		teamManager.SetVisibleOtherThanMember(false, new int[] { memberIndex });
		teamManager.SetVisibleBoss(false);
		
		battleCamera.PlayCutinSkillCamera(charRootGameObj, teamNumber);
		
		// The same sound, motion, effect and gauges as the plain path play beneath the cut-in.
		PlayAction();


		// 必殺技カットイン開始
		mainUiScript.PlaySkillCutIn(skillNumber, isCritical, teamManager.GetMemberNameAtIndex(memberIndex));
	}


	/// <summary>
	/// 必殺技演出の更新
	/// </summary>
	private void UpdateProcessPlaySkillCutIn()
	{
		// Both must be finished; whichever ends first waits for the other.
		if(battleCamera.IsEndAnimation() == true && mainUiScript.IsEndSkillCutIn() == true)
		{
			// 行動用UIの表示切り替え
			mainUiScript.SetEnableOfActionUI(true);


			// チーム表示切り替え
			teamManager.SetVisibleMemberAll(true);
			teamManager.SetVisibleBoss(true);


			// 必殺技カットイン、バトルカメラの正常化処理
			battleCamera.ChangeDefaultView();


			// 次の行動へ移動する
			EndAction();
			// Moving to End keeps later Updates from running any further cut-in step.
			cutInState = SkillCutInState.End;
		}
	}

	#endregion
}

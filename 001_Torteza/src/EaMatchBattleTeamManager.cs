/*
 * Builds and drives one team's side of a match battle scene. Initialize binds this manager to a
 * team slot in the shared battle data singleton, and every other method reads that slot, so
 * Initialize must run first. Create then places the bosses, map, quest mark and members under one
 * root object and passes the task manager to the team's actions. Later calls replay attacks,
 * skills, boss pops and damage through per-member or per-boss action controllers, and they attach
 * end callbacks to the process lists those controllers return. Team number 0 counts as the
 * player's own team, which decides the name colour, quest button access and reactions to camera
 * changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// マッチバトルチーム管理クラス.
/// </summary>
public class EaMatchBattleTeamManager
{
	//==============================================================
	//private variable
	//==============================================================
	private int teamNumber = 0;
	/// <summary>
	/// Kept from construction and handed to the team's actions only at the end of Create.
	/// </summary>
	private Torteza.ea.TaskManager taskManager = null;
	/// <summary>
	/// Null until Initialize fetches the team slot; almost every method dereferences it, so none of
	/// them may run before Initialize.
	/// </summary>
	private EaMatchTeamData teamData = null;

	/// <summary> ボスの初期位置. </summary>
	private static Vector3 BOSS_POSITION = new Vector3(0, 0, -90);

	/// <summary> プレイヤーが攻撃モーションを再生中かどうか. </summary>
	private bool isPlayingAttackMyself = false;

	/// <summary>
	/// Initializes a new instance of the <see cref="EaMatchBattleTeamManager"/> class.
	/// </summary>
	/// <param name="_taskManager">_task manager.</param>
	public EaMatchBattleTeamManager(Torteza.ea.TaskManager _taskManager)
	{
		taskManager = _taskManager;
	}
	
	/// <summary>
	/// Initialize the specified data.
	/// </summary>
	/// <param name="data">Data.</param>
	public void Initialize(int _teamNumber, IDictionary data, int monsterModelId = 9023)
	{
		// The number is both the index into the shared team data and the team's identity; 0 means
		// the player's team.
		teamNumber = _teamNumber;
		teamData = EaMatchBattleData.GetInstance().GetTeamDataAtIndex(teamNumber);
		teamData.Initialize(data, monsterModelId);
		// Links the data slot back to this manager, so the team data can reach it once
		// initialization is done.
		teamData.SetBattleTeamManager(this);
	}

	/// <summary>
	/// Create the specified parentName and targetCamera.
	/// </summary>
	/// <param name="parentName">Parent name.</param>
	/// <param name="targetCamera">Target camera.</param>
	public void Create(string parentName, Camera targetCamera = null)
	{
		//左右のカメラで、ステージの位置が違う場合に使用
		EaMatchBattleTeamUI ui = EaMatchBattleMainUI.GetInstance().GetTeamUiScript(teamNumber);
		// With no camera the stage root stays at x = 0; with a camera the root copies that
		// camera's local x, so each camera looks at its own copy of the stage.
		float localPositionX = 0;
		if (targetCamera != null)
		{
			localPositionX = targetCamera.transform.localPosition.x;
		}

		// root object.
		GameObject rootObj = teamData.GetRootGameObject(parentName);
		// The root is activated and reset to unit scale and zero rotation, so every child placed
		// below by local coordinates ends up in a predictable place.
		rootObj.SetActive(true);
		rootObj.transform.localPosition = new Vector3(localPositionX, 0, 0);
		rootObj.transform.localScale = Vector3.one;
		rootObj.transform.localRotation = Quaternion.Euler(Vector3.zero);

		//======================================================
		//敵 
		//======================================================
		Torteza.ea.MonsterObject currentMonsterObject = null;
		// Each boss entry is keyed by a string, and the same key is used to look up that boss's
		// action controller.
		Dictionary<string, EaMatchTeamData.MonsterData> dictionary = teamData.GetMonsterDataAll ();
		foreach(KeyValuePair<string, EaMatchTeamData.MonsterData> pair in dictionary)
		{
			EaMatchTeamData.MonsterData monsterData = pair.Value;

			Torteza.ea.MonsterObject monsterObject = monsterData.modelObj;
			GameObject monsterGameObject = monsterData.GetGameObject ();

			EaMatchBattleBossActionController bossActionController = teamData.GetBossActionForKey(pair.Key);

			// Only the boss currently being fought starts out active, visible and idling with the
			// normal shader; the others are hidden but still parented and positioned, so a later
			// pop only has to reveal them.
			if(teamData.IsCurrentBoss(monsterData))
			{
				// 最初, Bossは,一番最初戦うBossを設定します.
				monsterObject.obj.SetActive(true);
				monsterObject.SetVisible(true);
				monsterObject.PlayIdling(0f);
				monsterObject.ChangeShaderNormal();
				// Remembered so that CreateMember can turn the members to face this boss; it stays
				// null if no entry is the current boss.
				currentMonsterObject = monsterObject;
			}
			else
			{
				monsterObject.obj.SetActive(false);
				monsterObject.SetVisible(false);
			}

			// Every boss sits at BOSS_POSITION, (0, 0, -90) local to the root, and that spot is
			// stored as the default, so ResetPosition returns it there.
			monsterGameObject.transform.parent = rootObj.transform;
			monsterGameObject.transform.localPosition = BOSS_POSITION;
			bossActionController.SetDefaultPosition(monsterGameObject.transform.localPosition);
		}

		//======================================================
		//マップ 
		//======================================================
		Torteza.ea.MapObject mapObj = teamData.GetMapModel();
		// The map is parented to the same root, so it follows the camera offset applied above.
		mapObj.SetVisible(true);
		mapObj.transform.parent = rootObj.transform;
		mapObj.SetPosition(new Vector3(0, 0, 0));
		
		//======================================================
		//クエスを受けられるかのマーク
		//======================================================
		Torteza.ea.MonsterObject mark = teamData.GetBossQuestMarkObject();
		// The quest mark starts hidden at the boss position; SetupModels and
		// SetVisibleBossQuestMark decide later whether it shows.
		mark.SetVisible(false);
		mark.transform.parent = rootObj.transform;
		mark.SetPosition(BOSS_POSITION);

		// The sprite is placed in the UI's 3D panel and follows the mark object as seen through
		// the target camera, with a relative height of 70.
		EaNGUISpriteAttach attach = teamData.GetBossQuestMarkSpriteAttach();
		attach.SetParentTransform(ui.GetPanelIn3D().gameObject.transform);
		attach.SetTargetObjectWithCamera(mark.obj, targetCamera);
		attach.SetRelativeHeight(70);

		GameObject buttonObj = teamData.GetBossQuestMarkSpriteObject();
		// A tap on the mark's button sends the message "OnToQuest" to the main UI object.
		UIButtonMessage beforeMessage = buttonObj.GetComponent<UIButtonMessage>();
		beforeMessage.target = EaMatchBattleMainUI.GetInstance().gameObject;
		beforeMessage.functionName = "OnToQuest";

		//======================================================
		//空
		//======================================================
		Torteza.ea.SkyManager.clearFlags = mapObj.clearFlags;
		Torteza.ea.SkyManager.Type = mapObj.SkyType;
		Torteza.ea.SkyManager.Enable();
		
		//======================================================
		//プレイヤー  
		//======================================================
		CreateMember (rootObj, currentMonsterObject, targetCamera);
		teamData.SetTaskManagerToAction(taskManager);
	}
	
	/// <summary>
	/// Create the members.
	/// </summary>
	/// <param name="rootObj">Root object.</param>
	/// <param name="currentMonsterObject">Current monster object.</param>
	/// <param name="targetCamera">Target camera.</param>
	private void CreateMember(GameObject rootObj, Torteza.ea.MonsterObject currentMonsterObject, Camera targetCamera)
	{
		EaMatchBattleTeamUI ui = EaMatchBattleMainUI.GetInstance().GetTeamUiScript(teamNumber);
		// Member stand positions come from a JSON text asset that must hold one "positionN" entry
		// with x, y and z for each member index.
		TextAsset textAsset = Resources.Load("text/daily-match-position") as TextAsset;
		string temp = textAsset.text.Replace( "\n", string.Empty );
		IDictionary dict = MiniJSON.Json.Deserialize( textAsset.text ) as IDictionary;
		
		// The loop runs to GetMemberMax, so all slots are built, including members that are hidden
		// or not taking part.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchTeamData.MemberData memberData = teamData.GetMemberDataAtIndex(i);
			EaMatchTeamData.MemberStatus memberStatus = teamData.GetMemberStatusAtIndex(i);
			Torteza.ea.CharObject memberObject = teamData.GetMemberModelAtIndex(i);
			GameObject memberGameObject = teamData.GetMemberGameObjectAtIndex (i);
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);

			// Index 0 gets a width level of 2 for its name label and every other member gets 1.
			int labelDisWidthLevel = (i == 0) ? 2 : 1;
			GameObject nameObject = memberObject.CreatePlayerName(ui.GetPanelIn3D().gameObject.transform, labelDisWidthLevel);
			nameObject.name = "player" + i;

			// Members whose view is disabled still get a name label, but it is hidden at once.
			if (!memberStatus.IsEnabledView())
			{
				memberObject.SetVisiblePlayerName (false, true);
			}
			memberObject.SetPlayerNameTargetCamera(targetCamera);
			// The colour is blue for team 0 and red for any other team, from GetTeamColor.
			memberObject.SetPlayerNameColor(GetTeamColor());
			memberObject.PlayIdling(0.0f, false, true);
			memberObject.SetVisible(true);

			// A member's quest mark is optional; when present, its billboard faces the same camera
			// and starts hidden.
			if (memberData.questMarkObj != null)
			{
				EaBillboardScript billboardScript = memberData.questMarkObj.obj.GetComponent<EaBillboardScript>();
				billboardScript.targetCamera = targetCamera;
				memberData.questMarkObj.SetVisible(false);
			}

			memberGameObject.name = "member" + i;
			memberGameObject.transform.parent = rootObj.transform;
			// Every member is scaled to half size.
			float mc2 = 0.5f;
			memberGameObject.transform.localScale = new Vector3(mc2, mc2, mc2);
			
			// For example, i = 2 reads the "position2" entry, parses its x, y and z through their
			// string form, and the result becomes both the current and the default local position.
			IDictionary dicPosition = dict["position"+i] as IDictionary;
			Vector3 position = new Vector3(float.Parse(dicPosition["x"].ToString()), float.Parse(dicPosition["y"].ToString()), float.Parse(dicPosition["z"].ToString()));
			memberGameObject.transform.localPosition = position;
			memberActionController.SetDefaultPosition(position);
			
			// If there is no current boss, members face (0, 0, -200).
			Vector3 targetPosition = new Vector3(0, 0, -200);
			if(currentMonsterObject != null)
			{
				targetPosition = currentMonsterObject.obj.transform.localPosition;
			}
			// The direction is the boss minus the member. For example, a member at (30, 0, 0) and
			// the boss at (0, 0, -90) give (-30, 0, -90), which turns the member toward the boss,
			// and this direction is stored as the default rotation.
			Vector3 lookTarget = targetPosition - memberGameObject.transform.localPosition;
			memberGameObject.transform.localRotation = Quaternion.LookRotation(lookTarget);
			memberActionController.SetDefaultRotation(lookTarget);
		}
	}
	
	/// <summary>
	/// マッチバトルチームの番号を取得.
	/// </summary>
	/// <returns>The team number.</returns>
	public int GetTeamNumber()
	{
		return teamNumber;
	}

	/// <summary>
	/// 2戦以降で使用できるモデルをセットアップ.
	/// </summary>
	public void SetupModels()
	{
		// Member statuses are refreshed first, so the quest count and the view flags are current
		// before the mark is decided.
		SetUpMemberStatus ();

		// No boss data means the current fight is over, so the quest mark is shown to lead on to
		// the next battle; with a boss present it is hidden.
		if (teamData.GetBossData() == null)
		{
			// 次のバトルにいく場合.
			SetVisibleBossQuestMark(true);
		}
		else
		{
			SetVisibleBossQuestMark(false);
		}
	}

	/// <summary>
	/// プレイヤーのステータスセットアップ.
	/// </summary>
	void SetUpMemberStatus ()
	{
		// Limits how many members are visible to the people number from the game settings.
		int memberMax = teamData.GetMemberMax();
		int PeopleNumber = Torteza.GameSetting.GetDailyMatchPeopleNumber();
		int visiblePeopleCount = 0;
		int questPeopleCount = 0;
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchTeamData.MemberStatus memberStatus = teamData.GetMemberStatusAtIndex(i);
			Torteza.ea.CharObject memberObject = teamData.GetMemberModelAtIndex(i);
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex(i);
			// Once the cap is reached, every later member is hidden and marked as not taking part.
			// For example, with a cap of 3 and five members that can all be seen, members 0 to 2
			// are shown and members 3 and 4 become Nonparticipation.
			if(visiblePeopleCount >= PeopleNumber)
			{
				memberStatus.SetEnabledView(false);
				memberActionController.SetMemberPlayerStatus(EaMatchTeamData.MemberStatus.PlayerStatus.Nonparticipation);
			}
			else
			{
			if (memberStatus != null)
			{
				//クエスマーク点灯
				if (memberStatus.playerStatus == EaMatchTeamData.MemberStatus.PlayerStatus.Quest)
				{
						// Quests are counted only among members processed before the cap is
						// reached.
						++questPeopleCount;
					}
					
					//プレイヤー非表示
					if (memberStatus.IsVisiblePlayer())
					{
						// Only members that pass IsVisiblePlayer count toward the cap, so a hidden
						// member does not use up a slot.
						memberStatus.SetEnabledView(true);
						++visiblePeopleCount;
					}
					else
					{
						memberStatus.SetEnabledView(false);
					}
				
				// Pushes the updated status into the member's controller.
				memberActionController.SetMemberStatus(memberStatus);
			}
			}
		}

		// 味方チームのクエスト人数を設定.
		if (IsMyTeam())
		{
			// Only team 0 reports its quest count to the main UI.
			EaMatchBattleMainUI ui = EaMatchBattleMainUI.GetInstance();
			ui.SetQuestPlayerCountInMyTeam(questPeopleCount);
		}
	}

	/// <summary>
	/// Boss Questのマークの表示、非表示.
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleBossQuestMark(bool _visible)
	{
		// Showing the mark restarts its idle motion; the button that can be tapped is activated
		// only for team 0, so the opposing team's mark can be seen but not tapped.
		Torteza.ea.MonsterObject monsterObject = teamData.GetBossQuestMarkObject();
		GameObject buttonObject = teamData.GetBossQuestMarkSpriteObject();
		if (_visible)
		{
			monsterObject.PlayIdling (0f);
			monsterObject.SetVisible(true);

			if (IsMyTeam())
			{
				buttonObject.SetActive(true);
			}
			else
			{
				buttonObject.SetActive(false);
			}
		}
		else
		{
			// Hiding the mark always deactivates the button as well.
			monsterObject.SetVisible(false);
			buttonObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets up UI.
	/// </summary>
	public void SetupUI()
	{
		// Reads the same slot as teamData, again by teamNumber, and passes its battle data and
		// boss data to the main UI.
		EaMatchBattleMainUI ui = EaMatchBattleMainUI.GetInstance();
		EaMatchTeamData data = EaMatchBattleData.GetInstance().GetTeamDataAtIndex(teamNumber);
		ui.SetTeamData(teamNumber, data.GetBattleData(), data.GetBossData());
	}
	
	/// <summary>
	/// 戦闘終了後に呼ばれます
	/// </summary>
	/// <param name="isAllModel">If set to <c>true</c> is all model.</param>
	public void Destory(bool isAllModel = false)
	{
		// Turns off all of the team's models; the argument is not read.
		teamData.OffModelAll ();
	}

	/// <summary>
	/// Determines whether this instance is load done.
	/// </summary>
	/// <returns><c>true</c> if this instance is load done; otherwise, <c>false</c>.</returns>
	public bool IsLoadDone()
	{
		// These three calls pass the team data's loading state through unchanged, so a caller can
		// show loading progress as a current count against a maximum.
		return teamData.IsLoadDone ();
	}

	/// <summary>
	/// Gets the load count of the maximum.
	/// </summary>
	/// <returns>The load count.</returns>
	public int getLoadMaxCount()
	{
		return teamData.getLoadMaxCount ();
	}
	
	/// <summary>
	/// Gets the load count of the current.
	/// </summary>
	/// <returns>The current load count.</returns>
	public int getLoadCurrentCount()
	{
		return teamData.getLoadCurrentCount ();
	}
	
	/// <summary>
	/// 行動メンバーにメンバーコントローラーが設定されているかどうか
	/// </summary>
	/// <returns><c>true</c>, if action can was by membered, <c>false</c> otherwise.</returns>
	/// <param name="memberIndex">Member index.</param>
	public bool CanActionByMember(int memberIndex)
	{
		// Returns true only when a controller exists for that index.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (memberIndex);
		if(memberActionController == null)
		{
			return false;
		}
		return true;
	}



	/// <summary>
	/// Matchバトル情報をすぐセット.
	/// </summary>
	public void SyncBattleData()
	{
		// Every member is put back at its default position, has its action stopped and its shader
		// reset, and has its name hidden before the bosses are brought up to date.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			Torteza.ea.CharObject memberObject = teamData.GetMemberModelAtIndex(i);
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);

			memberActionController.ResetPosition ();
			memberActionController.StopAction ();
			memberActionController.ResetShader ();
			memberObject.SetVisiblePlayerName(false, true);
		}
		// Read once; if it is null, no boss is treated as current in the loop below.
		EaMatchBattleData.BossData bossData = teamData.GetBossData();

		Dictionary<string, EaMatchTeamData.MonsterData> dictionary = teamData.GetMonsterDataAll ();
		foreach(KeyValuePair<string, EaMatchTeamData.MonsterData> pair in dictionary)
		{
			Torteza.ea.MonsterObject monsterObject = pair.Value.modelObj;
			EaMatchBattleBossActionController bossActionController = teamData.GetBossActionForKey (pair.Key);
			// Every boss is put back at its default position and stopped first, whatever its
			// state.
			bossActionController.ResetPosition ();
			bossActionController.StopAction ();
			
			int bossType = pair.Value.bossType;
			int bossId = pair.Value.bossId;
			
			// If the current boss is still inactive, it plays its pop entrance; if it is already
			// active, it goes straight to the default shader and motion and is shown.
			if(bossData != null && teamData.IsCurrentBossByTypeAndId (bossType, bossId))
			{
				if(!monsterObject.obj.activeSelf)
				{
					// ボスがポップするアニメーションを再生.
					bossActionController.PlayPop(teamData.GetBossData(), 0, false);
				}
				else
				{
					// 通常モーションを再生.
					bossActionController.SetDefaultShader();
					bossActionController.SetDefaultMotion();
					monsterObject.SetVisible(true);
				}
			}
			else if(monsterObject.obj.activeSelf)
			{
				bossActionController.SetDefaultShader();
				monsterObject.SetVisible(false);
			}
		}

		//ボスのマークをセットアップ
		SetupModels();
	}

	/// <summary>
	/// プレイヤーの名前を消し始めるアニメーションを再生.
	/// </summary>
	public void PlayHiddenMemberNameAnimation()
	{
		// Starts the name fade-out for every member slot, with a duration argument of 1.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			Torteza.ea.CharObject memberObject = teamData.GetMemberModelAtIndex(i);
			memberObject.PlayHiddenNameAniamtion(1f);
		}
	}
	/// <summary>
	/// プレイヤーの名前を表示し始めるアニメーションを再生.
	/// </summary>
	public void PlayPopMemberNameAnimation()
	{
		int memberMax = teamData.GetMemberMax();
		// Names appear one after another, 0.2 apart, counting only enabled members. For example,
		// if members 0, 2 and 3 are enabled, they start at delays 0, 0.2 and 0.4.
		float delay = 0f;
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchTeamData.MemberStatus memberStatus = teamData.GetMemberStatusAtIndex(i);
			if(!memberStatus.IsEnabledView())
			{
				continue;
			}
			Torteza.ea.CharObject memberObject = teamData.GetMemberModelAtIndex(i);
			memberObject.SetVisiblePlayerName(true, true);
			// Alpha is set to zero first, so the pop animation fades in from fully clear.
			memberObject.SetPlayerNameAlpha(0f);
			memberObject.PlayPopNameAniamtion(1.5f, delay);
			delay += 0.2f;
		}
	}
	
	/// <summary>
	/// プレイヤーのクエスマークの表示、非表示.
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleMemberMark(bool _visible)
	{
		// Only members whose status is Quest and who have a mark object are changed; all other
		// marks are left as they are.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchTeamData.MemberData memberData = teamData.GetMemberDataAtIndex(i);
			EaMatchTeamData.MemberStatus memberStatus = teamData.GetMemberStatusAtIndex(i);
			if (memberStatus.playerStatus == EaMatchTeamData.MemberStatus.PlayerStatus.Quest &&
				memberData.questMarkObj != null)
			{
				memberData.questMarkObj.SetVisible(_visible);
			}
		}
	}

	/// <summary>
	/// 通常攻撃(1人).
	/// </summary>
	/// <param name="actionMember">Action member.</param>
	/// <param name="damage">Damage.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool AttackNormal(int actionMember, long damage, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// Without boss data there is nothing to attack, so nothing plays and the method returns
		// false.
		if (teamData.GetBossData() == null)
		{
			return false;
		}
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionMember);
		// The controller returns the list of processes it scheduled, and the end callback is tied
		// to that list.
		ArrayList processArray = memberActionController.PlayNormalAttack(damage, delay, null);
		memberActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}



	/// <summary>
	/// 通常攻撃(1人)履歴から再生.
	/// </summary>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool AttackNormalByHistory(EaMatchBattleHistoryData.BaseAttackAction actionData, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// This history version takes the acting member and the damage from the recorded action
		// instead of from separate arguments.
		if (teamData.GetBossData() == null)
			return false;
		
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionData.actionMember);
		ArrayList processArray = memberActionController.PlayNormalAttack(actionData, delay);
		memberActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}

	/// <summary>
	/// 通常攻撃プレイヤー自身.
	/// </summary>
	/// <returns><c>true</c>, if normal by myself was attacked, <c>false</c> otherwise.</returns>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	public bool AttackNormalByMyself(EaMatchBattleHistoryData.BaseAttackAction actionData, float delay = 0f)
	{
		// Unlike the other attack methods, this one uses its own end callback, which clears the
		// flag read by IsPlayingAttackByMyself.
		if (teamData.GetBossData() == null)
		{
			return false;
		}
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionData.actionMember);
		ArrayList processArray = memberActionController.PlayNormalAttackByMyself(actionData, delay);
		memberActionController.SetEndCallback (processArray, OnEndAttackMyself, null);
		// The flag is set after the callback is registered and stays true until OnEndAttackMyself
		// runs.
		isPlayingAttackMyself = true;
		return true;
	}
	
	/// <summary>
	/// 全力攻撃(1人).
	/// </summary>
	/// <param name="actionMember">Action member.</param>
	/// <param name="damage">Damage.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public void AttackBest(int actionMember, long damage, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// Unlike the other attack methods, this one has no boss data check and returns nothing.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionMember);
		ArrayList processArray = memberActionController.PlayBestAttack(damage, delay, null);
		memberActionController.SetEndCallback (processArray, endCallback, endCallParam);
	}


	/// <summary>
	/// 全力攻撃(1人)履歴から再生.
	/// </summary>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool AttackBestByHistory(EaMatchBattleHistoryData.BaseAttackAction actionData, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		if (teamData.GetBossData() == null)
			return false;
		
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionData.actionMember);
		ArrayList processArray = memberActionController.PlayBestAttack(actionData, delay);
		memberActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}
	/// <summary>
	/// 全力攻撃プレイヤー自身.
	/// </summary>
	/// <returns><c>true</c>, if best by myself was attacked, <c>false</c> otherwise.</returns>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	public bool AttackBestByMyself(EaMatchBattleHistoryData.BaseAttackAction actionData, float delay = 0f)
	{
		if (teamData.GetBossData() == null)
		{
			return false;
		}
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (actionData.actionMember);
		ArrayList processArray = memberActionController.PlayBestAttackByMyself(actionData, delay);
		memberActionController.SetEndCallback (processArray, OnEndAttackMyself, null);
		isPlayingAttackMyself = true;
		return true;
	}

	/// <summary>
	/// スキル使用(1人).
	/// </summary>
	/// <returns><c>true</c>, if use skill was played, <c>false</c> otherwise.</returns>
	/// <param name="skillData">Skill data.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool PlayUseSkill(EaMatchBattleHistoryData.UseSkillAction skillData, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// Has no boss check and always returns true.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (skillData.actionMember);
		ArrayList processArray = memberActionController.PlayUseSkill(skillData, delay, null, false);
		memberActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}

	/// <summary>
	/// スキル使用プレイヤー自身.
	/// </summary>
	/// <param name="skillData">Skill data.</param>
	/// <param name="delay">Delay.</param>
	public void PlayUseSkillByMyself(EaMatchBattleHistoryData.UseSkillAction skillData, float delay = 0f)
	{
		// Always uses member 0, the player's own slot; skillData.actionMember is not read here.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (0);
		memberActionController.PlayUseSkillByMyself (skillData, delay);
	}

	/// <summary>
	/// ボスのポップ.
	/// </summary>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool PopBoss(EaMatchBattleHistoryData.EnemyPopAction actionData, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// The boss is looked up from the data carried by the action; if no controller matches,
		// nothing plays and the method returns false.
		EaMatchBattleBossActionController bossActionController = teamData.GetBossActionByData (actionData.bossData);
		if(bossActionController == null)
		{
			return false;
		}

		ArrayList processArray = bossActionController.PlayPop(actionData, delay);
		bossActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}


	/// <summary>
	/// ボスが履歴からダメージを受ける.
	/// </summary>
	/// <param name="actionData">Action data.</param>
	/// <param name="delay">Delay.</param>
	/// <param name="endCallback">End callback.</param>
	/// <param name="endCallParam">End call parameter.</param>
	public bool PlayBossDamageByHistory(EaMatchBattleHistoryData.BaseAttackAction actionData, float delay = 0f, System.Action<object> endCallback = null, object endCallParam = null)
	{
		// Damage always plays on the current boss, not on a boss named in the action.
		if (teamData.GetBossData() == null)
			return false;

		// ダメージ受けは、今戦っているボスのみの処理.
		EaMatchBattleBossActionController bossActionController = teamData.GetBossActionCurrent();
		ArrayList processArray = bossActionController.PlayDamageMyself(actionData, delay);
		bossActionController.SetEndCallback (processArray, endCallback, endCallParam);
		return true;
	}

	/// <summary>
	/// 敵のオブジェクトのトランスフォームし初期化する.
	/// </summary>
	public void ResetBossTransform()
	{
		// Every boss, current or not, is put back at its default position and rotation.
		Dictionary<string, EaMatchTeamData.MonsterData> dictionary = teamData.GetMonsterDataAll ();
		foreach(KeyValuePair<string, EaMatchTeamData.MonsterData> pair in dictionary)
		{
			EaMatchBattleBossActionController bossActionController = teamData.GetBossActionForKey(pair.Key);
			bossActionController.ResetPosition();
			bossActionController.ResetRotation();
		}
	}
	
	/// <summary>
	/// メンバーのキャラクターオブジェクト取
	/// </summary>
	/// <returns>The member character object at index.</returns>
	/// <param name="index">Index.</param>
	public Torteza.ea.CharObject GetMemberCharObjectAtIndex(int index)
	{
		// Both getters pass the index straight to the team data; the name comes from the
		// character's Info.
		return teamData.GetMemberModelAtIndex(index);
	}
	
	/// <summary>
	/// メンバーのIndex
	/// </summary>
	/// <returns>The member name at index.</returns>
	/// <param name="index">Index.</param>
	public string GetMemberNameAtIndex(int index)
	{
		Torteza.ea.CharObject charObject = GetMemberCharObjectAtIndex(index);
		return charObject.Info.Name;
	}

	/// <summary>
	/// メンバーのゲームオブジェクト
	/// </summary>
	/// <returns>The member game object at index.</returns>
	/// <param name="index">Index.</param>
	public GameObject GetMemberGameObjectAtIndex(int index)
	{
		return teamData.GetMemberGameObjectAtIndex(index);
	}

	/// <summary>
	/// メンバー全員の表示、非表示
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleMemberAll(bool _visible)
	{
		// Each member goes through SetVisibleMemberAtIndex, so members whose view is disabled stay
		// hidden even when _visible is true.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			SetVisibleMemberAtIndex(i, _visible);
		}
	}

	/// <summary>
	/// プレイヤー以外の表示、非表示
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleOtherThanPlayer(bool _visible)
	{
		int memberMax = teamData.GetMemberMax();
		// Starts at 1, so member 0, the player, is skipped.
		for (int i = 1; i < memberMax; ++i)
		{
			SetVisibleMemberAtIndex(i, _visible);
		}
	}

	/// <summary>
	/// 指定したメンバー以外の表示、非表示.
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	/// <param name="memberIndexs">Member indexs.</param>
	public void SetVisibleOtherThanMember(bool _visible, int[] memberIndexs)
	{
		// Members listed in memberIndexs are skipped and the rest are set. For example, with four
		// members and {1, 3}, only members 0 and 2 change; a null array changes them all.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			bool isVisible = false;
			
			if(memberIndexs != null)
			{
				for(int memberIndex = 0; memberIndex < memberIndexs.Length; memberIndex++)
				{
					if(i == memberIndexs[memberIndex])
					{
						isVisible = true;
						break;
					}
				}
			}
			if(!isVisible)
			{
				SetVisibleMemberAtIndex(i, _visible);
			}
		}
	}

	/// <summary>
	/// メンバーを個別に表示、非表示
	/// </summary>
	/// <param name="_index">Index.</param>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleMemberAtIndex(int _index, bool _visible)
	{
		// A member whose view is disabled is always set to hidden, whatever is asked for.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (_index);
		EaMatchTeamData.MemberStatus memberStatus = teamData.GetMemberStatusAtIndex(_index);
		if (memberStatus.IsEnabledView())
		{
			memberActionController.SetVisible (_visible, memberStatus);
		}
		else
		{
			memberActionController.SetVisible (false, memberStatus);
		}
	}

	/// <summary>
	/// メンバーのステータス手動変更.
	/// </summary>
	/// <param name="_index">Index.</param>
	/// <param name="memberStatus">Member status.</param>
	public void SetMemberStatus(int _index, EaMatchTeamData.MemberStatus memberStatus)
	{
		// Changes only the controller's copy of the status; the team data's view flags are not
		// recomputed here.
		EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex(_index);
		memberActionController.SetMemberStatus (memberStatus);
	}

	/// <summary>
	/// メンバーのステータス情報を取得.
	/// </summary>
	/// <returns>The member status.</returns>
	/// <param name="_index">Index.</param>
	public EaMatchTeamData.MemberStatus GetMemberStatus(int _index)
	{
		return teamData.GetMemberStatusAtIndex (_index);
	}
	/// <summary>
	/// 現在のボスの表示、非表示
	/// </summary>
	/// <param name="_visible">If set to <c>true</c> _visible.</param>
	public void SetVisibleBoss(bool _visible)
	{
		// Does nothing when there is no current boss model.
		Torteza.ea.MonsterObject monsterObject = teamData.GetBossModelCurrent();
		if(monsterObject != null)
		{
			monsterObject.SetVisible(_visible);
		}
	}

	/// <summary>
	/// ボスの自動モーション再生.
	/// </summary>
	public void PlayBossAutoMotion()
	{
		// The automatic motion starts after a random delay between 0 and 2.
		EaMatchBattleBossActionController bossActionController = teamData.GetBossActionCurrent();
		if (bossActionController != null)
		{
			float delay = UnityEngine.Random.Range(0f, 2f);
			bossActionController.SetEnabledAuto(true, delay);
		}
	}

	/// <summary>
	/// ボスの自動モーション停止.
	/// </summary>
	public void StopBossAutoMotion()
	{
		EaMatchBattleBossActionController bossActionController = teamData.GetBossActionCurrent();
		if (bossActionController != null)
		{
			// Turning auto off passes -1 as the delay.
			bossActionController.SetEnabledAuto(false, -1f);
		}
	}

	/// <summary>
	/// メンバー全員の動きを一時的に止める.
	/// </summary>
	public void PauseMemberAllAction()
	{
		// Pause and resume go through every member slot; OnStartChangeCamera uses them for the
		// opposing team.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);
			memberActionController.PauseAction ();
		}
	}

	/// <summary>
	/// メンバー全員の動きを再開する.
	/// </summary>
	public void ResumeMemberAllAction()
	{
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);
			memberActionController.ResumeAction ();
		}
	}

	/// <summary>
	/// プレイヤー全員をジャンプ.
	/// </summary>
	public void PlayJumpMemberAll()
	{
		// Every member jumps at once, with no delay.
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);
			memberActionController.PlayJump(0f);
		}
	}

	/// <summary>
	/// プレイヤー全員をダメージモーション.
	/// </summary>
	public void PlayDamageMemberAll()
	{
		int memberMax = teamData.GetMemberMax();
		for (int i = 0; i < memberMax; ++i)
		{
			// Only members that are idling play the damage motion, so actions already running are
			// not cut off.
			EaMatchBattlePlayerActionController memberActionController = teamData.GetMemberActionControllerAtIndex (i);
			if(memberActionController.IsPlayingIdling())
			{
				memberActionController.PlayDamage(0f);
			}
		}
	}

	/// <summary>
	/// プレイヤーが攻撃モーションを再生しているかどうか
	/// </summary>
	/// <returns><c>true</c>, if playing attack by myself was ised, <c>false</c> otherwise.</returns>
	public bool IsPlayingAttackByMyself()
	{
		// True from the start of an own-member attack until its end callback fires.
		return isPlayingAttackMyself;
	}

	/// <summary>
	/// プレイヤーの攻撃アニメーション終了.
	/// </summary>
	/// <param name="param">Parameter.</param>
	private void OnEndAttackMyself(object param)
	{
		isPlayingAttackMyself = false;
	}

	/// <summary>
	/// 味方チームかどうか
	/// </summary>
	/// <returns><c>true</c> if this instance is my team; otherwise, <c>false</c>.</returns>
	private bool IsMyTeam()
	{
		// Team 0 is the player's team.
		if (teamNumber == 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// チームのカラー.
	/// </summary>
	/// <returns>The team color.</returns>
	private Color GetTeamColor()
	{
		// Team 0 gets (0, 198/255, 1), about (0, 0.78, 1); every other team gets pure red.
		if (IsMyTeam())
		{
			// レガシーフォーム ブルー.
			return new Color(0, 198f / 255, 1);
		}
		return Color.red;
	}
	
	
	/// <summary>
	/// 視点が変わり始める. 
	/// </summary>
	/// <param name="viewType">View type.</param>
	public void OnStartChangeCamera(EaMatchBattleCamera.ViewType viewType)
	{
		// The two teams react in mirror image: team 0 hides its boss info when the view turns
		// Right; the other team hides its info and pauses its members when the view turns Left,
		// and resumes them otherwise.
		EaMatchBattleTeamUI ui = EaMatchBattleMainUI.GetInstance().GetTeamUiScript(teamNumber);
		if (IsMyTeam())
		{
			if (viewType == EaMatchBattleCamera.ViewType.Right)
			{
				HiddenBossInfo ();
			}
			else
			{
				ShowBosssInfo();
			}
		}
		else
		{
			if (viewType == EaMatchBattleCamera.ViewType.Left)
			{
				PauseMemberAllAction ();
				HiddenBossInfo ();
			}
			else
			{
				ResumeMemberAllAction ();
				ShowBosssInfo();
			}
		}
	}

	/// <summary>
	/// 視点が変え終わった.
	/// </summary>
	/// <param name="viewType">View type.</param>
	public void OnEndChangeCamera(EaMatchBattleCamera.ViewType viewType)
	{
		
	}

	/// <summary>
	/// ボスのHP.
	/// </summary>
	private void ShowBosssInfo()
	{
		// Boss info shows only while boss data exists, and combo info shows only while the combo
		// count is above zero.
		EaMatchBattleTeamUI ui = EaMatchBattleMainUI.GetInstance().GetTeamUiScript(teamNumber);
		
		if (teamData.GetBossData() != null)
		{
			ui.SetVisibleBossInfo(true);
		}
		else
		{
			ui.SetVisibleBossInfo(false);
		}

		if (ui.GetViewComboCount() > 0)
		{
			ui.SetVisibleComboInfo(true);
		}
		else
		{
			ui.SetVisibleComboInfo(false);
		}
		
	}
	
	/// <summary>
	/// Hiddens the boss info.
	/// </summary>
	void HiddenBossInfo()
	{
		// Hides the boss and combo info together, whatever state they are in.
		EaMatchBattleTeamUI ui = EaMatchBattleMainUI.GetInstance().GetTeamUiScript(teamNumber);
		ui.SetVisibleBossInfo(false);
		ui.SetVisibleComboInfo(false);
	}
}

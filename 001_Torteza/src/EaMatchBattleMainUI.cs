using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Main battle screen. Holds both team UIs in teamUiArray, where index 0 is the player's own team
/// and index 1 is the opposing team. A static instance is set in Awake and cleared in OnDestroy.
/// </summary>
public class EaMatchBattleMainUI : EaMatchBaseUI
{
	#region Var components

	/// <summary>
	/// FPSラベル
	/// </summary>
	public UILabel fpsLabel;

	/// <summary>
	/// 中央線スプライト
	/// </summary>
	public UISprite centerLineSprite;

	/// <summary>
	/// 残り時間ラべル
	/// </summary>
	public UILabel remainingTimeLabel;

	/// <summary>
	/// 自分チームのUIスクリプト
	/// </summary>
	public EaMatchBattleTeamUI myTeamUiScript;

	/// <summary>
	/// 相手チームのUIスクリプト
	/// </summary>
	public EaMatchBattleTeamUI otherTeamUiScript;

	/// <summary>
	/// オプション用UIスクリプト
	/// </summary>
	public EaMatchBattleOptionUI optionUiScript;

	/// <summary>
	/// アクションUIスクリプト
	/// </summary>
	public EaMatchBattleActionUI actionUiScript;

	/// <summary>
	/// TPUIスクリプト
	/// </summary>
	public EaMatchBattleTpUI tpUiScript;

	/// <summary>
	/// 会話UIスクリプト
	/// </summary>
	public EaMatchBattleTalkUI talkUiScript;

	/// <summary>
	/// スキルUIスクリプト
	/// </summary>
	public EaMatchBattleSkillUI skillUiScript;

	/// <summary>
	/// 自分のチームのクエスト情報UIスクリプト
	/// </summary>
	public EaMatchBattleQuestInfoUI myTeamQuestInfoUiScript;

	/// <summary>
	/// 戦闘をスキップするUIスクリプト
	/// </summary>
	public EaMatchBattleSkipUI skipUiScript;

	/// <summary>
	/// 掲示板に新着を追加
	/// </summary>
	public UISprite newBbsIcon;

	/// <summary>
	/// デバッグ用UIスクリプト
	/// </summary>
	public EaMatchDebugUI debugUiScript;

	#endregion

	#region Var deletages

	/// <summary>
	/// 通常攻撃時のコールバック
	/// </summary>
	public Action callbackAttackNormal;

	/// <summary>
	/// 会心の一撃のロールバック
	/// </summary>
	public Action callbackAttackBest;

	/// <summary>
	/// スキルを使うボタンが押された時のコールバック
	/// </summary>
	public Action callbackUseSkill;

	/// <summary>
	/// クエスト画面へ進むボタンのコールバック
	/// </summary>
	public Action callbackToQuest;

	/// <summary>
	/// デバッグのリロード時のコールバック
	/// </summary>
	public Action callbackReload;

	/// <summary>
	/// 戦闘をスキップした時のコールバック
	/// </summary>
	public Action callbackBattleSkip;

	/// <summary>
	/// トキカの仙水を使って回復した際のコールバック
	/// </summary>
	public Action callbackToRecoverTp;

	/// <summary>
	/// 掲示板を開く時のコールバック
	/// </summary>
	public Action callbackBbs;

	/// <summary>
	/// 戦闘記録が押された時のコールバック
	/// </summary>
	public Action callbackLog;

	/// <summary>
	/// 自分のチームのスキル一覧を開いた時のコールバック
	/// </summary>
	public Action callbackOpenMyTeamSkill;

	/// <summary>
	/// 相手のチームのスキル一覧を開いた時のコールバック
	/// </summary>
	public Action callbackOpenOtherTeamSkill;

	/// <summary>
	/// デバッグ用にスキルを使った時のコールバック
	/// </summary>
	public Action callbackDebugSkill;

	/// <summary>
	/// デバッグ用で一致対戦へ飛んだ時のコールバック
	/// </summary>
	public Action callbackDebugVersus;

	/// <summary>
	/// ホームやそのほかに戻る時のコールバック
	/// </summary>
	public Action<Torteza.ea.SceneMatchMainBattle.ExitType> callbackExit;

	/// <summary>
	/// カメラを変更した時のコールバック
	/// </summary>
	public Action<EaMatchBattleCamera.ViewType> callbackCameraChange;

	#endregion

	/// <summary>
	/// チームUIのリスト
	/// </summary>
	private List<EaMatchBattleTeamUI> teamUiArray = new List<EaMatchBattleTeamUI>();

	/// <summary>
	/// レイアウトマネージャー
	/// </summary>
	private Gui.LayoutManager lm;

	/// <summary>
	/// webviewのロードを待つ or 待った時
	/// </summary>
	private bool isWaitWebView = false;

	/// <summary>
	/// ハート加算が終了した時に呼ばれるコールバック
	/// </summary>
	private Action heartsUpCompleteCallback;

	/// <summary>
	/// セットアップ用のインスタンス
	/// </summary>
	private static EaMatchBattleMainUI instance = null;

	/// <summary>
	/// インスタンスを返す
	/// </summary>
	/// <returns></returns>
	public static EaMatchBattleMainUI GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;

		//リストに追加
		this.teamUiArray.Add(this.myTeamUiScript);
		// The order of these two Add calls fixes the team numbers used by every indexed method
		// below.
		this.teamUiArray.Add(this.otherTeamUiScript);

		this.lm = Gui.LayoutManager.GetInstance();
	}

	// Use this for initialization
	new void Start ()
	{
		if (this.myTeamUiScript != null) {
			this.myTeamUiScript.SetTeamNumber(0);
		}
		if (this.otherTeamUiScript != null) {
			this.otherTeamUiScript.SetTeamNumber(1);
		}

		//デバッグモード確認
		if (EaMatchBattleRequest.IsDebugMode && this.debugUiScript != null) {
			this.debugUiScript.gameObject.SetActive(true);
		}
	}
	
	// Update is called once per frame
	new void Update ()
	{
		//基本Update()
		base.Update();

		this.UpdateFps();
		this.UpdateRemainingTime();
		this.UpdateWaitWebView();

		//ハート数字の遷移中かどうか
		if (this.IsPlayingCountUpHearts()) {
			//ハートの割合ゲージを更新
			this.UpdateHeartsGauge();
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// fpsを更新する
	/// </summary>
	private void UpdateFps()
	{
		if (this.fpsLabel == null) {
			return;
		}

		// A zero delta gives an infinite value; for example, a delta of 0.016 s shows 62.500 FPS.
		this.fpsLabel.text = (1.0f / this.uiDeltaTime).ToString("0.000") + " FPS";
	}

	/// <summary>
	/// 残り時間の更新
	/// </summary>
	private void UpdateRemainingTime()
	{
		if (this.remainingTimeLabel != null) {
			EaMatchBattleData.CommonData data = EaMatchBattleData.GetInstance().GetCommonData();

			if (data != null) {
				TimeSpan time = data.remainingTimeSpan;

				TimeSpan deltaTime = System.TimeSpan.FromSeconds(this.uiDeltaTime);
				
				// Counts down the shared remaining time each frame by the measured delta and
				// writes the result back to the data, so the UI drives the clock between syncs. It
				// is clamped at zero.
				time = time.Subtract(deltaTime);
				if (time.TotalSeconds < 0) {
					time = TimeSpan.Zero;
				}
				this.remainingTimeLabel.text = "残り時間 " + EaMatchBattleUtility.GetStringMMSS(time);
				data.remainingTimeSpan = time;
			}
		}
	}

	/// <summary>
	/// Webviewの待ち状態の更新
	/// </summary>
	private void UpdateWaitWebView()
	{
		// Closes the loading indicator only after every web view has finished loading.
		if (this.isWaitWebView) {
			if (this.lm.IsLoadFinishedAll()) {
				lm.CloseIndicator("[EaMatchBattleMainUI] UpdateWaitWebView");
				this.isWaitWebView = false;
			}
		}
	}

	#region Public functions

	/// <summary>
	/// Syncs the common data.
	/// </summary>
	public void SyncCommonData()
	{
		EaMatchBattleData data = EaMatchBattleData.GetInstance();
		
		this.SetupCommonData(data.GetCommonData());
	}
	/// <summary>
	/// Syncs the battle data.
	/// </summary>
	public void SyncBattleData()
	{
		EaMatchBattleData data = EaMatchBattleData.GetInstance();
		EaMatchBattleData.CommonData commonData = data.GetCommonData();

		//セットアップ
		this.SetupCommonData(commonData);
		
		EaMatchTeamData mydata = data.GetMyTeamData();
		EaMatchTeamData otherdata = data.GetOtherTeamData();
		
		//自分のチーム
		if (this.myTeamUiScript != null) {
			// Reads team data without null checks, so both teams' data must exist before syncing.
			this.myTeamUiScript.SetUpBattleData(mydata.GetBattleData());
			EaMatchBattleData.BossData bossData = mydata.GetBossData();
			this.myTeamUiScript.SetUpBossData(bossData,false);

			//ボス キープレイヤー データがあるとき攻撃、ないときクエスト
			if (bossData == null) {
				this.ChangeActionUI(EaMatchBattleActionUI.Type.Quest);
			} else {
				this.ChangeActionUI(EaMatchBattleActionUI.Type.Attack);
			}
		}
		//相手のチーム
		if (this.otherTeamUiScript != null) {
			this.otherTeamUiScript.SetUpBattleData(otherdata.GetBattleData());
			this.otherTeamUiScript.SetUpBossData(otherdata.GetBossData(),false);
		}

		//ハートゲージの更新
		this.UpdateHeartsGauge();
	}

	/// <summary>
	/// Setups the common data.
	/// </summary>
	/// <param name="data">Data.</param>
	private void SetupCommonData(EaMatchBattleData.CommonData data)
	{
		//残り時間
		this.remainingTimeLabel.text = "残り時間 " + EaMatchBattleUtility.GetStringMMSS(data.remainingTimeSpan);
		//TP
		this.tpUiScript.SetTp(data.currentTp,data.maxTp);

		//TPボーナス
		this.actionUiScript.SetTpBonus(data.subAttackTp);

		//掲示板に新着がある場合
		if (data.newBbsCount > 0) {
			this.SetVisibleNewBbsIcon(true);
		} else {
			this.SetVisibleNewBbsIcon(false);
		}
	}

	/// <summary>
	/// 掲示板に新着を追加を表示をするかどうかを設定する
	/// </summary>
	/// <param name="visible"></param>
	private void SetVisibleNewBbsIcon(bool visible)
	{
		this.newBbsIcon.gameObject.SetActive(visible);
	}

	/// <summary>
	/// チームのデータをセットする
	/// </summary>
	/// <param name="teamNumber">Team number.</param>
	/// <param name="battleData">Battle data.</param>
	/// <param name="bossData">Boss data.</param>
	public void SetTeamData(int teamNumber,EaMatchBattleData.BattleData battleData,EaMatchBattleData.BossData bossData)
	{
		// teamNumber must be 0 or 1, as an index into teamUiArray.
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		
		if (ui != null) {
			ui.SetData(battleData,bossData);
		}

		//ハートゲージの更新
		this.UpdateHeartsGauge();
	}

	/// <summary>
	/// Sets up current boss data.
	/// </summary>
	public void SetupCurrentBossData(int teamNumber)
	{
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		
		if (ui != null) {
			EaMatchTeamData td = EaMatchBattleData.GetInstance().GetTeamDataAtIndex(teamNumber);
			ui.SetUpBossData(td.GetBossData(),true);
		}
	}

	/// <summary>
	/// モーションが終わってるかどうか
	/// </summary>
	/// <returns><c>true</c>, if end animation was ised, <c>false</c> otherwise.</returns>
	public bool IsEndAnimation()
	{
		// Always returns true.
		return true;
	}

	/// <summary>
	/// ダメージのテキストアニメーション位置を設定
	/// </summary>
	public void SetDamageAnimationPosition(int teamNumber, Vector3 worldPos)
	{
		// Converts a screen position to world space with the NGUI camera and drops z.
		Vector3 v = WLNGUITools.GetDefaultCamera().ScreenToWorldPoint(worldPos);
		v.z = 0;
		
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		if (ui != null) {
			ui.SetDamageAnimationPosition(v);
		}
	}

	/// <summary>
	/// ボスゲージのアニメーションを再生
	/// </summary>
	public void PlayBossGaugeAnimation(int teamNumber,long bossBeforeHp, long bossAfterHp, float animeScale = 1.0f)
	{
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		if (ui != null) {
			// For example, a boss going from 1000 to 750 HP gives a damage of 250.
			long damage = bossBeforeHp - bossAfterHp;
			ui.PlayBossGaugeAnimation(bossBeforeHp, damage, animeScale);
		}
	}

	/// <summary>
	/// ボスゲージをコンボ付きでアニメーションする
	/// </summary>
	/// <param name="teamNumber">Team number.</param>
	/// <param name="bossAfterHp">ダメージ後のボス体力</param>
	/// <param name="damage">ダメージ</param>
	/// <param name="combo">In Combo数</param>
	/// <param name="atkUp">参加者ー攻撃上昇値</param>
	public void PlayBossGaugeAnimationWithCombo(int teamNumber,long damage, int combo = 0, float atkUp = -1f, long bossAfterHp = -1, float animeScale = 1.0f)
	{
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		if (ui != null) {
			ui.PlayBossGaugeWithNumberAnimation(damage, bossAfterHp, animeScale);
			ui.SetComboInfo(combo,atkUp);
		}
	}

	/// <summary>
	/// アクションボタンの有効化
	/// </summary>
	/// <param name="b"></param>
	public void SetEnableOfActionUI(bool b)
	{
		this.actionUiScript.SetEnabled(b);
	}

	/// <summary>
	/// カウントダウン表示を有効化するかどうか
	/// </summary>
	/// <param name="b"></param>
	public void SetEnableCountDown(bool b)
	{
		this.myTeamUiScript.SetEnableCountDown(b);
		this.otherTeamUiScript.SetEnableCountDown(b);
	}

	/// <summary>
	/// コンボ情報の表示
	/// </summary>
	public void SetVisibleComboInfo(int teamNumber, bool b)
	{
		// GetTeamUiScript maps every nonzero teamNumber to the opposing team.
		EaMatchBattleTeamUI ui = this.GetTeamUiScript(teamNumber);
		ui.SetVisibleComboInfo(b);
	}

	/// <summary>
	/// コンボ一定時間の表示
	/// </summary>
	/// <param name="b"></param>
	public void SetVisibleComboTime(bool b)
	{
		this.myTeamUiScript.SetVisibleComboTime(b);
	}

	/// <summary>
	/// スキルカットインを再生する
	/// </summary>
	public void PlaySkillCutIn(int skillNumber,bool isCritical,string playerName)
	{
		this.skillUiScript.PlayCutIn(skillNumber, isCritical, playerName);
	}
	/// <summary>
	/// スキルカットインが離した時かどうか
	/// </summary>
	/// <returns><c>true</c>, if skill cut in was playinged, <c>false</c> otherwise.</returns>
	public bool IsEndSkillCutIn()
	{
		return !this.skillUiScript.IsPlaying();
	}

	/// <summary>
	/// アクションUIの状態を変更する
	/// </summary>
	/// <param name="type">Type.</param>
	public void ChangeActionUI(EaMatchBattleActionUI.Type type, bool isNow = false)
	{
		this.actionUiScript.ChangeType(type,isNow);
	}

	/// <summary>
	/// ボス情報の表示
	/// </summary>
	public void SetVisibleBossInfo(int teamNumber,bool visible)
	{
		EaMatchBattleTeamUI ui = this.teamUiArray[teamNumber];
		
		if (ui != null) {
			ui.SetVisibleBossInfo(visible);
		}
	}

	/// <summary>
	/// Pling the count down tp.
	/// </summary>
	/// <param name="subTp">Sub tp.</param>
	public void PlayCountDownTp(int subTp)
	{
		this.tpUiScript.CountDownTp(subTp);
	}

	/// <summary>
	/// ハートを取得した時のアニメーション
	/// </summary>
	/// <param name="teamNumber">チーム番号。自分のチームが 0 番相手が 1 番であること。</param>
	/// <param name="hearts">ハート数</param>
	/// <param name="callbackComplete">終了時のコールバック</param>
	public void PlayGetHeartsAnimation(int teamNumber, int hearts, Action callbackComplete = null)
	{
		EaMatchBattleTeamUI teamUiScript = this.teamUiArray[teamNumber];

		if (teamUiScript != null) {
			teamUiScript.PlayGetHeartsAnimation(hearts,callbackComplete);
		}
	}

	/// <summary>
	/// ハートを増やす
	/// </summary>
	/// <param name="addHearts">増やすハート数</param>
	/// <param name="callback">ハートゲージが満たされた時実行される</param>
	public void PlayCountUpHearts(int teamNumber,int addHearts,Action callback=null)
	{
		//ハートの数字をカウントアップし終わった時
		EaMatchBattleTeamUI teamUiScript = this.teamUiArray[teamNumber];
		if (teamUiScript != null) {
			teamUiScript.CountUpHearts(addHearts,this.OnUpdateHeartsCount);
			// The callback is stored in a single field, so a second count-up started before the
			// first finishes replaces the first callback.
			this.heartsUpCompleteCallback = callback;
		}
	}

	/// <summary>
	/// ハートを増やす
	/// </summary>
	/// <param name="fromHearts">基準となるハート数</param>
	/// <param name="toHearts">行き先のハート数</param>
	/// <param name="callback">ハートゲージが満たされた時実行される</param>
	public void PlayCountUpHearts(int teamNumber,int fromHearts,int toHearts,Action callback = null)
	{
		//ハートの数字をカウントアップし終わった時
		EaMatchBattleTeamUI teamUiScript = this.teamUiArray[teamNumber];
		if (teamUiScript != null) {
			teamUiScript.CountUpHearts(fromHearts,toHearts,this.OnUpdateHeartsCount);
			this.heartsUpCompleteCallback = callback;
		}
	}

	/// <summary>
	/// ハートゲージの更新
	/// </summary>
	public void UpdateHeartsGauge()
	{
		// Splits the heart gauge between the two teams in proportion to their heart counts. Equal
		// counts, including 0 and 0, give half each, which also avoids dividing by a zero total.
		long hearts = 0;
		EaMatchBattleData data = EaMatchBattleData.GetInstance();
		//ハート数リスト
		List<long> heartsList = new List<long>();
		//うまくいかない場合の 99% に対応する係数
		float numberCoefficient = 1.01f;
		
		//先にハートの全体数を合計
		//1種しかない判定用に一番最初の保持しとく（チーム０）
		long sameNumberFirstChecker = this.teamUiArray[0].heartsNumber.number;
		bool isSameNumber = true;
		// Assumes exactly two team UIs, both of them non-null.
		for (int i = 0; i < 2 ; i++) {
			EaMatchBattleTeamUI ui = this.teamUiArray[i];
			//足し算
			hearts += ui.heartsNumber.number;

			//リストに追加
			heartsList.Add(ui.heartsNumber.number);

			//ハート数が違うかどうかのチェック
			if (sameNumberFirstChecker != ui.heartsNumber.number) {
				isSameNumber = false;
			}
		}

		//ハート数が同じなら単に半分表示してあげる
		if (isSameNumber == true) {
			for (int i = 0; i < 2 ; i++) {
				//ハートの割合
				float prop = .5f;

				//ゲージスプライトを割合分設定
				EaMatchBattleTeamUI ui = this.teamUiArray[i];
				ui.heartsGaugeSprite.fillAmount = prop;
			}
			return;
		}


		//ハートの割合更新
		for (int i = 0; i < 2; i++) {
			//チームのハートの割合計算
			float propHearts = (float)((double)heartsList[i] / hearts);
			propHearts *= numberCoefficient;
			//ゲージスプライトを割合分設定
			EaMatchBattleTeamUI ui = this.teamUiArray[i];
			ui.heartsGaugeSprite.fillAmount = propHearts;
		}
	}

	/// <summary>
	/// クエスト参加人数をセットする
	/// </summary>
	/// <param name="count"></param>
	public void SetQuestPlayerCountInMyTeam(int count)
	{
		if (this.myTeamQuestInfoUiScript != null) {
			this.myTeamQuestInfoUiScript.SetPlayerCount(count);
		}
	}

	/// <summary>
	/// 会話を追加する
	/// </summary>
	/// <param name="playerName">プレイヤー名</param>
	/// <param name="talk">会話</param>
	public void AddTalk(string playerName,string talk)
	{
		if (this.talkUiScript != null) {
			this.talkUiScript.AddTalk(playerName,talk,false);
		}
	}

	/// <summary>
	/// 履歴から会話を再生するUIへ会話データを追加する
	/// </summary>
	/// <param name="data">データ</param>
	public void AddTalkByHistory(EaMatchTalkHistoryData data)
	{
		List<EaMatchTalkHistoryData.TalkData> list = data.GetData();
		
		foreach (EaMatchTalkHistoryData.TalkData v in list)
		{
			this.talkUiScript.AddTalk(v.playerName,v.talk,true);
		}
	}

	/// <summary>
	/// チームUIスクリプトを返す
	/// </summary>
	/// <param name="teamNumber">チーム番号</param>
	/// <returns></returns>
	public EaMatchBattleTeamUI GetTeamUiScript(int teamNumber)
	{
		if (teamNumber == 0) {
			return this.myTeamUiScript;
		}
		return this.otherTeamUiScript;
	}

	/// <summary>
	/// アニメーションを止める
	/// </summary>
	public void StopAniamtion()
	{
		for (int i = 0; i < this.teamUiArray.Count; i++) {
			this.teamUiArray[i].StopAnimation();
		}
	}

	/// <summary>
	/// 戦闘をスキップする機能を有効にする
	/// </summary>
	/// <param name="_enabled">有効にするにはTrue</param>
	public void SetEnabledBattleSkip(bool _enabled)
	{
		if (this.skipUiScript != null) {
			this.skipUiScript.SetEnabled(_enabled);
		}
	}

	#endregion

	/// <summary>
	/// ハートのカウントを更新した時
	/// </summary>
	private void OnUpdateHeartsCount()
	{
		//ハートの割合ゲージを更新
		this.UpdateHeartsGauge();

		//完了コールバック呼び出し
		if (this.heartsUpCompleteCallback != null) {
			// The callback is cleared after the call, so it fires at most once.
			this.heartsUpCompleteCallback();
			this.heartsUpCompleteCallback = null;
		}
	}

	/// <summary>
	/// ハート数字の遷移中かどうか
	/// </summary>
	/// <returns></returns>
	private bool IsPlayingCountUpHearts()
	{
		foreach (EaMatchBattleTeamUI ui in this.teamUiArray) {
			if (ui.heartsNumber.IsPlayingCountUp()) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 通常攻撃
	/// </summary>
	public void OnNormalAttack()
	{
		if (this.callbackAttackNormal != null) {
			this.callbackAttackNormal();
		}
	}
	/// <summary>
	/// 会心の一撃
	/// </summary>
	public void OnBestAttack()
	{
		if (this.callbackAttackBest != null) {
			this.callbackAttackBest();
		}
	}
	/// <summary>
	/// スキル発動
	/// </summary>
	public void OnUseSkill()
	{
		//確認ページへ
		string fromUrl = Web.LayoutUrl.GetUrl("daily-match/skill-confirm");
		this.lm.OpenSubmain(fromUrl,200);
		// The indicator is opened after the submain so the screen waits for it to load; Update
		// closes it once loading has finished.
		this.lm.OpenIndicator();	//ここで出すとロード待機できる。
		this.isWaitWebView = true;

		if (this.callbackUseSkill != null) {
			this.callbackUseSkill();
		}
	}
	/// <summary>
	/// クエスト画面へ
	/// </summary>
	public void OnToQuest()
	{
		if (this.callbackToQuest != null) {
			this.callbackToQuest();
		}
	}
	/// <summary>
	/// ホームへ
	/// </summary>
	public void OnToHome()
	{
		//終了
		if (this.callbackExit != null) {
			this.callbackExit(Torteza.ea.SceneMatchMainBattle.ExitType.Home);
		}
	}
	/// <summary>
	/// 戦闘記録を見る
	/// </summary>
	public void OnLog()
	{
		string fromUrl = Web.LayoutUrl.GetUrl("daily-match/submain-battle-log");
		this.lm.OpenSubmain(fromUrl,200);		//サブメイン。ロードを待つのはここで出すのが適切
		this.lm.OpenIndicator();				//ここで出すとロード待機できる。
		this.isWaitWebView = true;
		
		if (this.callbackLog != null) {
			this.callbackLog();
		}
	}
	/// <summary>
	/// 掲示板
	/// </summary>
	public void OnBbs()
	{
		string fromUrl = Web.LayoutUrl.GetUrl("daily-match/submain-bbs");
		this.lm.OpenSubmain(fromUrl,200);
		this.lm.OpenIndicator();	//ここで出すとロード待機できる。
		this.isWaitWebView = true;

		//掲示板の新着フラグを解除する
		this.SetVisibleNewBbsIcon(false);
		
		if (this.callbackBbs != null) {
			this.callbackBbs();
		}
	}
	/// <summary>
	/// TP回復へ
	/// </summary>
	public void OnTpRecover()
	{
		if (this.callbackToRecoverTp != null) {
			this.callbackToRecoverTp();
		}
	}
	/// <summary>
	/// 一致対戦概要へ
	/// </summary>
	public void OnAbout()
	{
		//終了
		if (this.callbackExit != null) {
			this.callbackExit(Torteza.ea.SceneMatchMainBattle.ExitType.About);
		}
	}
	/// <summary>
	/// 一致対戦ゲート一覧へ
	/// </summary>
	public void OnGateList()
	{
		//終了
		if (this.callbackExit != null) {
			this.callbackExit(Torteza.ea.SceneMatchMainBattle.ExitType.GateList);
		}
	}

	/// <summary>
	/// 設定
	/// </summary>
	public void OnSetting()
	{
		// Passes the current settings to the web view as a script call, with the people type
		// converted to an integer.
		string args = "setValues(" + (int)Torteza.GameSetting.DmPeopleType + "," + Torteza.GameSetting.DmEnabledPlayerEffect + ")";
		this.lm.OpenWebView(5,Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SETTING_DAILY_MATCH),args);
	}
	/// <summary>
	/// 自分のスキル一覧を開く
	/// </summary>
	public void OnOpenMyTeamSkill()
	{
		string fromUrl = Web.LayoutUrl.GetUrl("daily-match/submain-active-skill-list");
		this.lm.OpenSubmain(fromUrl,200);
		this.lm.OpenIndicator();	//ここで出すとロード待機できる。
		this.isWaitWebView = true;

		if (this.callbackOpenMyTeamSkill != null) {
			this.callbackOpenMyTeamSkill();
		}
	}
	/// <summary>
	/// 相手のスキル一覧を開く
	/// </summary>
	public void OnOpenOtherTeamSkill()
	{
		// The trailing /1 in the URL selects the opposing team's list.
		string fromUrl = Web.LayoutUrl.GetUrl("daily-match/submain-active-skill-list/1");
		lm.OpenSubmain(fromUrl,200);
		this.lm.OpenIndicator();	//ここで出すとロード待機できる。
		this.isWaitWebView = true;
		
		if (this.callbackOpenOtherTeamSkill != null) {
			this.callbackOpenOtherTeamSkill();
		}
	}
	/// <summary>
	/// スキップボタン
	/// 戦闘シーンのスキップを行う。
	/// </summary>
	public void OnBattleSkip()
	{
		if (this.callbackBattleSkip != null) {
			this.callbackBattleSkip();
		}
	}
	/// <summary>
	/// スキル発動
	/// スキルは自分のものから１つランダムに発動
	/// デバッグ機能になっている
	/// </summary>
	public void OnDebugUseSkill()
	{
		// The debug skill fires only while the action UI is enabled.
		if (this.actionUiScript.IsEnabled()) {
			if (this.callbackDebugSkill != null) {
				this.callbackDebugSkill();
			}
		}
	}
	/// <summary>
	/// 対戦相手へ
	/// デバッグ用で一致対戦へ移動する
	/// デバッグ機能になっている
	/// </summary>
	public void OnDebugVersus()
	{
		if (this.callbackDebugVersus != null) {
			this.callbackDebugVersus();
		}
	}
	/// <summary>
	/// リロード
	/// リロードをかけて通信しなおす
	/// </summary>
	public void OnReload()
	{
		if (this.callbackReload != null) {
			this.callbackReload();
		}
	}
	/// <summary>
	/// カメラ左
	/// </summary>
	public void OnChangeCamera0()
	{
		if (this.callbackCameraChange != null) {
			this.callbackCameraChange(EaMatchBattleCamera.ViewType.Left);
		}
	}
	/// <summary>
	/// カメラ中央
	/// </summary>
	public void OnChangeCamera1()
	{
		if (this.callbackCameraChange != null) {
			this.callbackCameraChange(EaMatchBattleCamera.ViewType.Center);
		}
	}
	/// <summary>
	/// カメラ右
	/// </summary>
	public void OnChangeCamera2()
	{
		if (this.callbackCameraChange != null) {
			this.callbackCameraChange(EaMatchBattleCamera.ViewType.Right);
		}
	}
	/// <summary>
	/// アプリ終了（Android のみに表示されているので iOS 対応を考慮していない
	/// </summary>
	public void OnQuit()
	{
		Application.Quit();
	}
	/// <summary>
	/// タイトルへ
	/// </summary>
	public void OnTitle()
	{
		Gui.LayoutManager.GetInstance().ChangeSceneTitle();
	}

}

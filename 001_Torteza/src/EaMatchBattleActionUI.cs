/*
 * Switches the 1on1 battle action panel between the attack and request layouts by playing named
 * animations on this object. A change requested while a transition animation is still running is
 * queued, and Update applies it once that animation stops. SetEnabled turns all four buttons on or
 * off, then disables each attack button whose TP cost, lowered by the shared battle data's
 * subAttackTp, is more than currentTp. SetTpBonus shows a cost-reduction sprite on both attack
 * buttons. Each frame, UpdateTpBonus counts the shared subTpTime down by uiDeltaTime, switches the
 * sprites to the alert animation under one minute, and hides them when the time is used up.
 */
using System;
using UnityEngine;

/// <summary>
/// E000125: バトル：1on1_プレイヤータイプ別の制御表示：攻撃タイプ・依頼タイプの出し分け
/// </summary>
public class EaMatchBattleActionUI : EaMatchBaseUI
{
	/**
     * @brief バトルで使用するUI種類別
     */
    public enum Type
    {
        /// <summary>
        /// None marks that no change is pending in nextType, and GetAnimationName returns an empty
        /// name for it.
        /// </summary>
        None,
        Attack, /** @brief 攻撃タイプ(最大TPで最強攻撃可能) */
        Quest,  /** @brief 依頼タイプ(AP決済可能) */
    };

	/// <summary>
	/// アニメーション名(依頼から攻撃に移行)
	/// </summary>
	const string ANIME_TO_ATTACK = "match_gui_action_to_attack";

	/// <summary>
	/// アニメーション名(攻撃から依頼に移行)
	/// </summary>
	const string ANIME_TO_QUEST = "match_gui_action_to_quest";

	/// <summary>
	/// アニメーション名(攻撃)
	/// </summary>
	const string ANIME_SET_ATTACK = "match_gui_action_set_attack";

	/// <summary>
	/// アニメーション名(依頼)
	/// </summary>
	const string ANIME_SET_QUEST = "match_gui_action_set_quest";

	/// <summary>
	/// TPn%アニメーション名(通常)
	/// </summary>
	const string ANIME_TP_NORMAL = "match_gui_action_tp_normal";

	/// <summary>
	/// TPn%アニメーション名(残り時間1分未満)
	/// </summary>
	const string ANIME_TP_ALERT = "match_gui_action_tp_alert";

	/// <summary>
	/// 必要TP(通常攻撃)
	/// </summary>
	const int TP_NORMAL_ATTACK = 2;
	/// <summary>
	/// 必要TP(最大攻撃)
	/// </summary>
	const int TP_BEST_ATTACK = 5;

	/// <summary>
	/// SetEnabled and UpdateEnabledAttackByTp use all four buttons directly, so they must be
	/// assigned.
	/// </summary>
	public UIButton normalAttackButton;
	public UIButton bestAttackButton;
	public UIButton skillButton;
	public UIButton questButton;
	/// <summary>
	/// Both TP sprites are shown, hidden and animated together and share defaultTpPos, which Awake
	/// captures from normalAttackTpSprite.
	/// </summary>
	public UISprite normalAttackTpSprite;
	public UISprite bestAttackTpSprite;

	/// <summary>
	/// 現在のアクションUI種類
	/// </summary>
	Type currentType = Type.Attack;
	/// <summary>
	/// Holds the latest type requested during a running transition; Update applies it and then
	/// resets it to None.
	/// </summary>
	Type nextType = Type.None;
	/// <summary>
	/// isChanging stays true while currentAnimeName plays; Update polls the animation to clear it.
	/// </summary>
	bool isChanging = false;
	string currentAnimeName = string.Empty;
	/// <summary>
	/// Records the last argument of SetEnabled, even when the TP check has since disabled an attack
	/// button.
	/// </summary>
	bool isUiEnabled = true;

	/// <summary>
	/// TPボーナスの有効性
	/// </summary>
	bool isTpEnabled = false;
	/// <summary>
	/// Last TP animation started, so PlayTpBonusAnimation restarts the sprites only when its choice
	/// changes; it is emptied whenever the bonus is set or disabled.
	/// </summary>
	string tpAnimationName = string.Empty;
	Vector3 defaultTpPos = Vector3.zero;

	void Awake(){
		if (normalAttackTpSprite != null) {
			// SetTpBonus puts both sprites back at this position each time a bonus is applied.
			defaultTpPos = normalAttackTpSprite.transform.localPosition;
		}
	}

	/// <summary>
	/// 現在のアクションUIの状態を変更する
	/// </summary>
	public void ChangeType(Type _type, bool _isNow)
	{
		// 現在のタイプと違う場合のみ処理
		if (currentType == _type) {
			// currentType is set when a transition starts, so a repeat request for the type
			// already being shown or entered is dropped here.
			return;
		}

		// アニメーション再生
		string animeName = GetAnimationName(_type, _isNow);
		// The immediate path plays the "set" animation without touching isChanging or nextType.
		if (_isNow) {
			// 即時で変更
			base.animation.Play(animeName);
			currentType = _type;
		} else {
			// Only the latest deferred request survives: Quest and then Attack during one
			// transition leaves only Attack queued.
			if (isChanging) {
				// アニメーションが途中なので待たせる
				nextType = _type;
			} else {
				// アニメーションを再生
				if (!string.IsNullOrEmpty(animeName)) {
					base.animation.Play(animeName);
					currentType = _type;
					currentAnimeName = animeName;
					isChanging = true;
				}
			}
		}
	}

	/// <summary>
	/// 操作ボタン有効性の設定
	/// </summary>
	public void SetEnabled(bool b)
	{
		// The buttons are enabled first and the TP check runs after; in the reverse order an
		// unaffordable attack button would be turned back on.
		this.normalAttackButton.isEnabled = b;
		this.bestAttackButton.isEnabled = b;
		this.skillButton.isEnabled = b;
		this.questButton.isEnabled = b;
		this.UpdateEnabledAttackByTp();
		this.isUiEnabled = b;
	}

	/// <summary>
	/// TP不足の攻撃ボタンを無効化する
	/// </summary>
	private void UpdateEnabledAttackByTp()
	{
		EaMatchBattleData.CommonData cmnData = EaMatchBattleData.GetInstance().GetCommonData ();
		// subAttackTp lowers both costs. With currentTp 3 and subAttackTp 1, normal attack needs 1
		// and stays enabled, while best attack needs 4 and is disabled. This check only disables
		// buttons.
		if (cmnData.currentTp < (TP_NORMAL_ATTACK - cmnData.subAttackTp)) {
			this.normalAttackButton.isEnabled = false;
		}
		if (cmnData.currentTp < (TP_BEST_ATTACK - cmnData.subAttackTp)) {
			this.bestAttackButton.isEnabled = false;
		}
	}

	/// <summary>
	/// 操作ボタン有効性の取得
	/// </summary>
	public bool IsEnabled()
	{
		return this.isUiEnabled;
	}

	/// <summary>
	/// TPボーナス設定
	/// </summary>
	/// <param name="tpBonus">0以下で無効化</param>
	public void SetTpBonus(int tpBonus)
	{
		// A bonus of zero or less hides the TP sprites and stops their animations.
		bool enabled = false;
		if (0 < tpBonus) {
			enabled = true;
		}

		// UIの表示状態を切り替える
		this.SetEnabledTpBonus(enabled);

		// 表示コンテンツの更新
		if (enabled) {
			// The sprite name is built from the bonus, so a bonus of 2 looks up "minus_tp_2" on
			// both sprites.
			string tpSpriteName = "minus_tp_" + tpBonus;
			normalAttackTpSprite.spriteName = tpSpriteName;
			normalAttackTpSprite.color = Color.white;
			normalAttackTpSprite.transform.localPosition = this.defaultTpPos;
			bestAttackTpSprite.spriteName = tpSpriteName;
			bestAttackTpSprite.color = Color.white;
			bestAttackTpSprite.transform.localPosition = this.defaultTpPos;
		}

		// Tpボーナスアニメーション
		tpAnimationName = string.Empty;
	}

	/// <summary>
	/// Shows or hides both TP sprites. Disabling also stops their animations and clears
	/// tpAnimationName, so a later enable replays from the start.
	/// </summary>
	private void SetEnabledTpBonus(bool tpEnabled)
	{
		this.isTpEnabled = tpEnabled;
		this.normalAttackTpSprite.gameObject.SetActive(this.isTpEnabled);
		this.bestAttackTpSprite.gameObject.SetActive(this.isTpEnabled);

		// 無効の場合は、無効化する
		if (!this.isTpEnabled) {
			this.normalAttackTpSprite.animation.Stop ();
			this.bestAttackTpSprite.animation.Stop ();
			this.tpAnimationName = string.Empty;
		}
	}

	/// <summary>
	/// With 59 seconds left the alert animation is chosen, and with 61 seconds the normal one.
	/// Because it is called every frame, the sprites restart only when play begins and when the
	/// time crosses one minute.
	/// </summary>
	private void PlayTpBonusAnimation(System.TimeSpan time)
	{
		string newAnimationName = string.Empty;
		if (time.TotalMinutes < 1) {
			newAnimationName = ANIME_TP_ALERT;
		} else {
			newAnimationName = ANIME_TP_NORMAL;
		}

		// 前回と同じ場合は、処理しない
		if (this.tpAnimationName == null || !newAnimationName.Equals (this.tpAnimationName)) {
			normalAttackTpSprite.animation.Play (newAnimationName);
			bestAttackTpSprite.animation.Play (newAnimationName);
			this.tpAnimationName = newAnimationName;
		}
	}

	void Update()
	{
		base.Update();

		// アニメーションが終了しているかをチェック
		if (isChanging && !animation.IsPlaying(currentAnimeName)) {
			currentAnimeName = string.Empty;
			isChanging = false;
			// The queued type goes through ChangeType as a transition while isChanging is false.
			// That sets isChanging again, so chained changes each wait for the previous animation.
			if (nextType != Type.None) {
				ChangeType (nextType, false);
				nextType = Type.None;
			}
		}

		// Tp bonus
		this.UpdateTpBonus();
	}

	/// <summary>
	/// Writes the reduced time back to the common data's subTpTime. With 0.5 s left and a 0.6 s
	/// uiDeltaTime, -0.1 s is stored and the alert plays; the next frame sees a value of zero or
	/// less and hides the bonus.
	/// </summary>
	private void UpdateTpBonus()
	{
		if (!this.isTpEnabled) {
			return;
		}

		// 残り時間がなくなったら処理を中断する
		EaMatchBattleData.CommonData cmn = EaMatchBattleData.GetInstance ().GetCommonData();
		System.TimeSpan timeSpan = cmn.subTpTime;
		if (timeSpan.TotalSeconds <= 0) {
			this.SetEnabledTpBonus (false);
			return;
		}

		// 残り時間を更新して、表示を切り替える
		timeSpan = timeSpan.Subtract (System.TimeSpan.FromSeconds (this.uiDeltaTime));
		cmn.subTpTime = timeSpan;
		this.PlayTpBonusAnimation (timeSpan);
	}

	/// <summary>
	/// "set" names jump straight to a layout, while "to" names animate the transition; any other
	/// type yields an empty string.
	/// </summary>
	string GetAnimationName(Type _type, bool _isNow)
	{
		if (_isNow) {
			// 即時
			switch (_type) {
			case Type.Attack:
				return ANIME_SET_ATTACK;
			case Type.Quest:
				return ANIME_SET_QUEST;
			default:
				break;
			}
		} else {
			// 遷移
			switch (_type) {
			case Type.Attack:
				return ANIME_TO_ATTACK;
			case Type.Quest:
				return ANIME_TO_QUEST;
			default:
				break;
			}
		}

		return string.Empty;
	}
}

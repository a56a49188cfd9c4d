/*
 * Displays the chosen base item for the boost screen and alternates its stats between current
 * values and predicted results. UpdateInfo reads the shared BoostPlayerItemData instance, sets the
 * localized title and prompt for the screen mode, then either hides the item when nothing is
 * selected or fills every label through SetupSelectedInfo. While materials are chosen, Update
 * counts down a two-second timer, flips viewMode and redraws from local data without reloading the
 * icon. PlayExpGaugeAnimation tweens the base gauge with iTween, which calls back by method name
 * to set the fill and to fire the stored completion action once.
 */
using UnityEngine;

public class BoostBaseItemUI : BoostItemDetailUI
{
	// UI
	public BoostGoldUI goldUI = null;
	public UILabel titleLabel = null;
	public UILabel notSelectedLabel = null;

	// local
	enum ViewMode
	{
		Current = 0,
		Result
	}
	/// <summary>
	/// Current shows the base item as it is, and Result shows the values after boosting in
	/// resultColor; only SetupSelectedInfo reads this.
	/// </summary>
	ViewMode	viewMode = ViewMode.Current;

	readonly static float VIEW_CHANGE_SPAN = 2.0f;
	readonly static Color resultColor = new Color( 0.0f, 1.00f, 1.00f, 1.0f );

	/// <summary>
	/// A negative value means the toggle timer is not armed yet; Update counts it down only while
	/// it is above zero.
	/// </summary>
	float						viewSeconds  = -1;
	System.Action				callbackGauge;

	/// <summary>
	/// When false, Update never toggles, so the panel stays on whatever SetEnabledAutoChange last
	/// drew.
	/// </summary>
	bool		isEnabledAutoChange = true;


	const string LOCALIZE_KEY_BUILDUP_TITLE  = "boost_buildup_base_item_name";
	const string LOCALIZE_KEY_BUILDUP_TEXT   = "boost_buildup_base_select";
	const string LOCALIZE_KEY_EVOLUTION_TITLE  = "boost_evolution_base_item_name";
	const string LOCALIZE_KEY_EVOLUTION_TEXT   = "boost_evolution_base_select";
	


	// 更新
	public override void UpdateInfo( bool isUpdateIcon = true, bool isChangeViewMode = false )
	{
		var boostData = BoostPlayerItemData.GetInstance();
		var viewModeOut = boostData.GetViewMode();
		var info = boostData.baseItemInfo;

		// ベース装備のタイトル設定
		if( titleLabel != null && notSelectedLabel != null ){
			switch( viewModeOut ){
				case BoostMainUI.ViewMode.BuildUp :
					titleLabel.text       = Torteza.Localize.GetWord( LOCALIZE_KEY_BUILDUP_TITLE );
					notSelectedLabel.text = Torteza.Localize.GetWord( LOCALIZE_KEY_BUILDUP_TEXT );
					break;
				default :
					titleLabel.text       = Torteza.Localize.GetWord( LOCALIZE_KEY_EVOLUTION_TITLE );
					notSelectedLabel.text = Torteza.Localize.GetWord( LOCALIZE_KEY_EVOLUTION_TEXT );
					break;
			}
		}

		// 情報がなくなったら
		if( info == null ){
			SetupNotSelectedInfo();
			return;
		}

		// Arms the timer on the first call that has a base item; later resets happen in Update and
		// in the Result branch below.
		if( viewSeconds < 0 )
		{
			viewSeconds = VIEW_CHANGE_SPAN;
		}

		// With no materials the view is pinned to Current, and Update will not toggle it either.
		if( !boostData.HasSelectedMaterialItemAnyOne() ){
			viewMode = ViewMode.Current;
		}
		else if ( isChangeViewMode == true ) {
			// Jumps straight to Result and restarts the full span, so the result stays visible for
			// two seconds before the first flip back.
			viewMode = ViewMode.Result;
			viewSeconds = VIEW_CHANGE_SPAN;
		}

		// ベース装備の表示設定
		SetupSelectedInfo( info, isUpdateIcon );
	}



	public void SetEnabledAutoChange( bool _enabled )
	{
		isEnabledAutoChange = _enabled;

		// Disabling pins the view to Current and redraws at once; enabling only lets Update resume
		// toggling on its next expiry.
		if( !isEnabledAutoChange ){
			viewMode = ViewMode.Current;
			UpdateInfoFromLocal();
		}
	}

	// ゲージアニメーション
	public void PlayExpGaugeAnimation( ulong toExp, float time, System.Action _callbackEnd )
	{
		var boostData = BoostPlayerItemData.GetInstance();
		var info      = boostData.baseItemInfo;
		if( info != null ) {
			// ゲージの設定
			PlayExpGaugeAnimation( info.expCurrent, toExp, info.expMax, time, _callbackEnd );
		}	
	}

	// ゲージアニメーション
	public void PlayExpGaugeAnimation( ulong fromExp, ulong toExp, ulong maxExp, float time, System.Action _callbackEnd )
	{
		// Replaces any earlier callback, so if two animations overlap only the latest one's action
		// fires.
		callbackGauge = _callbackEnd;

		// Only the end point is clamped, so the gauge never passes full: from 300 to 1200 with max
		// 1000 tweens 0.3 to 1.0.
		if( toExp > maxExp ){
			toExp = maxExp;
		}

		float fromPer  = (float)fromExp / (float)maxExp;
		float toPer    = (float)toExp   / (float)maxExp;

		// iTween calls OnUpdateGaugeAnimation on this GameObject with each tweened float and
		// OnEndGaugeAnimation when time runs out.
		iTween.ValueTo (gameObject, iTween.Hash ("from", fromPer, 
		                                         "to",   toPer, 
		                                         "time", time, 
		                                         "easetype", iTween.EaseType.linear,
		                                         "onupdate", "OnUpdateGaugeAnimation",
		                                         "oncomplete", "OnEndGaugeAnimation"));

	}


	// ローカル情報から更新
	private void UpdateInfoFromLocal()
	{
		var boostData = BoostPlayerItemData.GetInstance();
		var info      = boostData.baseItemInfo;
		if( info != null ) {
			// ベース装備の表示設定
			SetupSelectedInfo( info, false );
		}	
	}


	private void SetupSelectedInfo( EaMaterialItemInfo info, bool isUpdateIcon )
	{
		var boostData     = BoostPlayerItemData.GetInstance();
		var viewModeOut = boostData.GetViewMode();
		
		// アイテム表示ルートのオブジェクトをアクティブに	
		itemRoot.gameObject.SetActive( true );
		
		// 未選択を非表示
		if( notSelectedLabel != null ){
			notSelectedLabel.gameObject.SetActive( false );
		}

		// アイコンの表示
		if( icon != null && isUpdateIcon && info.iconPattern >= 0 ){
			icon.Load( info.iconPattern, info.fileName, info.GetBonusName() );
		}

		// 名前の表示
		if( nameLabel != null ){
			nameLabel.text = info.itemName;
		}
		
		// 攻撃力の表示
		if( atkLabel != null )
		{
			if( info.atkCurrent > 0 )
			{
				// In Evolution mode attack always shows the current value; the result value
				// appears only in BuildUp while viewMode is Result. A value of zero or less shows
				// dashes in both modes.
				if( viewMode == ViewMode.Current || viewModeOut == BoostMainUI.ViewMode.Evolution ){
					atkLabel.text = info.atkCurrent.ToString();
					atkLabel.color = Color.white;
					atkLabel.fontStyle = FontStyle.Normal;
				}
				else
				{
					atkLabel.text = boostData.GetResultAtk().ToString();
					atkLabel.color = resultColor;
					atkLabel.fontStyle = FontStyle.Bold;
				}
			}
			else
			{
				atkLabel.text = "-----------";
			}
		}

		// 防御力の表示
		if( defLabel != null )
		{
			if( info.defCurrent > 0 )
			{
				// Same rule as attack: the result value appears only in BuildUp while viewMode is
				// Result.
				if( viewMode == ViewMode.Current || viewModeOut == BoostMainUI.ViewMode.Evolution ){
					defLabel.text = info.defCurrent.ToString();
					defLabel.color = Color.white;
					defLabel.fontStyle = FontStyle.Normal;
				}
				else
				{
					defLabel.text = boostData.GetResultDef().ToString();
					defLabel.color = resultColor;
					defLabel.fontStyle = FontStyle.Bold;
				}
			}
			else
			{
				defLabel.text = "-----------";
			}
		}

		// ゲージの設定
		if( expBarBaseSprite != null ){
			float per = 0;
			// per stays 0 when there is no experience, and it is reused below to place and clamp
			// the add bar.
			if( info.expCurrent > 0 ) {
				per = (float)info.expCurrent / (float)info.expMax;
				expBarBaseSprite.fillAmount = per;
			} else {
				expBarBaseSprite.fillAmount = 0;
			}

			if( expBarAddSprite != null ) {
				ulong gainExp = boostData.GetBoostExp();
				float perGain = (float)gainExp / (float)info.expMax;
				// Keeps base plus gain within one: per 0.7 with perGain 0.5 gives perGain 0.3.
				if( perGain + per > 1.0f ){
					perGain = 1 - per;
				}
				expBarAddSprite.fillAmount = perGain;

				// 算出して配置
				float posX = expBarBaseSprite.width * per;
				var pos = expBarBaseSprite.transform.localPosition;
				pos.x = posX;
				expBarAddSprite.transform.localPosition = pos;
			}
		}

		// 経験値数字
		if( expNumberLabel != null )
		{
			// The text always shows current plus boost gain, clamped: 800 plus 500 with max 1000
			// reads "1000/1000".
			ulong resultExp = info.expCurrent + boostData.GetBoostExp();
			if( resultExp > info.expMax ){
				resultExp = info.expMax;
			}
			expNumberLabel.text = resultExp.ToString() + "/" + info.expMax.ToString();
		}
		
		// スキルの表示
		if( skillLabel != null )
		{
			if( string.IsNullOrEmpty( info.skillName ) ){
				skillLabel.text = "-----------";
			}
			else
			{
				int resultSkillLevel = boostData.GetResultSkillLevel();
				// The result level is shown only in Result view and only when it is higher than
				// the current level.
				if( viewMode == ViewMode.Current || info.skillLevel >= resultSkillLevel ){
					skillLabel.text = info.skillName + " Lv " + info.skillLevel;
					skillLabel.color = Color.white;
					skillLabel.fontStyle = FontStyle.Normal;
				}
				else
				{
					skillLabel.text = info.skillName + " Lv " + resultSkillLevel;
					skillLabel.color = resultColor;
					skillLabel.fontStyle = FontStyle.Bold;
				}
			}
		}

		// Gold
		if( goldUI != null ){
			goldUI.UpdateNumber();
		}

		// EAランク
		if( raritySprite != null ){			
			raritySprite.spriteName = "rarity_" + info.rarity;
			// Resizes the sprite to the atlas size of the newly named sprite.
			raritySprite.SetDimensions( raritySprite.GetAtlasSprite().width, raritySprite.GetAtlasSprite().height );
		}

		// 武器のランク
		if( wizardSprite != null ){
			// Zero or less hides the icon instead of naming a sprite.
			if( info.wizard > 0 )
			{
				wizardSprite.gameObject.SetActive( true );
				wizardSprite.spriteName = "icon_wis_" + info.wizard;
			}
			else
			{
				wizardSprite.gameObject.SetActive( false );
			}
		}

		// 進化回数
		if( evolutionCountLabel != null ){
			if( boostData.GetViewMode() == BoostMainUI.ViewMode.Evolution ){
				if( viewMode == ViewMode.Current ) {
					// Outside Evolution mode the label is blanked; inside it, Current shows the
					// item's own count and Result shows the total of selected materials.
					evolutionCountLabel.text = Torteza.Localize.GetWord( "boost_evolution_name" ) + " " + info.evolutionCount + "/" + 4;
					evolutionCountLabel.color = Color.white;
					evolutionCountLabel.fontStyle = FontStyle.Normal;
				}
				else
				{
					evolutionCountLabel.text = Torteza.Localize.GetWord( "boost_evolution_name" ) + " " + boostData.GetSelectedTotalMaterialItems() + "/" + 4;
					evolutionCountLabel.color = resultColor;
					evolutionCountLabel.fontStyle = FontStyle.Bold;
				}
			}
			else
			{
				evolutionCountLabel.text = string.Empty;
			}
		}
	}


	/// <summary>
	/// Hides the item root and shows the prompt; gold is still refreshed so its result part hides
	/// along with the selection.
	/// </summary>
	private void SetupNotSelectedInfo()
	{
		// アイテム選択前
		itemRoot.gameObject.SetActive( false );
			
		if( notSelectedLabel != null ){
			notSelectedLabel.gameObject.SetActive( true );
		}

		// Gold
		if( goldUI != null ){
			goldUI.UpdateNumber();
		}
	}

	
	// 更新
	void Update()
	{	
		// 表示切替
		var boostData = BoostPlayerItemData.GetInstance();
		// Toggling runs only while auto change is enabled, a base item and at least one material
		// are chosen and the timer is armed.
		if( isEnabledAutoChange && boostData.baseItemInfo != null && boostData.HasSelectedMaterialItemAnyOne() && viewSeconds > 0 )
		{
			// On expiry the view flips and redraws, then the timer re-arms, so it alternates every
			// VIEW_CHANGE_SPAN seconds.
			viewSeconds -= Time.deltaTime;
			if( viewSeconds <= 0 )
			{
				if( viewMode == ViewMode.Current ){
					viewMode = ViewMode.Result;
				}else{
					viewMode = ViewMode.Current;
				}

				UpdateInfoFromLocal();

				viewSeconds = VIEW_CHANGE_SPAN;
			}
		}
	}


	// コールバック（ ゲージアニメーション更新 ）
	private void OnUpdateGaugeAnimation( float val )
	{	
		if( expBarBaseSprite != null ) {
			// Only the base bar follows the tween; the add bar keeps the position and fill set by
			// SetupSelectedInfo.
			expBarBaseSprite.fillAmount = val;
		}
	}

	// コールバック（ ゲージアニメーション終了 ）
	private void OnEndGaugeAnimation()
	{
		// Cleared after the call so the action runs once per animation.
		if( callbackGauge != null ){
			callbackGauge();
			callbackGauge = null;
		}
	}

}

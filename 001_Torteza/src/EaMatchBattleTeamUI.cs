/*
 * Drives one team's battle HUD: team name, rank, heart count and gauge, skill icons, combo display
 * and an optional boss panel with its HP gauge and damage numbers. Awake collects the skill icon
 * slots once, and Start records the panel's starting side and width, which every Update uses to
 * slide and clip the panel by the camera's view percent for this team. SetData or SetUpBattleData
 * fills the panel and decides whether skill icons must page, and Update then cycles the pages
 * every two seconds. The boss methods keep the shared EaMatchBattleData boss HP in step with what
 * the gauge shows, so the team number must be set first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class EaMatchBattleTeamUI : EaMatchBaseUI
{
	private const float	SKILL_ICON_CHANGE_TIME = 2f;

	/// <summary>
	/// Pairs one icon sprite with its count label so a skill slot can be filled and shown or hidden
	/// as a unit.
	/// </summary>
	private class SkillIconUI
	{
		private UISprite	iconSprite = null;
		private UILabel		countLabel = null;


		public SkillIconUI(UISprite _sprite, UILabel _label)
		{
			iconSprite = _sprite;
			countLabel = _label;			
		}

		public void SetData(int number, int count)
		{
			// The sprite is picked by name from the skill number, so a skill numbered 12 shows
			// "status_icon_12".
			iconSprite.spriteName = "status_icon_" + number ;
			countLabel.text = count.ToString();			
		}

		public void SetVisible(bool _visible)
		{
			// Only the sprite's object is toggled; the label shows or hides with it when it sits
			// under that object, as SetupSkillIconGroup finds it.
			iconSprite.gameObject.SetActive( _visible );
		}

        public bool IsVisible()
        {
            return iconSprite.gameObject.activeSelf;
        }
	}

	public UIPanel							panel3d = null;						// 3Dページの表示UI
	public EaMatchDamageNumberAnimation		damageAnimation = null;				// ダメージアニメーション
	public UILabel							teamNameLabel = null;				// チーム名ラベル
	public UISprite							teamRankSprite = null;
	public EaNGUISpriteNumber				heartsNumber = null;				// ハート数
	public UISprite							heartsGaugeSprite = null;			// ハートゲージ画像
	public EaMatchHeartsGetAnimation		heartsAnimation = null;				// ハートアニメーション
	public GameObject						skillIconGroup = null;				// スキルアイコンのグループ
    public EaMatchBattleComboUI             comboUiScript = null;               // コンボ表示UI
    public GameObject                       bossRootObj = null;                 // ボスUIのルートオブジェクト
    public UILabel                          bossNameLabel = null;               // ボス名ラベル
    public UILabel                          bossLevelLabel = null;              // ボスレベルラベル
    public UISprite                         bossAttributeSprite = null;         // 属性アイコン
	public EaMatchDamageGaugeAnimation		bossGaugeAnimation = null;			// ボスゲージのアニメーション

	private int								teamNumber = 0;						// チーム番号
	/// <summary>
	/// Becomes -1 in Start when the panel starts left of its parent's centre, so the slide in
	/// UpdateViewPosition goes left.
	/// </summary>
	private float							viewVec = 1f;						// 表示ずらし方向
	private float							startPosX = 0;						// 表示位置X
	/// <summary>
	/// Twice the absolute starting x, taken in Start, so a panel at x = -200 gets a width of 400.
	/// </summary>
	private float							viewDefautWidth = 0;				// デフォルト表示範囲
	/// <summary>
	/// Lets UpdateViewPosition skip resetting the clip region while the rounded width has not
	/// changed.
	/// </summary>
	private int								oldViewWidth = 0;					// 前回の表示幅
	/// <summary>
	/// Index into the team's skill array of the skill in the first icon slot on the current page.
	/// </summary>
	private int								skillIconTopIndex = 0;				// スキルアイコンの表示開始No
	private bool							isUpdateSkillIcon = false;			// スキルアイコンを切り替えているか
	private float							updateSkillTime = 0;				// 残り時間
	private List<SkillIconUI>				skillIconArray = new List<SkillIconUI>();		// スキルアイコン
	private Dictionary<int, int>			skillIconNumber = new Dictionary<int, int>();	// スキルアイコン番号リスト
	

	// Use this for initialization
	void Awake()
	{
		SetupSkillIconGroup();		
	}

	void Start()
	{
        // 開始位置
		startPosX = 0f;
        
        // 表示エリア幅
        viewDefautWidth = System.Math.Abs( this.gameObject.transform.localPosition.x * 2f );
        
        // 表示ずらし方向
		if( this.gameObject.transform.localPosition.x < 0f )
		{
			viewVec = -1f;
		}
	}	
	
	public UIPanel GetPanelIn3D()
	{
		return panel3d;
	}

	public void StopAnimation()
	{
		// ダメージアニメーション停止
		damageAnimation.Stop();
		
		// 総合ボスゲージアニメーション停止
		bossGaugeAnimation.Stop();
	}

	public void SetTeamNumber( int number )
	{
		teamNumber = number;
	}

	/// <summary>
	/// スキルアイコン配列のセットアップ
	/// </summary>
	private void SetupSkillIconGroup()
	{
		if( skillIconGroup != null )
		{
			// Walks children named "Icon0", "Icon1" and so on, and stops at the first missing
			// name, so slots must be numbered without gaps.
			for( int index = 0 ; ; index++ )
			{
				Transform iconTransform = skillIconGroup.transform.FindChild( "Icon" + index );
				if( iconTransform == null )
				{
					break;
				}
				UISprite iconSprite = null;

				UILabel iconLabel = null;

                iconSprite = iconTransform.gameObject.GetComponent<UISprite>();

				// スキル表示回数部分にラベルがある場合があるので
				Transform labelTransform = iconTransform.FindChild("Label");
				if (labelTransform != null)
				{
					iconLabel = labelTransform.gameObject.GetComponent<UILabel>();
				}

				// A slot is kept only if it has both a sprite and a "Label" child; a slot without
				// a label is skipped, and later slots move down one place in skillIconArray.
				if( iconSprite != null && iconLabel != null  )
				{
					SkillIconUI item = new SkillIconUI( iconSprite, iconLabel );
					
					skillIconArray.Add( item );
				}
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Runs the base update first, which presumably supplies the uiDeltaTime used by
		// UpdateSkillIcon.
		base.Update();

		UpdateViewPosition();
		UpdateSkillIcon();
	}

	/// <summary>
	/// 表示位置の更新
	/// </summary>
	private void UpdateViewPosition()
	{
		// 3D背景の正面カメラクラス
		var cameraInstance = EaMatchBattleCamera.GetInstance();
		if( cameraInstance != null )
		{
			// Nothing here clamps the percent; at 1 the panel sits at startPosX, and lower values
			// push it out toward its starting side.
			float viewPercent = cameraInstance.GetViewPercent( teamNumber );
			
			// 場所を切り替え
			Vector3 pos = this.gameObject.transform.localPosition;		// ローカル座標
			// With viewDefautWidth 400 and viewVec -1, a percent of 1 gives x = 0 and a percent of
			// 0.5 gives x = -200.
			pos.x = startPosX + viewVec * viewDefautWidth * (1 - viewPercent );
			this.gameObject.transform.localPosition = pos;
			
			// 表示エリアサイズの変更
			if( panel3d != null )
			{
				// Truncated to int so small float changes do not reset the clip region every
				// frame; with width 400 and percent 0.5 the clip is 400 wide.
				int currentViewWidth = (int)(viewDefautWidth * 2 * viewPercent );
				
				// 比較
				if( currentViewWidth != oldViewWidth )
				{
					// 幅を更新
					panel3d.clipOffset = new Vector2( 0, panel3d.clipOffset.y );
					Vector4	newRegion = panel3d.baseClipRegion;
					newRegion.z = currentViewWidth;
					panel3d.baseClipRegion = newRegion;
					
					oldViewWidth = currentViewWidth;
				}
			}			
		}
	}

	private void UpdateSkillIcon()
	{
		// Set by SetUpBattleData only when the team has more skills than icon slots.
		if( isUpdateSkillIcon == false )
		{
			return;
		}
		
		// スキルデータ配列を取得
		EaMatchTeamData teamData = EaMatchBattleData.GetInstance().GetTeamDataAtIndex( teamNumber );
		// Reads the live skill list from the shared battle data each time, not the array passed to
		// SetUpBattleData.
		EaMatchBattleData.SkillData[] skillArray = teamData.GetBattleData().SkillDatas;
		if( skillArray == null )
		{
			return;
		}
		
		updateSkillTime -= uiDeltaTime;
		
		// 一定時間がたったら切り替える
		if( updateSkillTime <= 0f )
		{
			// Moves forward one full page; with 3 slots and 7 skills the first index goes 0, 3, 6,
			// then 9 is past the end and wraps to 0.
			int topIndex = skillIconTopIndex + skillIconArray.Count;
			// 上限を超えたら先頭に戻る
			if( topIndex >= skillArray.Length )
			{
				topIndex = 0;
			}
			
			for( int index = 0; index < skillIconArray.Count; index++ )
			{
				SkillIconUI skillIcon = skillIconArray[index];
				int dataIndex = topIndex + index;
				
				// On the last page, slots past the end of the array are hidden; with first index 6
				// and 7 skills only the first slot stays visible.
				if( ( topIndex + index ) < skillArray.Length )
				{
					skillIcon.SetData( skillArray[dataIndex].Number, skillArray[dataIndex].UseCount );
					skillIcon.SetVisible( true );
				}
				else
				{
					skillIcon.SetVisible( false );
				}
			}
			
			// 先頭番号を更新
			skillIconTopIndex = topIndex;
			
			updateSkillTime = SKILL_ICON_CHANGE_TIME;
		}
	}

	/// <summary>
	/// 初期データのセット
	/// </summary>
	/// <remarks>
	/// 初期データをセットするタイミングだけ利用できる、
	/// アニメーションが入ったりするのでそれ以外では利用しない
	/// </remarks>
	public void SetData(EaMatchBattleData.BattleData battleData, EaMatchBattleData.BossData bossData)
	{		
		SetUpBattleData(battleData);
		SetUpBossData(bossData);
	}
	
	/// <summary>
	/// 戦闘データのセットアップ
	/// </summary>
	public void SetUpBattleData(EaMatchBattleData.BattleData battleData)
	{
		// チーム基礎情報
		teamNameLabel.text = battleData.TeamName;
		// The rank sprite is picked by name, so rank 3 shows "party_rank_3".
		teamRankSprite.spriteName = "party_rank_" + battleData.TeamRank;
		heartsNumber.SetNumber( battleData.HeartsCount, true );
		// Fills the heart gauge sprite completely whenever battle data is set up.
		heartsGaugeSprite.fillAmount = 1f;
		
		// スキルアイコン
		EaMatchBattleData.SkillData[] skillArray = battleData.SkillDatas;
		if( skillArray != null )
		{
			// 最大数取得
			for( int index = 0; index < skillIconArray.Count; index++ )
			{
				SkillIconUI skillIcon = skillIconArray[index];
				
				// Skills beyond the slot count are left for the paging in UpdateSkillIcon.
				if( index < skillArray.Length )
				{
					skillIcon.SetData( skillArray[index].Number, skillArray[index].UseCount );
					skillIcon.SetVisible( true );
				}
				else
				{
					skillIcon.SetVisible( false );
				}
			}
			
			// 最大数を超えた
			if( skillArray.Length > skillIconArray.Count )
			{
				isUpdateSkillIcon = true;
				// The first page stays up for two seconds before UpdateSkillIcon moves to the next
				// one.
				updateSkillTime	= 2f;
				skillIconTopIndex = 0;
			}
			else
			{
				isUpdateSkillIcon	=	false;
			}
		}
		// スキルなし
		else
		{
			for( int index = 0; index < skillIconArray.Count; index++ )
			{
				SkillIconUI skillIcon = skillIconArray[index];
				skillIcon.SetVisible( false );
			}		
			
			isUpdateSkillIcon = false;
		}

        // コンボ
        comboUiScript.SetComboCount(battleData.Combo);
		comboUiScript.SetComboTimeSpan(battleData.ComboTimeSpan);
        comboUiScript.SetAtkUpPercent(battleData.AtkUp);
    }

    // ボス情報のセットアップ
    public void SetUpBossData(EaMatchBattleData.BossData bossData, bool isWithAnimation = false)
    {
		// ボスデータがない
		if (bossData == null)
		{
			// A null boss hides the whole boss panel and leaves its labels and gauge unchanged.
			SetVisibleBossInfo(false);
		}
		else
		{
			SetVisibleBossInfo(true);

			bossNameLabel.text = bossData.Name;
			bossLevelLabel.text = "Lv" + bossData.Level;
			bossAttributeSprite.spriteName = "elm_" + bossData.Attribute;

			// HP as a fraction of max; 300 of 1200 gives 0.25.
			float raito = (float)bossData.CurrentHp / (float)bossData.MaxHp;
			if( isWithAnimation )
			{
				// With animation the gauge plays up from empty to the current fraction; without it
				// the fraction is set at once.
				bossGaugeAnimation.PlayCurrentRaito(0f, raito, 1f);
			}
			else
			{
				bossGaugeAnimation.SetRaito(raito);
			}
		}
    }

	/// <summary>
	/// スキルを使用しているか
	/// </summary>
	public bool IsUsedSkill()
	{
		// Reports whether any slot is visible, which is only the case after battle data with at
		// least one skill has been applied.
		for( int index = 0; index < skillIconArray.Count; index++ )
		{
			SkillIconUI skillIcon = skillIconArray[index];
			
			if( skillIcon.IsVisible() )
			{
				return true;
			}	
		}	
		return false;
	}
	
	/// <summary>
	/// ダメージアニメの位置を設定
	/// </summary>
	public void SetDamageAnimationPosition(Vector3 pos)
	{
		if( damageAnimation != null )
		{
			damageAnimation.SetPosition( pos );
		}
	}
	
	/// <summary>
	/// ボスゲージの更新
	/// </summary>
	/// <remarks>
	/// 単純にヒットアニメーションの位置でゲージを割合更新する
	/// </remarks>
	public void PlayBossGaugeAnimation(long currentHp, long damage, float animeScale)
	{
		// ボスゲージアニメーション
		if( bossGaugeAnimation != null )
		{
			// ボスデータを取得
			EaMatchBattleData.BossData bossData = GetTeamBossData();
			if( bossData == null )
			{
				return;
			}
			
			// Writes the new HP into the shared boss data before the damage is clamped, so damage
			// is capped at the HP after the hit.
			bossData.CurrentHp = currentHp;
			
	        long useDamage = damage;
	        if( bossData.CurrentHp < useDamage )
	        {
	            // With CurrentHp 50 and damage 80, the gauge is told about 50 damage.
	            useDamage = bossData.CurrentHp;
	        }

			bossGaugeAnimation.Play( bossData.CurrentHp, bossData.MaxHp, useDamage );
		}
	}
	
	/// <summary>
	/// ボスゲージとダメージ数値のアニメーションを同時に行う
	/// </summary>
	public void PlayBossGaugeWithNumberAnimation( long damage, long bossAfterHp, float animeScale )
	{
		// ダメージのアニメーション
		if( damageAnimation != null )
		{
			// ダメージのアニメーションを実施する
			damageAnimation.PlayWithScaleAnime( damage, animeScale );
			
			// A negative boss HP plays only the damage number and leaves the gauge and boss data
			// unchanged.
			if( bossAfterHp >= 0 )
			{
				// ボスデータを取得
				EaMatchBattleData.BossData bossData = GetTeamBossData();
				if( bossData != null )
				{
			        long useDamage = damage;
			        // Here the cap uses the HP before the hit, since the new HP is stored only
			        // after this check.
			        if( bossData.CurrentHp < useDamage )
			        {
			            useDamage = bossData.CurrentHp;
			        }
	
					bossData.CurrentHp = bossAfterHp;
					
					if( bossGaugeAnimation != null )
					{
						bossGaugeAnimation.Play( bossData.CurrentHp, bossData.MaxHp, useDamage );
					}
				}
			}
		}
	}
	
	/// <summary>
	/// コンボの情報をセット
	/// </summary>
	public void SetComboInfo(int combo, float atkUp)
	{
		if( comboUiScript != null )
		{
			comboUiScript.SetComboCount(combo);
			comboUiScript.SetAtkUpPercent(atkUp);
		}
	}
	
	/// <summary>
	/// ボスのUI情報を表示するか
	/// </summary>
	public void SetVisibleBossInfo(bool visible)
	{
		if( bossRootObj != null )
		{
            bossRootObj.SetActive(visible);
		}
	}
	
	/// <summary>
    /// ハートを取得するアニメーション
    /// </summary>
    public void PlayGetHeartsAnimation(int hearts, System.Action callbackComplete)
    {
    	if( heartsAnimation != null )
    	{
    		heartsAnimation.Play(teamNumber, hearts, callbackComplete);
    	}
    }

    /// <summary>
    /// ハート数のカウントアップ
    /// </summary>
    public void CountUpHearts(int hearts, System.Action updateCallback = null)
    {
        if( heartsNumber != null )
		{
			// Adds to the number now shown, so calling twice before the first count ends builds on
			// that display value.
			long toHearts = heartsNumber.number + hearts;
			
			heartsNumber.CountUp(toHearts, 1f, updateCallback);
		}
    }

    /// <summary>
    /// ハート数のカウントアップ
    /// </summary>
    public void CountUpHearts(int fromHearts, int toHearts, System.Action updateCallback = null)
    {
		if (heartsNumber != null)
		{
			// Resets the display to fromHearts first, so the count always starts from that value
			// whatever is shown.
			heartsNumber.SetNumber(fromHearts, true);

			heartsNumber.CountUp(toHearts, 1f, updateCallback);
		}
    }

    /// <summary>
    /// コンボタイマーのカウントダウン制御
    /// </summary>
    public void SetEnableCountDown(bool b)
    {
        if (comboUiScript != null)
        {
        	comboUiScript.SetEnableCountDown(b);
        }
    }

    /// <summary>
    /// コンボの表示制御
    /// </summary>
    public void SetVisibleComboInfo(bool b)
    {
        if (comboUiScript != null)
        {
            comboUiScript.gameObject.SetActive(b);
        }
    }
    
    /// <summary>
    /// 表示しているコンボ数を取得
    /// </summary>
    public int GetViewComboCount()
    {
        if (comboUiScript != null)
        {
            return comboUiScript.GetComboCount();
        }
        return 0;
    }
    
    /// <summary>
    /// コンボ時間の表示制御
    /// </summary>
	public void SetVisibleComboTime(bool b)
	{
		if (comboUiScript != null)
		{
			comboUiScript.SetVisibleTime(b);
		}
	}

	/// <summary>
	/// ボスデータを取得
	/// </summary>
	private EaMatchBattleData.BossData GetTeamBossData()
	{
		EaMatchBattleData instance = EaMatchBattleData.GetInstance();
		if( instance != null )
		{
			// Looks up the boss through the shared battle data by this panel's team number, so
			// SetTeamNumber must run before any boss gauge call.
			return instance.GetTeamDataAtIndex( teamNumber ).GetBossData();
		}
		return null;
	}

}

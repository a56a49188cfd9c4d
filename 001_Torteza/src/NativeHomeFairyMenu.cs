/*
 * Shows the user's fairy state on the native home screen. SetInfo works only on its first call: it
 * reads the user's own member info, picks the icon from the status number and sets the label for
 * that status. While the fairy is out with seconds left, Update counts down to the end time and
 * then switches the display to Complete. A click on the fairy is passed on to NativeHomeMainUI.
 */
using System;
using UnityEngine;

using Torteza;
using Gui;

/// <summary>
/// Native Home の妖精メニュー
/// </summary>
public class NativeHomeFairyMenu : MonoBehaviour
{
    /// <summary>
    /// 妖精のスプライト
    /// </summary>
    public UISprite fairySprite;
    /// <summary>
    /// 妖精ラベル
    /// </summary>
    public UILabel fairyLabel;
    /// <summary>
    /// ラベルの背景スプライト
    /// </summary>
    public UISprite labelBgSprite;
    /// <summary>
    /// ホームメンバー情報
    /// </summary>
	HomeMemberInfo memberInfo;
    /// <summary>
    /// 妖精の終了日時
    /// </summary>
	DateTime toNextTime;
    /// <summary>
    /// 更新フラグ
    /// </summary>
	bool isUpdateTime;

    /// <summary>
    /// 情報をセットする
    /// </summary>
    /// <param name="info"></param>
	public void SetInfo( NativeHomeMainInfo info ) 
    {
		// Once memberInfo is set, later calls return without doing anything, even if the info has
		// changed.
		if( memberInfo == null ) {
			
			memberInfo = info.GetMyselfInfo();
			
			// The icon name uses the status number padded to two digits, so a status value of 1
			// gives "top_fairy_icon01".
			fairySprite.spriteName = string.Format ("top_fairy_icon{0:D2}",(int)memberInfo.fairyStatus);
			
			switch( memberInfo.fairyStatus ) {
			case HomeMemberInfo.FairyStatus.CanExecute:// 妖精が出掛けていない場合
				labelBgSprite.gameObject.SetActive( false );
				fairyLabel.text = String.Empty;
				break;
			case HomeMemberInfo.FairyStatus.Playing: // 妖精が出掛けている場合
				labelBgSprite.gameObject.SetActive( true );
				// With zero or negative seconds left, the label shows 00:00 with no countdown and
				// does not switch to Complete.
				if( memberInfo.fairyRemainingSeconds > 0 ) {
					toNextTime = DateTime.Now.AddSeconds( memberInfo.fairyRemainingSeconds );
					isUpdateTime = true;
				} else {
					SetRemainingTime( 0 );
				}
				break;
			case HomeMemberInfo.FairyStatus.Complete: // 妖精が帰ってきた場合
				ChangeToComplete ();
				break;
			default:
				break;
			}
		}
	}
    
    /// <summary>
    /// 妖精メニューをクリックした時
    /// </summary>
	public void OnClickFairy()
	{
		NativeHomeMainUI.GetInstance().OnClickToFairy();
	}

    /// <summary>
    /// complate状態に変更
    /// </summary>
	void ChangeToComplete()
	{
		// Writes Complete back into memberInfo first, so the icon number built next matches the
		// new status.
		memberInfo.fairyStatus = HomeMemberInfo.FairyStatus.Complete;
		fairySprite.spriteName = string.Format ("top_fairy_icon{0:D2}",(int)memberInfo.fairyStatus);
		labelBgSprite.gameObject.SetActive( true );
		fairyLabel.text = Localize.GetWord("native_home_fairy_complete");
	}

    /// <summary>
    /// 情報の更新
    /// </summary>
    void Update () 
	{
		if( isUpdateTime ) {
			UpdateTime ();
		}
	}

    /// <summary>
    /// 残り時間を更新
    /// </summary>	
	void UpdateTime ()
	{
		DateTime nowTime = DateTime.Now;

		// When the end time passes, ChangeToComplete runs once and the flag stops any further
		// updates.
		if( toNextTime > nowTime ) {

			TimeSpan sub = toNextTime.Subtract( nowTime );
			SetRemainingTime( sub.TotalSeconds );

		} else {

			ChangeToComplete();
			isUpdateTime = false;

		}
	}

    /// <summary>
    /// 残り時間を設定する
    /// </summary>
    /// <param name="seconds">秒数</param>
	private void SetRemainingTime( double seconds )
	{
		// Only hours and minutes are shown, and leftover seconds are dropped by flooring. For 7530
		// seconds: hours 2, minutes 125-120=5, shown as 02:05. Spans of 100 hours or more are
		// capped at 99:59.
		TimeSpan span = TimeSpan.FromSeconds( seconds );

		int hours;
		int mins;

		if( span.TotalSeconds < 0 ) {
			hours = 0;
			mins = 0;
		} else if (span.TotalHours >= 100d) {
			// カンスト
			hours = 99;
			mins = 59;
		} else {
			hours = (int)Math.Floor( span.TotalHours );
			mins = (int)(Math.Floor( span.TotalMinutes ) - hours * 60);
		}
        
		fairyLabel.text = Localize.GetWord("native_home_fairy_to_complete") + string.Format ("{0:D2}:{1:D2}", hours, mins);
	}
}

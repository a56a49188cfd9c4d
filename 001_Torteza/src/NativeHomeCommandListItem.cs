/*
 * Shows one command entry in the native home list and counts down the time it has left. SetCommand
 * fills the background, image, title and type mark. A command with zero or more seconds left is
 * made clickable and turns on the countdown. A command with negative seconds is grayed out, given
 * a placeholder title and left without a countdown. After that, Update calls UpdateTime every
 * frame, which sends the time left to SetRemainingTime until the expiry passes. A click runs the
 * command's appCommand string as an AppCommand.
 */
using System;
using UnityEngine;
using Gui;
using Torteza;

/// <summary>
/// Native Home 指令リストアイテム
/// </summary>
public class NativeHomeCommandListItem : MonoBehaviour
{
    /// <summary>
    /// アイテムの背景スプライト
    /// </summary>
	public UISprite bgSprite;
    /// <summary>
    /// アイテムのイメージビュー
    /// </summary>
	public EaBannerView imageView;
    /// <summary>
    /// アイテムのタイトルラベル
    /// </summary>
	public UILabel titleLabel;
    /// <summary>
    /// アイテムの制限時間ラベル
    /// </summary>
    public UILabel timeLabel;
    /// <summary>
    /// アイテムのタイプマーク
    /// </summary>
    public UISprite typeMarkSprite;

    /// <summary>
    /// コマンド型情報
    /// </summary>
    private NativeHomeCommandInfo.Command command;
    /// <summary>
    /// 更新フラグ
    /// </summary>
    private bool isUpdateTime = false;
    /// <summary>
    /// 指定コマンドの有効期限日時
    /// </summary>
    private DateTime limitDateTime = DateTime.Now;

    /// <summary>
    /// 破棄
    /// </summary>
	void OnDestroy()
	{
		// Clears the click delegate on the background so the listener no longer calls OnClickItem
		// once this item is destroyed.
		if (bgSprite != null) {
			var evt = UIEventListener.Get (bgSprite.gameObject);
			if (evt != null) {
				evt.onClick = null;
			}
            bgSprite = null;
		}
	}

    /// <summary>
    /// 情報を設定する
    /// </summary>
    /// <param name="cmd"></param>
	public void SetCommand( NativeHomeCommandInfo.Command cmd )
	{
		this.command = cmd;

		// A null cmd leaves every label and sprite as it was and wires no click.
		if( command != null ) {

            // 有効期限内
            if (cmd.remainingSeconds >= 0)
            {
                // Zero seconds left still counts as valid. Further down this branch, the seconds
                // are turned into an absolute expiry from the local clock (a command set with 90
                // seconds left expires 90 seconds after this call), so each frame can work out the
                // time left from the clock alone.
                this.bgSprite.color = Color.white;
                
                var evt = UIEventListener.Get (bgSprite.gameObject);
                if (evt != null) {
                    evt.onClick = new UIEventListener.VoidDelegate(OnClickItem);
                }
            
                this.imageView.Load (this.command.imageFullPath, isSavedStorage: true);
            
                this.titleLabel.text = this.command.title;
                // The sprite name comes from the type's string form, so a type written as "2"
                // gives "shirei_2".
                this.typeMarkSprite.spriteName = "shirei_" + cmd.type;
            
                // 有効期限
                limitDateTime = DateTime.Now.AddSeconds(command.remainingSeconds);
            
                // 更新フラグをON
                isUpdateTime = true;

                // 有効期限外
            } else {

                // The expired branch wires no click and leaves isUpdateTime off, so the time label
                // stays blank.
                Color grayColor = new Color(0.3f,0.3f,0.3f,1.0f);

                this.bgSprite.color = grayColor;
                this.imageView.Load (this.command.imageFullPath, isSavedStorage: true);
                this.titleLabel.text = Localize.GetWord ("native_home_command_none");
                this.timeLabel.text = string.Empty;
                this.typeMarkSprite.spriteName = "shirei_" + cmd.type;
                this.typeMarkSprite.color = grayColor;
            }

		}
		
	}

    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    private void Update()
    {
        // 残り時間更新
        UpdateTime();
    }

    /// <summary>
    /// 残り時間を更新
    /// </summary>
    private void UpdateTime () {
        
        // 更新フラグがONの時のみ
        if (isUpdateTime) {
            
            // Both the expiry and this comparison use local DateTime.Now, so they share one clock.
            DateTime nowTime = DateTime.Now;
            
            // 残り時間内
            if (limitDateTime > nowTime) {
                TimeSpan sub = limitDateTime.Subtract (nowTime);
                SetRemainingTime (sub.TotalSeconds);
                
                // 残り時間外
            } else {
                // Shows zero once and then turns the flag off, so the label stays frozen at
                // 00:00:00.
                SetRemainingTime (0);
                isUpdateTime = false;
            }
        }
    }

    /// <summary>
    /// 残り時間を設定する
    /// </summary>
    /// <param name="seconds">秒数</param>
    private void SetRemainingTime(double seconds)
    {
        // Negative spans show as zero, and 1000 hours or more are capped at 999:59:59.
        TimeSpan span = TimeSpan.FromSeconds(seconds);
        
        int hours;
        int mins;
        int secs;
        
        if (span.TotalSeconds < 0) {
            hours = 0;
            mins = 0;
            secs = 0;
        } else if (span.TotalHours >= 1000d) {
            // カンスト
            hours = 999;
            mins = 59;
            secs = 59;
        } else {
            // Each unit is floored after the larger ones are taken off. For 3725.7 seconds: hours
            // 1, minutes 62-60=2, seconds 3725-3600-120=5, shown as 01:02:05.
            hours = (int)Math.Floor (span.TotalHours);
            mins = (int)(Math.Floor (span.TotalMinutes) - hours * 60);
            secs = (int)(Math.Floor (span.TotalSeconds) - hours * 60 * 60 - mins * 60);
        }

        // Hours from 100 to 999 need three digits (123:04:05). Smaller values are padded to two
        // (05:00:00).
        if(hours >= 100)
        {
            this.timeLabel.text = Localize.GetWord("native_home_command_limit_time") 
                 + string.Format ("{0:D3}:{1:D2}:{2:D2}", hours, mins, secs);
        }else
        {
            this.timeLabel.text = Localize.GetWord("native_home_command_limit_time") 
                 + string.Format ("{0:D2}:{1:D2}:{2:D2}", hours, mins, secs);
        }

    }

    // 指令をクリック
	private void OnClickItem( GameObject obj )
	{
		// A null or empty appCommand does nothing and plays no sound.
		if( !string.IsNullOrEmpty( command.appCommand ) )
        {
            CntlAudio.GetInstance().PlaySeBasicOn();
            AppCommand executeCommand = new AppCommand( command.appCommand );
			executeCommand.Execute();
		}
	}
}

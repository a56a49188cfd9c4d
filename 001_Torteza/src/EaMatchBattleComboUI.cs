/*
 * Shows the combo count as sprite digits, with a combo text sprite placed at the right edge of the
 * digits and an attack-up percentage placed after that text. An optional label shows the remaining
 * combo time. After SetEnableCountDown(true), Update counts that time down by uiDeltaTime and
 * hides the label when it runs out. SetComboTimeSpan resets the time and its text.
 */
using System;
using UnityEngine;

public class EaMatchBattleComboUI : EaMatchBaseUI
{
	public EaNGUISpriteNumber number;
	public UISprite comboTextSprite;
	public UILabel comboSpanTimeLabel;

	public GameObject atkUpGameObj;
	public UILabel atkUpLabel;

	//if set 'true' start count down after combo starts
	bool isEnableCountDown = false;

	/// <summary>
	/// Remaining combo time; Update only reduces it while isEnableCountDown is set, and
	/// SetVisibleTime reads it.
	/// </summary>
	System.TimeSpan comboSpanTime = System.TimeSpan.Zero;

	/// <summary>
	/// コンボ数を設定します
	/// </summary>
	/// <param name="count">0以下の場合は非表示にする</param>
	public void SetComboCount(int count)
	{
		// A count of zero or less hides this whole object.
		if (count>0) {
			base.gameObject.SetActive(true);

			number.SetNumber(count,true);

			// Moving the text sprite to the digits' right edge keeps it adjacent as the digit
			// count changes, for example from 9 to 10.
			float numberRightX = this.number.GetNumberRightX ();
			if (comboTextSprite != null) {
				Vector3 lp = comboTextSprite.transform.localPosition;
				lp.x = numberRightX;
				comboTextSprite.transform.localPosition = lp;
			}
		} else {
			base.gameObject.SetActive(false);
		}
	}

	public int GetComboCount()
	{
		return ((int)number.number);
	}

	public void SetComboTimeSpan(System.TimeSpan timeSpan)
	{
		if (comboSpanTimeLabel == null) {
			return;
		}
		comboSpanTimeLabel.text = EaMatchBattleUtility.GetStringMMSS (timeSpan);
		this.comboSpanTime = timeSpan;
	}

	public void SetAtkUpPercent(float percent)
	{
		if (percent > 0) {
			// Update label
			if (atkUpGameObj != null) {
				atkUpGameObj.SetActive(true);

				// Starts 25 units past the text sprite's right edge: x 120 and width 80 give 225.
				// It reads the position SetComboCount set, so call it after SetComboCount.
				float left = this.comboTextSprite.transform.localPosition.x + this.comboTextSprite.width + 25;
				Vector3 lp = atkUpGameObj.transform.localPosition;
				lp.x = left;
				atkUpGameObj.transform.localPosition = lp;
			}
			if (this.atkUpLabel != null) {
				// A value of 12.5 is shown as "12.5%".
				this.atkUpLabel.text = percent + "%";
			}
		} else {
			// Hide label
			if (atkUpGameObj != null) {
				atkUpGameObj.SetActive( false );
			}
		}
	}

	public void SetEnableCountDown(bool _enable)
	{
		isEnableCountDown = _enable;
	}

	public void SetVisibleTime(bool _visible)
	{
		if (_visible) {
			// Showing is skipped once no time remains, so an expired timer stays hidden.
			if (comboSpanTime.TotalSeconds > 0) {
				comboSpanTimeLabel.gameObject.SetActive (_visible);
			}
		} else {
			comboSpanTimeLabel.gameObject.SetActive (_visible);
		}
	}

	private void	UpdateCountDown()
	{
		if (isEnableCountDown == false) {
			return;
		}
		// Counting stops once the time reaches zero; the label is hidden on the frame the time
		// crosses zero.
		if (comboSpanTimeLabel != null && comboSpanTime.TotalSeconds > 0) {
			System.TimeSpan ts = System.TimeSpan.FromSeconds( base.uiDeltaTime );
			comboSpanTime	   = comboSpanTime.Subtract( ts );
			if( comboSpanTime.TotalSeconds > 0 )
			{
				comboSpanTimeLabel.text = EaMatchBattleUtility.GetStringMMSS (comboSpanTime);
				comboSpanTimeLabel.gameObject.SetActive (true);
			}
			else{
				comboSpanTimeLabel.gameObject.SetActive (false);
			}
		}

	}

	private void Update()
	{
		base.Update();
		this.UpdateCountDown ();
	}
}

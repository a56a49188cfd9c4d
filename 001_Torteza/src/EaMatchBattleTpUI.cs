/*
 * Shows a current and maximum TP count, plays an effect sprite's animation when TP is 1 or lower,
 * and animates the current value down over 0.4 seconds with iTween.
 */
using UnityEngine;

public class EaMatchBattleTpUI : EaMatchBaseUI
{
	public UILabel currentTpLabel;
	public UILabel maxTpLabel;

	public UISprite zeroEffectSprite;

	public void SetTp( int currentTp, int maxTp )
	{
		currentTpLabel.text = currentTp.ToString();
		maxTpLabel.text = "/" + maxTp.ToString();

		// Only values above 1 hide and stop the effect; 1 and 0 both show and play it.
		if( currentTp > 1 )
		{
			zeroEffectSprite.gameObject.SetActive( false );
			zeroEffectSprite.animation.Stop();
		}
		else
		{
			zeroEffectSprite.gameObject.SetActive( true );
			zeroEffectSprite.animation.Play();
		}
	}

	public void CountDownTp( int subTp )
	{
		var commonData = EaMatchBattleData.GetInstance().GetCommonData();

		// Stops any running tween on this object so a new countdown does not run alongside an
		// earlier one.
		iTween.Stop(this.gameObject);

		// Starts from the shared common data's TP, not from the value shown in the label.
		int fromTp = commonData.currentTp;
		int toTp = commonData.currentTp - subTp;

		// Holds the target at zero, so subtracting 5 from 3 counts down to 0.
		if( toTp < 0 )
		{
			toTp = 0;
		}

		// iTween calls UpdateCountTp and EndCountTp by name on this object, which is how the
		// private methods are reached.
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", fromTp,
			"to", toTp,
			"time", 0.4,
			"easetype", iTween.EaseType.linear,
			"onupdate", "UpdateCountTp",
			"onupdatetarget", this.gameObject,
			"oncomplete", "EndCountTp",
			"oncompletetarget", this.gameObject
			));

	}

	private void UpdateCountTp( int count )
	{
		currentTpLabel.text = count.ToString();
	}

	private void EndCountTp()
	{
		
	}
}

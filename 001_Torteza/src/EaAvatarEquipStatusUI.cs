/*
 * Shows the edited avatar's attack and defence either as totals or as percentages, read fresh from
 * AvatarEquipData on each UpdateStatus. PlayAnimation starts a frame countdown in Update that
 * flips the mode between Total and Percent and refreshes the labels every 60 frames until
 * StopAnimation is called.
 */
using UnityEngine;

/// <summary>
/// Avatar装備UIパネル
/// パーツステータス部
/// </summary>
public class EaAvatarEquipStatusUI : MonoBehaviour
{
	/// <summary>
	/// 表示モード
	/// </summary>
	public enum ViewMode
	{
		Total,
		Percent,
		End,
	}

	public UILabel atkLabel; /// 攻撃力ラベル
	public UILabel defLabel; /// 防御力ラベル
	
	private ViewMode viewMode = ViewMode.Total;
	private bool isPlayingAnimation;
	private int changeViewFrame;

	void Update()
	{
		// フレーム増加
		if(isPlayingAnimation)
		{
			changeViewFrame--;
			if(changeViewFrame <= 0)
			{
				// ステータス表示を変更する
				ViewMode newViewMode = viewMode;
				// End has no case here, so from End the mode stays End and UpdateStatus writes no
				// text.
				switch(this.viewMode)
				{
				case ViewMode.Total:
					newViewMode = ViewMode.Percent;
					break;
				case ViewMode.Percent:
					newViewMode = ViewMode.Total;
					break;
				}
				
				// The counter counts frames, so this is one second only at 60 frames per second.
				changeViewFrame = 60;	// 1sec
				this.ChangeViewMode(newViewMode);
			}
		}
	}

	/// <summary>
	/// 表示モード自動変更開始
	/// </summary>
	public void PlayAnimation()
	{
		isPlayingAnimation = true;
		// Calling this again restarts the countdown, so the first switch comes 60 frames later,
		// not at once.
		changeViewFrame = 60;	// 1sec
	}

	/// <summary>
	/// 表示モード自動変更停止
	/// </summary>
	public void StopAnimation()
	{
		isPlayingAnimation = false;
	}

	/// <summary>
	/// 表示モードを変更する
	/// </summary>
	/// <param name="mode"></param>
	public void ChangeViewMode(ViewMode mode)
	{
		this.viewMode = mode;
		this.UpdateStatus();
	}

	/// <summary>
	/// ステータス情報を更新
	/// </summary>
	public void UpdateStatus()
	{
		AvatarInfo editInfo = AvatarEquipData.GetEditAvatarInfo();
		switch(this.viewMode)
		{
		case ViewMode.Total:
			this.atkLabel.text = editInfo.GetAtkTotal().ToString();
			this.defLabel.text = editInfo.GetDefTotal().ToString();
			break;
		case ViewMode.Percent:
			this.atkLabel.text = editInfo.GetAtkPercent().ToString() + "%";
			this.defLabel.text = editInfo.GetDefPercent().ToString() + "%";
			break;
		}
	}
}

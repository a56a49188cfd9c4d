/*
 * Ranking row. Given a 1-based rank, a user and whether the row is the player's own, it sets the
 * background, rank number, icon, name, level, total parameters and job icon, and it opens that
 * user's profile when selected.
 */
using UnityEngine;

public class NativeHomeRankingListItem : MonoBehaviour {
	public UISprite bgSprite;

	public UISprite rankMark;
	public EaUserIcon userIcon;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public UILabel totalParamsLabel;
	public UISprite jobMarkSprite;

	private string userId = string.Empty;

	public void Destroy()
	{
		if(this.userIcon != null)
		{
			this.userIcon.Destroy();
			this.userIcon = null;
		}
	}

	// ランキング情報をセットする
	public void SetInfo(int rankNumber, NativeHomeRankingInfo.UserInfo userInfo, bool isMyself)
	{
		if(isMyself == true)
		{
			this.bgSprite.spriteName = "bc_rank_bg01";
		}
		else
		{
			this.bgSprite.spriteName = "bc_rank_bg00";
		}
		// Ranks of 1 or lower use one fixed sprite; other ranks build the name from the number, so
		// rank 3 gives num_sp_3.
		if(rankNumber <= 1)
		{
			this.rankMark.spriteName = "num_gd_1";
		}
		else
		{
			this.rankMark.spriteName = "num_sp_" + rankNumber.ToString();
		}

		// The rank sprite is resized to its atlas size because the chosen sprite differs from rank
		// to rank.
		this.rankMark.SetDimensions(this.rankMark.GetAtlasSprite().width, this.rankMark.GetAtlasSprite().height);

		this.userIcon.Load(userInfo.userId);
		this.nameLabel.text = userInfo.userName;
		this.levelLabel.text = userInfo.level.ToString();
		this.totalParamsLabel.text = userInfo.totalParams.ToString();
		this.jobMarkSprite.spriteName = "job_nameicon_" + userInfo.jobId.ToString();

		this.userId = userInfo.userId;
	}

	public void OnSelectedItem()
	{
		if(string.IsNullOrEmpty(userId) == false)
		{
			NativeHomeMainUI.GetInstance().OnClickToProfile(userId);
		}
	}
}

/*
 * List row for one home member. LoadInfo fills the icon, the online/offline sprite and the name
 * and remembers the user id, and OnSelectedItem opens that profile only once a non-empty id has
 * been loaded.
 */
using UnityEngine;

public class NativeHomeMemberItem : MonoBehaviour {
	public EaUserIcon userIcon;
	public UISprite statusSprite;
	public UILabel nameLabel;
	public BoxCollider itemCollider;

	private string userId = string.Empty;

	public void Destroy()
	{
		if(this.userIcon != null)
		{
			this.userIcon.Destroy();
			// Nulling the reference makes a second Destroy call do nothing.
			this.userIcon = null;
		}
	}

	// メンバー情報をセットする
	public void LoadInfo(HomeMemberInfo memberInfo)
	{
		if(this.userIcon != null) 
		{
			this.userIcon.Load(memberInfo.userId);
		}

		if(this.statusSprite != null)
		{
			if(memberInfo.isOnline == true)
			{
				this.statusSprite.spriteName = "icon_online";
			}
			else
			{
				this.statusSprite.spriteName = "icon_offline";
			}
		}

		if(this.nameLabel != null)
		{
			this.nameLabel.text = memberInfo.userName;
		}

		this.userId = memberInfo.userId;
	}

	public void OnSelectedItem()
	{
		if(string.IsNullOrEmpty(userId) == false)
		{
			NativeHomeMainUI.GetInstance().OnClickToProfile(userId);
		}
	}

}

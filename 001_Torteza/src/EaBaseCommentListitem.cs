using UnityEngine;

/// <summary>
/// コメントリスト項目(Base).
/// </summary>
public class EaBaseCommentListitem : MonoBehaviour {

	/// <summary>
	/// ユーザーアイコン.
	/// </summary>
	public EaUserIcon userIcon;

	/// <summary>
	/// 名前ラベル.
	/// </summary>
	public UILabel nameLabel;

	/// <summary>
	/// コメントラベル.
	/// </summary>
	public UILabel commentLabel;

	/// <summary>
	/// 時間ラベル.
	/// </summary>
	public UILabel timeLabel;

	/// <summary>
	/// 破棄処理.
	/// </summary>
	public virtual void Destroy()
	{
		// Only the icon is released; the item object itself is not destroyed here.
		if (userIcon != null) {
			userIcon.Destroy();
			userIcon = null;
		}
	}
}

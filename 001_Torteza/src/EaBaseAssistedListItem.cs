using UnityEngine;

/// <summary>
/// 助っ人リスト項目(Base).
/// </summary>
public class EaBaseAssistedListItem : MonoBehaviour {

	/// <summary>
	/// ユーザーアイコン.
	/// </summary>
	public EaUserIcon userIcon;

	/// <summary>
	/// 魔王アイコン.
	/// </summary>
	public EaBossThumbnailIcon bossIcon;

	/// <summary>
	/// 名前ラベル.
	/// </summary>
	public UILabel nameLabel;

	/// <summary>
	/// 破棄処理.
	/// </summary>
	public virtual void Destroy()
	{
		if (userIcon != null) {
			userIcon.Destroy();
			userIcon = null;
		}
		if (bossIcon != null) {
			bossIcon.Destroy();
			bossIcon = null;
		}
		// Destroys the whole item object, so callers must not use this item after this call.
		GameObject.Destroy(gameObject);
	}
}

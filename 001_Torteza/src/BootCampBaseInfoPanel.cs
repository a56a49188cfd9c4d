using UnityEngine;

/// <summary>
/// ブートキャンプ・プレビューメニューのパネル基底.
/// One panel of the player preview menu (BootCampPreviewMenu): it fills itself from the home
/// info, and the menu shows the one whose tab is selected and hides the others.
/// </summary>
public class BootCampBaseInfoPanel : MonoBehaviour
{
	/// <summary>
	/// Empty by default; subclasses override it to fill the panel.
	/// </summary>
	public virtual void SetInfo(BootCampHomeInfo info)
	{
	}

	public virtual void Open()
	{
		gameObject.SetActive(true);
	}

	public virtual void Close()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Releases what the panel loaded; the panel's object goes with the preview menu.
	/// </summary>
	public virtual void Destroy()
	{
	}
}

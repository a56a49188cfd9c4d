using UnityEngine;

/// <summary>
/// タブボタン.
/// One tab of an EaTabButtonGroup. A tap (OnClickTab, or the sprite's own click trigger set up
/// by EaSpriteButton) hands the tab to its group, which selects it, clears the others and calls
/// the group's callback. With spriteBaseName set, the sprite shows "_on" while selected and
/// "_off" otherwise.
/// </summary>
public class EaTabButton : EaSpriteButton
{
	protected bool selected = false;

	private EaTabButtonGroup group = null;

	/// <summary>
	/// Called by the group the tab belongs to.
	/// </summary>
	public void SetGroup(EaTabButtonGroup _group)
	{
		this.group = _group;
		this.SetCallbackSelected(OnClickedButton);
	}

	public bool IsSelected()
	{
		return this.selected;
	}

	public virtual void OnClickTab()
	{
		if (this.group != null)
		{
			this.group.OnClickedTab(this);
		}
		else
		{
			this.SetSelected(true);
		}
	}

	public virtual void SetSelected(bool b)
	{
		this.selected = b;
		UpdateSprite();
	}

	/// <summary>
	/// A disabled tab takes no taps; its sprite still shows whether it is selected.
	/// </summary>
	public override void SetEnabled(bool _enable)
	{
		base.SetEnabled(_enable);
		UpdateSprite();
	}

	private void UpdateSprite()
	{
		UISprite sprite = this.GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(this.spriteBaseName))
		{
			sprite.spriteName = this.spriteBaseName + (this.selected ? "_on" : "_off");
		}
	}

	private void OnClickedButton(EaSpriteButton button)
	{
		OnClickTab();
	}
}

/*
 * Extends EaSpriteButton so its mark and icon sprites follow the enabled state. Awake strips the
 * suffix after the last underscore from each sprite's starting name, and SetEnabled appends "_on"
 * or "_off" to that base; for example "coin_on" becomes "coin_off" when disabled.
 */
using UnityEngine;

public class EaAvatarPartsBoxPlateButton : EaSpriteButton
{
	public UISprite markSprite;
	public UISprite iconSprite;

	string markBaseName = string.Empty;
	string iconBaseName = string.Empty;

	private void Awake()
	{
		Initialize();

		if (markSprite != null)
		{
			string spriteName = markSprite.spriteName;
			int index = spriteName.LastIndexOf("_");
			// The starting sprite name needs an underscore, because LastIndexOf returns -1 without
			// one and Substring does not accept a negative length.
			markBaseName = spriteName.Substring(0, index);
		}

		if (iconSprite != null)
		{
			string spriteName = iconSprite.spriteName;
			int index = spriteName.LastIndexOf("_");
			iconBaseName = spriteName.Substring(0, index);
		}
	}

	public void SetActiveWithEnabled(bool _active, bool _enabled)
	{
		SetActive(_active);
		SetEnabled(_enabled);
	}

	public void OnClickButton()
	{
		if (callbackSelected != null)
		{
			callbackSelected(this);
		}
	}

	public override void SetEnabled(bool _enable)
	{
		base.SetEnabled(_enable);

		// An empty base name means that sprite stays unchanged.
		if (markSprite != null && !string.IsNullOrEmpty(markBaseName))
		{
			if (_enable)
			{
				markSprite.spriteName = markBaseName + "_on";
			}
			else
			{
				markSprite.spriteName = markBaseName + "_off";
			}
		}

		if (iconSprite != null && !string.IsNullOrEmpty(iconBaseName))
		{
			if (_enable)
			{
				iconSprite.spriteName = iconBaseName + "_on";
			}
			else
			{
				iconSprite.spriteName = iconBaseName + "_off";
			}
		}
	}
}

// Stand-in for NGUI's UISprite: a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField]
	UIAtlas mAtlas;
	[SerializeField]
	string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { mSpriteName = value; }
	}

	// The atlas's material, which all its sprites share.
	public Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
	}

	// The atlas's data of the current sprite; null without an atlas or when the atlas has no sprite of that name.
	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}
}

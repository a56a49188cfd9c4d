// Stand-in for NGUI's UIAtlas: a material and the list of the sprites it holds.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField]
	Material material;
	[SerializeField]
	List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField]
	float mPixelSize = 1f;

	// Sprite name to index in the list, built when a sprite is first looked up after a change.
	Dictionary<string, int> spriteIndex;

	// The material every sprite of the atlas shares (made on first use when the atlas has none).
	public Material spriteMaterial
	{
		get
		{
			if (material == null)
			{
				material = new Material(Shader.Find("Unlit/Transparent Colored"));
			}
			return material;
		}
		set { material = value; }
	}

	public float pixelSize
	{
		get { return mPixelSize; }
		set { mPixelSize = value; }
	}

	// The sprites of the atlas; after changing the list in place, call MarkAsChanged.
	public List<UISpriteData> spriteList
	{
		get { return mSprites; }
		set
		{
			mSprites = value ?? new List<UISpriteData>();
			spriteIndex = null;
		}
	}

	// The sprite of that name, or null.
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		if (spriteIndex == null)
		{
			spriteIndex = new Dictionary<string, int>();
			for (int i = 0; i < mSprites.Count; i++)
			{
				if (mSprites[i] != null && mSprites[i].name != null && !spriteIndex.ContainsKey(mSprites[i].name))
				{
					spriteIndex.Add(mSprites[i].name, i);
				}
			}
		}
		int index;
		if (spriteIndex.TryGetValue(name, out index) && index < mSprites.Count)
		{
			return mSprites[index];
		}
		return null;
	}

	// Tells the atlas its sprite list changed, so lookups see the new sprites.
	public void MarkAsChanged()
	{
		spriteIndex = null;
	}
}

// Stand-in for NGUI's UITexture: a widget showing a whole texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField]
	Texture mTexture;
	[SerializeField]
	Material mMat;

	// The texture set on the widget, else the material's.
	public Texture mainTexture
	{
		get
		{
			if (mTexture != null)
			{
				return mTexture;
			}
			return mMat != null ? mMat.mainTexture : null;
		}
		set { mTexture = value; }
	}

	public Material material
	{
		get { return mMat; }
		set { mMat = value; }
	}
}

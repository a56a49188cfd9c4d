// Stand-in for NGUI's UIBasicSprite: the state shared by sprites and textures (flip, fill amount).
using UnityEngine;

public class UIBasicSprite : UIWidget
{
	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	[SerializeField]
	Flip mFlip = Flip.Nothing;
	[SerializeField]
	float mFillAmount = 1f;

	public Flip flip
	{
		get { return mFlip; }
		set { mFlip = value; }
	}

	// How much of the sprite is shown, from 0 to 1.
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

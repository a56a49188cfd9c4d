// Stand-in for NGUI's UILabel: a widget showing text, measured by NGUIText's font metrics.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField]
	string mText = string.Empty;
	[SerializeField]
	int mFontSize = 16;
	[SerializeField]
	FontStyle mFontStyle = FontStyle.Normal;

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}

	public int fontSize
	{
		get { return mFontSize; }
		set { mFontSize = value; }
	}

	public FontStyle fontStyle
	{
		get { return mFontStyle; }
		set { mFontStyle = value; }
	}

	// The text as the label prints it: each line cut where it passes the label's width.
	public string processedText
	{
		get { return NGUIText.ClampToWidth(mText, mFontSize, width); }
	}
}

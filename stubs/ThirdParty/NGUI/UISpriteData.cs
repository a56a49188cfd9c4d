// Stand-in for NGUI's UISpriteData: one sprite of an atlas, by name, with its rectangle on the atlas texture and the padding trimmed off it.
using System;

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int x = 0;
	public int y = 0;
	public int width = 0;
	public int height = 0;
	public int paddingLeft = 0;
	public int paddingRight = 0;
	public int paddingTop = 0;
	public int paddingBottom = 0;
}

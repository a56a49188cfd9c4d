// Stand-in for NGUI's NGUIText: text measurement, with a font whose full-width characters are fontSize wide and the others half that.
using System.Text;
using UnityEngine;

public static class NGUIText
{
	// The font size CalculatePrintedSize measures with.
	public static int fontSize = 16;

	// The size of the printed text: the widest line by the number of lines, one font size high each.
	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return Vector2.zero;
		}
		string[] lines = text.Split('\n');
		float widest = 0f;
		foreach (string line in lines)
		{
			float w = 0f;
			foreach (char c in line)
			{
				w += CharWidth(c, fontSize);
			}
			if (w > widest)
			{
				widest = w;
			}
		}
		return new Vector2(widest, lines.Length * fontSize);
	}

	// Each line of the text cut after the last character that still fits in the width.
	internal static string ClampToWidth(string text, int size, float width)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		float w = 0f;
		bool cut = false;
		foreach (char c in text)
		{
			if (c == '\n')
			{
				sb.Append(c);
				w = 0f;
				cut = false;
				continue;
			}
			if (cut)
			{
				continue;
			}
			w += CharWidth(c, size);
			if (w > width)
			{
				cut = true;
				continue;
			}
			sb.Append(c);
		}
		return sb.ToString();
	}

	// Latin and half-width kana are half a font size wide; other characters (kana, kanji, full-width forms) a whole one.
	static float CharWidth(char c, int size)
	{
		if (c < 0x1100 || (c >= 0xFF61 && c <= 0xFFDC))
		{
			return size * 0.5f;
		}
		return size;
	}
}

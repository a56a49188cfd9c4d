// Stand-in for the Unity engine (immediate-mode GUI, GUIText, GUITexture): nothing is drawn; values are kept.
using System;

namespace UnityEngine
{
	public static class GUI
	{
		public static int depth { get; set; }

		// Nothing is drawn, so no button is ever pressed.
		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static void Label(Rect position, Texture image, GUIStyle style)
		{
		}
	}

	public class GUISkin : Object
	{
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		readonly GUIStyleState normalState = new GUIStyleState();

		public GUIStyleState normal
		{
			get { return normalState; }
		}
	}

	public class GUITexture : Behaviour
	{
		public Texture texture { get; set; }
	}

	// Text placed in viewport space by its transform; no font is loaded, so its size on screen is estimated:
	// half an em for each narrow character, a whole em for each wide one (CJK, full width), one em a line.
	public class GUIText : Behaviour
	{
		const int DefaultFontSize = 16;

		public string text { get; set; }

		// 0: the font's own size.
		public int fontSize { get; set; }

		public TextAnchor anchor { get; set; }

		public Rect GetScreenRect()
		{
			float size = fontSize > 0 ? fontSize : DefaultFontSize;
			string[] lines = (text ?? string.Empty).Split('\n');
			float ems = 0f;
			foreach (string line in lines)
			{
				float lineEms = 0f;
				foreach (char c in line)
				{
					lineEms += c >= '\u2E80' ? 1f : 0.5f;
				}
				ems = Math.Max(ems, lineEms);
			}
			float width = ems * size;
			float height = lines.Length * size;

			Vector3 position = transform.position;
			float x = position.x * Screen.width;
			float y = position.y * Screen.height;
			string a = anchor.ToString();
			if (a.EndsWith("Center", StringComparison.Ordinal))
			{
				x -= width * 0.5f;
			}
			else if (a.EndsWith("Right", StringComparison.Ordinal))
			{
				x -= width;
			}
			if (a.StartsWith("Upper", StringComparison.Ordinal))
			{
				y -= height;
			}
			else if (a.StartsWith("Middle", StringComparison.Ordinal))
			{
				y -= height * 0.5f;
			}
			return new Rect(x, y, width, height);
		}
	}
}

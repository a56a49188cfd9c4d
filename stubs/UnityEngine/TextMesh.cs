// Stand-in for the Unity engine: TextMesh (3D text; nothing is drawn, the values are kept), TextAnchor and FontStyle.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	// Comes with the MeshRenderer that would draw it.
	[RequireComponent(typeof(MeshRenderer))]
	public class TextMesh : Component
	{
		public string text { get; set; } = string.Empty;

		// 0 means the font's own size.
		public int fontSize { get; set; }

		public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
	}
}

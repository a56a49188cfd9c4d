/*
 * Maps GuiSpriteID values to rectangles in a GUI texture and builds or updates DR2DSprite objects
 * from them. Every non-negative id resolves to the same texture name, loaded from Resources under
 * Texture/GUI/. The id's integer value indexes SpriteRects to get the sprite's UV origin and size.
 * CreateSprite creates or reuses a sprite and loads the texture only if the sprite has none.
 * ChangeSpriteID changes only the rectangle and keeps whatever texture the sprite already has.
 */
using UnityEngine;
using Gui;
using Torteza;
using Torteza.Net;

namespace Torteza.ea
{
	public class GuiTextures
	{
#region Texture管理
		/// <summary>
		/// Indexed directly by the integer value of GuiSpriteID, so entry order must match the
		/// enum. An id past the end throws IndexOutOfRangeException. Each entry is u, v, width and
		/// height, passed to SetUV and SetWH.
		/// </summary>
		public static readonly UvRect[] SpriteRects = {
			new UvRect(0, 0, 0, 0), // 0 => 存在しないsprite
			new UvRect(1, 1, 21, 32),
			new UvRect(23, 1, 15, 32),
			new UvRect(39, 1, 21, 32),
			new UvRect(61, 1, 21, 32),
			new UvRect(83, 1, 21, 32),
			new UvRect(105, 1, 21, 32),
			new UvRect(127, 1, 21, 32),
			new UvRect(149, 1, 21, 32),
			new UvRect(171, 1, 21, 32),
			new UvRect(193, 1, 21, 32),
			new UvRect(215, 1, 19, 32),
			new UvRect(235, 1, 46, 32),
			new UvRect(282, 1, 20, 32),
			new UvRect(1, 34, 21, 32),
			new UvRect(23, 34, 15, 32),
			new UvRect(39, 34, 21, 32),
			new UvRect(61, 34, 21, 32),
			new UvRect(83, 34, 21, 32),
			new UvRect(105, 34, 21, 32),
			new UvRect(127, 34, 21, 32),
			new UvRect(149, 34, 21, 32),
			new UvRect(171, 34, 21, 32),
			new UvRect(193, 34, 21, 32),
			new UvRect(215, 34, 19, 32),
			new UvRect(235, 34, 46, 32),
			new UvRect(282, 34, 20, 32),
			new UvRect(1, 67, 21, 32),
			new UvRect(23, 67, 15, 32),
			new UvRect(39, 67, 21, 32),
			new UvRect(61, 67, 21, 32),
			new UvRect(83, 67, 21, 32),
			new UvRect(105, 67, 21, 32),
			new UvRect(127, 67, 21, 32),
			new UvRect(149, 67, 21, 32),
			new UvRect(171, 67, 21, 32),
			new UvRect(193, 67, 21, 32),
			new UvRect(215, 67, 19, 32),
			new UvRect(235, 67, 46, 32),
			new UvRect(282, 67, 20, 32),
			new UvRect(1, 100, 30, 44),
			new UvRect(32, 100, 21, 44),
			new UvRect(54, 100, 30, 44),
			new UvRect(85, 100, 30, 44),
			new UvRect(116, 100, 30, 44),
			new UvRect(147, 100, 30, 44),
			new UvRect(178, 100, 30, 44),
			new UvRect(209, 100, 30, 44),
			new UvRect(240, 100, 30, 44),
			new UvRect(271, 100, 30, 44),
			new UvRect(1, 145, 71, 20),
			new UvRect(1, 166, 456, 24),
			new UvRect(459, 166, 1, 24),
			new UvRect(463, 166, 1, 24),
			new UvRect(1, 191, 116, 24),
			new UvRect(119, 191, 1, 24),
			new UvRect(123, 191, 1, 24),
			new UvRect(1, 217, 288, 74),
			new UvRect(1, 293, 470, 82),
			new UvRect(1, 377, 432, 80),
			new UvRect(513, 117, 471, 74),
			new UvRect(291, 217, 45, 45),
			new UvRect(338, 217, 48, 44),
			new UvRect(388, 217, 48, 44),
			new UvRect(1, 480, 21, 32),
			new UvRect(23, 480, 15, 32),
			new UvRect(39, 480, 21, 32),
			new UvRect(61, 480, 21, 32),
			new UvRect(83, 480, 21, 32),
			new UvRect(105, 480, 21, 32),
			new UvRect(127, 480, 21, 32),
			new UvRect(149, 480, 21, 32),
			new UvRect(171, 480, 21, 32),
			new UvRect(193, 480, 21, 32),
			new UvRect(215, 480, 19, 32),
			new UvRect(235, 480, 32, 32),
			new UvRect(513, 72, 30, 44),
			new UvRect(544, 72, 21, 44),
			new UvRect(566, 72, 30, 44),
			new UvRect(597, 72, 30, 44),
			new UvRect(628, 72, 30, 44),
			new UvRect(659, 72, 30, 44),
			new UvRect(690, 72, 30, 44),
			new UvRect(721, 72, 30, 44),
			new UvRect(752, 72, 30, 44),
			new UvRect(783, 72, 30, 44),
			new UvRect(513, 1, 47, 70),
			new UvRect(561, 1, 34, 70),
			new UvRect(596, 1, 47, 70),
			new UvRect(644, 1, 47, 70),
			new UvRect(692, 1, 47, 70),
			new UvRect(740, 1, 47, 70),
			new UvRect(788, 1, 47, 70),
			new UvRect(836, 1, 47, 70),
			new UvRect(884, 1, 47, 70),
			new UvRect(932, 1, 47, 70),
			new UvRect(303, 1, 16, 22),
			new UvRect(320, 1, 12, 22),
			new UvRect(333, 1, 16, 22),
			new UvRect(350, 1, 16, 22),
			new UvRect(367, 1, 16, 22),
			new UvRect(384, 1, 16, 22),
			new UvRect(401, 1, 16, 22),
			new UvRect(418, 1, 16, 22),
			new UvRect(435, 1, 16, 22),
			new UvRect(452, 1, 16, 22),
			new UvRect(268, 480, 21, 32),
			new UvRect(290, 480, 15, 32),
			new UvRect(306, 480, 21, 32),
			new UvRect(328, 480, 21, 32),
			new UvRect(350, 480, 21, 32),
			new UvRect(372, 480, 21, 32),
			new UvRect(394, 480, 21, 32),
			new UvRect(416, 480, 21, 32),
			new UvRect(438, 480, 21, 32),
			new UvRect(460, 480, 21, 32),
		};
#endregion

#region 共通関数
		// Texture切り替え
		public static string ToTextureName(GuiSpriteID id){
			// The id only chooses between one texture name and null. For a negative id the name is
			// null, and GetTexture then loads the bare Texture/GUI/ path.
			if((int)id >= 0)
			{
				return GuiSpriteID.ui.ToString();
			} else
			{
			    return null;
			}
		}
			
		// 事前にテクスチャ取得
		public static Texture GetTexture(GuiSpriteID id){
			string path = "Texture/GUI/";
			// Calls Resources.Load on every call with no caching here; the result is null if the
			// asset is missing or is not a Texture.
			return Resources.Load(path + ToTextureName(id)) as Texture;
		}

		// 生成前にリソース受け取る
		public static DR2DSprite CreateSprite(GuiSpriteID id)
		{
			return CreateSprite(null, id);
		}

		// 上書き処理
		public static DR2DSprite CreateSprite(DR2DSprite sprite, GuiSpriteID id)
		{
			if (sprite == null) {
				sprite = new DR2DSprite();
			}

			// テクスチャ未設定の場合のみ取得
			if (sprite.Texture == null) {
				// An existing texture is kept, so a reused sprite skips reloading; all
				// non-negative ids share one texture name anyway.
				sprite.Texture = GuiTextures.GetTexture (id);
			}
			// A negative id throws here, after GetTexture has already been called for it.
			UvRect rect = SpriteRects [(int)id];
			sprite.SetUV (rect.u, rect.v);
			sprite.SetWH (rect.w, rect.h);

			return sprite;
		}

		public static void ChangeSpriteID(DR2DSprite sprite, GuiSpriteID id)
		{
			// A null sprite is silently ignored, whereas CreateSprite creates one.
			if (sprite != null) {
				UvRect rect = SpriteRects [(int)id];
			
				sprite.SetUV (rect.u, rect.v);
				sprite.SetWH (rect.w, rect.h);
			}
		}
#endregion
	}

	/// <summary>
	/// A value type, so reading an entry from SpriteRects gives the caller an independent copy.
	/// </summary>
	public struct UvRect {
		public int u;
		public int v;
		public int w;
		public int h;
		public UvRect(int u, int v, int w, int h){
			this.u = u;
			this.v = v;
			this.w = w;
			this.h = h;
		}
	}
}

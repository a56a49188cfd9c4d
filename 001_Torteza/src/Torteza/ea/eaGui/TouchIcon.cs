/*
 * Shows a blinking two-frame icon near the bottom right of the virtual screen, built from spriteId
 * and the ID after it; Animate, called each frame, shows one sprite and hides the other.
 */
using UnityEngine;
using Gui;

namespace Torteza.ea.eaGui
{
	public class TouchIcon
	{
		private GuiSpriteID spriteId;
		private DR2DSprite[] sprite;
		private int			 idx;

		public TouchIcon(GuiSpriteID spriteId = GuiSpriteID.QUEST_CURSOR_0, int blankWidth = 0)
		{
			sprite = new DR2DSprite[2];
			for (int i=0; i < 2; i++) {
				sprite [i] = GuiTextures.CreateSprite (spriteId + i);
				sprite [i].priority = 201;
				sprite [i].SetDispFlag (0, false);
				sprite [i].x = Mathf.CeilToInt(DRLayer2D.VirtualScreenWidth - sprite [i].w / DRLayer2D.ScreenScaleX / 2.0f - blankWidth / 2.0f);
				sprite [i].y = Mathf.CeilToInt(DRLayer2D.VirtualScreenHeight - 234 - sprite [i].h / DRLayer2D.ScreenScaleY / 2.0f);
			}
		}
		
		public void setDispFlag(bool v) {
			// This only affects the frame Animate last chose.
			sprite [idx].SetDispFlag (0, v);
		}

		public void Animate() {
			// The frame switches every half second: at Time.time 0.7 idx is 1, and at 1.2 it is 0.
			idx = (int) (Time.time * 2.0f) % 2;
			for (int i = 0; i < 2; i++) {
				sprite [i].SetDispFlag (0, (i == idx));
			}
		}
		
		public void Destroy()
		{
			for (int i = 0; i < 2; i++) {
				if (sprite != null && sprite [i] != null) {
					sprite [i].Destroy ();
					sprite [i] = null;
				}
			}
		}
	}
}

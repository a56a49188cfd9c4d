/*
 * Draws an HP gauge from three sprites: a frame, with the fill bar and a damage strip as its
 * children, taken from the constructor's type row. Setting Ratio resizes the fill at once and
 * leaves the damage strip at the old size. It also sets speeds so that Animate, called each frame,
 * shrinks the strip onto the fill in about 1.4 seconds. x and y act on the frame, while alpha and
 * display bits go to all three sprites.
 */
using UnityEngine;
using Gui;

namespace Torteza.ea.eaGui
{
	public class GuiHpBar
	{
		/// <summary>
		/// Each row holds fill, damage and frame IDs in that order, and the constructor's type is
		/// the row index, so only 0 and 1 are valid.
		/// </summary>
		private static GuiSpriteID[][] spriteList = new GuiSpriteID[][]{
			new GuiSpriteID[]{GuiSpriteID.RAID_USER_HP_BAR, GuiSpriteID.RAID_USER_HP_BAR_DAMAGE, GuiSpriteID.RAID_USER_HP_BAR_FRAME},
			new GuiSpriteID[]{GuiSpriteID.RAID_BOSS_HP_BAR, GuiSpriteID.RAID_BOSS_HP_BAR_DAMAGE, GuiSpriteID.RAID_BOSS_HP_BAR_FRAME},
		};

		private DR2DSprite	guiHpBar;				// ゲージ
		private DR2DSprite	guiHpBarDamage;			// 削られエリア
		private DR2DSprite	guiHpBarFrame;			// フレーム
		private Rect		BarRect;				// 幅定義用
		private float		ratio;					// 割合
		private float		hpBarAnimSpeed;			// 移動量
		private float		hpBarScaleAnimSpeed;	// 移動量
		
		public GuiHpBar(int type, Rect r)
		{
			guiHpBar = GuiTextures.CreateSprite(spriteList[type][0]);
			guiHpBar.priority = 103;
			guiHpBar.SetDispFlag(0, false);
			
			guiHpBarDamage = GuiTextures.CreateSprite(spriteList[type][1]);
			guiHpBarDamage.priority = 102;
			guiHpBarDamage.SetDispFlag(0, false);
			
			guiHpBarFrame = GuiTextures.CreateSprite(spriteList[type][2]);
			guiHpBarFrame.priority = 101;
			guiHpBarFrame.SetDispFlag(0, false);
			
			guiHpBar.parent = guiHpBarFrame;
			guiHpBarDamage.parent = guiHpBarFrame;
			
			BarRect = r;
			Ratio = 1.0f;
			
			// Ratio's setter copied the fill's starting values into the damage strip and set
			// speeds, so this realigns the strip with the full bar and no animation plays at
			// first.
			ResetAnimation();
		}
		
		public float x {
			get { return guiHpBarFrame.x; }
			set { guiHpBarFrame.x = value; }
		}
		
		public float y {
			get { return guiHpBarFrame.y; }
			set { guiHpBarFrame.y = value; }
		}
		
		public int w {
			get { return guiHpBarFrame.w;}
		}

		public int h {
			get { return guiHpBarFrame.h;}
		}

		public DR2DObject obj {
			get { return guiHpBarFrame; }
		}
		
		public float Ratio {
			get { return ratio; }
			set {
				ratio = Mathf.Clamp01(value);
				
				// The strip first takes the fill's current shape, so it shows the HP just lost.
				guiHpBarDamage.x 	   = guiHpBar.x;
				guiHpBarDamage.scale_x = guiHpBar.scale_x;

				// The fill keeps its left edge at -width/2: with width 200 and ratio 0.5, scale_x
				// is 100/w and x is -50, so it spans -100 to 0.
				guiHpBar.scale_x = ratio * BarRect.width / guiHpBar.w;
				guiHpBar.x = -BarRect.width * (1.0f - ratio) / 2.0f; 

				guiHpBar.x *= DRLayer2D.ScreenScaleMin;	// Eazy-Dragoの座標系からUnityの座標系へ変換
				
				// Dividing each gap by 1.4 turns it into a per-second rate, so Animate, scaled by
				// deltaTime, closes the gap in about 1.4 seconds.
				hpBarAnimSpeed = (guiHpBar.x - guiHpBarDamage.x) / 1.4f;
				hpBarScaleAnimSpeed = (guiHpBar.scale_x - guiHpBarDamage.scale_x) / 1.4f;
			}
		}
		
		public void SetAlpha(float alpha)
		{
			guiHpBarFrame.alpha = alpha;
			guiHpBar.alpha = alpha;
			guiHpBarDamage.alpha = alpha;
		}
		
		public void SetDispFlag(int nBit, bool bDisp)
		{
			guiHpBarFrame.SetDispFlag(nBit, bDisp);
			guiHpBar.SetDispFlag(nBit, bDisp);
			guiHpBarDamage.SetDispFlag(nBit, bDisp);
		}
		
		/// <summary>
		/// アニメーション
		/// </summary>
		public void Animate()
		{
			// 移動量分を戻していく(ダメージエリアをアニメーションさせる）
			if(guiHpBarDamage.x > guiHpBar.x) {
				// The speed is negative here because the strip lies right of the fill; when HP
				// rises, the else branch snaps the strip instead.
				guiHpBarDamage.x += hpBarAnimSpeed * Time.deltaTime;
			} else {
				guiHpBarDamage.x = guiHpBar.x;
				hpBarAnimSpeed = 0;
			}
			guiHpBarDamage.x = Mathf.Max(guiHpBarDamage.x, -BarRect.width / 2.0f * DRLayer2D.ScreenScaleMin);	// 左端を超えないようにする

			// 移動量分を戻していく(ダメージエリアのスケールをアニメーションさせる）
			if(guiHpBarDamage.scale_x > guiHpBar.scale_x) {
				guiHpBarDamage.scale_x += hpBarScaleAnimSpeed * Time.deltaTime;
			} else {
				guiHpBarDamage.scale_x = guiHpBar.scale_x;
				hpBarScaleAnimSpeed = 0;
			}
			guiHpBarDamage.scale_x = Mathf.Max(guiHpBarDamage.scale_x, 0);	// スケールが負にならないように
		}
		
		public void ResetAnimation()
		{
			guiHpBarDamage.x = guiHpBar.x;
			guiHpBarDamage.scale_x = guiHpBar.scale_x;
			hpBarAnimSpeed = 0.0f;
			hpBarScaleAnimSpeed = 0.0f;
		}
		
		/// <summary>
		/// Null checks make every call after the first do nothing.
		/// </summary>
		public void Destroy()
		{
			if(guiHpBar != null) {
				guiHpBar.Destroy();
				guiHpBar = null;
			}
			if(guiHpBarDamage != null) {
				guiHpBarDamage.Destroy();
				guiHpBarDamage = null;
			}
			if(guiHpBarFrame != null) {
				guiHpBarFrame.Destroy();
				guiHpBarFrame = null;
			}
		}
	}
}

/*
 * Base class for icon components. Initialize takes the EaAvatarIconDropItem on the same object and
 * every UISprite and UITexture found under it, and stores them in protected lists for derived
 * icons. Each list is cleared before it is refilled, so a repeat call replaces the entries instead
 * of adding duplicates.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaBaseIcon : MonoBehaviour {
	protected EaAvatarIconDropItem dropItem;

	protected List<UISprite> spriteList = new List<UISprite>();
	protected List<UITexture> textureList = new List<UITexture>();
	
	protected virtual void Initialize(){
		dropItem = this.gameObject.GetComponent<EaAvatarIconDropItem>();
		
		//子供を探索して、
		UISprite [] sprites = this.GetComponentsInChildren<UISprite>();
		if (sprites!=null){
			spriteList.Clear();
			foreach(UISprite sprite in sprites){
				spriteList.Add(sprite);
			}
		}
		
		//子供を探索して、
		UITexture [] textures = this.GetComponentsInChildren<UITexture>();
		if (textures!=null){
			textureList.Clear();
			foreach(UITexture texture in textures){
				textureList.Add(texture);
			}
		}
	}
}

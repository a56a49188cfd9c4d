/*
 * Adds an equip hook for subclasses to override, and a switch that turns every sprite in
 * spriteList and every texture in textureList on or off.
 */
using UnityEngine;

public class EaAvatarIconBase : EaBaseIcon {

	public virtual void OnEquip(){
	}

	public void SetEnabledViewComponent(bool _enabled){
		foreach(UISprite sprite in spriteList){
			sprite.enabled = _enabled;
		}
		foreach(UITexture texture in textureList){
			texture.enabled = _enabled;
		}
	}

}

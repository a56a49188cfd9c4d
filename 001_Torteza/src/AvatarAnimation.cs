/*
 * Fades an avatar's material alpha from one value to another with a linear iTween tween. The
 * avatar uses its alpha shader during the fade and goes back to the normal shader at the end. It
 * is hidden when the final alpha is zero or less, and the caller's callback then runs once.
 */
using UnityEngine;

/// <summary>
/// アバター　アニメーション
/// </summary>
public class AvatarAnimation : MonoBehaviour
{
	private AvatarObject avatarObj;
	private float endAlpha;
	private System.Action callbackEnd;
	
	/// <summary>
	/// アバター設定
	/// </summary>
	/// <param name="obj"></param>
	public void SetAvatarObject( AvatarObject obj )
	{
		avatarObj = obj;
	}
	
	/// <summary>
	/// α値のアニメーション
	/// </summary>
	/// <param name="from">開始時のα値</param>
	/// <param name="to">終了時のα値</param>
	/// <param name="time">アニメーションの時間</param>
	/// <param name="callback">アニメーション終了後のコールバック</param>
	public void ToAlpha( float from, float to, float time, System.Action callback = null )
	{
		endAlpha 	 = to;
		callbackEnd = callback;
		
		if( avatarObj != null )
		{
			// アバターを表示状態にしてシェーダを通常からアルファ値変更対応のものに切り替え、開始時のアルファ値をセット
			avatarObj.SetVisible(true);
			avatarObj.GetBaseBodyObject().ChangeShaderAlpha();
			avatarObj.GetBaseBodyObject().SetMaterialAlpha(from);
		}
		
		if( time <= 0f )
		{
			OnEndAlpha();
		}
		else
		{
			// iTween calls OnUpdateAlpha and OnEndAlpha on this object by name, so renaming either
			// method silently breaks the fade.
			iTween.ValueTo(gameObject,iTween.Hash("from",from ,"to",to, "time",time, "easetype",iTween.EaseType.linear, "onupdate","OnUpdateAlpha", "onupdatetarget",gameObject, "oncomplete","OnEndAlpha", "oncompletetarget",gameObject ) );
		}
	}
	
	/// <summary>
	/// 毎フレームコールバック α値変更
	/// </summary>
	/// <param name="val"></param>
	private void OnUpdateAlpha( float val )
	{
		if( avatarObj != null )
			avatarObj.GetBaseBodyObject().SetMaterialAlpha(val);
	}
	
	
	/// <summary>
	/// アニメーション終了時コールバック
	/// </summary>
	private void OnEndAlpha()
	{
		if( avatarObj != null )
		{
			avatarObj.GetBaseBodyObject().ChangeShaderNormal();
			avatarObj.GetBaseBodyObject().SetMaterialAlpha(endAlpha);
			
			if(endAlpha <= 0f)
			{
				// アバターを非表示状態にする
				avatarObj.SetVisible(false);
			}
			
			// The callback runs only when an avatar is set, and is cleared so a later fade cannot
			// repeat it.
			if(callbackEnd != null)
			{
				callbackEnd();
				callbackEnd = null;
			}
		}
	}
}

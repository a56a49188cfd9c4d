/*
 * Places a shadow under targetTransform each frame and sets its scale and alpha from the target's
 * height through two curves. Update picks the Default or PlayerArmor routine by viewMode. The Set
 * methods switch on parent-height placement, a fixed alpha that skips the scale update, and, in
 * Default only, yaw copying. Colour goes through a MaterialPropertyBlock created in Start or
 * UpdateImmediate.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Torteza-ea/simpleShadow")]
public class simpleShadow : MonoBehaviour {
	
	public enum ViewMode{
		Default,
		PlayerArmor,
	}
	
	public enum FadeType{
		alphaShort,
		alphaLong,
	}	
	
	public Transform targetTransform;
	/// <summary>
	/// This curve maps a height ratio of 0.7 to scale 0.8 and 2.0 to 1.5, linearly between; a ratio
	/// of 1.35 gives 1.15.
	/// </summary>
	public AnimationCurve acScale = AnimationCurve.Linear(0.7f, 0.8f, 2.0f, 1.5f);    //scale cuve.
	/// <summary>
	/// The static constructor fills fadeType before any instance initializer runs, so this lookup
	/// finds the long fade.
	/// </summary>
	public AnimationCurve acAlpha = fadeType[FadeType.alphaLong]; //alpha curve.
	public Vector3 baseSize;
	public float baseHeight;
	
	public float offsetPositionX;
	public float offsetPositionY;
	public float offsetPositionZ;
	
	
	public MaterialPropertyBlock mProperty;
	
	/* ---------------------------------------------------*/
	/* private fields										 */ 
	/* ---------------------------------------------------*/
	Vector3 pos;
	float overrideAlpha = 1.0f;
	bool isEnabledParentPosision = false;
	bool isEnabledOverrideAlpha = false;
	bool isEnabeldOverrideRotate = false;
	
	// 影の表示方法
	ViewMode viewMode = ViewMode.Default;
	
	// fadeの種類
	static Dictionary<FadeType,AnimationCurve> fadeType;
	
	/* ---------------------------------------------------*/
	/* public method										 */ 
	/* ---------------------------------------------------*/
	
	/* Constructor											 */
	static simpleShadow () {
		// 静的フィールドの初期化時
		fadeType = new Dictionary<FadeType, AnimationCurve>();
		// Alpha falls from 1 at a height ratio of 1.0 to 0 at 1.7 here, and to 0 at 2.5 below.
		fadeType.Add(FadeType.alphaShort, AnimationCurve.Linear(1.0f, 1.0f, 1.7f , 0.0f));
		fadeType.Add(FadeType.alphaLong , AnimationCurve.Linear(1.0f, 1.0f, 2.5f, 0.0f));
	}
	
	/* fadeの種類選択選択									 */
	public void selectFadeType(FadeType type) {
		acAlpha = fadeType[type];
	}
	
	/* Alpha値のオーバーライド								 */
	public void SetOverrideAlpha(float alpha) {
		overrideAlpha = alpha;
	}
	
	/* 影の表示方法											 */
	public void ChangeViewMode(ViewMode _mode) {
		this.viewMode = _mode;
	}
	
	/* 親の位置を使うかどうか								 */
	public void SetEnabledParentPosition(bool _isEnable) {
		this.isEnabledParentPosision = _isEnable;
	}
		
	/* Alpha値のオーバーライド								 */
	public void SetEnabledOverrideAlpha(bool _isEnable) {
		this.isEnabledOverrideAlpha = _isEnable;
	}
	
	/* 回転値のオーバーライド								 */
	public void SetEnabledOverrideRotate(bool _isEnable) {
		this.isEnabeldOverrideRotate = _isEnable;
	}
	
	/* 即時更新処理メソッド									 */
	public void UpdateImmediate() {
		// This allows a refresh before Start has run; without the block, the update routines would
		// throw when they clear it.
		if(mProperty == null){
			mProperty = new MaterialPropertyBlock();
		}
		Update();
	}
	
	void Start () {
		// マテリアルプロパティの初期化処理
		if(mProperty == null){
			mProperty = new MaterialPropertyBlock();
		}
	}

	void Update () {
			switch(viewMode){
			// 初期値
			default:
			case ViewMode.Default:
				UpdateForDefault();
				break;
			// プレイヤー
			case ViewMode.PlayerArmor:
				UpdateForArmor();
				break;
		}
	}
	
	void UpdateForDefault() {
		if(this.targetTransform){
			//set position
			if(isEnabledParentPosision) {
				// This needs a parent transform, and the shadow takes the parent's height plus
				// offsetY.
				pos.Set(targetTransform.position.x + offsetPositionX,
						base.transform.parent.position.y + offsetPositionY,
						targetTransform.position.z + offsetPositionZ);
			} else {
				// Otherwise the shadow sits at world y 0.1 plus offsetY, with no x or z offsets.
				pos.Set(targetTransform.position.x,
						0.1f + offsetPositionY,
						targetTransform.position.z);
			}
			base.transform.position = pos;
			
			// Alpha値をオーバーライド
			if(isEnabledOverrideAlpha) {
				// マテリアルプロパティを使って色情報を書き換え
				mProperty.Clear();
				// Clearing first leaves only this colour in the block, and this path leaves
				// localScale unchanged.
				mProperty.AddColor("_Color", new UnityEngine.Color(1f, 1f, 1f, overrideAlpha));
				transform.renderer.SetPropertyBlock(mProperty);				
			} else {		
				float height = 0f;
				// For example, a target y of 3 with baseHeight 2 and offsetY 0 gives a ratio of
				// 1.5, a scale of about 1.23 times baseSize and a long-fade alpha of about 0.67.
				if(isEnabledParentPosision)
					height = targetTransform.position.y / baseHeight;
				else
					height = targetTransform.position.y / (offsetPositionY + baseHeight);

				Vector3 newSize = baseSize * acScale.Evaluate(height);

				//update shadow scale and color
				base.transform.localScale = newSize;

				// マテリアルプロパティを使って色情報を書き換え
				mProperty.Clear();
				mProperty.AddColor("_Color", new UnityEngine.Color(1f, 1f, 1f, acAlpha.Evaluate(height)));
				transform.renderer.SetPropertyBlock(mProperty);		
			}
		
			//override the target rotation
			if(isEnabeldOverrideRotate) {
				// Only the target's yaw is kept, so the shadow stays level.
				Vector3 newRotate = targetTransform.rotation.eulerAngles;
				newRotate.x = 0;
				newRotate.z = 0;
				base.transform.rotation = Quaternion.Euler(newRotate);
			}
		}
	}
	
	void UpdateForArmor() {
		if(this.targetTransform){
			//set position
			pos.Set(targetTransform.position.x + offsetPositionX,
					targetTransform.position.y + offsetPositionY,
					targetTransform.position.z + offsetPositionZ);
			// The world position is set first and then local y is forced to 0.1, so x and z follow
			// the target plus offsets while the height stays fixed relative to the parent.
			base.transform.position = pos;
			
			Vector3 lp = transform.localPosition;
			lp.y = 0.1f;
			transform.localPosition = lp;
			

			if(isEnabledOverrideAlpha) {
				// マテリアルプロパティを使って色情報を書き換え
				mProperty.Clear();
				mProperty.AddColor("_Color", new UnityEngine.Color(1f, 1f, 1f, overrideAlpha));
				transform.renderer.SetPropertyBlock(mProperty);				
			} else {
				float height = targetTransform.position.y / (offsetPositionY + baseHeight);

				//update shadow scale and color
				base.transform.localScale = baseSize * acScale.Evaluate(height);

				// マテリアルプロパティを使って色情報を書き換え
				mProperty.Clear();
				mProperty.AddColor("_Color", new UnityEngine.Color(1f, 1f, 1f, acAlpha.Evaluate(height)));
				transform.renderer.SetPropertyBlock(mProperty);		
			}
		}
	}
}

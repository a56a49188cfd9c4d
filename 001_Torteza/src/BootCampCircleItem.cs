/*
 * Touchable item on the base-building screen. Start sizes a BoxCollider to the first UISprite
 * found among its children, keeps that size as the base for later scaling, and routes NGUI drag,
 * press and click events to the public callbacks. Clicks report the index given by SetIndex.
 * Nothing is hooked up when no sprite is found.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

// 拠点構築用アイテム
public class BootCampCircleItem : MonoBehaviour 
{
	/** エフェクトオブジェクト */
	public GameObject effectObj = null;

	/** ドラッグ通知 */
	public  Action<Vector2> callbackDrag = null;
	/** プレス通知  */
	public Action<bool> callbackPress = null;
	/** クリック通知 */
	public Action<int> callbackClick = null;

	// 更新用UIスプライト
	private UISprite itemSprite = null;
	// コライダーサイズ
	private Vector3 baseColliderSize;
	// アイテムインデックス
	private int itemIndex = 0;


	// スケール
	public void SetScale(float _scale)
	{
		transform.localScale = new Vector3(_scale,_scale,_scale);
	}

	// コライダースケールも変更
	public void SetColliderScale(float _scale)
	{
		BoxCollider boxCollider = collider as BoxCollider;
		if (boxCollider != null) {
			// Scale applies to the size saved in Start, not the current size, so calls don't
			// compound: a 200 by 100 sprite at scale 1.5 gets a 300 by 150 collider.
			boxCollider.size = baseColliderSize * _scale;
		}
	}
	
	// 深度
	public void SetDepah(int _depth)
	{
		UIPanel panel = GetComponent<UIPanel> ();
		if (panel != null) {
			panel.depth = _depth;
		}
	}

	/** エフェクト表示 */
	public void SetEffectActive(bool _active) {
		if (this.effectObj != null) {
			this.effectObj.SetActive(_active);
			if (_active) {
				// The coroutine waits for one end of frame before playing the loop animation, then
				// another before invalidating the child sprites, so they refresh after the
				// animation has begun.
				this.StartCoroutine(PlayDelayEffect());
			}
		}
	}

	IEnumerator PlayDelayEffect() {
		yield return new WaitForEndOfFrame();
		this.effectObj.animation.Play("bootcamp_circle_effect_loop");
		yield return new WaitForEndOfFrame();
		UISprite[] sprites = this.effectObj.GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in sprites) {
			sprite.Invalidate(true);
		}
	}

	void Awake() {

	}

	// Use this for initialization
	void Start () {
		//UISpriteからBoxCollider生成
		itemSprite = gameObject.GetComponentInChildren<UISprite >();
		
		if( itemSprite != null ){
			BoxCollider itemCollider =gameObject.AddComponent<BoxCollider>();
			itemCollider.size = new Vector3( itemSprite.width , itemSprite.height, 0 ) ;

			baseColliderSize = itemCollider.size;

			UIEventListener listener = UIEventListener.Get( gameObject );
			
			if( listener != null ){
				listener.onDrag  = OnDragItem;
				listener.onPress = OnPressItem;
				listener.onClick = OnClickItem;

			}
		}
	}

	void OnDestroy()
	{
		// Handlers exist only when Start found a sprite, so itemSprite also serves as the flag for
		// unhooking them.
		if (itemSprite != null) {
			UIEventListener listener = UIEventListener.Get( gameObject );
			if( listener != null ){
				listener.onDrag  = null;
				listener.onPress = null;
			}
			itemSprite = null;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	// インデックス設定
	public void SetIndex(int index) {
		this.itemIndex = index;
	}

	// ドラッグ
	void OnDragItem(GameObject obj, Vector2 delta)
	{
		if (callbackDrag != null) {
			callbackDrag(delta);
		}
	}

	// プレス
	void OnPressItem(GameObject obj, bool pressed) 
	{
		if (callbackPress != null) {
			callbackPress(pressed);
		}
	}

	// クリック
	void OnClickItem(GameObject obj)
	{
		if (callbackClick != null) {
			callbackClick(this.itemIndex);
		}
	}
}

/*
 * One selectable item on a flick menu. On Start it sizes a bottom-anchored BoxCollider from its
 * first child UISprite and forwards NGUI drag, press and click events to the public delegates,
 * with clicks passing the index given by SetIndex. A controlling object sets its scale, collider
 * scale, panel depth, cover and info sprite, and slides it horizontally with MoveLocalTo.
 * MoveLocalTo runs an iTween value tween whose update and completion messages write only local X.
 * isMoving links starting, stopping and finishing a move, so a new move always halts the one still
 * running.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Flickメニュー上の項目
/// </summary>
public class BaseHomeFlickMenuItem : MonoBehaviour {

	public UISprite infoSprite;
	public UISprite coverSprite;		// 非選択項目を隠す用

	/// <summary>
	/// ドラッグ時のコールバック
	/// </summary>
	public System.Action<Vector2> callbackDrag;

	/// <summary>
	/// プレス時のコールバック
	/// </summary>
	public System.Action<bool> callbackPress;

	/// <summary>
	/// クリック時のコールバック
	/// </summary>
	public System.Action<int> callbackClick;

	// ベースコライダーサイズ保存用
	private Vector3 baseColliderSize;

	// 表示スプライト
	private UISprite itemSprite;
	// このアイテムのインデックス（ Controllerで連番ふって管理 ）
	private int itemIndex;

	// 動作用変数
	private bool isMoving;
	/// <summary>
	/// Target X of the running tween. OnEndMoveToX writes it again so the item ends exactly on the
	/// target.
	/// </summary>
	private float moveToPosX;
	private float moveFromPosX;

	/// <summary>
	/// スケールの設定
	/// </summary>
	public void SetScale(float _scale)
	{
		this.transform.localScale = new Vector3(_scale, _scale, _scale);
	}

	/// <summary>
	/// 選択状態の設定（カバーの有無で判断）
	/// </summary>
	public void SetSelected(bool selected)
	{
		if(coverSprite == null){return;}
		// Inverted: selected hides the cover and unselected shows it. With no cover assigned,
		// selection has no visible effect.
		coverSprite.gameObject.SetActive(!selected);
	}

	/// <summary>
	/// Colliderのサイズのスケールを設定
	/// </summary>
	public void SetColliderScale(float _scale)
	{
		BoxCollider collider = this.collider as BoxCollider;
		if(collider != null)
		{
			// Scales from the size stored in Start, not the current size, so repeated calls don't
			// compound. For example, a base of 200x100 with scale 1.5 gives 300x150 every time.
			collider.size = baseColliderSize * _scale;
		}
	}

	/// <summary>
	/// Depahの設定
	/// </summary>
	public void SetDepah(int _depth)
	{
		UIPanel _panel = this.GetComponent<UIPanel>();
		// Only an item that carries its own UIPanel gets a depth; otherwise the call does nothing.
		if(_panel != null)
		{
			_panel.depth = _depth;
		}
	}

	/// <summary>
	/// 情報表示領域
	/// </summary>
	public void SetInfoActive(bool _active, string spriteName = null)
	{
		if(infoSprite != null)
		{
			infoSprite.gameObject.SetActive(_active);
			// A null or empty name keeps the current sprite, so visibility can be toggled on its
			// own.
			if(!string.IsNullOrEmpty(spriteName))
			{
				infoSprite.spriteName = spriteName;
			}
			
			// Only activation starts the fade. Deactivation just hides the sprite.
			if(_active)
			{
				StartCoroutine(PlayDelayInfo());
			}
		}
	}

	/// <summary>
	/// 非アクティブ対応の為に遅延
	/// </summary>
	private IEnumerator PlayDelayInfo()
	{
		yield return new WaitForEndOfFrame();
		// Expects infoSprite to carry an EaSpriteAlphaAnimation, which is looked up on every call.
		EaSpriteAlphaAnimation _anim =  infoSprite.GetComponent<EaSpriteAlphaAnimation>();
		_anim.Play();
		
		yield return new WaitForEndOfFrame();
		// One more frame later, every UISprite under infoSprite, including itself, is invalidated
		// so NGUI refreshes it after the animation has started.
		UISprite[] _sprites = infoSprite.GetComponentsInChildren<UISprite>();
		
		foreach(UISprite _sprite in _sprites)
		{
			_sprite.Invalidate(true);
		}
	}

	//====================================================
	/// <summary>
	/// LifeCycle
	/// </summary>
	void Awake () {
	}
	void Start () {
		// スプライトを検索しColiderの作成とドラッグイベント設定
		this.itemSprite = this.gameObject.GetComponentInChildren<UISprite>();
		if(this.itemSprite != null)
		{
			// スプライトからColider作成
			BoxCollider _collide = this.gameObject.AddComponent<BoxCollider>();
			// The center Y is half the height, so the box sits on the item's origin. For example,
			// a 200x100 sprite spans local Y 0 to 100. Without a child UISprite, no collider or
			// listeners are created and the item gets no input.
			_collide.size = new Vector3(this.itemSprite.width, this.itemSprite.height, 0);
			_collide.center = new Vector3(0, this.itemSprite.height/2, 0);
			// Reference size for SetColliderScale. It stays zero until a sprite is found here.
			this.baseColliderSize = _collide.size;
			
			// ドラッグイベント設定
			UIEventListener _listner = UIEventListener.Get(this.gameObject);
			if(_listner != null)
			{
				_listner.onDrag = this.OnDragItem;
				_listner.onPress = this.OnPressItem;
				_listner.onClick = this.OnClickItem;
			}
		}
	}
	void OnDestroy(){
		if(this.itemSprite != null)
		{
			// Detaches the drag and press handlers so a destroyed item no longer reaches the
			// callbacks.
			UIEventListener _listner = UIEventListener.Get(this.gameObject);
			if(_listner != null)
			{
				_listner.onDrag = null;
				_listner.onPress = null;
			}
			
			this.itemSprite = null;
		}
	}
	void Update () {
	}

	/// <summary>
	/// このアイテムのインデックス設定
	/// </summary>
	public void SetIndex(int index){
		// Returned through callbackClick. It is 0 until set.
		this.itemIndex = index;
	}

	/// <summary>
	/// LocalPositonをアニメーション
	/// </summary>
	public void MoveLocalTo(float x, float time){
		// A move already running is stopped first, so two tweens never drive the same item.
		if(this.isMoving){
			this.StopMove();
		}
		this.moveToPosX = x;
		// The start point is read now, so after StopMove a new move continues from wherever the
		// item was halted.
		this.moveFromPosX = this.transform.localPosition.x;

		this.isMoving = true;

		// iTweenで移動処理
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", this.moveFromPosX,
			"to", this.moveToPosX,
			"time", time,
			"easetype", iTween.EaseType.easeOutQuart,
			"onupdate", "OnUpdateMoveToX",
			"onupdatetarget", this.gameObject,
			"oncomplete", "OnEndMoveToX",
			"oncompletetarget", this.gameObject));
	}
	/// <summary>
	/// Receives the eased value from iTween's onupdate message. Only X changes; Y and Z keep their
	/// values.
	/// </summary>
	private void OnUpdateMoveToX(float val){
		// 移動処理Update
		Vector3 _pos = this.transform.localPosition;
		_pos.x = val;
		this.transform.localPosition = _pos;
	}
	private void OnEndMoveToX(){
		// 移動処理終了
		Vector3 _pos = this.transform.localPosition;
		_pos.x = this.moveToPosX;
		this.transform.localPosition = _pos;
		this.isMoving = false;
	}

	/// <summary>
	/// 移動処理停止
	/// </summary>
	public void StopMove(){
		if(this.isMoving){
			this.isMoving = false;
			// Stops every iTween on this GameObject. OnEndMoveToX then never runs, so the item
			// stays where it was halted.
			iTween.Stop(this.gameObject);
		}
	}

	/// <summary>
	/// 移動処理中？
	/// </summary>
	public bool IsMoving(){
		return this.isMoving;
	}

	/// <summary>
	/// ドラッグされた
	/// </summary>
	private void OnDragItem(GameObject obj, Vector2 delta){
		if(this.callbackDrag != null){
			this.callbackDrag(delta);
		}
	}

	/// <summary>
	/// マウスのプレス(押された?)
	/// </summary>
	private void OnPressItem(GameObject obj, bool pressed){
		if(this.callbackPress != null){
			this.callbackPress(pressed);
		}
	}

	/// <summary>
	/// クリックされた
	/// </summary>
	private void OnClickItem(GameObject obj){
		if(this.callbackClick != null){
			// Passes the item's index rather than the GameObject, so one handler can serve every
			// item.
			this.callbackClick(this.itemIndex);
		}
	}
}

/*
 * Builds a row of four large remove-mode part icons, fills them from the current tab's equipped
 * parts, and opens or closes the window with an animation. Open and OnClose record the clip name
 * in playingAnimeName and refuse to start while that name is set. Update polls the animation each
 * frame. Once the clip stops, Update runs any pending end callback and clears the name. For a
 * close, that end callback deactivates the object, and UpdateFirst hides the window at start.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// アバター装備：装備一覧ウィンドウ制御クラス.
/// </summary>
public class EaAvatarEquipRemoveWindow : EaAvatarEquipIconCurrentUI
{
    //======================================== メンバ変数 ========================================
	
	/// <summary>開くアニメーション名.</summary>
	private const string OPEN_ANIME_NAME = "avatar_equip_remove_window_open";
	
	/// <summary>閉じるアニメーション名.</summary>
	private const string CLOSE_ANIME_NAME = "avatar_equip_remove_window_close";
	
	/// <summary>アニメーション終了時のコールバック.</summary>
	private System.Action callbackAnimeEnd;
	
	/// <summary>閉じた時のコールバック.</summary>
	private System.Action callbackClose;
	
	/// <summary>再生中のアニメーション名.</summary>
	private string playingAnimeName = string.Empty;
	
	//======================================== PUBLIC メソッド ========================================
	
	/// <summary>
	/// 初期化処理.
	/// </summary>
    protected override void Initialize()
	{
		// Without a parent object no icons are created here, so SetEquipTabInfo has nothing of its
		// own to fill.
		if(null != iconParentGameObj) {
			Object resource = UnityEngine.Resources.Load(
				"prefabs/avatar/equip/AvatarEquipPartsLargeIcon");
			// Icons sit 130 units apart along x, at local x 0, 130, 260 and 390.
			for(int i = 0; i < 4; i++) {
				GameObject clone = (GameObject)Object.Instantiate(resource);
				EaAvatarPartsIconLarge icon =
					clone.GetComponent<EaAvatarPartsIconLarge>();
				icon.SetMode(EaAvatarPartsIconLarge.Mode.Remove);
				iconList.Add(icon);
				
				// Setting transform.parent keeps the world transform and so changes localScale,
				// which is why the prefab's local scale is saved and restored after reparenting.
				Vector3 scale = clone.transform.localScale;
				clone.transform.parent = iconParentGameObj.transform;
				clone.transform.localPosition = new Vector3(i * 130.0f, 0.0f, 0.0f);
				clone.transform.localScale = scale;
			}
		}
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	private void Start()
	{
	}
	
	/// <summary>
	/// 更新処理.
	/// </summary>
	private void Update()
	{
		// UI更新.
		UpdateUI();
		
		// 開く/閉じるアニメーションの再生が終わっているか.
		if (false == string.IsNullOrEmpty(this.playingAnimeName) &&
			false == this.animation.IsPlaying(this.playingAnimeName)) {

			// アニメーション終了時のコールバックを実行.
			if (null != this.callbackAnimeEnd) {
				// The callback is cleared after it runs so it fires once per animation. Clearing
				// the name then lets IsPlayingAnimation return false and unblocks Open and
				// OnClose.
				this.callbackAnimeEnd();
				this.callbackAnimeEnd = null;
			}
			this.playingAnimeName = string.Empty;
		}
	}
	
	/// <summary>
	/// UI更新処理 初期化時(初回のみ呼び出し).
	/// </summary>
	protected override void UpdateFirst()
	{
		// The base first-time update runs before the window is hidden, so the window stays
		// inactive until Open.
		base.UpdateFirst();
		
		// 非アクティブ状態にしておく.
		this.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 装備品情報を設定.
	/// タブ変更ボタンが押された時と、タブが初期化された時に呼び出す.
	/// </summary>
	/// <param name="tabInfo">タブ情報.</param>
	public override void SetEquipTabInfo(EaAvatarBaseUtility.TabInfo tabInfo)
	{
		List<string> typeNameSpriteList =
			EaAvatarEquipUtility.GetSpriteNameList(tabInfo.category);
		AvatarInfo.PartsInfo[] partsInfoList =
			GetEquipPartsInfoList(tabInfo.category, tabInfo.positionList);
		// Icons are only refreshed for the Model icon type with a sprite list; otherwise they keep
		// their previous state.
		if (null != typeNameSpriteList &&
			EaAvatarBaseUtility.IconType.Model == tabInfo.iconType) {
			for (int i = 0; i < this.iconList.Count; ++i) {
				// アイテム部位アイコン.
				EaAvatarPartsIconLarge icon =
					(EaAvatarPartsIconLarge)this.iconList[i];
				AvatarInfo.PartsInfo partsInfo = null;
				// The sprite list count decides how many icons show. With 3 sprites, icons 0 to 2
				// are shown and icon 3 is hidden. An icon with no matching part info is cleared
				// but still shows its type sprite.
				if (i < typeNameSpriteList.Count) {
					if (null != partsInfoList && i < partsInfoList.Length) {
						partsInfo = partsInfoList[i];
					}
					if (null != partsInfo) {
						// パーツ情報設定.
						icon.LoadIcon(partsInfo, AvatarEquipData.GetCurrentSexs());
					} else {
						icon.Clear();
					}
					// 部位違い画像をパーツアイコンに設定する.
					icon.SetTypeNameSprite(typeNameSpriteList[i]);
					icon.gameObject.SetActive(true);
				} else {
					// 非表示.
					icon.gameObject.SetActive(false);
				}
			}
		}
	}

	//==================== 外部操作 ====================
	
	/// <summary>
	/// 開く.
	/// </summary>
	/// <param name="_callbackClose">閉じた時のコールバック.</param>
	public void Open(System.Action _callbackClose)
	{
		// While playingAnimeName is set, a second Open is ignored and the close callback is left
		// unchanged.
		if (IsPlayingAnimation()) {
			// アニメーション再生中なら開かない.
			return;
		}
		
		// 開くアニメーション.
		PlayOpenAnimation();
		
		// コールバック設定.
		this.callbackClose = _callbackClose;
	}
	
	/// <summary>
	/// 閉じる(外部操作用).
	/// </summary>
	public void OnClose()
	{
		if (IsPlayingAnimation()) {
			// アニメーション再生中なら閉じない.
			return;
		}
		
		// 閉じるアニメーション.
		PlayCloseAnimation();
		
		// 閉じた時にコールバック実行.
		if (null != this.callbackClose) {
			// The close callback runs as soon as the close animation starts, not when it ends. It
			// is not cleared, so it runs on every close.
			this.callbackClose();
		}
	}
	
	//======================================== PRIVATE メソッド ========================================
	
	//==================== アニメーション ====================
	
	/// <summary>
	/// 開くアニメーション再生.
	/// </summary>
	private void PlayOpenAnimation()
	{
		gameObject.SetActive(true);
		
		// 開くアニメーション.
		this.playingAnimeName = OPEN_ANIME_NAME;
		this.animation.Play(this.playingAnimeName);
		// An open has no end callback, so Update only clears the clip name once the clip finishes.
		this.callbackAnimeEnd = null;
	}

	/// <summary>
	/// 閉じる.
	/// </summary>
	private void Close()
	{
		// Hides the window at once, without playing any animation.
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// 閉じるアニメーション再生.
	/// </summary>
	private void PlayCloseAnimation()
	{
		// 閉じるアニメーション.
		this.playingAnimeName = CLOSE_ANIME_NAME;
		this.animation.Play(this.playingAnimeName);
		// Update invokes this after the close clip stops, which is what finally deactivates the
		// window.
		this.callbackAnimeEnd = new System.Action(EndCloseAnimation);
	}
	
	/// <summary>
	/// アニメーション再生中か.
	/// </summary>
	/// <returns>アニメーション再生中か.</returns>
	private bool IsPlayingAnimation()
	{
		// Playing state comes only from the stored name, not from the Animation component.
		return (false == string.IsNullOrEmpty(this.playingAnimeName));
	}
	
	/// <summary>
	/// 閉じるアニメーション終了時.
	/// </summary>
	private void EndCloseAnimation()
	{
		this.gameObject.SetActive(false);
	}
}

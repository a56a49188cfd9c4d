/*
 * Scrollable grid of owned equipment from which the player picks the base item. Open fetches a
 * filtered, sorted list from BoostPlayerItemData into itemInfoListRef, and Start moves updateState
 * to ItemInitilize, so the next frame builds 20 list item prefabs in a four-wide grid and waits
 * for them to finish loading. Each frame UpdateScrollView watches the scroll y position; when the
 * last visible index changes, OnChangeScrollView activates only the visible rows and appends 20
 * more prefabs once scrolling runs past the created ones. A filter for an item type not yet
 * fetched requests it through BoostApi, then reloads when the API reports done. Tapping an item
 * toggles it as the shared base item.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostBaseItemWindow : MonoBehaviour
{

	#region constants
	// 定数
	protected const int ITEM_WIDTH = 130;
	protected const int ITEM_HEIGHT = 145;
	protected const int ITEM_WIDTH_COUNT = 4;
	protected const int ITEM_OBJECT_MAX = 20;
	/// <summary>
	/// Sixteen items, four rows of four, form the active window; twenty created objects leave one
	/// spare row.
	/// </summary>
	protected const int ITEM_VIEW_MAX = ITEM_OBJECT_MAX - ITEM_WIDTH_COUNT;

	#endregion


	/// <summary>
	/// UpdateForState acts on this each frame: it builds, waits for loading, waits for appended
	/// items or polls the API, and goes back to Playing.
	/// </summary>
	public enum UpdateState
	{
		Playing = 0,
		ItemInitilize,
		ItemLoading,
		ItemAdd,
		AddApiPlaying,
	}

	// UI
	public UIScrollView scrollView = null;
	public Transform scrollItemRoot = null;
	public BoostPopMenuBaseButton filterMenuButton = null;
	public BoostPopMenuBaseButton sortMenuButton = null;


	/// <summary>
	/// Indexed by (int)currentFilter in StartWindow, so the order has to follow the Filter enum
	/// values.
	/// </summary>
	protected List<string>	filterMenuNameList = new List<string>{ 
														"boost_filter_weapon",
														"boost_filter_ability",
													};
	/// <summary>
	/// sortIndex selects both the menu text here and the Sort in SortListDictionary, so the two
	/// lists line up by position.
	/// </summary>
	protected List<string>	defaultSortMenuNameList = new List<string>{ 
														"boost_sort_new",
														"boost_sort_equip",
														"boost_sort_rarity_upper",
														"boost_sort_rarity_lower",
														"boost_sort_attribute",
													};
	protected List<string>	evolutionSortMenuNameList = new List<string>{ 
														"boost_sort_can_evolution",
														"boost_sort_equip",
														"boost_sort_rarity_upper",
														"boost_sort_rarity_lower",
														"boost_sort_attribute",
													};

	/// <summary>
	/// Entry i shows itemInfoListRef[i]; the list only grows, by AddNextItems, and is emptied only
	/// in Destroy.
	/// </summary>
	List<BoostMaterialListItem> itemComponentList = new List<BoostMaterialListItem>();
	protected System.Action		callbackClose;

	// Filter
	protected EaBoostUtility.Filter		currentFilter = EaBoostUtility.Filter.Weapon;		//!< 現在のフィルタリング

	// Sort
	protected int						sortIndex = 0;
	protected EaBoostUtility.SortListType	sortListType = EaBoostUtility.SortListType.Default;

	// Update
	protected int						viewLastIndex = 0;		//!< 最後に表示していたアイテムのIndex
	protected List<EaMaterialItemInfo>	itemInfoListRef = null;
	protected BoostMaterialListItem.ItemMode itemMode = BoostMaterialListItem.ItemMode.Base;
	protected bool						isInBaseItem = true;
	protected UpdateState				updateState = UpdateState.Playing;
	/// <summary>
	/// Open before Start only stores the list; building waits until Start sets this and the state.
	/// </summary>
	protected bool						isStarted = false;
	/// <summary>
	/// First index appended by the latest AddNextItems; IsEndAddItems checks from here on.
	/// </summary>
	protected int						addTopItemIndex = 0;
	/// <summary>
	/// Remembered while the API runs so the type can be flagged as fetched when the response
	/// arrives, then reset to 0.
	/// </summary>
	protected int						addItemType = 0;
	protected Vector3			beforeScrollPosition = Vector3.zero;
	/// <summary>
	/// Set by Reload and consumed by the next Open, which then resets the scroll.
	/// </summary>
	protected bool					isReload = false;


	// 更新
	void Start()
	{
		StartWindow();
	}


	protected void StartWindow()
	{
		// Filterのボタンのコールバック登録
		if( filterMenuButton != null )
		{
			filterMenuButton.SetCallbackSelectedMenu( OnSelectedFilter );
			filterMenuButton.currentLabel.text = Torteza.Localize.GetWord( filterMenuNameList[ (int)currentFilter ] );
		}

		// Sortのボタンのコールバック登録
		if( sortMenuButton != null )
		{
			sortMenuButton.SetCallbackSelectedMenu( OnSelectedSort );
		}

		isStarted = true;
		// Building happens in the next Update, not here.
		updateState = UpdateState.ItemInitilize;
	}


	public void SetFilterByItemType( int itemType ){
		currentFilter = EaBoostUtility.GetFilterByItemType( itemType );
	}

	/// <summary>
	/// Child items are destroyed first; the argument-taking Destroy call is
	/// UnityEngine.Object.Destroy on the window itself.
	/// </summary>
	public void Destroy()
	{
		// 連なるアイテム削除
		foreach( var item in itemComponentList ){
			item.Destroy();
		}
		itemComponentList.Clear();

		Destroy( gameObject );		
	}

	
	public void Reload()
	{
		isReload = true;
	}
	
	/// <summary>
	/// A negative _sortIndex keeps the current sort; the list is fetched again on every call, but
	/// existing items are refreshed only after Start has run.
	/// </summary>
	public virtual void Open( System.Action _callbackClose = null, bool isResetScroll = false, int _sortIndex = -1 )
	{
		// index指定ある場合はここでSortIndexをキープ
		if( _sortIndex >= 0 ) {
			sortIndex = _sortIndex;
		}

		// 再ロード
		if( isReload ) {
			isResetScroll = true;
			isReload = false;
		}


		// ソートのリストを更新
		ChangeSortList( sortListType );

		// 所持装備品の取得＆ソート
		EaBoostUtility.Sort currentSort = GetCurrentSort();
		var boostData = BoostPlayerItemData.GetInstance();
		itemInfoListRef = boostData.GetHaveEquipmentByFilterAndSort( currentFilter, currentSort, isInBaseItem );
	
		callbackClose = _callbackClose;
		
		// 表示アクティブ
		gameObject.SetActive( true );
	
		if( isStarted ){
			UpdateItemInfo( isResetScroll );
		}
	}
	
	/// <summary>
	/// The callback is cleared after running, so a second close only hides.
	/// </summary>
	void Close()
	{
		// weaponsWindowを非表示
		gameObject.SetActive( false );

		// 終了コールバック呼ぶ（BoostMainUIClass）
		if( callbackClose != null ){
			callbackClose();
			callbackClose = null;
		}
	}


	// 武器アイテム初期化
	void InitilizeItem()
	{
		// Always creates ITEM_OBJECT_MAX objects and hides those beyond the data; i = 5 lands in
		// column 1, row 1, at x 130, y -145.
		for( int i = 0; i < ITEM_OBJECT_MAX; i++ ){
			
			// アイテム生成
			GameObject obj = PrefabTools.Instantiate( "boost/BoostMaterialListItem", scrollItemRoot, true ); 
			BoostMaterialListItem item = obj.GetComponent<BoostMaterialListItem>();
			// オブジェクトの位置
			Vector3 pos = Vector3.zero;
			pos.x = (i % ITEM_WIDTH_COUNT) * ITEM_WIDTH;
			pos.y = (i / ITEM_WIDTH_COUNT) * ITEM_HEIGHT * -1;

			// 設定
			item.gameObject.name  = "Item" + i;
			item.gameObject.transform.localPosition = pos;

			// コールバック
			item.callbackPressedInterval = OnPressedIntervalItem;
			item.callbackSelected        = OnSelectedItem;
			
			// モード
			item.itemMode = itemMode;

			// アイテムデータ読み込み
			if( i < itemInfoListRef.Count ){
				item.Load( itemInfoListRef[ i ] );
			}else{
				item.gameObject.SetActive( false );
			}

			// リストに追加
			itemComponentList.Add( item );
		}

		scrollView.ResetPosition();

		// Sets the window to the first 16 items, or to count minus one when there are fewer.
		ResetLastViewItemIndex();
	}

	// 武器アイテム追加
	void AddNextItems()
	{
		var boostData = BoostPlayerItemData.GetInstance();
		// Appends up to 20 after the existing ones and stops at the end of the data.
		addTopItemIndex = itemComponentList.Count;
		for( int i = 0; i < ITEM_OBJECT_MAX; i++ ){

			int index = addTopItemIndex + i;
			
			if( index >= itemInfoListRef.Count ){
				break;
			}

			// アイテム生成
			GameObject obj = PrefabTools.Instantiate( "boost/BoostMaterialListItem", scrollItemRoot, true ); 
			BoostMaterialListItem item = obj.GetComponent<BoostMaterialListItem>();
			// オブジェクトの位置
			Vector3 pos = Vector3.zero;
			// Placed by global index: index 22 sits at x 260, y -725.
			pos.x = (index % ITEM_WIDTH_COUNT) * ITEM_WIDTH;
			pos.y = (index / ITEM_WIDTH_COUNT) * ITEM_HEIGHT * -1;

			// 設定
			item.gameObject.name  = "Item" + index;
			item.gameObject.transform.localPosition = pos;

			// コールバック
			item.callbackPressedInterval = OnPressedIntervalItem;
			item.callbackSelected        = OnSelectedItem;

			// モード
			item.itemMode = itemMode;
			
			// アイテムデータ読み込み
			item.Load( itemInfoListRef[ index ] );

			// リストに追加
			itemComponentList.Add( item );
		}

		if( !scrollView.isDragging ) {
			scrollView.Press( false );
		}

	}


	private bool IsEndAddItems()
	{
		// 武器全部生成できてたらアニメーションend
		for( int i = addTopItemIndex; i < itemComponentList.Count; i++ ){
			BoostMaterialListItem item = itemComponentList[i];
			if( !item.IsDone() ){
				return false;
			}
		}

		return true;
	}

	// 武器アイテムの情報を更新
	protected void ReloadItemInfo()
	{
		// Refetches the list and reloads existing objects in place; only the first 20 with data
		// are activated and the scroll returns to the top.
		EaBoostUtility.Sort currentSort = GetCurrentSort();

		// 所持装備品の取得＆ソート
		var boostData = BoostPlayerItemData.GetInstance();
		itemInfoListRef = boostData.GetHaveEquipmentByFilterAndSort( currentFilter, currentSort, isInBaseItem );

		for( int i = 0; i < itemComponentList.Count; i++ )
		{
			BoostMaterialListItem item = itemComponentList[i];
			if( i < itemInfoListRef.Count ){
				item.Load( itemInfoListRef[i] );
				if( i < ITEM_OBJECT_MAX ) {
					item.gameObject.SetActive( true );
				} else {
					item.gameObject.SetActive( false );
				}
			}else{
				item.gameObject.SetActive( false );
			}
		}

		// 現在の最後に表示しているアイテムを変更
		viewLastIndex = ITEM_VIEW_MAX -1;
		
		scrollView.ResetPosition();
	}

	
	// 武器アイテムの情報を更新
	protected void UpdateItemInfo( bool isResetScroll = true )
	{
		if( isResetScroll )
		{
			// With a reset the window starts from the top; otherwise it keeps viewLastIndex, e.g.
			// 23 gives start 8 and shows items 8 to 23.
			ResetLastViewItemIndex();
			scrollView.ResetPosition();
		}

		int startViewIndex = viewLastIndex - ITEM_VIEW_MAX + 1;
		if( startViewIndex < 0 ){
			startViewIndex = 0;
		}

		int count = 0;
		foreach( var item in itemComponentList )
		{
			if( count < itemInfoListRef.Count )
			{
				// Objects with no data left keep their old contents but are hidden below.
				item.Load( itemInfoListRef[count] );
			}

			if( count >= startViewIndex && count <= viewLastIndex ){
				if( count < itemInfoListRef.Count ) {
					if( !item.gameObject.activeSelf ){
						item.gameObject.SetActive( true );
					}
				} else {
					item.gameObject.SetActive( false );
				}
			}else{
				item.gameObject.SetActive( false );
			}

			count++;
		}

	}

	// 表示条件を満たしているか
	bool IsVisibleItem( BoostMaterialListItem item )
	{
		// Weapon and Ability match one item type each; any other filter lets every item through.
		switch( currentFilter )
		{
			case EaBoostUtility.Filter.Weapon :
				return ( item.info.itemType == EaMaterialItemInfo.ITEM_TYPE_WEAPON );
			case EaBoostUtility.Filter.Ability :
				return ( item.info.itemType == EaMaterialItemInfo.ITEM_TYPE_ABILITY );
			default :
				break;
		}

		return true;
	}

	// アイテムの初期化が全部終わっているか
	private bool IsEndInitilizeItem()
	{
		foreach( var item in itemComponentList )
		{
			if( !item.IsDone() ){
				return false;
			}
		}

		return true;
	}


	private int GetTopViewItemIndex()
	{
		float posY = scrollView.transform.localPosition.y;
		int line = (int)( posY / ITEM_HEIGHT);

		int index = line * ITEM_WIDTH_COUNT;
		return index;
	}

	private int GetLastViewItemIndex()
	{
		int topViewIndex = GetTopViewItemIndex();

		// Returns 0 before any objects exist.
		if( itemComponentList.Count <= 0 ){
			return 0;
		}

		// Top plus 15, clamped to the data; top 8 gives 23, or 19 if only 20 items exist.
		int lastViewIndex = ITEM_VIEW_MAX + topViewIndex - 1;
		if( lastViewIndex >= itemInfoListRef.Count ){
			lastViewIndex = itemInfoListRef.Count - 1;
		}

		return lastViewIndex;
	}

	private void ResetLastViewItemIndex()
	{
		// アイテムの数が表示限界値を満たしてない場合の処理
		if( itemInfoListRef.Count < ITEM_VIEW_MAX ){
			// An empty list gives -1, so the window holds nothing.
			viewLastIndex = itemInfoListRef.Count - 1;
		}else{
			viewLastIndex = ITEM_VIEW_MAX -1;
		}
	}

	// 表示しているアイテム情報が変わっているか
	private bool IsChangedLastViewItemIndex()
	{
		int latestIndex = GetLastViewItemIndex();
		if( viewLastIndex != latestIndex ){
			return true;
		}

		return false;
	}

	// ソートリストの変更用
	protected void ChangeSortList( EaBoostUtility.SortListType type )
	{
		// Without a sort button nothing changes here, sortListType included.
		if( sortMenuButton != null )
		{
			switch( type )
			{
				case EaBoostUtility.SortListType.Default :
					sortMenuButton.SetMenuText( defaultSortMenuNameList );
					break;
				default :
					sortMenuButton.SetMenuText( evolutionSortMenuNameList );
					break;
			}

			sortMenuButton.SetSelectedIndex( sortIndex );
			sortListType = type;
		}
	}

	// 現在のソート条件を取得
	protected EaBoostUtility.Sort GetCurrentSort()
	{
		// sortIndex must lie within the list for the current sortListType.
		var sortList = EaBoostUtility.SortListDictionary[ sortListType ];
		return sortList[ sortIndex ];
	}


	// 獲得していない装備品の情報を取得
	private void LoadAddHaveItems( int itemType )
	{
		// The loading window stays open until EndAddHaveItems, which UpdateForState calls once the
		// API is done.
		BoostMainUI.GetInstance().OpenApiLoadingWindow();

		BoostApi boostApi = BoostApi.GetInstance();
		boostApi.RequesAddHaveItems( itemType );
		updateState = UpdateState.AddApiPlaying;
		addItemType = itemType;
	}

	void EndAddHaveItems( JSONObject jObj )
	{
		BoostMainUI.GetInstance().CloseApiLoadingWindow();

		// 保持装備データの読み込み
		var boostData = BoostPlayerItemData.GetInstance();
		boostData.ParseHaveEquipmentItems( jObj );
		// Flags the type as fetched so later switches to this filter reload from the cached data
		// instead of calling the API.
		boostData.SetHaveItemTypeFlag( addItemType );
		
		addItemType = 0;
		// リストを更新
		ReloadItemInfo();

	}


	#region ソートの関数
	protected virtual void SetSortIndex( int index )
	{
		sortIndex = index;

		BoostPlayerItemData boostData = BoostPlayerItemData.GetInstance();
		// Saves the index under BuildUp or Evolution depending on the current screen mode.
		if( boostData.GetViewMode() == BoostMainUI.ViewMode.BuildUp ){
			Torteza.GameSetting.BuildupBaseSortIndex = index;
		}else{
			Torteza.GameSetting.EvolutionBaseSortIndex = index;
		}
	}

	#endregion

	#region コールバック関数

	// フィルター選択
	public void OnSelectedFilter( int index )
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		EaBoostUtility.Filter newFilter = EaBoostUtility.FilterList[ index ];
		if( currentFilter != newFilter )
		{
			currentFilter = newFilter;

			BoostPlayerItemData boostData = BoostPlayerItemData.GetInstance();

			// Menu position plus one is the item type passed to HasItemTypeFlag and the API: index
			// 0 gives 1.
			int filterType = index + 1;
			if( boostData.HasItemTypeFlag( filterType ) ){
				ReloadItemInfo();
			}else{
				LoadAddHaveItems( filterType );
			}
		}
	}

	// ソート選択
	public virtual void OnSelectedSort( int index )
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		// Compares Sort values rather than indices, so picking the same sort does not reload.
		EaBoostUtility.Sort currentSort = GetCurrentSort();
		EaBoostUtility.Sort newSort = EaBoostUtility.SortListDictionary[ sortListType ][ index ];
		if( currentSort != newSort )
		{
			SetSortIndex( index );
			ReloadItemInfo();
		}
	}

	// 閉じるボタン押下
	public void OnClose()
	{
		Close();
	}


	// アイテムアイコン長押し（ プレハブからのコールバック ）
	protected virtual void OnPressedIntervalItem( BoostMaterialListItem selectedItem )
	{	
		BoostMainUI boostMain = BoostMainUI.GetInstance();
		if( boostMain != null ){
			boostMain.OpenDetailItemWindow( selectedItem.info );
			// Turns off dragging on the pressed item and releases the scroll view as the detail
			// window opens.
			selectedItem.SetEnabledDragScrollView( false );

			scrollView.Press( false );
		}
	}

	// アイテム選択（ プレハブからのコールバック ）
	protected virtual void OnSelectedItem( BoostMaterialListItem selectedItem )
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		var boostData = BoostPlayerItemData.GetInstance();
		var info = selectedItem.info;
		// Reference comparison: tapping the current base item clears it, and any other item
		// replaces it; the redraw keeps the scroll position.
		if( info == boostData.baseItemInfo ){
			boostData.ClearSelectedBaseItem();
		}else{
			boostData.SetSelectedBaseItem( info );
		}

		UpdateItemInfo( false );
	}

	#endregion


	// スクロールビュー変更コールバック
	private void OnChangeScrollView()
	{
		// クリップ範囲から表示を開始すべきアイテム群を割り出し、アクティブする		
		int startViewIndex  = viewLastIndex - ITEM_VIEW_MAX + 1;
		if( startViewIndex < 0 ){
			startViewIndex = 0;
		}
		int lastSartViewIndex = viewLastIndex;
		
		int newStartViewIndex = GetTopViewItemIndex();
		viewLastIndex = GetLastViewItemIndex();
		for( int i = startViewIndex; i <= lastSartViewIndex; i++ ){
			if( i < newStartViewIndex || i > viewLastIndex ){
				itemComponentList[i].gameObject.SetActive( false );
			}
		}

		// 下部スクロールで次のアイテムを追加
		if( viewLastIndex >= itemComponentList.Count ){

			AddNextItems();

			BoostMainUI.GetInstance().OpenApiLoadingWindow();

			updateState = UpdateState.ItemAdd;
		}else{

			for( int i = newStartViewIndex; i <= viewLastIndex; i++ ){
				itemComponentList[i].gameObject.SetActive( true );
			}
		}

		// 常に表示
		if( itemComponentList.Count > 0 ) {
			itemComponentList[ 0 ].gameObject.SetActive( true );
			int lastIndex = Mathf.Min( itemInfoListRef.Count - 1, itemComponentList.Count - 1 );
			if( lastIndex >= 0 ) {
				itemComponentList[ lastIndex ].gameObject.SetActive( true );
			}
		}
	}


	// 更新
	void Update()
	{
		UpdateWindow();
	}

	protected void UpdateWindow()
	{
		UpdateScrollView();
		UpdateForState();
	}

	// スクロールビューの更新
	void UpdateScrollView()
	{
		// Does nothing until Open has fetched a list.
		if( scrollView != null && itemInfoListRef != null )
		{
			var scrollPos = scrollView.transform.localPosition;

			// スクロール状態の変更を感知
			if( scrollPos.y != beforeScrollPosition.y ){
				beforeScrollPosition = scrollPos;

				// アイテム情報が変わっている（スクロールした）場合
				if( IsChangedLastViewItemIndex() ){
					OnChangeScrollView();
				}
			}
		}
	}

	// ステートベースの更新
	void UpdateForState()
	{
		switch( updateState )
		{
			case UpdateState.Playing :
				// 何もしない
				break;
			case UpdateState.ItemInitilize :
				// Runs once, then the state waits until every created item reports done.
				InitilizeItem();
				updateState = UpdateState.ItemLoading;
				break;
			case UpdateState.ItemLoading :
				if( IsEndInitilizeItem() ){
					updateState = UpdateState.Playing;
				}
				break;
			case UpdateState.ItemAdd :
				if( IsEndAddItems() ){
					BoostMainUI.GetInstance().CloseApiLoadingWindow();
					updateState = UpdateState.Playing;
				}
				break;
			case UpdateState.AddApiPlaying :
				BoostApi api = BoostApi.GetInstance();
				// Polled each frame; the response is handled once and the state returns to
				// Playing.
				if( api.IsDone() ) {
					EndAddHaveItems( api.GetJsonObject() );
					updateState = UpdateState.Playing;
				}
				break;
			default :
				break;
		}
	}

}

/*
 * Shows the parts for one selected tab as a horizontal row of large icons that the player scrolls
 * a page at a time with arrow buttons. SetEquipmentMenu must run before SetSelectedTab, because
 * each rebuild hands the menu's OnEquipAvatarParts to every icon. A rebuild resets the scroll,
 * fetches the sorted parts and lays icons out 130 units apart. It reuses pooled icons and
 * instantiates only the extra ones. Each frame, Update compares the scroll position with the limit
 * from GetScrollMaxX to decide which arrows to show.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarTutorialMakeIconScrollUI : MonoBehaviour
{
    /// <summary>
    /// Four icons fit in view, and 4 × 130 spacing gives the 520-unit page step used by the arrows.
    /// </summary>
    private const int ICON_IN_VIEW_MAX = 4;


	public UIScrollView scrollView;
	public GameObject iconParentGameObj;
	public BoxCollider dropTargetColider;
	public GameObject leftArrowGameObj;
	public GameObject rightArrowGameObj;


    private EaAvatarTutorialMakeMenu menu;
	private EaAvatarBaseUtility.TabInfo tabInfo;

	/// <summary>
	/// Pool of icons kept between rebuilds; HiddenIcon deactivates them rather than destroying
	/// them.
	/// </summary>
	private List<EaAvatarPartsIconLarge> iconList = new List<EaAvatarPartsIconLarge>();
	/// <summary>
	/// Number of icons in the current list, which can be smaller than the pool size.
	/// </summary>
	private int iconCount;
	/// <summary>
	/// Set by RemakeIcon when the list exceeds four icons; it gates the per-frame arrow updates.
	/// </summary>
	private bool isUsedArrow;

    /// <summary>
    /// Largest list built so far, which equals the pool size because every rebuild beyond it adds
    /// new icons.
    /// </summary>
    private int iconMax;

    private void Awake()
    {
    }

	private void Start()
	{
	}

	private void Update()
	{
		UpdateIconPosition();
	}

	// 左矢印クリック
	public void OnClickLeftArrow()
	{
		// Moves the content right by one page, clamped so x never passes GetScrollMinX. For
		// example, from x = -260 the result would be 260, so the move becomes 260 and ends at 0.
		var pos = scrollView.transform.localPosition;
		float moveMag = 520f;
		
		float min = this.GetScrollMinX();
		var scrollAfterPosX = pos.x + moveMag;
		if ( scrollAfterPosX > min ) {
			moveMag = min - pos.x;
		}
		scrollView.MoveRelative( new Vector3( moveMag, 0f, 0f ) );
	}
	
	// 右矢印クリック
	public void OnClickRightArrow()
	{
		var pos = scrollView.transform.localPosition;
		// Moves the content left by one page, clamped at GetScrollMaxX. With 10 icons the limit is
		// -778, so from -520 the move shrinks to -258.
		float moveMag = -520f;
		
		float max = this.GetScrollMaxX();
		var scrollAfterPosX = pos.x + moveMag;
		if ( scrollAfterPosX < max ) {
			moveMag = max - pos.x;
		}
		scrollView.MoveRelative( new Vector3( moveMag, 0f, 0f ) );
	}


	public void SetEquipmentMenu(EaAvatarTutorialMakeMenu _menu)
    {
		menu = _menu;
	}

    public void SetSelectedTab(EaAvatarBaseUtility.TabInfo _tabInfo)
    {
		tabInfo = _tabInfo;
		RemakeList();
	}

    public void Reload()
    {
	    // Does nothing until a tab has been chosen through SetSelectedTab.
	    if (tabInfo != null) {
			RemakeList();
		}
	}

    public void UpdateInfo()
    {
		for (int i=0; i<iconList.Count; ++i) {
			EaAvatarPartsIconLarge icon = iconList[i];
			icon.UpdateView();
		}
	}

	// リストの作成
	private void RemakeList()
	{
		// Reset first so that the new list starts at its leftmost icon.
		scrollView.ResetPosition();

		// パーツ一覧
		List<AvatarInfo.PartsInfo> partsList = AvatarEquipData.GetSortPartsInfoList( tabInfo );
		RemakeIcon( partsList );
	}

	
	private void UpdateIconPosition()
	{
		// With four or fewer icons the arrows stay as RemakeIcon left them, which is hidden.
		if ( isUsedArrow ) {
			float adjust = 10.0f;
			var pos = scrollView.transform.localPosition;
			float maxX = this.GetScrollMaxX();
			// Within 10 units of either end counts as reaching that end, so only the arrow that
			// can still move is shown.
			if ( pos.x >= -adjust ) {
				leftArrowGameObj.SetActive( false );
				rightArrowGameObj.SetActive( true );
			} else if ( pos.x <= maxX + adjust ) {
				leftArrowGameObj.SetActive( true );
				rightArrowGameObj.SetActive( false );
			} else {
				leftArrowGameObj.SetActive( true );
				rightArrowGameObj.SetActive( true );
			}
		}
	}

	private void RemakeIcon(List<AvatarInfo.PartsInfo> partsList)
	{
		// Hides every pooled icon first; the ones reused below are activated again, and the
		// surplus stays hidden.
		this.HiddenIcon();
		iconCount = 0;
		GameObject prefab = Resources.Load("prefabs/avatar/tutorial/TutorialAvatarMakePartsLargeIcon") as GameObject;

		for (int i=0; i<partsList.Count; ++i) {
			AvatarInfo.PartsInfo parts = partsList[i];
			if (i == 0) parts.Print();
			GameObject partsObj;
			EaAvatarPartsIconLarge icon;
			// Reuses a pooled icon while the index is inside the pool and instantiates from the
			// prefab beyond it.
			if (i < iconMax) {
				partsObj = iconList[i].gameObject;
				icon = iconList[i];
			} else {
				partsObj = UnityEngine.Object.Instantiate(prefab) as GameObject;
				icon = partsObj.GetComponent<EaAvatarPartsIconLarge>();
				iconList.Add(icon);
			}
			icon.LoadIcon(partsList[i], AvatarEquipData.GetCurrentSexs());
			icon.SetEnabledPressEvent(true);
			icon.SetDropItemTargetCollider(dropTargetColider);
            // menu is null unless SetEquipmentMenu was called before this rebuild.
            icon.SetCallbackEquip( menu.OnEquipAvatarParts );
            icon.SetCallbackInfo( OnOpenAvatarPartsInfo, OnCloseAvatarPartsInfo );
			icon.SetScrollView(scrollView);


			// Scale is saved and restored because reparenting keeps the world transform and would
			// otherwise change localScale.
			Vector3 scale = partsObj.transform.localScale;
			// 親を設定
			partsObj.transform.parent = iconParentGameObj.transform;
			// 座標
			partsObj.transform.localPosition = new Vector3( i * 130f, 0, 0 );
			// スケール
			partsObj.transform.localScale = scale;
			// アクティブ化
			partsObj.SetActive(true);

			iconCount++;
		}
		if (iconMax < partsList.Count) {
			iconMax = partsList.Count;
		}

		// Arrows are needed only when more icons exist than fit in the view.
		if ( iconCount <= ICON_IN_VIEW_MAX ) {
			leftArrowGameObj.SetActive( false );
			rightArrowGameObj.SetActive( false );
			isUsedArrow = false;
		}
		else {
			leftArrowGameObj.SetActive(true);
			rightArrowGameObj.SetActive(true);
			isUsedArrow = true;
		}
	}

	
	/// <summary>
	/// Destroys every pooled icon GameObject and empties the pool.
	/// </summary>
	private void DeleteIcon()
	{
        foreach (var icon in iconList) {
		    Destroy(icon.gameObject);
        }
        iconList.Clear();
    }

	private void HiddenIcon()
	{
		if (iconList == null) return;
		foreach (var icon in iconList) {
			icon.DestroyIcon();
			icon.gameObject.SetActive(false);
		}
	}


    private float GetScrollMinX()
    {
        return 0f;
    }
    
    /// <summary>
    /// Returns the lowest x the content may scroll to. Full pages each move 520 and leftover icons
    /// 130 each. With 10 icons: diff 6, remain 1, modulo 2, so maxX = -520 - 260 + 2 = -778. With 8
    /// icons it is -518.
    /// </summary>
    private float GetScrollMaxX()
    {
	    float maxX = 0f;
		
        // 一覧の数が5に達しないなら、0以下にスクロールさせない
	    if ( iconList.Count <= ICON_IN_VIEW_MAX ) {
	        maxX = 0f;
	    }
        // 4の倍数以外の場合は最後に端数が出るので、+130分追加でスクロールさせる
        else {
	        int diff = iconCount - ICON_IN_VIEW_MAX;
	        int remain = diff / ICON_IN_VIEW_MAX;
	        int modulo = diff % ICON_IN_VIEW_MAX;
	        float constant = -520f;
	        maxX = ( constant * remain ) + ( -130f * modulo ) + 2f;
	    }
		return maxX;
    }


	/// <summary>
	/// Both info-window callbacks do nothing when no window instance exists.
	/// </summary>
	private void OnOpenAvatarPartsInfo(AvatarInfo.PartsInfo partsInfo)
	{
		EaAvatarPartsInfoWindow window = EaAvatarPartsInfoWindow.GetInstance();
		if ( window != null ) {
			window.Open( partsInfo, AvatarEquipData.GetCurrentSexs(), null );
		}
	}
	
	private void OnCloseAvatarPartsInfo()
	{
		EaAvatarPartsInfoWindow window = EaAvatarPartsInfoWindow.GetInstance();
		if ( window != null ) {
			window.CloseWithAnimation();
		}
	}

	private void OnClosePartsInfoWindow()
	{
	}
}

/*
 * Horizontal scroll list of large part icons for the selected equip tab. It loads icons in batches
 * as the view nears the last loaded one, and activates only icons near the view. SetSelectedTab
 * rebuilds the list from AvatarEquipData. Each Update then works out the leftmost visible index
 * and may start the next batch. It waits until every icon in use has finished loading, and then
 * re-activates the icons around the view. Icons are placed 130 units apart with four per view, so
 * scroll positions map to icon indices by dividing by -130, and one arrow page is 520.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarEquipIconScrollUI : MonoBehaviour
{
	private const int ICON_IN_VIEW_MAX = 4;	//画面内に表示されるアイコンの個数
	private const int ICON_ONE_LOAD_DEFAULT_MAX = 40;	//最初にロードするアイコンの個数
	
	public UIScrollView scrollView;
	public GameObject iconParentGameObj;
	public BoxCollider dropTargetColider;

	public GameObject leftArrowGameObj;
	public GameObject rightArrowGameObj;

	public System.Action callbackOnLoad;
	public System.Action callbackOnEnd;

	private EaAvatarEquipMenu menu;

	private Object prefabIconObj;

	private EaAvatarBaseUtility.TabInfo tabInfo;

	private List<EaAvatarPartsIconLarge> currentIconList = new List<EaAvatarPartsIconLarge>();
	private List<AvatarInfo.PartsInfo> currentPartsInfoList = new List<AvatarInfo.PartsInfo>();

	/// <summary>
	/// Compared each frame with the current leftmost index to detect that the view moved.
	/// </summary>
	private int topIconIndex = -1;	//生成されているウィンドウ内の先頭のアイコンのリスト番号
	
	private	bool isUsedArrow = false;

	private int topLoadIconIndex = 0;
	/// <summary>
	/// Index of the last icon handed to LoadIcon; the next batch starts after it.
	/// </summary>
	private int lastLoadIconIndex = 0;
	private bool isDelayLoadIcon = false;
	private bool isLoadingNextIcon = false;
	/// <summary>
	/// Number of icons in use, from index 0, for the current list.
	/// </summary>
	private int currentIconCount = 0;
	/// <summary>
	/// Index range activated by the last view refresh; -1 means no refresh has run yet.
	/// </summary>
	private int oldIViewTopIndex = -1;
	private int oldIViewLastIndex = -1;

	private bool isChangedIconView = false;

	/// <summary>
	/// Batch size: 40, or 20 on low-spec devices.
	/// </summary>
	private int iconOneLoadMax = ICON_ONE_LOAD_DEFAULT_MAX;

	private void Awake()
	{
		topIconIndex = 0;
		prefabIconObj = Resources.Load("prefabs/avatar/equip/AvatarEquipPartsLargeIcon");

		if(Torteza.GameSetting.IsLowSpecDevice())
		{//ローエンド機では動的ロードの個数を減らして負荷を下げます
			iconOneLoadMax = ICON_ONE_LOAD_DEFAULT_MAX / 2;
		}
	}

	private void Start()
	{
		menu = EaAvatarEquipMenu.GetInstance();
	}

	private void Update()
	{
		// Reset every frame; set again below when the view moved or a batch finished loading.
		isChangedIconView = false;

		//アイコンが多すぎる場合はスクロール位置で先頭のアイコンを次のロードされるアイコンと入れ替える
		int top_idx = GetViewTopIconIndex();
		if (topIconIndex != top_idx)
		{
			isChangedIconView = true;
		}
		topIconIndex = top_idx;

		//アイコンの位置制御
		UpdateIconPosition();

		//ロード中ならアイコンのロード待ち
		UpdateIconNextLoading();

		//リスト表示の制御
		UpdateIconViewEnabled();
	}

	//矢印が左を向いている方をクリック
	public void OnClickLeftArrow()
	{
		Vector3 pos = scrollView.transform.localPosition;
		// One page of four 130-wide icons. The move is clamped so x does not go past 0: from x
		// -300, the move is 300 instead of 520.
		float checkArrowMoveX = 520;
		//このまま矢印が左を向いている方へ移動すると、スクロール可能な左端を超えてしまうとき
		//超えないように調整する
		float minX = GetScrollMinX();
		float nextX = pos.x + checkArrowMoveX;
		if (nextX > minX)
		{
			checkArrowMoveX = minX - pos.x;
		}
		scrollView.MoveRelative(new Vector3(checkArrowMoveX, 0, 0));
	}
	//矢印が右を向いている方をクリック
	public void OnClickRightArrow()
	{
		Vector3 pos = scrollView.transform.localPosition;
		// Clamped at the right limit: from x -700 with a max of -908, the move is -208 instead of
		// -520.
		float checkArrowMoveX = -520;
		//このまま矢印が右を向いている方へ移動すると、スクロール可能な右端を超えてしまうとき
		//超えないように調整する
		float maxX = GetScrollMaxX();
		float nextX = pos.x + checkArrowMoveX;
		if (nextX < maxX)
		{
			checkArrowMoveX = maxX - pos.x;
		}
		scrollView.MoveRelative(new Vector3(checkArrowMoveX, 0, 0));
	}

	//選択しているタブが変更になった時
	public void SetSelectedTab(EaAvatarBaseUtility.TabInfo _tabInfo)
	{
		tabInfo = _tabInfo;
		RemakeList();
	}

	//表示位置の左端のインデックスを返す
	private int GetViewTopIconIndex()
	{
		float posX = scrollView.transform.localPosition.x;
		posX -= 65;	//最初の位置調整
		// The offset and integer truncation give x 0 → 0, x -200 → 2 and x -520 → 4.
		int view = (int)(posX / -130);
		return view;
	}

	//表示位置の右端のインデックスを返す
	private int GetViewLastIconIndex()
	{
		int view = GetViewTopIconIndex();
		// Empty lists return 0, and short lists return their last index.
		if (currentIconList.Count <= 0)
		{
			return 0;
		}

		if (currentIconList.Count <= ICON_IN_VIEW_MAX)
		{
			return currentIconList.Count - 1;
		}
		// Otherwise the fourth slot from the left, e.g. 7 when the leftmost index is 4.
		return ICON_IN_VIEW_MAX + view - 1;
	}

	//スクロール可能な左端のポジションを返す
	private float GetScrollMinX()
	{
		return 0;	//左端にスクロールする時は常に０で固定
	}
	//スクロール可能な右端のポジションを返す
	//スクロール領域の右端にスクロールする時のpositionを返す
	//それぞれ個数からポジションを決める
	private float GetScrollMaxX()
	{
		float maxX = 0f;
		if (currentPartsInfoList.Count <= ICON_IN_VIEW_MAX)
		{
			maxX = 0f;
		}
		else
		{
			// For 11 parts, listCount is 7, giving one page (-520) plus three steps (-390) plus 2,
			// which is -908.
			int listCount = currentPartsInfoList.Count - ICON_IN_VIEW_MAX;
			int moveShort = listCount / ICON_IN_VIEW_MAX;
			int moveCount = listCount % ICON_IN_VIEW_MAX;
			float shortWidth = -520;
			maxX = (shortWidth * moveShort) + (-130 * moveCount) + 2;
		}
		return maxX;
	}

	public void UpdateInfo()
	{
		for (int index=0; index<currentIconList.Count; index++)
		{
			EaAvatarPartsIconLarge icon = currentIconList[index];
            icon.UpdateView();
        }
	}

	//リストを作り直す
	//選択したタブと、作成したアバターパーツのリストを元に現在のリストを作る
	private void RemakeList()
	{
		scrollView.ResetPosition();
		List<AvatarInfo.PartsInfo> partsList = AvatarEquipData.GetSortPartsInfoList(tabInfo);
		RemakeIcon(partsList);
		// This is assigned after RemakeIcon, which uses only its argument; LoadNextIcon and
		// GetScrollMaxX read this list later.
		currentPartsInfoList = partsList;
	}

	//アイコンの制御
	private void UpdateIconPosition()
	{
		//遅延ロード中ならアイコンの位置でロードを制御
		if (isDelayLoadIcon)
		{
			int last_view_idx = GetViewLastIconIndex();

			// The next batch starts once the rightmost visible index reaches the last loaded icon.
			if (last_view_idx >= lastLoadIconIndex)
			{
				//次のアイコンのロード
				LoadNextIcon();

				//ドラッグ中でなければスクロール
				if (!scrollView.isDragging)
				{
					scrollView.Press(false);
				}
			}
		}

		//矢印ボタンが表示でているなら非表示にする条件を確認する
		if (isUsedArrow)
		{
			// A 10-unit tolerance, so small offsets still count as being at either end.
			float minAdjustX = 10;	//スクロール位置のちょっとしたズレを吸収する
			float x = scrollView.transform.localPosition.x;

			float maxX = GetScrollMaxX();

			if (x >= -minAdjustX) //左方向へは行けない
			{
				leftArrowGameObj.SetActive(false);
				rightArrowGameObj.SetActive(true);
			}
			else if (x <= maxX + minAdjustX) //右方向へは行けない
			{
				leftArrowGameObj.SetActive(true);
				rightArrowGameObj.SetActive(false);
			}
			else
			{
				leftArrowGameObj.SetActive(true);
				rightArrowGameObj.SetActive(true);
			}
		}
	}

	//アイコンの次ロードのチェック
	private void UpdateIconNextLoading()
	{
		if (isLoadingNextIcon)
		{
			// Any icon still loading keeps the batch pending until a later frame.
			for (int index=0; index<currentIconCount; ++index)
			{
				if (!currentIconList[index].IsLoadDone())
				{
					return;
				}
			}

			//次のアイコンのロードが終わったので、ロード前と情報を再表示する
			isLoadingNextIcon = false;
			UpdateInfo();
			if (callbackOnEnd != null)
			{
				callbackOnEnd();
			}
            // Forces UpdateIconViewEnabled to refresh in this same frame, now that the batch is
            // done.
            isChangedIconView = true;
		}
	}

	//アイコンの表示/非表示を制御
	//アイコンの数が多くなると処理が重くなるので、非表示のものはレイアウトだけ確保して
	//表示を落とし、同時に表示するモデルの数を制限する
	//ただしスクロール中に急に表示する無駄をなくすため、現在見えているアイコンの前後も表示する
	private void UpdateIconViewEnabled()
	{
		// Refreshes are skipped while a batch loads, so the range and the icons stay consistent.
		if (isLoadingNextIcon)
		{
			return;
		}
		
		if (isChangedIconView)
		{
			// On the first refresh, the whole used range is treated as previously shown, so every
			// loaded icon is hidden first.
			if (oldIViewTopIndex == -1)
			{
				oldIViewTopIndex = 0;
			}
			if (oldIViewLastIndex == -1)
			{
				oldIViewLastIndex = currentIconCount - 1;
			}
			//前回表示したアイコン数だけ非表示にする
			for (int index=oldIViewTopIndex; index<=oldIViewLastIndex; index++)
			{
				if (index >= 0 && index < currentIconCount)
				{
					EaAvatarPartsIconLarge icon = currentIconList[index];
					if (icon.IsLoadDone())
					{
						// Only icons that finished loading are deactivated, so pending loads are
						// left untouched.
						icon.gameObject.SetActive(false);
					}
				}
			}

			//新しく表示するアイコンを表示する
			int last_view_idx = GetViewLastIconIndex();
			// One icon to the left and four past the right edge are also kept active. With a
			// leftmost index of 5 and a last index of 8, icons 4 to 12 are shown.
			int start_view_idx = topIconIndex - 1;
			int end_view_idx = last_view_idx + ICON_IN_VIEW_MAX;

			for (int index=start_view_idx; index<=end_view_idx; index++)
			{
				if (index >= 0 && index < currentIconCount)
				{
					EaAvatarPartsIconLarge icon = currentIconList[index];
					icon.gameObject.SetActive(true);
				}
			}

			//表示位置が広すぎる場合の制御
			//スクロール位置は限界の先の位置が取得できない時があるので
			//その場合は最初と最後が表示されないため、最初と最後を表示する
			if (currentIconCount > 0)
			{
				// The first and last icons stay active for scroll positions beyond the limits,
				// where the index math misses them.
				currentIconList[0].gameObject.SetActive(true);
				currentIconList[currentIconCount-1].gameObject.SetActive(true);
			}
			
			oldIViewTopIndex = start_view_idx;
			oldIViewLastIndex = end_view_idx;
		}
	}
	
	//アイコンの作り直し
	private void RemakeIcon(List<AvatarInfo.PartsInfo> partsList)
	{
		//既にあるアイコンを再利用して表示する。アイコンがなければ生成する
		HiddenIcon(true);
		// Arrows are reset here and shown again below only when there are more icons than fit in
		// the view.
		leftArrowGameObj.SetActive(false);
		rightArrowGameObj.SetActive(false);
		isUsedArrow = false;
		// ClearParams sets topIconIndex to -1, so the next Update sees a change and refreshes
		// which icons are active.
		ClearParams();

		for (int index=0; index<partsList.Count; index++)
		{
			AvatarInfo.PartsInfo info = partsList[index];

			GameObject iconObj;

			EaAvatarPartsIconLarge iconCom = null;
			if (index == 0)
			{
				info.Print();
			}
			// Existing icon objects are reused by index, and new ones are created only within the
			// first batch.
			if (index < currentIconList.Count)
			{
				iconObj = currentIconList[index].gameObject;
				iconCom = currentIconList[index];
				SetupIcon(index, iconCom);
			}
			else if (index < iconOneLoadMax)
			{
				iconCom = CreateIcon(index);
				currentIconList.Add(iconCom);
			}

			// Only the first iconOneLoadMax parts are loaded now; later ones wait for
			// LoadNextIcon.
			if (iconCom != null && index < iconOneLoadMax)
			{
				iconCom.LoadIcon(partsList[index], AvatarEquipData.GetCurrentSexs());
				lastLoadIconIndex = index;
				currentIconCount += 1;
			}
		}
		
		// More parts than one batch turns on loading driven by scrolling.
		if (partsList.Count > iconOneLoadMax)
		{
			isDelayLoadIcon = true;
		}

		// Leftover icons from a longer previous list are hidden.
		for (int index=currentIconCount; index<currentIconList.Count; index++)
		{
			currentIconList[index].gameObject.SetActive(false);
		}

		//アイコンの個数が一定数を超えていたら矢印ボタンを表示
		if (currentIconCount > ICON_IN_VIEW_MAX)
		{
			leftArrowGameObj.SetActive(true);
			rightArrowGameObj.SetActive(true);
			isUsedArrow = true;
		}
	}

	private void ClearParams()
	{
		topIconIndex = -1;
		lastLoadIconIndex = 0;
		isDelayLoadIcon = false;
		currentIconCount = 0;
		oldIViewTopIndex = -1;
		oldIViewLastIndex = -1;
	}
	//アイコンを生成する
	private EaAvatarPartsIconLarge CreateIcon(int index)
	{
		GameObject iconObj = (GameObject)GameObject.Instantiate(prefabIconObj);
		iconObj.name = "Icon" + index;
		EaAvatarPartsIconLarge iconCom = iconObj.GetComponent<EaAvatarPartsIconLarge>();
		SetupIcon(index, iconCom);
		
		return iconCom;
	}

	//アイコンを設定する
	private void SetupIcon(int index, EaAvatarPartsIconLarge iconCom)
	{
		GameObject iconObj = iconCom.gameObject;
		
		//基本的な設定
		iconCom.SetEnabledPressEvent(true);
		iconCom.SetDropItemTargetCollider(dropTargetColider);
		iconCom.SetCallbackEquip(menu.OnEquipAvatarParts);
		iconCom.SetCallbackInfo(OnOpenAvatarPartsInfo, OnCloseAvatarPartsInfo);
		iconCom.SetScrollView(scrollView);
		
		Vector3 tmpVec = iconObj.transform.localScale;
		iconObj.transform.parent = iconParentGameObj.transform;
		
		// The 130-unit spacing must match the divisor used in GetViewTopIconIndex and the widths
		// in GetScrollMaxX.
		iconObj.transform.localPosition = new Vector3(index * 130.0f, 0.0f, 0.0f);
		iconObj.transform.localScale = tmpVec;
		iconObj.SetActive(true);
	}

	//次のアイコンをロードする
	private void LoadNextIcon()
	{
		EaAvatarPartsIconLarge myIconCom;

		// The batch is clamped to the list end. With 100 parts, a batch of 40 and the last loaded
		// index at 39, this loads 40 to 79, then 80 to 99.
		int nextIndex = lastLoadIconIndex + iconOneLoadMax;
		nextIndex = Mathf.Min(nextIndex, currentPartsInfoList.Count - 1);
		
		for (int index=lastLoadIconIndex + 1; index <= nextIndex; index++)
		{
			if (index >= currentIconList.Count)
			{
				myIconCom = CreateIcon(index);
				currentIconList.Add(myIconCom);
			}
			else
			{
				myIconCom = currentIconList[index];
				SetupIcon(index, myIconCom);
			}
			myIconCom.LoadIcon(currentPartsInfoList[index], AvatarEquipData.GetCurrentSexs());
		}

		topLoadIconIndex = lastLoadIconIndex + 1;
		lastLoadIconIndex = nextIndex;
		currentIconCount = nextIndex + 1;
		
		// Once the last part is loaded, no further batch is triggered.
		if (lastLoadIconIndex + 1 >= currentPartsInfoList.Count)
		{
			isDelayLoadIcon = false;
		}

		// UpdateIconNextLoading clears this after all icons in use report that they finished
		// loading.
		isLoadingNextIcon = true;
		
		if (callbackOnLoad != null)
		{
			callbackOnLoad();
		}
	}
	//アイコン削除
	private void DeleteIcon()
	{
		//現在生成されているのアイコンの削除
		foreach(EaAvatarPartsIconLarge icon in currentIconList)
		{
			GameObject.Destroy(icon.gameObject);
		}
		currentIconList.Clear();
	}
	
	//アイコンを非表示にする
	private void HiddenIcon(bool withActive)
	{
		if (currentIconList == null)
		{
			return;
		}
		
		foreach(EaAvatarPartsIconLarge icon in currentIconList)
		{
			// The icon content is released even when the object stays active.
			icon.DestroyIcon();
			if (withActive)
			{
				icon.gameObject.SetActive(false);
			}
		}
	}

	private void OnOpenAvatarPartsInfo(AvatarInfo.PartsInfo partsInfo)
	{
		EaAvatarPartsInfoWindow partsInfoCom = EaAvatarPartsInfoWindow.GetInstance();
		if (partsInfoCom != null)
		{
			// Closing the info window through its own callback also closes the parts-detail help
			// on the menu.
			partsInfoCom.Open(partsInfo, AvatarEquipData.GetCurrentSexs(), OnClosePartsInfoWindow);
			menu.OpenHelpPartsDetail();
		}
	}
	
	private void OnCloseAvatarPartsInfo()
	{
		EaAvatarPartsInfoWindow partsInfoCom = EaAvatarPartsInfoWindow.GetInstance();
		if (partsInfoCom != null)
		{
			partsInfoCom.CloseWithAnimation();
		}
	}
	
	private void OnClosePartsInfoWindow()
	{
		if (menu != null)
		{
			menu.CloseHelpPartsDetail();
		}
	}
}

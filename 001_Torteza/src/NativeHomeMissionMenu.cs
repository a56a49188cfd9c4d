/*
 * Lists the player's missions in a scroll view with one tab per mission type, and shows a badge of
 * newly cleared missions on each tab. SetInfo drops old rows, stores the mission list and filters
 * it for the selected tab. Update then builds rows one at a time, a quarter second apart;
 * nextItemIndex marks the next row to build, and -1 means none. Changing tabs reuses the rows
 * already built and resumes creation past their end.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeHomeMissionMenu : BaseHomeFlickMenuPanel {

	private const int ITEM_TOP_Y = -20;
	private const int INIT_ITEM_MAX = 10;
	private const int ITEM_HEIGHT = 95;

	/// <summary>
	/// 次のアイテムを生成するまでの待機時間（秒）
	/// </summary>
	private const float CREATE_SPAN_SECONDS = 0.25f;

	public List<UISprite> tabCountSpriteList = new List<UISprite>();
	public List<UILabel> tabCountLabelList = new List<UILabel>();

	private List<NativeHomeMissionListItem> items =
		new List<NativeHomeMissionListItem>();
	private List<EaMissionInfo> tabMissionInfoList =
		new List<EaMissionInfo>();
	public UIScrollView scrollView;
	public EaTabButtonGroup tabGroup;
	public GameObject loadingObj;

	/// <summary>
	/// Maps tab index to the missionType it shows; for example, tab 0 shows type 1 and tab 1 shows
	/// type 0. Tabs missing from the map filter on type 0.
	/// </summary>
	private static Dictionary<int, int> tabMissionFilterDic = new Dictionary<int, int>{
		{0, 1},
		{1, 0},
		{2, 2},
		{3, 4},
	};

	private List<EaMissionInfo> haveMissionInfoList;

	private int nextItemIndex = 1;
	private float waitSeconds;

	private int selectedTabIndex;

	void Start() {
		if (tabGroup != null) {
			tabGroup.SetCallbackSelected(OnSelectedTab);
		}
	}

	public void SetInfo(NativeHomeMainInfo homeInfo) {
		if (homeInfo.isReceivedMission) {

			Clear();

			loadingObj.SetActive(false);

			haveMissionInfoList = homeInfo.missionInfoList;
			InitilizeMissionItems();

			UpdateTabCount();
		}
	}

	public void Destroy() {
		foreach (NativeHomeMissionListItem item in items) {
			item.Destroy();
		}
		items.Clear();
	}

	public override void SetPanelAlpha(float _alpha) {
		base.SetPanelAlpha(_alpha);
		// Rows accept touches only while the panel is at least partly visible. CreateListItem
		// copies scrollView.enabled so that rows made later match.
		bool enabled = (panelAlpha > 0f) ? true : false;
		scrollView.enabled = enabled;
		foreach (NativeHomeMissionListItem item in items) {
			item.collider.enabled = enabled;
		}
		tabGroup.SetEnabledButton(enabled);
	}

	public void Clear() {
		haveMissionInfoList = null;
		// -1 halts CreateNextItem until InitilizeMissionItems sets a new start index.
		nextItemIndex = -1;
		foreach (NativeHomeMissionListItem item in items) {
			item.Destroy();
		}
		items.Clear();
	}

	private void InitilizeMissionItems() {

		tabMissionInfoList = GetSelectedTabMissionList();

		// Existing rows are reused for the new tab: row i shows entry i, and rows past the end of
		// the filtered list are hidden.
		for (int i = 0; i < items.Count; i++) {
			NativeHomeMissionListItem item = items[i];
			if (i < tabMissionInfoList.Count) {
				EaMissionInfo missionInfo = tabMissionInfoList[i];
				item.gameObject.SetActive(true);
				item.SetInfo(i, missionInfo);
			} else {
				item.gameObject.SetActive(false);
			}
		}

		// Creation continues only when the filtered list reaches at least the existing row count.
		// After Clear there are no rows, so creation starts from index 0 after 0.2 seconds.
		if (tabMissionInfoList.Count >= items.Count) {
			nextItemIndex = items.Count;
			waitSeconds = 0.2f;
		}

		scrollView.ResetPosition();
	}

	private NativeHomeMissionListItem CreateListItem(int index) {
		GameObject itemObj = PrefabTools.Instantiate(
			"native-home/sub/FullNativeHomeMissionListItem",
			scrollView.transform,
			useLocalPosition: true
		);
		// Rows stack downward from ITEM_TOP_Y; for example, index 2 sits at -20 + 2 * -95 = -210.
		itemObj.transform.localPosition = new Vector3(
			0,
			ITEM_TOP_Y + (index * (-ITEM_HEIGHT)),
			0
		);
		NativeHomeMissionListItem listItem =
			itemObj.GetComponent<NativeHomeMissionListItem>();
		listItem.SetBaseTransfom(this.transform);
		listItem.collider.enabled = scrollView.enabled;
		return listItem;
	}

	void Update() {
		// Counts waitSeconds down each frame and builds a row when it reaches zero. CreateNextItem
		// either rearms the timer or, at the end of the list, leaves it at zero so creation stops.
		if (waitSeconds > 0) {
			waitSeconds -= Time.deltaTime;
			if (waitSeconds <= 0) {
				waitSeconds = 0;
				CreateNextItem();
			}
		}
	}

	private void CreateNextItem() {
		if (nextItemIndex >= 0) {
			if (nextItemIndex >= tabMissionInfoList.Count) {
				nextItemIndex = -1;
			} else {
				NativeHomeMissionListItem listItem =
					CreateListItem(nextItemIndex);
				EaMissionInfo missionInfo = tabMissionInfoList[nextItemIndex];
				listItem.SetInfo(nextItemIndex, missionInfo);
				++nextItemIndex;
				items.Add(listItem);
				waitSeconds = CREATE_SPAN_SECONDS;
			}
		}
	}

	public void OnUpdateMissionInfo() {
		UpdateTabCount();
	}

	public void OnSelectedTab(EaTabButtonGroup tab, int index) {
		selectedTabIndex = index;
		InitilizeMissionItems();
	}

	private List<EaMissionInfo> GetSelectedTabMissionList() {

		int filterMissionType = 0;
		if (tabMissionFilterDic.ContainsKey(selectedTabIndex)) {
			filterMissionType = tabMissionFilterDic[selectedTabIndex];
		}

		// tabMissionInfoList is cleared and refilled in place, so the returned list is the same
		// instance the field holds.
		tabMissionInfoList.Clear();
		if (haveMissionInfoList != null) {
			foreach (EaMissionInfo missionInfo in haveMissionInfoList) {
				if (missionInfo.missionType == filterMissionType) {
					tabMissionInfoList.Add(missionInfo);
				}
			}
		}

		return tabMissionInfoList;
	}

	private int GetTabNewCountAt(int tabIndex) {
		int count = 0;

		int filterMissionType = 0;
		if (tabMissionFilterDic.ContainsKey(tabIndex)) {
			filterMissionType = tabMissionFilterDic[tabIndex];
		}

		// Reads haveMissionInfoList, which SetInfo assigns before it calls UpdateTabCount.
		foreach (EaMissionInfo missionInfo in haveMissionInfoList) {
			if (missionInfo.missionType == filterMissionType &&
			    missionInfo.IsClearedNew()
			) {
				++ count;
			}
		}

		return count;
	}

	private void UpdateTabCount() {
		// Uses the same index into tabCountLabelList as into the sprite list. Counts of 100 or
		// more show as 99, and a zero count hides the badge.
		for (int i = 0; i < tabCountSpriteList.Count; i++) {
			UISprite countSprite = tabCountSpriteList[i];
			UILabel countLabel = tabCountLabelList[i];
			int newCount = GetTabNewCountAt(i);
			if (newCount >= 100) {
				newCount = 99;
			}
			if (newCount <= 0) {
				countSprite.gameObject.SetActive(false);
			} else {
				countSprite.gameObject.SetActive(true);
				countLabel.text = "" + newCount;
			}
		}
	}
}

/*
 * Fills the party panel of the home menu: the party name, optional assisted and comment entries,
 * and a two-column grid of member items. SetInfo stores the home info and builds the single
 * assisted and comment items when first needed, then reuses them on later calls. LoadMember orders
 * the members, and Update creates one member item per step: the first after MEMBER_LOAD_DELAY and
 * the rest every MEMBER_LOAD_SPAN. Item colliders follow the panel's visibility.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeHomePartyMenu : BaseHomeFlickMenuPanel
{
	private const string MEMBER_ITEM_PREFAB = "native-home/sub/FullNativeHomeMemberItem";
	private const string ASSISTED_LIST_PREFAB = "native-home/sub/FullNativeHomeAssistedListItem";
	private const string COMMENT_LIST_PREFAB = "native-home/sub/FullNativeHomeCommentListItem";

	/// <summary>
	/// メンバーアイテムの左側の表示位置（Ｘ）
	/// </summary>
	private const float MEMBER_ITEM_LEFT_X = -155f;

	/// <summary>
	/// メンバーアイテムの右側の表示位置（Ｘ）
	/// </summary>
	private const float MEMBER_ITEM_RIGHT_X = 30f;

	/// <summary>
	/// メンバーアイテムの高さ
	/// </summary>
	private const float MEMBER_ITEM_HEIGHT = 55f;

	/// <summary>
	/// メンバーアイテムの生成遅延時間（秒）
	/// </summary>
	private const float MEMBER_LOAD_DELAY = 1f;

	/// <summary>
	/// メンバーアイテムの生成の間隔（秒）
	/// </summary>
	private const float MEMBER_LOAD_SPAN = 0.15f;

	public UILabel nameLabel;

	public Transform memberParent;
	public GameObject loadingMemberObj;

	public Transform assistedParent;
	public UILabel assistedTextLabel;
	private NativeHomeAssistedListItem assistedItem;

	public Transform commentParent;
	public UILabel commentTextLabel;
	private NativeHomeCommentListItem commentItem;

	private NativeHomeMainInfo homeInfo = null;
	private List<HomeMemberInfo> memberInfoList = new List<HomeMemberInfo>();
	private List<NativeHomeMemberItem> memberItemList = new
		List<NativeHomeMemberItem>();

	private bool isLoadingMember = false;

	private bool isVisible = false;

	private float waitLoadTime;

	public override void SetPanelAlpha(float _alpha) {
		base.SetPanelAlpha(_alpha);
		// Cached so that items created later in CreateMemberItem start with the same collider
		// state.
		isVisible = IsVisiblePanel();
		foreach (NativeHomeMemberItem item in memberItemList) {
			if (item.itemCollider != null) {
				item.itemCollider.enabled = isVisible;
			}
		}
	}

	public void Destroy() {
		if (assistedItem != null) {
			assistedItem.Destroy();
			assistedItem = null;
		}
		if (commentItem != null) {
			commentItem.Destroy();
			commentItem = null;
		}
		foreach (NativeHomeMemberItem item in memberItemList) {
			item.Destroy();
		}
		memberItemList.Clear();
	}

	public void SetInfo(NativeHomeMainInfo _homeInfo) {
		homeInfo = _homeInfo;
		NativeHomePartyInfo partyInfo = homeInfo.partyInfo;

		// 部隊名
		nameLabel.text = partyInfo.name;

		// 支援先
		if (partyInfo.assistedInfo != null) {
			// Created once and kept; later calls only refresh its contents. The placeholder text
			// label shows whenever there is no assisted info.
			if (assistedItem == null) {
				GameObject itemObj = PrefabTools.Instantiate(
					ASSISTED_LIST_PREFAB,
					assistedParent,
					useLocalPosition: true
				);
				assistedItem = itemObj.GetComponent<NativeHomeAssistedListItem>();
			}
			assistedItem.SetInfo(partyInfo.assistedInfo);
			assistedTextLabel.gameObject.SetActive(false);
		} else {
			assistedTextLabel.gameObject.SetActive(true);
		}

		// コメント
		if (partyInfo.commentInfo != null) {
			if (commentItem == null) {
				GameObject itemObj = PrefabTools.Instantiate(
					COMMENT_LIST_PREFAB,
					commentParent,
					useLocalPosition: true
				);
				commentItem = itemObj.GetComponent<NativeHomeCommentListItem>();
			}
			commentItem.SetInfo(partyInfo.commentInfo);
			commentTextLabel.gameObject.SetActive(false);
		} else {
			commentTextLabel.gameObject.SetActive(true);
		}
	}

	public void LoadMember() {
		// Does nothing until SetInfo has supplied home info.
		if (homeInfo == null) {
			return;
		}
		memberInfoList.Clear();
		// Two passes put online members first and offline members after, each group keeping the
		// order of homeInfo.memberInfoList. Entries where IsMember is false are left out.
		foreach (HomeMemberInfo memberInfo in homeInfo.memberInfoList) {
			if (memberInfo.IsMember() && memberInfo.isOnline) {
				memberInfoList.Add(memberInfo);
			}
		}
		foreach (HomeMemberInfo memberInfo in homeInfo.memberInfoList) {
			if (memberInfo.IsMember() && !memberInfo.isOnline) {
				memberInfoList.Add(memberInfo);
			}
		}
		if (memberInfoList.Count > 0) {
			isLoadingMember = true;
			waitLoadTime = MEMBER_LOAD_DELAY;
		}
		// The loading object is removed as soon as the list is built, even when no member item
		// will be created.
		DestroyMemberLoading();
	}

	private void DestroyMemberLoading() {
		if (loadingMemberObj != null) {
			// The one-argument call resolves to Unity's Object.Destroy, not to this class's
			// parameterless Destroy.
			Destroy(loadingMemberObj);
			loadingMemberObj = null;
		}
	}

	private NativeHomeMemberItem CreateMemberItem() {
		// The index is the number of items made so far, so each call shows the next entry of
		// memberInfoList. Even indexes go left and odd ones right, two per row; for example, index
		// 3 lands at x 30, y 1 * -55 = -55.
		int index = memberItemList.Count;
		GameObject obj = PrefabTools.Instantiate(
			MEMBER_ITEM_PREFAB,
			memberParent,
			useLocalPosition: true
		);
		NativeHomeMemberItem item = obj.GetComponent<NativeHomeMemberItem>();
		item.LoadInfo(memberInfoList[index]);
		float x;
		if (index % 2 == 0) {
			x = MEMBER_ITEM_LEFT_X;
		} else {
			x = MEMBER_ITEM_RIGHT_X;
		}
		float y = (index / 2) * -MEMBER_ITEM_HEIGHT;
		item.transform.localPosition = new Vector3(x, y, 0);
		item.itemCollider.enabled = isVisible;
		return item;
	}

	void Update() {
		UpdateMember();
	}

	private void UpdateMember() {
		if (isLoadingMember) {
			waitLoadTime -= Time.deltaTime;
			// The first item waits MEMBER_LOAD_DELAY and later ones MEMBER_LOAD_SPAN. Loading ends
			// once there is an item for every listed member.
			if (waitLoadTime <= 0f) {
				waitLoadTime = 0f;

				NativeHomeMemberItem item = CreateMemberItem();
				memberItemList.Add(item);

				if (memberItemList.Count >= memberInfoList.Count) {
					isLoadingMember = false;

					DestroyMemberLoading();
				} else {
					waitLoadTime = MEMBER_LOAD_SPAN;
				}
			}
		}
	}

}

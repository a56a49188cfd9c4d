/*
 * Shows up to four small icons for the parts currently equipped in the selected equip tab, and
 * handles the remove button for that tab. Awake creates the icons and Start creates the
 * remove-selection window under the equip menu. The first Update hides every icon. SetEquipTabInfo
 * then fills the icon slots from the edited avatar data and forwards the tab to the remove window.
 * OnRemove counts the visible and filled icons: it removes a single part directly, or opens the
 * remove window when two or more are equipped.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarEquipIconCurrentUI : MonoBehaviour
{
	protected const string ANIME_NAME_ON = "avatar_equip_current_on";
	protected const string ANIME_NAME_OFF = "avatar_equip_current_off";
	protected const string SPRITE_NAME_REMOVE_ON = "remove_btn_on";
	protected const string SPRITE_NAME_REMOVE_OFF = "remove_btn_off";

	protected const int ICON_MAX = 4;

	public GameObject iconParentGameObj;
	public UISprite removeButtonSprite;

	protected List<EaAvatarPartsIconBase> iconList = new List<EaAvatarPartsIconBase>();
	/// <summary>
	/// Set until the first Update has hidden all icons.
	/// </summary>
	private bool isFirstUpdate = true;

	private int iconCount = 0;
	private EaAvatarBaseUtility.TabInfo selectedTabInfo;
	private EaAvatarEquipRemoveWindow removeWindow;

	private void Awake()
	{
		Initialize();
	}
	
	private void Start()
	{
		// The remove window is created in Start, so a SetEquipTabInfo call made before Start skips
		// forwarding the tab to it.
		GameObject windowObj = PrefabTools.Instantiate("avatar/equip/AvatarEquipRemoveWindow", EaAvatarEquipMenu.GetInstance().transform, true);
		removeWindow = windowObj.GetComponent<EaAvatarEquipRemoveWindow>();
	}
	
	private void Update()
	{
		UpdateUI();
    }

	protected virtual void Initialize()
	{
		//アイコンオブジェクトの生成
		if (iconParentGameObj != null)
		{
			Object prefabIconObj = Resources.Load("prefabs/avatar/AvatarPartsSmallIcon");
			for (int index=0; index<ICON_MAX; index++)
			{
				GameObject iconObj = (GameObject)GameObject.Instantiate(prefabIconObj);
				iconList.Add(iconObj.GetComponent<EaAvatarPartsIconSmall>());
				// The prefab's local scale is saved before reparenting and restored afterwards,
				// because assigning transform.parent keeps the world scale and would otherwise
				// change the local one.
				Vector3 tmpVec = iconObj.transform.localScale;
				iconObj.transform.parent = iconParentGameObj.transform;
                // Icons sit 74 units apart in a row.
                iconObj.transform.localPosition = new Vector3(index*74, 0, 0);
				iconObj.transform.localScale = tmpVec;
			}
		}
	}

	protected void UpdateUI()
	{
		if (isFirstUpdate)
		{
			UpdateFirst();
		}
	}

	protected virtual void UpdateFirst()
	{
		// Every icon starts hidden until a tab fills them.
		HiddenIconAll();
        isFirstUpdate = false;
    }

	//選択しているタブが変更になった時
	public virtual void SetEquipTabInfo(EaAvatarBaseUtility.TabInfo tabInfo)
	{
		selectedTabInfo = tabInfo;

		// One type-name sprite per slot; the length of this list decides how many slots are shown.
		List<string> typeNameStrList = EaAvatarEquipUtility.GetSpriteNameList(tabInfo.category);
		// The result lines up with positionList by index, or holds all parts of the category when
		// positionList is null.
		AvatarInfo.PartsInfo[] partsInfoList = GetEquipPartsInfoList(tabInfo.category, tabInfo.positionList);
		
		//セットされているパーツを装備中アイコンへセット
		//typeNameStrListの数だけアイコンを透過して表示する
		//アイコンにセットされているパーツがあれば、そのアイコンは透過しない
		if (typeNameStrList != null && tabInfo.iconType == EaAvatarBaseUtility.IconType.Model)
		{
			// Model tabs show one slot per type name, filled when a part exists and cleared when
			// not. With two names, icons 0 and 1 show and icons 2 and 3 are cleared and hidden.
			for (int index=0; index<iconList.Count; index++)
			{
				EaAvatarPartsIconSmall iconCom = (EaAvatarPartsIconSmall)iconList[index];
                AvatarInfo.PartsInfo info = null;
                if (partsInfoList != null && index < partsInfoList.Length)
                {
                    info = partsInfoList[index];
                }
				if (index < typeNameStrList.Count)
				{
					iconCom.gameObject.SetActive(true);
					iconCom.SetTypeNameSprite(typeNameStrList[index]);
                    
                    if (info != null)
                    {
                        iconCom.LoadIcon(info, AvatarEquipData.GetCurrentSexs());                    
                    }
                    else
                    {
                        iconCom.Clear();
                    }
                    iconCount++;
				}
				else
				{
					iconCom.Clear();
					iconCom.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			// Other tabs show a single icon holding the first part, with no type sprite.
			for (int index=0; index<iconList.Count; ++index)
			{
				EaAvatarPartsIconSmall iconCom = (EaAvatarPartsIconSmall)iconList[index];
				if (index < 1)
				{
                    if (partsInfoList != null)
                    {
                        iconCom.LoadIcon(partsInfoList[index], AvatarEquipData.GetCurrentSexs());
                    }
                    else
                    {
                        iconCom.Clear();
                    }
					iconCom.gameObject.SetActive(true);
					iconCom.SetTypeNameSprite("");
				}
				else
				{
					iconCom.gameObject.SetActive(false);
				}
			}
		}

        SetEnabledRemoveButton(tabInfo.enabledRemove);

		if (removeWindow != null)
		{
			removeWindow.SetEquipTabInfo(tabInfo);
		}
	}

	private void SetEnabledRemoveButton(bool _enabled)
	{
		if (removeButtonSprite != null)
		{
			// The collider is toggled together with the sprite, so a disabled button also stops
			// receiving taps.
			BoxCollider boxcol = removeButtonSprite.GetComponent<BoxCollider>();
			if (_enabled)
			{
				removeButtonSprite.spriteName = SPRITE_NAME_REMOVE_ON;
                boxcol.enabled = true;
			}
			else
			{
				removeButtonSprite.spriteName = SPRITE_NAME_REMOVE_OFF;
                boxcol.enabled = false;
			}
		}
	}

	// アクティブ状態のアイコンの数を返す
	protected int GetVisibleIconCount()
	{
		int icon_count = 0;
		foreach(EaAvatarPartsIconBase icon in iconList)
		{
			if (icon.gameObject.activeSelf)
			{
				icon_count += 1;
			}
		}
		return icon_count;
	}

	// 装着中パーツがセットされているアイコンの数を返す
	protected int GetEquipIconCount()
	{
		int count = 0;
		foreach(EaAvatarPartsIconBase icon in iconList)
		{
			// Counts the icons that currently hold a part, whether or not they are visible.
			AvatarInfo.PartsInfo info = icon.GetInfo();
			if (info != null)
			{
				count += 1;
			}
		}
		return count;
	}

	private AvatarInfo.PartsInfo GetEquipPartsInfoOne()
	{
		foreach(EaAvatarPartsIconBase icon in iconList)
		{
			AvatarInfo.PartsInfo info = icon.GetInfo();
			if (info != null)
			{
				return info;
			}
		}
		return null;
	}

	protected AvatarInfo.PartsInfo[] GetEquipPartsInfoList(AvatarInfo.PartsCategory category, List<AvatarInfo.AttachPosition> positionList)
	{
		// Parts are read from the avatar being edited in AvatarEquipData.
		AvatarInfo avatarInfo = AvatarEquipData.GetEditAvatarInfo();

        if (positionList == null)
        {
            return avatarInfo.FindPartsAllByCategory(category);
        }

		AvatarInfo.PartsInfo[] partsInfoList = new AvatarInfo.PartsInfo[positionList.Count];
		for (int index=0; index < partsInfoList.Length; index++)
		{
			// Each position takes the first matching part or null. For positions [A, B] with only
			// B filled, the result is [null, partB].
			AvatarInfo.PartsInfo[] parts = avatarInfo.FindPartsCategoryWithPosition(category, positionList[index]);

			if (parts != null)
			{
				partsInfoList[index] = parts[0];
			}
			else
			{
				partsInfoList[index] = null;
			}
		}
		return partsInfoList;
	}

	private void HiddenIconAll()
	{
		for (int index=0; index<iconList.Count; index++)
		{
			iconList[index].gameObject.SetActive(false);
		}
	}

	//リムーブボタンのイベント
	// ・プレビュー中のアバターを表示されているカテゴリで外す
	//   ・装着中パーツが１つならそのまま外す
	//   ・2つ以上セットされていたら、外すパーツの選択ウィンドウを開く
	public virtual void OnRemove()
	{
        int icon_visible_num = GetVisibleIconCount();
		CntlAudio.GetInstance().PlaySeBasicOn();

		// With at most one visible slot, whatever icon 0 holds is removed, and nothing happens if
		// it is empty.
		if (icon_visible_num <= 1)
		{
			AvatarInfo.PartsInfo info = iconList[0].GetInfo();
			if (info != null)
			{
				AvatarEquipPreview.GetInstance().RemoveParts(info);
			}
		}
		else
		{
			// Several slots are shown but at most one is filled, so that single part is removed
			// without asking.
			int equip_num = GetEquipIconCount();
			if (equip_num <= 1)
			{
				AvatarInfo.PartsInfo info = GetEquipPartsInfoOne();
				if (info != null)
                {
                    AvatarEquipPreview.GetInstance().RemoveParts(info);
                }
			}
			else
			{
				//リムーブ選択ユーザーインターフェース
				animation.Play(ANIME_NAME_OFF);
                // The selected tab is re-sent before opening. Closing the window replays the on
                // animation through OnCloseRemoveWindow.
                removeWindow.SetEquipTabInfo(selectedTabInfo);
                removeWindow.Open(OnCloseRemoveWindow);
            }
        }
	}

	private void OnCloseRemoveWindow()
	{
        animation.Play(ANIME_NAME_ON);
	}
}

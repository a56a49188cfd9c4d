/*
 * Shows the materials and special items currently picked on the boost screen as icons placed in
 * fixed slots. Start looks up ten normal slots and four special slots by child path and sets the
 * first label text. Refresh then reads the shared BoostPlayerItemData singleton, destroys every
 * icon it made before and builds new ones, so the icon lists track the latest selection. The panel
 * stays dimmed to 0.7 alpha until a base item is chosen, and GetIconObjectList hands the current
 * icon GameObjects to other code.
 */
using UnityEngine;
using System.Collections.Generic;

/** 合成／進化 選択アイテム表示UI */
public class BoostSelectedMaterialItemUI : MonoBehaviour {
	/** 特殊素材アイテム名 */
	public UILabel specialItemNameLabel = null;
	/** 特殊素材ボタンテキスト名 */
	public UILabel specialButtonLabel = null;
	/** 特殊アイテム枠表示オブジェクト */
	public GameObject overFrameObj = null;

	/** アイコン表示オブジェクト親ノード */
	public List<Transform> normalItemTransforms = new List<Transform>();
	public List<Transform> specialItemTransforms = new List<Transform>();
	
	/** 通常素材リスト */
	private List<EaCardIcon> normalIconList = new List<EaCardIcon>();
	/** 特殊アイテムリスト */
	private List<EaItemIcon> specialIconList = new List<EaItemIcon>();
	/** 仕事用リスト */
	private List<GameObject> workIconObjList = new List<GameObject>();
	/** 親パネル （Alpha用） */
	private UIPanel panel = null;

	/** 開始処理 */
	private void Start() {
		// The panel is optional; when present it starts at the same dimmed value Refresh uses
		// while no base item is set.
		this.panel = this.GetComponent<UIPanel>();
		if (this.panel != null) {
			this.panel.alpha = 0.7f;
		}
		//　通常素材のTransform
		for (int i = 0; i < 10; ++i) {
			// Slot i is the Icon node under NormalItemGroup/Item{i}; a missing path yields null,
			// and that null is still added so list index keeps matching slot number.
			Transform trans = this.transform.FindChild("NormalItemGroup/Item" + i + "/Root/Icon");
			this.normalItemTransforms.Add(trans);
		}
		// 特殊アイテムのTransform
		for (int i = 0; i < 4; ++i) {
			Transform trans = this.transform.FindChild("SpecialItemsIconGroup/Item" + i + "/Root");
			this.specialItemTransforms.Add(trans);
		}
		// 名称更新
		this.UpdateSpecialItemLabels();
	}
	/**
	 * クリア
	 */
	public void Clear() {
		// Each icon's own Destroy runs before its GameObject is destroyed; unlike Refresh, Clear
		// leaves panel alpha and the labels as they are.
		foreach (EaCardIcon icon in this.normalIconList) {
			icon.Destroy();
			GameObject.Destroy(icon.gameObject);
		}
		this.normalIconList.Clear();
		
		foreach (EaItemIcon icon in this.specialIconList) {
			icon.Destroy();
			GameObject.Destroy(icon.gameObject);
		}
		this.specialIconList.Clear();
	}

	/** リフレッシュ */
	public void Refresh() {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		// パネル表示更新
		if (this.panel != null) {
			// Full opacity only once baseItemInfo is set, so with no base item picked the panel
			// stays at 0.7.
			float alpha = (playerItemData.baseItemInfo == null) ? 0.7f : 1.0f;
			this.panel.alpha = alpha;
		}
		this.RefreshNormal();
		this.RefreshSpecial();
		this.UpdateSpecialItemLabels();
	}
	
	/**
	 * アイコンオブジェクトリストを渡す
	 */
	public List<GameObject> GetIconObjectList() {
		// The same list instance is reused on every call, so a result held from an earlier call is
		// overwritten; normal icons come first, then special ones.
		this.workIconObjList.Clear();
		foreach (EaCardIcon icon in this.normalIconList) {
			this.workIconObjList.Add(icon.gameObject);
		}
		foreach (EaItemIcon icon in this.specialIconList) {
			this.workIconObjList.Add(icon.gameObject);
		}
		return this.workIconObjList;
	}

	/** 選ばれた通常素材の更新 */
	private void RefreshNormal() {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();

		// Old icons are torn down before rebuilding, so repeated Refresh calls never stack
		// duplicate icons in a slot.
		foreach (EaCardIcon icon in this.normalIconList) {
			icon.Destroy();
			GameObject.Destroy(icon.gameObject);
		}
		this.normalIconList.Clear();

		// 選ばれた通常素材の表示
		List<EaMaterialItemInfo> materialList = playerItemData.selectedMaterialItems;
		// Material i goes into slot i, so the number of selected materials must stay within the
		// ten slots gathered in Start.
		for (int i = 0; i < materialList.Count; ++i) {
			EaMaterialItemInfo materialInfo = materialList[i];
			// アイコン表示オブジェクト生成
			GameObject iconObj = PrefabTools.Instantiate("boost/BoostMaterialIcon", this.normalItemTransforms[i], true);
			EaCardIcon icon = iconObj.GetComponent<EaCardIcon>();
			// 表示設定
			icon.Load(materialInfo.iconPattern, materialInfo.fileName, materialInfo.GetBonusName(), -1);
			// アイコンの管理
			this.normalIconList.Add(icon);
		}
	}

	/** 選ばれた特殊アイテムの更新 */
	private void RefreshSpecial() {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();

		// 削除
		foreach (EaItemIcon icon in this.specialIconList) {
			icon.Destroy();
			GameObject.Destroy(icon.gameObject);
		}
		this.specialIconList.Clear();
		
		List<EaSpecialItemInfo> specialList = playerItemData.GetSelectedSpecialItems();
		// The slot used is the count of icons placed so far, not i, so skipped zero-count entries
		// leave no gaps: counts 0, 2, 0, 1 fill slots 0 and 1, and at most four positive entries
		// fit.
		for (int i = 0; i < specialList.Count; ++i) {
			EaSpecialItemInfo specialItemInfo = specialList[i];
			// 0以上のみ表示する
			if (specialItemInfo.count > 0) {
				// アイコン表示オブジェクト
				GameObject iconObj = PrefabTools.Instantiate("boost/BoostSpecialItemIcon", this.specialItemTransforms[this.specialIconList.Count], true);
				EaItemIcon icon = iconObj.GetComponent<EaItemIcon>();
				// だめ文字表示はOFF
				icon.Load(specialItemInfo.iconPattern, specialItemInfo.fileName, specialItemInfo.count, true);
				// アイコンの管理
				this.specialIconList.Add(icon);
			}
		}
	}

	/** 特殊素材ボタンラベル更新 */
	private void UpdateSpecialItemLabels() {
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		// In BuildUp the text depends on the base item: none, a weapon, or any other type; modes
		// other than BuildUp and Evolution leave the name label unchanged, and the button label
		// copies it either way.
		switch (playerItemData.GetViewMode()) {
		case BoostMainUI.ViewMode.BuildUp:
			if (playerItemData.baseItemInfo == null) {
				this.specialItemNameLabel.text = Torteza.Localize.GetWord("boost_special_material_default_select");
			}
			else if (playerItemData.baseItemInfo.itemType == EaItemInfo.ITEM_WEAPON) {
				this.specialItemNameLabel.text = Torteza.Localize.GetWord("boost_special_material_weapon_select");
			}
			else {
				this.specialItemNameLabel.text = Torteza.Localize.GetWord("boost_special_material_ability_select");
			}
			break;
		case BoostMainUI.ViewMode.Evolution:
			this.specialItemNameLabel.text = Torteza.Localize.GetWord("boost_special_material_evolution_select");
			break;
		default:
			break;
		}
		this.specialButtonLabel.text = this.specialItemNameLabel.text;
	}
}

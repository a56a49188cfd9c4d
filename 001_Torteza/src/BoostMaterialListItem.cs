/*
 * Renders one item cell in the boost screen's scrolling item list and reports taps and long
 * presses to whatever object owns the list. Load stores the item info, draws it through UpdateView
 * and hooks the EaPressButton press action. UpdateView draws the icon, equip marker and exp bar.
 * It then picks one of six setup methods from two things: the view mode (BuildUp or Evolution)
 * held by the shared BoostPlayerItemData singleton, and the itemMode chosen by the owner. Each
 * setup method toggles the overlay, the "cannot select" label and the numbered select marker from
 * that shared selection state. A tap reaches callbackSelected only after IsEnabledSelected
 * approves it, while a long press always reaches callbackPressedInterval.
 */
using System;
using UnityEngine;

public class BoostMaterialListItem : MonoBehaviour
{
    /// <summary>
    /// Which list the cell serves. An unset itemMode reads as Base, the first member.
    /// </summary>
    public enum ItemMode {
        Base,
        Material,
        Sale,
    }

    public EaCardIcon icon;
    public UISprite equipIconSprite;
    public UISprite expBarSprite;

    /// <summary>
    /// Parent overlay. The setup methods turn it on whenever the improper view or the select view
    /// has to show, and off otherwise.
    /// </summary>
    public GameObject overViewRootObj;
    public GameObject improperViewObj;
    public UILabel improperLabel;
    public GameObject selectViewObj;
    public UISprite selectNumberSprite;
    /// <summary>
    /// Prefix for the order-number sprite. The 0-based selection index plus one is appended, so
    /// index 0 gives "select_num1" and index 2 gives "select_num3".
    /// </summary>
    private string SELECT_NUMBER_BASE_NAME = "select_num";

    /// <summary>
    /// Start replaces any Inspector value with the component found on this object.
    /// SetEnabledDragScrollView skips the call when none is found.
    /// </summary>
    public UIDragScrollView dragScrollView;
    private EaPressButton pressedButton;

    public Action<BoostMaterialListItem> callbackPressedInterval;
    public Action<BoostMaterialListItem> callbackSelected;

    /// <summary>
    /// Read by UpdateView and by the selection gate. It has to be set before Load, or the first
    /// draw uses Base.
    /// </summary>
    public ItemMode itemMode { private get; set; }
    /// <summary>
    /// Stays null until Load runs. UpdateView returns early without drawing while it is null.
    /// </summary>
    public EaMaterialItemInfo info { get; private set; }

    void Start()
    {
        dragScrollView = GetComponent<UIDragScrollView>();
    }

    public void Destroy()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Lets the owner poll for icon loading. A cell without an icon counts as done.
    /// </summary>
    public bool IsDone()
    {
        if (icon != null) {
            return icon.IsDone();
        }
        return true;
    }

    /// <summary>
    /// info is assigned first because UpdateView reads it. Each Load call hands
    /// OnPressedIntervalItem to the button again.
    /// </summary>
    public void Load(EaMaterialItemInfo _info)
    {
        info = _info;
        UpdateView();
        pressedButton = GetComponent<EaPressButton>();
        if (pressedButton != null) {
            pressedButton.SetActionPress(OnPressedIntervalItem);
        }
    }

    public void UpdateView()
    {
        if (info == null) {
            return;
        }

        icon.Load(info.iconPattern, info.fileName, info.GetBonusName());

        // Any nonzero equipmentStatus shows the equip icon. Below, the same nonzero status also
        // makes Material and Sale cells show as unselectable.
        switch (info.equipmentStatus) {
        case 0:
            equipIconSprite.gameObject.SetActive(false);
            break;
        default:
            equipIconSprite.gameObject.SetActive(true);
            break;
        }

        expBarSprite.fillAmount = (float)info.GetExpPercent();

        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();
		// A view mode other than BuildUp or Evolution leaves the overlays as they were last set.
		switch (playerItem.GetViewMode()) {
		case BoostMainUI.ViewMode.BuildUp:
			switch (itemMode) {
            case ItemMode.Base:
                SetupViewBuildupForBaseMode(info);
                break;
            case ItemMode.Material:
                SetupViewBuildupForMaterialMode(info);
                break;
            case ItemMode.Sale:
                SetupViewBuildupForSaleMode(info);
                break;
			default:
				break;
            }
            break;
        case BoostMainUI.ViewMode.Evolution:
            switch (itemMode) {
            case ItemMode.Base:
                SetupViewEvolutionForBaseMode(info);
                break;
            case ItemMode.Material:
                SetupViewEvolutionForMaterialMode(info);
                break;
            case ItemMode.Sale:
                SetupViewEvolutionForSaleMode(info);
                break;
            default:
                break;
            }
            break;
		default:
			break;
		}
	}

	/// <summary>
	/// At most the chosen base item shows the select marker, and it has no number. The improper
	/// label never appears in this mode.
	/// </summary>
	private void SetupViewBuildupForBaseMode(EaMaterialItemInfo info)
	{
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        improperViewObj.SetActive(false);

        if (playerItem.IsSelectedBaseItem(info)) {
            overViewRootObj.SetActive(true);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(false);
        } else {
            overViewRootObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

	/// <summary>
	/// Being selected wins over being equipped. An equipped item that is not selected shows the
	/// localized "boost_disable_select" text. An item that is neither selected nor equipped has no
	/// overlay.
	/// </summary>
	private void SetupViewBuildupForMaterialMode(EaMaterialItemInfo info)
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        if (playerItem.IsSelectedMaterialItem(info)) {
            int selectedIndex = playerItem.GetSelectedMaterialItemIndex(info);
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(true);
            selectNumberSprite.spriteName = SELECT_NUMBER_BASE_NAME + (selectedIndex + 1);
        } else if (info.equipmentStatus != 0) {
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(true);
            improperLabel.text = Torteza.Localize.GetWord("boost_disable_select");
            selectViewObj.SetActive(false);
        } else {
            overViewRootObj.SetActive(false);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

	/// <summary>
	/// Same layout as material mode, checked against the sale selection list instead.
	/// </summary>
	private void SetupViewBuildupForSaleMode(EaMaterialItemInfo info)
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        if (playerItem.HasSelectedSaleItem(info)) {
            int selectedIndex = playerItem.GetSelectedSaleItemIndex(info);
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(true);
            selectNumberSprite.spriteName = SELECT_NUMBER_BASE_NAME + (selectedIndex + 1);
        } else if (info.equipmentStatus != 0) {
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(true);
            improperLabel.text = Torteza.Localize.GetWord("boost_disable_select");
            selectViewObj.SetActive(false);
        } else {
            overViewRootObj.SetActive(false);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

	/// <summary>
	/// The selected base is checked first. After that, an item at its evolution upper limit shows
	/// the "boost_evolution_limit" text instead of a marker.
	/// </summary>
	private void SetupViewEvolutionForBaseMode(EaMaterialItemInfo info)
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        improperViewObj.SetActive(false);

        if (playerItem.IsSelectedBaseItem(info)) {
            overViewRootObj.SetActive(true);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(false);
        } else if (info.IsLimitUpperEvolution()) {
            overViewRootObj.SetActive(true);
            selectViewObj.SetActive(false);
            improperViewObj.SetActive(true);
            improperLabel.text = Torteza.Localize.GetWord("boost_evolution_limit");
            selectNumberSprite.gameObject.SetActive(false);
        } else {
            overViewRootObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

	/// <summary>
	/// Here CanEvolutionMaterialItem decides whether an unselected item is unselectable, rather
	/// than its equip status.
	/// </summary>
	private void SetupViewEvolutionForMaterialMode(EaMaterialItemInfo info)
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        if (playerItem.IsSelectedMaterialItem(info)) {
            int selectedIndex = playerItem.GetSelectedMaterialItemIndex(info);
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(true);
            selectNumberSprite.spriteName = SELECT_NUMBER_BASE_NAME + (selectedIndex + 1);
        } else if (!playerItem.CanEvolutionMaterialItem(info)) {
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(true);
            improperLabel.text = Torteza.Localize.GetWord("boost_disable_select");
            selectViewObj.SetActive(false);
        } else {
            // Diagnostic log only. The base item still gets the plain, overlay-free rendering.
            if (playerItem.baseItemInfo == info) {
                AppDebug.Log.Warning("evolution base info");
            }
            overViewRootObj.SetActive(false);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

	private void SetupViewEvolutionForSaleMode(EaMaterialItemInfo info)
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        if (playerItem.HasSelectedSaleItem(info)) {
            int selectedIndex = playerItem.GetSelectedSaleItemIndex(info);
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(true);
            selectNumberSprite.gameObject.SetActive(true);
            selectNumberSprite.spriteName = SELECT_NUMBER_BASE_NAME + (selectedIndex + 1);
        } else if (info.equipmentStatus != 0) {
            overViewRootObj.SetActive(true);
            improperViewObj.SetActive(true);
            improperLabel.text = Torteza.Localize.GetWord("boost_disable_select");
            selectViewObj.SetActive(false);
        } else {
            overViewRootObj.SetActive(false);
            improperViewObj.SetActive(false);
            selectViewObj.SetActive(false);
        }
    }

    /// <summary>
    /// Gate used by OnSelectedItem. Any view mode other than the two handled lets the tap through.
    /// </summary>
    private bool IsEnabledSelected()
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

		switch (playerItem.GetViewMode()) {
		case BoostMainUI.ViewMode.BuildUp:
            return IsEnabledSelectedForBuildup();
        case BoostMainUI.ViewMode.Evolution:
            return IsEnabledSelectedForEvolution();
        default:
            break;
        }

        return true;
    }

    /// <summary>
    /// Material and Sale taps pass only for items with equipmentStatus 0, which matches the label
    /// shown by the setup methods. A Base tap is refused for an item already picked as a material.
    /// </summary>
    private bool IsEnabledSelectedForBuildup()
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        switch (itemMode) {
        case ItemMode.Material:
        case ItemMode.Sale:
            return info.equipmentStatus == 0;
        default:
            if (playerItem.IsSelectedMaterialItem(info)) {
                return false;
            }
            break;
        }

        return true;
    }

    /// <summary>
    /// Base taps are refused for items at the evolution upper limit and for items already picked as
    /// materials. Material taps follow CanEvolutionMaterialItem. Sale taps need equipmentStatus 0.
    /// </summary>
    private bool IsEnabledSelectedForEvolution()
    {
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        switch (itemMode) {
        case ItemMode.Base:
            if (info.IsLimitUpperEvolution()) {
                return false;
            }
            if (playerItem.IsSelectedMaterialItem(info)) {
                return false;
            }
            break;
        case ItemMode.Material:
            if (playerItem.CanEvolutionMaterialItem(info)) {
                return true;
            }
            return false;
        case ItemMode.Sale:
            return info.equipmentStatus == 0;
        default:
            if (playerItem.IsSelectedMaterialItem(info)) {
                return false;
            }
            break;
        }

        return true;
    }

    public void SetEnabledDragScrollView(bool _enabled)
    {
        if (dragScrollView != null) {
            dragScrollView.enabled = _enabled;
        }
    }

    /// <summary>
    /// A refused tap is dropped silently, so the owner never hears about it.
    /// </summary>
    public void OnSelectedItem()
    {
        if (!IsEnabledSelected()) {
            return;
        }

        if (callbackSelected != null) {
            callbackSelected(this);
        }
    }

    /// <summary>
    /// Unlike a tap, this path skips IsEnabledSelected, so the owner gets long presses even for
    /// cells it would not let the user select.
    /// </summary>
    public void OnPressedIntervalItem(EaPressButton button)
    {
        if (callbackPressedInterval != null) {
            callbackPressedInterval(this);
        }

        if (pressedButton != null) {
            pressedButton.ReleaseAction();
        }
    }
}

/*
 * Runs a home-screen user menu that shows either a profile view or one of several tabbed
 * sub-menus, and passes its navigation buttons on to the NativeHomeMainUI singleton. Start
 * registers the tab callback and publishes the static instance. The first Update then opens the
 * menu on the profile view. Tab selections go through SetVisibleMenuViewAt, which records the
 * shown index in beforeMenuIndex so that picking the same tab again returns to the profile.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NativeHomeUserMenuUI : MonoBehaviour
{
    public Camera   menuCamera;
    public UIAnchor menuAnchor;

    public EaTabButtonGroup         tabGroup;
    public NativeHomeBaseUserTabMenu profileMenu;
    public List<NativeHomeBaseUserTabMenu> menuList = new List<NativeHomeBaseUserTabMenu>();

    public NativeHomeApiLoading apiLoading;

    /// <summary>
    /// Set only in Start and cleared in Destroy, so GetInstance returns null before Start has run
    /// or after Destroy.
    /// </summary>
    private static NativeHomeUserMenuUI instance = null;
    public static NativeHomeUserMenuUI GetInstance() {return instance;}

    private Action  callbackClose;
    /// <summary>
    /// Index of the sub-menu now shown; -1 means the profile view is shown.
    /// </summary>
    private int     beforeMenuIndex = -1;

    private bool    isStarted = false;
    /// <summary>
    /// Starts true, so the first Update opens the menu even if Open was never called.
    /// </summary>
    private bool    isOpenStart = true;

    void Start()
    {
        isStarted = true;

        if(menuCamera != null && menuAnchor != null)
        {
            WLNGUITools.SyncDefault(menuCamera, menuAnchor);
        }

        if(tabGroup != null)
        {
            tabGroup.SetCallbackSelected(OnSelectedTab);
        }
        instance = this;
    }

    /// <summary>
    /// Open called before Start only sets isOpenStart, and this is where that deferred open is
    /// carried out once Start has run.
    /// </summary>
    private void Update()
    {
        if(isOpenStart == true)
        {
            Open();
            isOpenStart = false;
        }
    }

    /// <summary>
    /// Child menus are destroyed before this GameObject, and the static instance is cleared last.
    /// </summary>
    public void Destroy()
    {
        profileMenu.Destroy();
        foreach(var item in menuList)
        {
            item.Destroy();
        }
        UnityEngine.Object.Destroy(gameObject);
        instance = null;
    }

    public void Open()
    {
        if(isStarted == true)
        {
            gameObject.SetActive(true);
            SetVisibleMenuViewAt(-1);
        }
        else
        {
            isOpenStart = true;
        }
    }
                               
    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OpenApiLoading()
    {
        apiLoading.Open();
    }
    /// <summary>
    /// The delayed close is used only when both a positive time and non-empty text are given; for
    /// example, (1.5f, null) closes at once.
    /// </summary>
    public void CloseApiLoading(float time = 0f, string text = null)
    {
        if(time > 0f && string.IsNullOrEmpty(text) == false)
        {
            apiLoading.CloseDelay(time, text);
        }
        else
        {
            apiLoading.Close();
        }
    }   
    
    /// <summary>
    /// Reads the info from the main UI singleton and pushes the same object to the profile menu and
    /// to every tab menu.
    /// </summary>
    public void SetupInfo()
    {
        var info = NativeHomeMainUI.GetInstance().GetInfo();

        if(profileMenu != null)
        {
            profileMenu.SetInfo(info);
        }

        foreach(var item in menuList)
        {
            item.SetInfo(info);
        }
    }

    public void SetCallbackClose(Action callback)
    {
        callbackClose = callback;
    }

    /// <summary>
    /// Any index outside 0..Count-1 shows the profile view. With 3 menus, both -1 and 3 hide all
    /// tabs, while 1 shows only menuList[1].
    /// </summary>
    private void SetVisibleMenuViewAt(int index)
    {
        for(int i=0; i<menuList.Count; ++i)
        {
            if(i == index)   menuList[i].SetActive(true);
            else             menuList[i].SetActive(false);
        }

        bool isVisibleProfileMenu = (index >= 0 && index < menuList.Count) ? false : true;

        if(isVisibleProfileMenu)
        {
            profileMenu.SetActive(true);
            // Clears the tab highlight so that no tab looks selected while the profile is shown.
            tabGroup.SetSelectedIndex(-1);
        }
        else
        {
            profileMenu.SetActive(false);
        }

        beforeMenuIndex = index;
    }

// Listen
    public void OnSelectedTab(EaTabButtonGroup group, int index)
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        // Picking the tab that is already shown toggles back to the profile. Selecting tab 2 twice
        // first shows menu 2, then the profile, and resets beforeMenuIndex to -1.
        if(index == beforeMenuIndex)
        {
            SetVisibleMenuViewAt(-1);
        }
        else
        {
            SetVisibleMenuViewAt(index);
        }
    }

    /// <summary>
    /// The menu is hidden before the callback runs, so the callback sees it closed.
    /// </summary>
    public void OnClose()
    {
        Close();
        if(callbackClose != null)
        {
            callbackClose();
        }
    }

    /// <summary>
    /// This and the handlers below only forward to the main UI, sometimes to a method with a
    /// different name, such as OnClickToBoxGacha here.
    /// </summary>
    public void OnClickToGacha()
    {
        NativeHomeMainUI.GetInstance().OnClickToBoxGacha();
    }

    public void OnClickToShop()
    {
        NativeHomeMainUI.GetInstance().OnClickToShop();
    }

    public void OnClickToBuildupWeapon()
    {
        NativeHomeMainUI.GetInstance().OnClickToBoostWeapon();
    }

    public void OnClickToBuildupAbility()
    {
        NativeHomeMainUI.GetInstance().OnClickToBoostAbility();
    }

    public void OnClickToEvolutionWeapon()
    {
        NativeHomeMainUI.GetInstance().OnClickToEvolutionWeapon();
    }

    public void OnClickToEvolutionAbility()
    {
        NativeHomeMainUI.GetInstance().OnClickToEvolutionAbility();
    }

    public void OnClickToPromoterWeapon()
    {
        NativeHomeMainUI.GetInstance().OnClickToPromoterWeapon();
    }

    public void OnClickToPromoterAbility()
    {
        NativeHomeMainUI.GetInstance().OnClickToPromoterAbility();
    }

    public void OnClickToEgg()
    {
        NativeHomeMainUI.GetInstance().OnClickToEgg();
    }

    public void OnClickToEggExchange()
    {
        NativeHomeMainUI.GetInstance().OnClickToEggExchange();
    }

    public void OnClickToAvatarCloset()
    {
        NativeHomeMainUI.GetInstance().OnClickToAvatarCloset();
    }

    public void OnClickToAvatarEquipment()
    {
        NativeHomeMainUI.GetInstance().OnClickToAvatarEquipment();
    }

    public void OnClickToApRecover()
    {
        NativeHomeMainUI.GetInstance().OnClickToApRecover();
    }

    public void OnClickToCommentEdit()
    {
        NativeHomeMainUI.GetInstance().OnClickToCommentEdit();
    }
}

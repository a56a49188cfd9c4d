/*
 * Works as a drop-down button. currentLabel shows the chosen entry, OnOpenMenuWindow opens
 * selectWindow, and a pick reported by the window stores the index, updates the label and forwards
 * the index to the registered callback. Start closes the window so it begins hidden.
 */
using UnityEngine;
using System;

public class BoostPopMenuBaseButton : MonoBehaviour
{
    public UILabel currentLabel;
    public BoostPopMenuSelectWindow selectWindow;

    protected Action<int> callbackSelectedMenu;
    private int selectedIndex = 0;

    private void Start()
    {
        if (selectWindow != null) {
            selectWindow.Close();
        }
    }

    /// <summary>
    /// Setting the index from code updates the label but does not call callbackSelectedMenu.
    /// </summary>
    public void SetSelectedIndex(int index)
    {
        selectedIndex = index;
        if (selectWindow != null) {
            currentLabel.text = selectWindow.GetMenuTextAt(index);
        }
    }

    public void SetCallbackSelectedMenu(Action<int> callback)
    {
        callbackSelectedMenu = callback;
    }

    public void OnOpenMenuWindow()
    {
        if (selectWindow != null) {
            selectWindow.Open(OnSelectedMenu);
        }
    }

    public virtual void OnSelectedMenu(int index, string menuName)
    {
        selectedIndex = index;
        currentLabel.text = menuName;
        if (callbackSelectedMenu != null) {
            callbackSelectedMenu(index);
        }
    }

    public void SetMenuText(System.Collections.Generic.List<string> textList)
    {
        if (selectWindow != null) {
            selectWindow.SetMenuText(textList);
        }
    }
}

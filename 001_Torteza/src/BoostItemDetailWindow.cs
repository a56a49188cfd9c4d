/*
 * Shows a detail window for one material item. Open stores a close callback, passes the item info
 * to the detail UI and shows the object, while OnClose hides it and then runs that callback.
 * Destroy clears the UI before destroying the GameObject.
 */
using System;
using UnityEngine;

public class BoostItemDetailWindow : MonoBehaviour
{
    public BoostItemDetailUI itemUi;

    private Action callbackClose;

    /// <summary>
    ///  開始時処理
    /// </summary>
    private void Start()
    {
        // The window starts hidden and appears only through Open.
        this.gameObject.SetActive(false);
    }

    /// <summary>
    ///  アイテム情報ウィンドウの破棄
    /// </summary>
    public void Destroy()
    {
        if(itemUi != null)
        {
            itemUi.Clear();
        }
        UnityEngine.Object.Destroy(this.gameObject);
    }

    /// <summary>
    ///  アイテム情報ウィンドウを開く
    /// </summary>
    /// <param name="info">表示対象の素材情報</param>
    /// <param name="_callbackClose">閉じた時処理</param>
    public void Open(EaMaterialItemInfo info, Action _callbackClose)
    {
        // The callback is not cleared after it runs, so each OnClose invokes it again until the
        // next Open replaces it.
        callbackClose = _callbackClose;
        if(itemUi != null)
        {
            itemUi.SetInfo(info);
        }
        this.gameObject.SetActive(true);
    }

    /// <summary>
    ///  アイテム情報ウィンドウを閉じる
    /// </summary>
    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    ///  アイテム情報ウィンドウが閉じた時の処理
    /// </summary>
    public void OnClose()
    {
        // Hiding comes first, so the callback runs with the window already inactive.
        this.Close();

        if(callbackClose != null)
        {
            callbackClose();
        }
    }
}

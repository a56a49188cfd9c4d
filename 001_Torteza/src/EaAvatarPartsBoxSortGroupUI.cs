/*
 * Forwards calls to the sort window: setting the selection callback, closing it, and toggling it
 * open or closed with a sound and the clothes-box sort type.
 */
using UnityEngine;
using System;
using Torteza;

public class EaAvatarPartsBoxSortGroupUI : MonoBehaviour
{
    public EaAvatarPartsBoxSortWindow window;              //パーツボックスソートウィンドウ
  
    // 選択されたときのコールバックを設定
    public void SetCallbackSelected(Action<int> callback)
    {
        this.window.SetCallbackSelected(callback);
    }

    // ソートウィンドウを閉じる
    public void CloseWindow(bool isImmediate)
    {
        this.window.Close(isImmediate);
    }

    // ソートウィンドウの開閉を切り替える
    private void OnOpenSortWindow()
    {
        if (this.window != null)
        {
			CntlAudio.GetInstance().PlaySeBasicOn();
            // A press while the window is open closes it with isImmediate false; otherwise the
            // press opens it with the ClothesBox sort tabs.
            if (this.window.IsOpened())
            {
                this.window.Close(false);
            }
            else
            {
                this.window.Open(EaAvatarBaseUtility.SortTabType.ClothesBox);
            }
        }
    }
}

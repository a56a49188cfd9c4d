/*
 * Turns NGUI press and drag messages on this object into callbacks. A press starts a fresh drag
 * trail, and each drag delta is forwarded and kept in a two-entry trail. On release, the older
 * entry of that trail is reported.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ガチャスワイプ用スクリプト
/// </summary>
public class GachaSwipeScript : MonoBehaviour
{
    public System.Action<Vector2> callbackOnDrag;       // ドラッグ開始コールバック(imageをタッチしたときに呼ばれる。UIButton.callbackWhilePress）
    public System.Action callbackOnPress;
    public System.Action<Vector2> callbackOnRelease;       // 離したとき

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    private void OnHover(bool isOver)
    {
    }
    private System.Collections.ArrayList moveDeltaList = new ArrayList();   // ドラッグの軌跡
    private void OnPress(bool pressed)
    {
        if (pressed)
        {
            moveDeltaList.Clear();
            // Because of this zero entry, releasing with no drag or after a single drag reports
            // Vector2.zero.
            moveDeltaList.Add(Vector2.zero);
            if (callbackOnPress != null)
                callbackOnPress();
        }
        else
        {
            if (callbackOnRelease != null)
            {
                Vector2 delta = Vector2.zero;
                if (moveDeltaList.Count > 0)
                    delta = (Vector2)moveDeltaList[0];
                callbackOnRelease(delta);
                // The trail is cleared here only when a release callback is set; otherwise the
                // next press clears it.
                moveDeltaList.Clear();
            }
        }
    }
    private void OnSelect(bool selected) { }

    // imageをUIButtonで押下して、touch優先権を取得している間だけ呼ばれます
    private void OnDrag(Vector2 delta)
    {
        if (this.callbackOnDrag != null)
        {
            callbackOnDrag(delta);
        }
        moveDeltaList.Add(delta);
        if (moveDeltaList.Count > 2)
        {
            moveDeltaList.RemoveAt(0);
        }

    }
    private void OnDrop(GameObject go) { }
    private void OnInput(string text) { }
    private void OnSubmit() { }
    private void OnScroll(float delta) { }
}

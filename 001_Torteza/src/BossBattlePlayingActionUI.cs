/*
 * Holds one skip callback for the boss battle playback UI and runs it when OnSkip is triggered;
 * Destroy clears it before removing the GameObject.
 */
using System;
using UnityEngine;

/// <summary>
/// ボス戦の再生中アクションUI制御クラス
/// </summary>
public class BossBattlePlayingActionUI : MonoBehaviour
{
    private Action callbackSkip = null;

    /// <summary>
    /// 消去
    /// </summary>
    public void Destroy()
    {
        this.callbackSkip = null;
        GameObject.Destroy(this.gameObject);
    }

    public void SetCallbackSkip(Action callback)
    {
        this.callbackSkip = callback;
    }

    //Skip
    public void OnSkip()
    {
        // Does nothing if no callback was set, or after Destroy cleared it.
        if (this.callbackSkip != null)
            this.callbackSkip();
    }
}

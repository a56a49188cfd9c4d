/*
 * Loading indicator with two states: a playing state that spins markSprite beside playingLabel,
 * and a stopped state that shows only stopLabel. Open always returns to the playing state,
 * StopAnimation switches to the stopped state, and SetMessage writes to whichever label belongs to
 * the current state.
 */
using UnityEngine;

public class EaAvatarEquipLoadingWindow :
EaAvatarBaseEquipLoadingWindow
{
    public UISprite markSprite;
    public UILabel playingLabel;
    public UILabel stopLabel;
    // 回転するか.
    private bool isPlayingRotation = true;
    // 開いているか.
    private bool isOpened = false;
    // 現在のz角度.
    private float rotZ = 0.0f;
    
    /// <summary>
    /// Resets isPlayingRotation on each open, so a window stopped earlier spins again; rotZ is
    /// kept, so the spin resumes from its last angle.
    /// </summary>
    public override void Open(string message)
    {
        this.gameObject.SetActive(true);
        if(this.markSprite != null) {
            this.markSprite.gameObject.SetActive(true);
        }
        if(this.playingLabel != null) {
            this.playingLabel.gameObject.SetActive(true);
            this.playingLabel.text = message;
        }
        if(this.stopLabel != null) {
            this.stopLabel.gameObject.SetActive(false);
        }
        this.isOpened = true;
        this.isPlayingRotation = true;
    }
    
    public override void Close()
    {
        // Deactivating the object also stops Update, so the spin halts even apart from isOpened.
        this.gameObject.SetActive(false);
        this.isOpened = false;
    }

    public override bool IsOpened()
    {
        return this.isOpened;
    }

    /// <summary>
    /// The text goes only to the label of the current state, so a message set before StopAnimation
    /// stays on the hidden playing label.
    /// </summary>
    public override void SetMessage(string message)
    {
        if (this.isPlayingRotation) {
            if (this.playingLabel != null) {
                this.playingLabel.text = message;
            }
        }
        else {
            if (this.stopLabel != null) {
                this.stopLabel.text = message;
            }
        }
    }

    // アニメーションを止める.
    public override void StopAnimation()
    {
        // Cleared before swapping labels so that later SetMessage calls go to stopLabel.
        this.isPlayingRotation = false;
        if(this.markSprite != null) {
            this.markSprite.gameObject.SetActive(false);
        }
        if (this.playingLabel != null) {
            this.playingLabel.gameObject.SetActive(false);
        }
        if (this.stopLabel != null) {
            this.stopLabel.gameObject.SetActive(true);
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        // 回転を行うのであれば.
        if (this.isOpened && this.markSprite != null && this.isPlayingRotation) {
            // 10 degrees per frame, so speed depends on frame rate: at 60 fps that is 600 degrees
            // per second. rotZ keeps decreasing, and Quaternion.Euler accepts any angle.
            this.rotZ -= 10.0f;
            this.markSprite.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, this.rotZ));
        }
    }
}

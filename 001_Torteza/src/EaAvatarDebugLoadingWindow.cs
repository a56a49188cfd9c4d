/*
 * Shows a debug loading indicator by switching its GameObject on and off and animating a label
 * through "Loading", "Loading.", "Loading.." and "Loading..." while the object is active; the
 * message passed to Open is never displayed.
 */
using UnityEngine;

public class EaAvatarDebugLoadingWindow : EaAvatarBaseEquipLoadingWindow
{
    /// <summary>
    /// Number of Update calls between each change of the dot count.
    /// </summary>
    private const int UPDATE_FRAME = 10;
    public UILabel label;

    private int frame = 0;
    private int pointCount = 0;

    /// <summary>
    /// The animation counters are reset only when a label is assigned, so each opening starts again
    /// from "Loading".
    /// </summary>
    public override void Open(string message)
    {
        this.gameObject.SetActive(true);

        if (label != null)
        {
            label.text = "Loading";
            frame = 0;
            pointCount = 0;
        }
    }

    public override void Close()
    {
        this.gameObject.SetActive(false);
    }

    public override bool IsOpened()
    {
        return this.gameObject.activeSelf;
    }

    public override void SetMessage(string message)
    {
        if (label != null)
        {
            // Text set here stays only until the next animation step in Update, at most ten frames
            // later.
            label.text = message;
        }
    }

    public override void StopAnimation()
    {
    }

    void Update()
    {
        if (label != null)
        {
            frame++;
            if (frame >= UPDATE_FRAME)
            {
                frame = 0;
                pointCount++;
                // The dot count cycles 0, 1, 2, 3 and back to 0: frames 10, 20 and 30 show one,
                // two and three dots, and frame 40 shows plain "Loading".
                if (pointCount > 3)
                {
                    pointCount = 0;
                }

                label.text = "Loading";
                for (int i = 0; i < pointCount; i++)
                {
                    label.text += ".";
                }
            }
        }
    }
}

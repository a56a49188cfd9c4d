/*
 * Stretches middleSprite vertically at start and moves bottomSprite below it, so the background
 * matches the screen's extra height.
 */
using UnityEngine;

public class EaAvatarPartsBoxBgSet : MonoBehaviour {

    private float DEFAULT_HEIGHT = 530.0f;

    public UISprite middleSprite;
    public UISprite bottomSprite;

    // Use this for initialization
    void Start ()
    {
        if (middleSprite != null && bottomSprite != null) {
            float bgHeight = DEFAULT_HEIGHT + EaNGUIIphone5PositionScript.ScreenDiffHeight;
            // With ScreenDiffHeight 0, a middle height of 100 and a bottom height of 50, the
            // target is 380 and the scale is 3.8. The bottom sprite then sits 378 below the
            // middle's y.
            float middleTargetHeight = bgHeight - middleSprite.height - bottomSprite.height;
            float middleScale = middleTargetHeight / middleSprite.height;
            middleSprite.transform.localScale = new Vector3(1.0f, middleScale, 1.0f);
            float bottomY = middleSprite.transform.localPosition.y - middleTargetHeight + 2.0f;
            bottomSprite.transform.localPosition = new Vector3(0, bottomY, 0);
        }
    }
}

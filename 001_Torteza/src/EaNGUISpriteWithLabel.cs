/*
 * Places one NGUI sprite and one label side by side, sprite first, with marginSpriteToLabel
 * between them. The pair is anchored at the local origin by its left edge or its center; right
 * alignment puts the label at minus its width and the sprite before it. Start lays them out once.
 * Update repeats the layout only when the label's width differs from the width recorded at the
 * last layout, so a change in sprite size alone does not trigger it.
 */
using UnityEngine;

public class EaNGUISpriteWithLabel : MonoBehaviour
{
    public enum Align
    {
        Left,
        Center,
        Right
    }

    public UISprite     sprite;
    public UILabel      label;
    public Align        alingn;
    public float        marginSpriteToLabel;

    private int         oldLabelWidth;
    private float       totalWidth;

    public float GetTotalWidth()
    {
        return totalWidth;
    }

    void Start()
    {
        UpdatePosition();
    }

    void Update()
    {
        if ( ( label != null ) && ( oldLabelWidth != label.width ) )
        {
            UpdatePosition();
        }
    }

    public void UpdatePosition()
    {
        if ( ( sprite == null ) || ( label == null ) )
        {
            return;
        }

        float x = 0;
        // The sprite's width is scaled by its local x scale; the label width is not scaled.
        float spriteWidth = (float)sprite.width * sprite.gameObject.transform.localScale.x;
        int labelWidth = label.width;

        // トータルの幅を計算
        totalWidth = spriteWidth + labelWidth + marginSpriteToLabel;

        // Example: a 30-wide sprite, a 100-wide label and a margin of 10 total 140. Left puts the
        // sprite at 0 and the label at 40, and Center puts them at -70 and -30. Right puts the
        // label at -100 and the sprite at -140.
        switch ( alingn )
        {
            case Align.Left:
                x = 0;
                Vector3 spritePos1 = sprite.gameObject.transform.localPosition;
                spritePos1.x = x;
                sprite.gameObject.transform.localPosition = spritePos1;

                Vector3 labelPos1 = label.gameObject.transform.localPosition;
                labelPos1.x = spritePos1.x + spriteWidth + marginSpriteToLabel;
                label.gameObject.transform.localPosition = labelPos1;
                break;
            case Align.Center:
                x = -totalWidth / 2;

                Vector3 spritePos2 = sprite.gameObject.transform.localPosition;
                spritePos2.x = x;
                sprite.gameObject.transform.localPosition = spritePos2;

                Vector3 labelPos2 = label.gameObject.transform.localPosition;
                labelPos2.x = spritePos2.x + spriteWidth + marginSpriteToLabel;
                label.gameObject.transform.localPosition = labelPos2;
                break;
            case Align.Right:
                x = -labelWidth;

                Vector3 labelPos3 = label.gameObject.transform.localPosition;
                labelPos3.x = x;
                label.gameObject.transform.localPosition = labelPos3;

                Vector3 spritePos3 = sprite.gameObject.transform.localPosition;
                spritePos3.x = labelPos3.x - spriteWidth - marginSpriteToLabel;
                sprite.gameObject.transform.localPosition = spritePos3;
                break;
        }

        // Recorded only after a full layout. If the sprite or label is missing, the method returns
        // early and nothing is stored.
        oldLabelWidth = labelWidth;
    }
}

/*
 * Lays out an array of NGUI sprites in one row, left to right, with marginSprite between
 * neighbours. The row is anchored at the local origin by its left edge, its center or its right
 * end. Start places the sprites once, and Update repeats the layout whenever the summed width
 * changes.
 */
using UnityEngine;

public class EaNGUISpriteLayout : MonoBehaviour
{
    public enum Align
    {
        Left,
        Center,
        Right
    }

    public UISprite[] sprites;
    public Align      alingn;
    public float      marginSprite;

    private float     totalWidth;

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
        // Widths are compared after truncating to int, so a change smaller than a whole unit, such
        // as a fractional margin tweak, may not trigger a relayout.
        int oldTotalWidth = (int)totalWidth;
        int currentTotalWidth = (int)GetCurrentTotalWidth();
        if ( oldTotalWidth != currentTotalWidth )
        {
            UpdatePosition();
        }
    }

    public void UpdatePosition()
    {
        if ( sprites == null || sprites.Length == 0 )
        {
            return;
        }

        float x = 0;

        // トータルの幅を計算
        totalWidth = GetCurrentTotalWidth();

        // Example: widths 40 and 60 with a margin of 10 total 110. Center then starts at -55,
        // placing the sprites at -55 and -5.
        switch ( alingn )
        {
            case Align.Left:
                x = 0;
                break;
            case Align.Center:
                x = -totalWidth / 2;
                break;
            case Align.Right:
                x = -totalWidth;
                break;
        }

        float offsetX = x;
        for (int i = 0; i < sprites.Length; ++i)
        {
            UISprite sprite = sprites[i];
            if (sprite != null)
            {
                Vector3 p = sprite.transform.localPosition;
                p.x = offsetX;
                sprite.transform.localPosition = p;
                offsetX += sprite.width;
                if (i != (sprites.Length - 1))
                {
                    offsetX += marginSprite;
                }
            }
        }
    }

    /// <summary>
    /// Sums widths the same way UpdatePosition steps through them, so the alignment offset matches
    /// the placed sprites. The margin is skipped only after the last array slot, so a null last
    /// slot leaves a trailing margin in the total.
    /// </summary>
    private float GetCurrentTotalWidth()
    {
        float width = 0;
        for (int i = 0; i < sprites.Length; ++i)
        {
            if (sprites[i] != null)
            {
                width += sprites[i].width;
                if (i != (sprites.Length - 1))
                {
                    width += marginSprite;
                }
            }
        }

        return width;
    }

    /// <summary>
    /// Resizes the sprite to its atlas size for the new name, then re-lays out the row. Indexes
    /// past the end are ignored.
    /// </summary>
    public void SetSpriteNameAt(int index, string name)
    {
        if (index < sprites.Length)
        {
            UISprite sprite = sprites[index];
            sprite.spriteName = name;
            sprite.SetDimensions(sprite.GetAtlasSprite().width, sprite.GetAtlasSprite().height);
            UpdatePosition();
        }
    }
}

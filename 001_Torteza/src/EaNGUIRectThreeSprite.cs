/*
 * Stacks three NGUI sprites vertically into a column rectHeight tall, with the width taken from
 * topSprite. RemakeRect stretches the middle to fill what the top and bottom leave, then places
 * the caps above and below it with a small overlap. It finishes with ResetDepth so the caps draw
 * over the middle.
 */
using UnityEngine;
using System;

public class EaNGUIRectThreeSprite : MonoBehaviour
{
    public int    rectHeight;
    public int    baseDepth = 1;
    public UISprite topSprite;
    public UISprite middleSprite;
    public UISprite bottomSprite;

    private int oldWidth = 0;
    private int oldHeight = 0;
    

    void Awake()
    {

    }

    public void OnEnable()
    {
    }

    public void RemakeRect()
    {
        int topWidth = topSprite.width;
        int topHeight = topSprite.height;
        int middleHeight = middleSprite.height;
        int bottomHeight = bottomSprite.height;

        int middleSpriteWidth = topWidth;
        // The middle height is clamped to 0 when rectHeight is smaller than the two caps together.
        int middleSpriteHeight = rectHeight - topHeight - bottomHeight;

        if (middleSpriteWidth < 0)
        {
            middleSpriteWidth = 0;
        }
        if (middleSpriteHeight < 0)
        {
            middleSpriteHeight = 0;
        }

        int remainderWidth = (int)Math.Ceiling(middleSpriteWidth / 80f + 3);
        int remainderHieght = (int)Math.Ceiling(middleSpriteHeight / 80f + 3);

        //上
        float x = 0;
        // Example: rectHeight 300 with 40-high caps gives a middle of 220 and an inset of
        // ceil(2.75 + 3) = 6. The top then sits at 110 + 20 - 6 = 124 and the bottom at -124.
        float y_up = (middleSpriteHeight / 2) + topHeight / 2 - remainderHieght;

        topSprite.transform.localPosition = new Vector3(x, y_up);
        // All three pieces are set to the top sprite's width.
        topSprite.SetDimensions(middleSpriteWidth, topHeight);


        //中
        middleSprite.transform.localPosition = new Vector3(0, 0);
        middleSprite.SetDimensions(middleSpriteWidth, middleSpriteHeight);

        //下
        float y_bottom_middle = -(middleSpriteHeight / 2) - bottomHeight / 2 + remainderHieght;

        bottomSprite.transform.localPosition = new Vector3(0, y_bottom_middle);
        bottomSprite.SetDimensions(middleSpriteWidth, bottomHeight);

        ResetDepth();
    }

    public void ResetDepth()
    {
        topSprite.depth = baseDepth + 1;
        middleSprite.depth = baseDepth;
        bottomSprite.depth = baseDepth + 1;
    }
}

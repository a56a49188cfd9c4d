/*
 * Builds a resizable frame from nine separate NGUI sprites. The four corners keep their own size,
 * the four edges stretch along one axis, and the center stretches both ways to fill rectWidth by
 * rectHeight. RemakeRect derives all sizes from the top-left, top-right and bottom-left pieces and
 * places every piece around the local origin. It then calls ResetDepth so corners draw over edges
 * and edges over the center. Nothing in this component calls RemakeRect itself, so callers set the
 * size fields and then call it.
 */
using UnityEngine;
using System;

public class EaNGUIRectMultiSprite : MonoBehaviour
{
    public int    rectWidth;
    public int    rectHeight;
    public int    baseDepth = 1;
    public UISprite leftTopSprite;
    public UISprite centerTopSprite;
    public UISprite rightTopSprite;
    public UISprite leftMiddleSprite;
    public UISprite centerMiddleSprite;
    public UISprite rightMiddleSprite;
    public UISprite leftBottomSprite;
    public UISprite centerBottomSprite;
    public UISprite rightBottomSprite;

    private int oldWidth = 0;
    private int oldHeight = 0;
    

    void Awake()
    {

    }

    public void OnEnable()
    {

    }

    /// <summary>
    /// Reads the sprite fields without null checks, so all nine must be assigned.
    /// </summary>
    public void RemakeRect()
    {
        int leftTopWidth = leftTopSprite.width;
        int centerTopWidth = centerTopSprite.width;
        int rightTopWidth = rightTopSprite.width;

        int leftTopHeight = leftTopSprite.height;
        int leftMiddleHeight = leftMiddleSprite.height;
        int leftBottomHeight = leftBottomSprite.height;

        // The stretched part is whatever remains after the corners. A negative result, which
        // happens when the rect is smaller than its corners, is clamped to 0.
        int middleSpriteWidth = rectWidth - leftTopWidth - rightTopWidth;
        int middleSpriteHeight = rectHeight - leftTopHeight - leftBottomHeight;

        if (middleSpriteWidth < 0)
        {
            middleSpriteWidth = 0;
        }
        if (middleSpriteHeight < 0)
        {
            middleSpriteHeight = 0;
        }

        // Inset that pulls the outer pieces toward the center so they overlap the stretched parts.
        // It is 3 plus one per 80 of middle size, rounded up; for example, a middle width of 280
        // gives ceil(3.5 + 3) = 7.
        int remainderWidth = (int)Math.Ceiling(middleSpriteWidth / 80f + 3);
        int remainderHieght = (int)Math.Ceiling(middleSpriteHeight / 80f + 3);

        //上
        float x_left = -(middleSpriteWidth / 2) - leftTopWidth / 2 + remainderWidth;
        float x_center = 0;
        float x_right = (middleSpriteWidth / 2) + rightTopWidth / 2 - remainderWidth; ;
        float y_up = (middleSpriteHeight / 2) + leftTopHeight / 2 - remainderHieght;

        leftTopSprite.transform.localPosition = new Vector3(x_left, y_up);
        centerTopSprite.transform.localPosition = new Vector3(x_center, y_up);
        centerTopSprite.SetDimensions(middleSpriteWidth, leftTopHeight);
        rightTopSprite.transform.localPosition = new Vector3(x_right, y_up);

        //中
        float x_left_middle = -(middleSpriteWidth / 2) - leftTopWidth / 2 + remainderWidth;
        float x_center_middle = 0;
        float x_right_middle = (middleSpriteWidth / 2) + rightTopWidth / 2 - remainderWidth;

        leftMiddleSprite.transform.localPosition = new Vector3(x_left_middle, 0);
        // The side pieces take the corner widths and the middle height, so the left and right
        // columns line up under the corners.
        leftMiddleSprite.SetDimensions(leftTopWidth, middleSpriteHeight);

        centerMiddleSprite.transform.localPosition = new Vector3(x_center_middle, 0);
        centerMiddleSprite.SetDimensions(middleSpriteWidth, middleSpriteHeight);

        rightMiddleSprite.transform.localPosition = new Vector3(x_right_middle, 0);
        rightMiddleSprite.SetDimensions(rightTopWidth, middleSpriteHeight);

        //下
        float x_left_bottom = -(middleSpriteWidth / 2) - leftTopWidth / 2 + remainderWidth;
        float x_center_bottom = 0;
        float x_right_bottom = (middleSpriteWidth / 2) + rightTopWidth / 2 - remainderWidth;
        float y_bottom_middle = -(middleSpriteHeight / 2) - leftBottomHeight / 2 + remainderHieght;

        leftBottomSprite.transform.localPosition = new Vector3(x_left_bottom, y_bottom_middle);
        centerBottomSprite.transform.localPosition = new Vector3(x_center_bottom, y_bottom_middle);
        centerBottomSprite.SetDimensions(middleSpriteWidth, leftBottomHeight);
        rightBottomSprite.transform.localPosition = new Vector3(x_right_bottom, y_bottom_middle);


        ResetDepth();
    }

    public void ResetDepth()
    {
        // Corners sit two above baseDepth and the top and bottom edges one above, so the
        // overlapping parts are drawn over the center.
        leftTopSprite.depth = baseDepth + 2;
        centerTopSprite.depth = baseDepth + 1;
        rightTopSprite.depth = baseDepth + 2;

        leftMiddleSprite.depth = baseDepth;
        centerMiddleSprite.depth = baseDepth;
        rightMiddleSprite.depth = baseDepth;

        leftBottomSprite.depth = baseDepth + 2;
        centerBottomSprite.depth = baseDepth + 1;
        rightBottomSprite.depth = baseDepth + 2;
    }
}

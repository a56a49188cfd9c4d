/*
 * Shows a number as a row of NGUI digit sprites, each named spriteBaseName followed by its digit,
 * with left, center or right alignment and a shared alpha. Awake can create the digit sprites as
 * children. Update redraws whenever number, alingn or alpha has changed since the last draw, so
 * setting the public fields is enough. SetNumber does the work: it clamps the value to the
 * available digits, picks and places one sprite per digit, shifts the row for alignment and hides
 * the rest. CountUp animates the shown value through iTween and feeds each step back into
 * SetNumber without stopping the tween.
 */
using UnityEngine;
using System;

public class EaNGUISpriteNumber : MonoBehaviour
{
    public enum Align
    {
        Left,
        Center,

        Right,
    }

    private const int DEFAULT_DIGIT_MAX = 7;

    public UISprite[] sprites;
    public string spriteBaseName;

    public long   number;
    public float  alpha = 1.0f;
    public int    maxDigit = DEFAULT_DIGIT_MAX;
    public bool   fitSpriteSize = true;

    public bool         resizeSpriteSize = false;
    public UIAtlas      atlas;
    public Align        alingn = Align.Left;
    public int          depth;

    private Align       oldAlingn = Align.Left;
    private long        oldNumber = -1;
    private int         digitCount = 1;
    private float       oldAlpha = -1.0f;

    private bool        isPlayingCountUp = false;
    private long        countToNumber = -1;
    private Action      countUpCallback;

    /// <summary>
    /// Creates maxDigit children when sprites is unset, or when it is empty and an atlas is
    /// assigned. Each child starts by showing digit 0 at its atlas size, at the local origin with
    /// identity rotation and scale.
    /// </summary>
    void Awake()
    {
        if (sprites == null || (sprites.Length == 0 && atlas != null))
        {
            sprites = new UISprite[maxDigit];

            for(int i = 0; i < maxDigit; i++)
            {
                GameObject obj = new GameObject();
                obj.name = "Number" + (i+1);
                obj.layer = WLNGUITools.GetDefaultLayer();

                // 数字のUISpriteを作る
                UISprite sprite = obj.AddComponent<UISprite>();
                sprite.atlas = atlas;
                sprite.spriteName = spriteBaseName + "0";
                sprite.depth = depth;

                UISpriteData spriteData = sprite.GetAtlasSprite();
                sprite.SetDimensions(spriteData.width, spriteData.height);

                // 親子付け
                obj.transform.parent = transform;

                // 座標、回転、スケール
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                obj.transform.localScale = Vector3.one;

                sprites[i] = sprite;
            }
        }
    }

    void Update()
    {
        if (number != oldNumber || alingn != oldAlingn)
        {
            SetNumber(number);
        }

        // SetAlpha clamps a negative alpha to 0; after that it equals oldAlpha and is no longer
        // reapplied.
        if (alpha < 0 || alpha != oldAlpha)
        {
            SetAlpha(alpha);
        }
    }

    /// <summary>
    /// When isStopItween is true, any iTween on this object is stopped and the count-up ends, so an
    /// ordinary call cancels an animation. The count-up's own updates pass false.
    /// </summary>
    public void SetNumber(long _number, bool isStopItween = true)
    {
        if (sprites == null)
        {
            return;
        }

        if (isStopItween == true)
        {
            iTween.Stop(gameObject);
            isPlayingCountUp = false;
        }

        // Too many digits clamp to the largest value that fits; for example, with 7 sprites,
        // 12345678 shows 9999999. A negative number's minus sign counts toward the length.
        if (_number.ToString().Length > sprites.Length)
        {
            _number = (int)Mathf.Pow(10, sprites.Length) - 1;
        }

        number = _number;
        oldNumber = _number;
        oldAlingn = alingn;

        long localNumber = number;
        int digitLen = localNumber.ToString().Length;

        // Zero and negative numbers take the else branch and show a single 0.
        if (localNumber > 0)
        {
            float offsetX = 0;
            float totalNumberWidth = 0;

            float beforeSpiteWidth = 0;

            // Walks the digits from most significant down. For example, 305 gives 3 with remainder
            // 5, then 0, then 5, each in the next sprite.
            float i = digitLen - 1;
            int spriteIndex = 0;
            while (i >= 0)
            {
                UISprite sprite = sprites[spriteIndex];

                //桁を求める
                long checkDigit = (long)Mathf.Pow(10, i);

                //n桁目の数字を抽出する
                int num = (int)(localNumber / checkDigit);
                sprite.spriteName = spriteBaseName + num;

                // 表示OFFならONにする
                if (sprite.gameObject.activeSelf == false)
                {
                    sprite.gameObject.SetActive(true);
                }

                // スプライトの位置を合わせる
                if (fitSpriteSize)
                {
                    // Places each sprite right after the previous one. Without fitSpriteSize,
                    // positions stay as they are and totalNumberWidth stays 0, so alignment has no
                    // effect.
                    int spriteWidth = sprite.width;

                    float deltaWidth = 0;
                    if (resizeSpriteSize)
                    {
                        int newWidth = sprite.GetAtlasSprite().width;
                        if (spriteIndex > 0)
                        {
                            // Offsets by half the width change from the previous digit, so digits
                            // with different atlas widths are spaced by the average of the two
                            // widths.
                            deltaWidth = (newWidth - beforeSpiteWidth) / 2;
                        }
                        sprite.SetDimensions(newWidth, sprite.GetAtlasSprite().height);

                        spriteWidth = newWidth;
                    }

                    Vector3 p = sprite.gameObject.transform.localPosition;
                    p.x = offsetX + deltaWidth;
                    sprite.gameObject.transform.localPosition = p;

                    offsetX = p.x + spriteWidth;

                    // The last digit's width is left out, so the total measures from the first
                    // digit's position to the last one's. For example, three 20-wide digits at 0,
                    // 20 and 40 give 40. Center then moves them to -20, 0 and 20, and Right to
                    // -40, -20 and 0.
                    if (i != 0)
                    {
                        totalNumberWidth += spriteWidth;
                    }

                    beforeSpiteWidth = spriteWidth;
                }

                //求めた桁の分を削る
                localNumber -= num * checkDigit;

                //次の桁
                i--;

                spriteIndex++;
            }

            // スプライトを位置調整する
            if (alingn == Align.Center)
            {
                for (int j = 0; j < digitLen; ++j)
                {
                    Vector3 p = sprites[j].gameObject.transform.localPosition;
                    p.x = p.x - totalNumberWidth / 2;
                    sprites[j].gameObject.transform.localPosition = p;
                }
            }
            else if  (alingn == Align.Right)
            {
                for (int j = 0; j < digitLen; ++j)
                {
                    Vector3 p = sprites[j].gameObject.transform.localPosition;
                    p.x = p.x - totalNumberWidth;
                    sprites[j].gameObject.transform.localPosition = p;
                }
            }

            // 余っているスプライトを非表示にする
            for (int j = digitLen; j < sprites.Length; ++j)
            {
                sprites[j].gameObject.SetActive(false);
            }
        }
        else
        {
            sprites[0].spriteName = spriteBaseName + "0";

            // 表示OFFならONにする
            if (sprites[0].gameObject.activeSelf == false)
            {
                sprites[0].gameObject.SetActive(true);
            }

            Vector3 p = sprites[0].gameObject.transform.localPosition;
            p.x = 0;
            sprites[0].gameObject.transform.localPosition = p;

            // 余っているスプライトを非表示にする
            for (int j = 1; j < sprites.Length; ++j)
            {
                sprites[j].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clamps to [0, 1] and writes the value into every sprite's colour, including hidden ones.
    /// </summary>
    public void SetAlpha(float a)
    {
        if (a > 1)
        {
            a = 1;
        }
        else if(a < 0)
        {
            a = 0;
        }
        alpha = a;
        oldAlpha = a;

        foreach (var sprite in sprites)
        {
            Color c = sprite.color;
            c.a = a;
            sprite.color = c;
        }
    }

    /// <summary>
    /// Left edge of the first sprite: its x minus half its width, halved with integer division.
    /// </summary>
    public float GetNumberLeftX()
    {
        float x = 0;

        if ( ( sprites != null ) && ( sprites[ 0 ] != null ) )
        {
            x = sprites[ 0 ].transform.localPosition.x - sprites[ 0 ].width / 2;
        }

        return x;
    }

    /// <summary>
    /// Right edge of the last digit shown for the current number, found from its digit count. A
    /// value of 0 has one digit and uses sprite 0.
    /// </summary>
    public float GetNumberRightX()
    {
        float x = 0;

        if ( sprites != null )
        {
            int i = 0;
            int len = number.ToString().Length;

            if ( len > 0 )
            {
                i = len - 1;
            }

            x = sprites[ i ].transform.localPosition.x + sprites[ i ].width / 2;
        }

        return x;
    }

    #region CountUp

    /// <summary>
    /// If an earlier count-up still has a positive target, the display jumps straight to that
    /// target. The jump also stops the earlier tween, so its completion callback never runs and is
    /// replaced below. Start and end values are cast to int for iTween.
    /// </summary>
    public void CountUp(long _toNumber, float animation, Action callback = null)
    {
        if (countToNumber > 0)
        {
            SetNumber(countToNumber, true);
        }
        countToNumber = _toNumber;

        // Linear tween whose handlers are called by name on this gameObject: UpdateCountUp with
        // each int value, then EndCountUp at the end.
        iTween.ValueTo(gameObject, iTween.Hash(
            "from", (int)number,
            "to", (int)countToNumber,
            "time", animation,
            "easetype", iTween.EaseType.linear,
            "onupdate", "UpdateCountUp",
            "onupdatetarget", gameObject,
            "oncomplete", "EndCountUp",
            "oncompletetarget", gameObject
            )
        );

        countUpCallback = callback;
        isPlayingCountUp = true;
    }

    public bool IsPlayingCountUp()
    {
        return isPlayingCountUp;
    }

    private void UpdateCountUp(int value)
    {
        // Passing false keeps alive the tween that is driving this call.
        SetNumber(value, false);
    }

    /// <summary>
    /// Resets the target so the next CountUp starts from the shown number, and runs the callback at
    /// most once.
    /// </summary>
    private void EndCountUp()
    {
        countToNumber = -1;
        isPlayingCountUp = false;

        if (countUpCallback != null)
        {
            countUpCallback();
            countUpCallback = null;
        }
    }

    #endregion
}

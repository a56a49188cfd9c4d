/*
 * Redraws the sprite whenever its fillAmount changes, checking each frame against the value saved
 * at Start or at the last change.
 */
using UnityEngine;

public class EaNGUISprite : UISprite
{
    private float customFillAmount = 0;

    void Start()
    {
        base.Start();

        // 初期化
        this.customFillAmount = base.fillAmount;
    }

    void Update()
    {
        base.Update();

        // 値が変わっていたら再描画
        if (this.customFillAmount != this.fillAmount)
        {
            Invalidate(true);
            this.customFillAmount = this.fillAmount;
        }
    }
}

/*
 * Plays the gauge-rise effect by flying one of a pool of PetEffectMotionScript orbs along a random
 * iTween path, and runs a fade sprite that scales out and back in. PlayGiveEffect starts a free
 * orb and sets a five-frame delay. When every orb is busy, it queues one request, which Update
 * replays once the delay has run out and an orb is free. Orbs mark themselves free when iTween's
 * completion message reaches them. The fade state returns to None only through OnEndTweenMotion.
 */
using UnityEngine;
using Torteza;
using Torteza.Scene;

public class PetEffectControlScript : MonoBehaviour, IEaTweenMotion
{
    // 説明：ゲージ上昇エフェクト

    private const int DELAY_FRAME = 5; // ディレイフレーム
    /// <summary>
    /// Caps the queue: once it holds this many requests, further calls made while all orbs are busy
    /// are dropped.
    /// </summary>
    private const int STACK_GIVE_MOTION_COUNT = 1; // スタック数
    private const int GIVE_MOTION_MAX = 4; // エフェクト数

    public PetEffectMotionScript[] giveMotions; // エフェクトのオブジェクト

    /// <summary>
    /// Pending effect requests; it never exceeds STACK_GIVE_MOTION_COUNT.
    /// </summary>
    private int stackGiveMotionCount; // スタック数をもつ変数
    /// <summary>
    /// Frames left before another effect may start. While it is positive, PlayGiveEffect ignores
    /// calls outright instead of queueing them.
    /// </summary>
    private int delayFrame; // ディレイフレームをもつ変数

    public EaNGUIIphone5PositionScript giveIphone5Script; // Givepositionを格納

    public UISprite fadeSprite; // フェードスプライト

    private FadeStaus fadeStatus; // フェードスプライト状態

    private float scaleHeight = 1.0f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // The countdown runs first, so a queued request waits out the full delay. Example: with
        // the queue at 1 and an orb free once delayFrame reaches 0, the next Update starts it,
        // sets delayFrame back to 5 and empties the queue.
        if (delayFrame > 0)
        {
            delayFrame--;
        }
        else if (stackGiveMotionCount > 0)
        {
            int giveMotionIndex = GetEndMotionIndex();

            if (giveMotionIndex != -1)
            {
                PlayGiveEffect();
                stackGiveMotionCount--;
            }
        }
    }

    // Give UI Height
    public void SetScaleHeight(float _scale)
    {
        // scaleHeight is stored first; without an EaTweenPathAutoHeight on this object, nothing
        // else changes.
        scaleHeight = _scale;

        EaTweenPathAutoHeight autoHeightComponents = gameObject.GetComponent<EaTweenPathAutoHeight>();
        GameObject giveParent = transform.parent.gameObject;

        if (autoHeightComponents != null)
        {
            if (giveIphone5Script != null)
            {
                // ゲージの位置がずれるため、適正位置になるよう値を半分にする
                autoHeightComponents.SetBasePositionY(-giveIphone5Script.GetMovePositionY() / 2f);
            }

            autoHeightComponents.SetScaleWithRePosition(scaleHeight);
        }
    }

    /// <summary>
    /// 消える演出
    /// </summary>
    public void PlayFadeOut()
    {
        // The sprite is shown at zero scale and grown to 60 over 0.75 s. Until OnEndTweenMotion
        // handles its completion, IsEndFade reports false.
        fadeSprite.gameObject.SetActive(true);
        fadeSprite.gameObject.transform.localScale = new Vector3(0, 0, 1);

        iTween.ScaleTo(fadeSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", 60f,
            "y", 60f,
            "time", 0.75f,
            "easetype", iTween.EaseType.easeOutQuad,
            "oncomplete", "OnEndMotion"
        ));

        fadeStatus = FadeStaus.FadeOut;
    }

    /// <summary>
    /// 消えた後に出現する演出
    /// </summary>
    public void PlayFadeIn()
    {
        // Shrinks from the sprite's current scale, normally 60 after PlayFadeOut, to zero after a
        // 0.5 s delay; OnEndTweenMotion then hides the sprite.
        iTween.ScaleTo(fadeSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", 0f,
            "y", 0f,
            "delay", 0.5f,
            "time", 0.75f,
            "easetype", iTween.EaseType.easeOutQuad,
            "oncomplete", "OnEndMotion"
        ));

        fadeStatus = FadeStaus.FadeIn;
    }

    /// <summary>
    /// フェードが終わったか
    /// </summary>
    /// <returns></returns>
    public bool IsEndFade()
    {
        // Only None counts as finished, so a fade in either direction reports false until its
        // completion is handled.
        switch (fadeStatus)
        {
            case FadeStaus.None:
                return true;

            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// ゲージ上昇エフェクトを再生する
    /// </summary>
    public void PlayGiveEffect()
    {
        if (delayFrame > 0)
            return;

        int giveMotionIndex = GetEndMotionIndex();
        if (giveMotionIndex == -1)
        {
            // A request is queued only when no orb is free, and only up to the cap.
            if (stackGiveMotionCount < STACK_GIVE_MOTION_COUNT)
            {
                stackGiveMotionCount++;
            }
        }
        else
        {
            PlayMotionByRandom(giveMotionIndex);
            // Spaces consecutive orbs at least five frames apart.
            delayFrame = DELAY_FRAME;
        }
    }

    /// <summary>
    /// 現在の再生可能なエフェクトのIndexを取得
    /// </summary>
    /// <returns></returns>
    private int GetEndMotionIndex()
    {
        // Returns the first free orb in array order, or -1 when all are busy or the array is
        // empty.
        for (int i = 0; i < giveMotions.Length; i++)
        {
            if (giveMotions[i].IsEndMotion())
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// パスをランダムにて、再生する
    /// </summary>
    /// <param name="index"></param>
    private void PlayMotionByRandom(int index)
    {
        const int MIN_PATH_NO = 1;
        // Random.Range with int bounds excludes the maximum, so pathNo runs from 1 to 4 and the
        // path names Move1 to Move4.
        PlayMotion(index, Random.Range(MIN_PATH_NO, GIVE_MOTION_MAX + 1));
    }

    /// <summary>
    /// パスを指定して、エフェクトを再生する
    /// </summary>
    /// <param name="index"></param>
    /// <param name="pathNo"></param>
    public void PlayMotion(int index, int pathNo)
    {
        // 再生
        giveMotions[index].StartMotion();

        // StartMotion marks the orb busy before the tweens begin, and iTween sends OnEndMotion to
        // this same object when the 1.5 s path ends, freeing its PetEffectMotionScript. The scale
        // is reset to 1.5 because the previous run shrank it to zero.
        GameObject giveObject = giveMotions[index].gameObject;
        giveObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.0f);
        iTween.MoveTo(giveObject, iTween.Hash(
            "path", iTweenPath.GetPath("Move" + pathNo),
            "islocal", true,
            "movetopath", false,
            "oncomplete", "OnEndMotion",
            "time", 1.5f
            ));
        iTween.RotateTo(giveObject, iTween.Hash(
            "islocal", true,
            "z", 1440,
            "time", 1.5f
            ));
        iTween.ScaleTo(giveObject, iTween.Hash(
            "islocal", true,
            "x", 0f,
            "y", 0f,
            "time", 1.5f
            ));

        CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.PET_EFFECT, 1.5f);
    }

    /// <summary>
    /// Tween終了時に、呼ばれるメソッド
    /// 
    /// 本オブジェクトに複数のMotionをつけると使用不可
    /// </summary>
    /// <param name="obj"></param>
    public void OnEndTweenMotion(GameObject obj)
    {
        // Tweens on other objects are ignored. A FadeOut completion only clears the status and
        // leaves the sprite shown, while a FadeIn completion also hides it.
        if (obj == this.fadeSprite.gameObject)
        {
            switch (fadeStatus)
            {
                case FadeStaus.None:
                    break;

                case FadeStaus.FadeIn:
                    fadeSprite.gameObject.SetActive(false);
                    fadeStatus = FadeStaus.None;
                    break;

                case FadeStaus.FadeOut:
                    fadeStatus = FadeStaus.None;
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// フェードSpriteの状態
    /// </summary>
    private enum FadeStaus
    {
        None,
        FadeOut,
        FadeIn
    }
}

/*
 * Plays a level-up banner once on Start and again on each PlayMotion call: a base bar opens, text
 * slides in from the right, then slides out to the left and the bar closes. isEndMotion blocks a
 * replay while one runs, and OnEndTweenMotion resets it and hides the object.
 */
using UnityEngine;
using Torteza;
public class PetLevelUpScript : MonoBehaviour, IEaTweenMotion
{
    // 説明　：　レベルアップを表示するスクリプト

    // モーション情報
    private bool isEndMotion = true;

    // 各スプライト
    public UISprite baseSprite; // ベース
    public UISprite charSprite; // 文字

    // Use this for initialization
    void Start()
    {
        PlayMotion();
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// モーションを再生する
    /// </summary>
    public void PlayMotion()
    {
        if (baseSprite == null || charSprite == null)
            return;
        
        // A call during a running motion is ignored rather than restarted.
        if (!isEndMotion)
          return;

        //一度活性化する
        gameObject.SetActive(true);

        // The timeline runs on delays alone: the bar opens at 0–0.3 s, the text enters at 0.3–0.6
        // s and leaves at 1.5–1.8 s, and the bar closes at 1.8–2.1 s with the completion callback.
        isEndMotion = false;

        // 背景　初期状態は少しみえない状態にして、特になし
        baseSprite.gameObject.transform.localScale = new Vector3(1, 0, 1);
        iTween.ScaleTo(baseSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", 1f,
            "y", 0.3f,
            "time", 0.3f,
            "easetype", iTween.EaseType.easeOutQuad 
            ));

        // 文字
        // とまったあと文字を移動
        charSprite.gameObject.transform.localPosition = new Vector3(500, 0, 1);
        iTween.MoveTo(charSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", 0f,
            "y", 0f,
            "time", 0.3f,
            "delay", 0.3f,
            "easetype", iTween.EaseType.easeOutQuad
            ));

        // 初期状態に戻ったら-500移動
        iTween.MoveTo(charSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", -500f,
            "y", 0f,
            "time", 0.3f,
            "delay", 1.5f,
            "easetype", iTween.EaseType.easeOutQuad
            ));

        // 初期状態に戻る
        iTween.ScaleTo(baseSprite.gameObject, iTween.Hash(
            "islocal", true,
            "x", 1f,
            "y", 0.0f,
            "time", 0.3f,
            "delay", 1.8f,
            "easetype", iTween.EaseType.easeOutQuad,
             "oncomplete", "OnEndMotion"
            ));
    }

    /// <summary>
    /// モーションが終了したか か
    /// </summary>
    /// <returns></returns>
    public bool IsEndMotion()
    {
        return isEndMotion;
    }

    /// <summary>
    /// モーションが終了したか
    /// </summary>
    /// <param name="obj"></param>
    public void OnEndTweenMotion(GameObject obj)
    {
        isEndMotion = true;
      // Hiding the object here is why PlayMotion reactivates it first.
      gameObject.SetActive(false);
    }
}

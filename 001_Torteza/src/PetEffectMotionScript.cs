using UnityEngine;
using Torteza;

/// <summary>
/// One orb. It is busy from StartMotion until iTween's "oncomplete" message OnEndMotion reaches
/// this object.
/// </summary>
public class PetEffectMotionScript : MonoBehaviour
{
    // 説明：エフェクト情報（1つの玉isEndMotionを設定）

    // モーション情報
    private bool isEndMotion = true;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// モーションが終了したか
    /// </summary>
    /// <returns></returns>
    public bool IsEndMotion()
    {
        return isEndMotion;
    }

    /// <summary>
    /// モーションを開始する
    /// </summary>
    public void StartMotion()
    {
        isEndMotion = false;
    }

    /// <summary>
    /// モーション終了時に呼ばれるメソッド
    /// </summary>
    private void OnEndMotion()
    {
        isEndMotion = true;
    }
}

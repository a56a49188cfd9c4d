/*
 * Sets attack and dexterity values on two sprite-number displays, writing each value only when its
 * display is assigned, so either display may be left empty.
 */
using UnityEngine;

/// <summary>
/// ガチャ用数字スクリプト
/// </summary>
public class GachaParamNumberScript : MonoBehaviour {
    public EaNGUISpriteNumber atkNumber;             // 攻撃力数字
    public EaNGUISpriteNumber dexNumber;             // 器用さ数字

	void Start () {
    }
	
	void Update () {
	}

    // 数字設定
    public void SetParam(int atk, int dex)
    {
        if (atkNumber != null)
            atkNumber.number = atk;
        if (dexNumber != null)
            dexNumber.number = dex;
    }
}

/*
 * Shows a rarity as a label sprite plus a row of on/off star sprites. Start collects the stars
 * from child objects, and Update reapplies the rarity whenever currentRarity differs from the last
 * value applied. Editing currentRarity at runtime therefore changes the display.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ガチャ用レアリティとスターのスクリプト
/// </summary>
public class GachaRarityStarScript : MonoBehaviour
{
	void Start () {
        // スターのスプライト探索
        int index = 1;
        System.Collections.ArrayList starList = new System.Collections.ArrayList();
        while (true)
        {
            Transform trasform = this.transform.FindChild(starBaseName + index);
            if (trasform == null)
            {
                starSprites = starList.ToArray(typeof(UISprite)) as UISprite[];
                break;
            }
            UISprite sprite = trasform.gameObject.GetComponent<UISprite>();
            starList.Add(sprite);
            index += 1;
        }
    }
	
    private const string LABEL_SPRITE_BASE_NAME = "rarity_";
    private const string STAR_SPRITE_BASE_NAME = "rarity_star_";

	
	void Update () {
        // デバッグのレアリティ表示テスト
        if (oldRarity != currentRarity)
        {
            SetRarity(currentRarity);
        }
	}
    // デバッグのレアリティ表示テスト
    public int currentRarity = 1;
    public string starBaseName = "Sprite";
    public UISprite labelSprite;
    private UISprite[] starSprites;
    private int oldRarity;
    // レアリティ設定
    private void SetRarity(int rarity)
    {
        // A value outside 1 to the star count is rejected, and currentRarity is reset to the last
        // applied value.
        if (rarity < 1 || rarity > starSprites.Length)
        {
            currentRarity = oldRarity;
            return;
        }
        if(labelSprite != null)
        {
            labelSprite.spriteName = LABEL_SPRITE_BASE_NAME + rarity;
            labelSprite.SetDimensions(labelSprite.GetAtlasSprite().width, labelSprite.GetAtlasSprite().height);
        }

        for(int i=0; i<starSprites.Length; i++)
        {
            // With 5 stars and rarity 3, stars 0 to 2 get rarity_star_on and stars 3 to 4 get
            // rarity_star_off.
            if (i < rarity)
            {
                starSprites[i].spriteName = STAR_SPRITE_BASE_NAME + "on";
            }else{
                starSprites[i].spriteName = STAR_SPRITE_BASE_NAME + "off";
            }
        }
        currentRarity = rarity;
        oldRarity = rarity;
    }
}

/*
 * Loading indicator created from a prefab under a parent. Open resizes the background sprite to
 * the requested size and scales the mark to fit the shorter side.
 */
using UnityEngine;

/// <summary>
/// ベースアイコンローディングクラス
/// </summary>
public class EaBaseIconLoading : MonoBehaviour {
	private const string PREFAB_PATH = "common/EaBaseLoading";

	public UISprite bgSprite;

	public UISprite markSprite;

	private const float BASE_WIDTH = 128f;
	private const float BASE_HEIGHT = 128f;

	private float bgWidth = -1f;
	private float bgHeight = -1f;

	public static EaBaseIconLoading Create(Transform tf) {
		GameObject obj = PrefabTools.Instantiate(PREFAB_PATH, tf, true);
		return obj.GetComponent<EaBaseIconLoading>();
	}

	public void Open(int width, int height) {
		if (bgSprite != null) {
			// The first call records the prefab's own sprite size, so later calls still scale
			// against that size and not against an earlier request.
			if (bgWidth < 0f) {
				bgWidth = bgSprite.width;
			}
			if (bgHeight < 0f) {
				bgHeight = bgSprite.height;
			}
			bgSprite.SetDimensions(width, height);
		}
		
		if (markSprite != null) {
			float sclae = 1f;
			
			// Example: with an original size of 128x128, Open(256, 64) takes the height branch and
			// gives a scale of 64/128 = 0.5.
			if (width > height) {
				sclae = (float)height / (float)bgHeight;
			} else {
				sclae = (float)width / (float)bgWidth;
			}
			
			markSprite.transform.localScale = new Vector3(sclae, sclae, sclae);
		}
	}
	
	public void Destroy() {
		GameObject.Destroy(this.gameObject);
	}
}

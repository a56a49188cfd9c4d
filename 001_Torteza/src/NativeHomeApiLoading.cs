/*
 * Loading overlay shown while an API call runs, with a mark and a localized loading label.
 * CloseDelay replaces these with a closing message and starts a countdown that Update uses to hide
 * the object. With isCloseOnStart set, the first Update hides it.
 */
using UnityEngine;

public class NativeHomeApiLoading : MonoBehaviour {

	public bool isCloseOnStart;
	public UISprite markSprite;
	public UILabel label;
	public UILabel closeLabel;

	private bool isFirstUpdate = true;
	private bool isClosing;
	private float closeTime;

	// Use this for initialization
	void Start () {
	
	}

	/// <summary>
	/// Also clears isClosing, so a pending delayed close from an earlier call no longer hides the
	/// overlay.
	/// </summary>
	public void Open ()
	{
		this.gameObject.SetActive (true);
		this.isClosing = false;
		if (markSprite != null) {
			// マーク表示オン
			markSprite.gameObject.SetActive (true);
		}
		if (label != null) {
			// ラベル
			label.text = Torteza.Localize.GetWord("boost_api_loading", null);
		}
		if (closeLabel != null) {
			// クローズラベル
			closeLabel.text = string.Empty;
		}
	}

	public void Close ()
	{
		this.gameObject.SetActive (false);
	}

	public void CloseDelay (float time, string text)
	{
		if (markSprite != null) {
			// マーク表示オフ
			markSprite.gameObject.SetActive (false);
		}
		if (label != null) {
			// ラベル
			label.text = string.Empty;
		}
		if (closeLabel != null) {
			// クローズラベル
			closeLabel.text = text;
		}		
		this.isClosing = true;
		this.closeTime = time;
	}

	// Update is called once per frame
	void Update () {

		// The first frame only applies isCloseOnStart and returns, so any countdown starts on the
		// next frame.
		if (isFirstUpdate) {
			if (isCloseOnStart) {
				this.gameObject.SetActive (false);
			}
			isFirstUpdate = false;
			return;
		}

		if (isClosing) {
			// A countdown from 1.5 at 60 frames per second closes after about 90 frames.
			this.closeTime -= Time.deltaTime;
			if (this.closeTime <= 0f) {
				this.isClosing = false;
				Close ();
			}
		}
	}
}

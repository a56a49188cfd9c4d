/*
 * Singleton loading screen with banners, a random tip message and a progress bar. Open closes any
 * previous window without forcing it, selects the message JSON, instantiates the prefab and opens
 * the indicator. Start picks a message and collapses the bar to zero width. Update waits until
 * every banner reports done, then reveals the banners and message, closes the indicator and plays
 * any progress requested meanwhile. Close fills the bar and destroys the window after a short
 * delay, unless it is asked to close immediately.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Torteza;
using Gui;
using Torteza.Resource;

/// <summary>
/// ネイティブウィンドウのローディング表示を行う.
/// </summary>
public class EaNativeLoadingWindow : MonoBehaviour {
	/// <summary>
	/// The window currently open. The static helpers act on it and do nothing when it is null.
	/// </summary>
	private static EaNativeLoadingWindow instance = null;

	private const string PREFAB_LOADING = "common/EaNativeLoading";
	private const string DEFAULT_MESSAGE_JSON = "json/loadingmessage.json";
	/// <summary>
	/// The parsed messages are cached across windows and dropped only when a different JSON path is
	/// selected.
	/// </summary>
	private static JSONObjectWrapper messageJsonWrap = null;
	private static string messageJsonPath = string.Empty;
	
	public EaBannerView[] bannerViewList;
	public UILabel textLabel;
	public UITexture barTexture;

	/// <summary>
	/// True from Start until all banners have loaded. While it is set, bar requests only record
	/// their target, and Destroy must close the indicator itself.
	/// </summary>
	private bool isLoadingTextBg = false;
	private string messageText = string.Empty;
	/// <summary>
	/// Full bar width, read from barTexture in Start. Percent values map linearly onto it.
	/// </summary>
	private float barMaxWidth = 100.0f;
	private float barPercent = 0;
	private float toPercent = 0;
	private bool isPlayingBar = false;
	
	/// <summary>
    /// ローディングを開始する.
	/// </summary>
	public static void Open(string jsonPath = null){
		// Close(false) lets a previous window play its fill to 100 before it is destroyed, while
		// the new window opens at once.
		Close(false);
		
		SetJsonFilePath(jsonPath);
		
		GameObject obj = PrefabTools.Instantiate(EaNativeLoadingWindow.PREFAB_LOADING, WLNGUITools.GetDefaultAttachTransform(), true);
		instance = obj.GetComponent<EaNativeLoadingWindow>();
		
		//ロード画面覆い隠しておく(本来はGUIが優先されるが、念のため「ガジェットのボタン」だけは隠しておく)
		LayoutManager lm = LayoutManager.GetInstance();
		lm.OpenIndicator();
	}
	
	/// <summary>
    /// ローディングを終了する.
	/// </summary>
	public static void Close(bool immediately = false){
		if(instance != null) {
			instance.Destroy(immediately);
			instance = null;
		}
	}
	
	/// <summary>
	/// パイメータを伸ばす.
    /// </summary>  
	public static void ToBarPercent(float percent){
		if(instance != null) {
			// Example: 130 becomes 100 and -5 becomes 0.
			percent = Mathf.Max(0.0f, percent);
			percent = Mathf.Min(100.0f, percent);

			instance.PlayToBarPercent(percent);
		}
	}
	
	/// <summary>
	/// バーを100%にしてから破棄する.
	/// </summary>
	public void Destroy(bool immediately){
		// The running animation is stopped and the bar jumps to full width. The 0.2 second wait in
		// DestroyDelay keeps the full bar visible before removal.
		if(immediately == false && this.barPercent < 100.0f) {
			//バーが一定の速度で100%になるように演出してから破棄する
			iTween.Stop(this.gameObject);
			SetBarPercent(100);
			StartCoroutine(DestroyDelay());
		}
		else {
			//ローディングを閉じる.
			if(isLoadingTextBg) {
				LayoutManager.GetInstance().CloseIndicator(string.Empty);
			}
			
			iTween.Stop(this.gameObject);
			Destroy(this.gameObject);
		}
	}
	
    public IEnumerator DestroyDelay()
    {
    	yield return new WaitForSeconds(0.2f);
	
		//ローディングを閉じる.
		if(isLoadingTextBg) {
			LayoutManager.GetInstance().CloseIndicator(string.Empty);
		}
		
		iTween.Stop(this.gameObject);
		Destroy(this.gameObject);
	}
	
	void Start() {
		LoadMessageJson();
		textLabel.gameObject.SetActive(false);
		if(barTexture != null) {
			barMaxWidth = barTexture.width;
			barTexture.width = 0;
		}
		
		isLoadingTextBg = true;
	}
	
	void Update() {
		if(isLoadingTextBg) {
			bool allDone = true;
			// With an empty bannerViewList, allDone stays true, so the first Update reveals the
			// message.
			foreach(EaBannerView bannerView in bannerViewList) {
				if(!bannerView.IsDone()) {
					allDone = false;
					break;
				}
			}
			
			if(allDone) {
				foreach(EaBannerView bannerView in bannerViewList) {
					bannerView.SetVisible(true);
				}
				
				textLabel.gameObject.SetActive(true);
				textLabel.text = messageText;
				
				isLoadingTextBg = false; //テキストとバックグラウンドの同時ロードが終わったので取り外す
				LayoutManager.GetInstance().CloseIndicator("[EaNativeLoadingWindow] Load Done");
				
				// Progress requested before the banners finished was only stored. It now plays
				// after a half-second delay.
				if(toPercent > 0) {
					PlayToBarPercent(toPercent, 0.5f);
				}
			}
		}
	}
	
	static void SetJsonFilePath(string jsonPath) {
		if(string.IsNullOrEmpty(jsonPath)) {
			jsonPath = EaNativeLoadingWindow.DEFAULT_MESSAGE_JSON;
		}
		
		// Switching to another file clears the cached parse so that LoadMessageJson reads the new
		// file.
		if(string.IsNullOrEmpty(EaNativeLoadingWindow.messageJsonPath) 
		|| jsonPath.CompareTo(EaNativeLoadingWindow.messageJsonPath) != 0) { //ファイルが違ったらデータを消して再セットさせる
			EaNativeLoadingWindow.messageJsonWrap = null;
			EaNativeLoadingWindow.messageJsonPath = jsonPath;
		}
	}
	
	void LoadMessageJson() {
		if (messageJsonWrap == null) {
			if (string.IsNullOrEmpty(EaNativeLoadingWindow.messageJsonPath)) {
				EaNativeLoadingWindow.messageJsonPath = EaNativeLoadingWindow.DEFAULT_MESSAGE_JSON;
			}
			
			// The file is read only from ResourceManager's cache. When it is not cached, no
			// message is chosen and messageText stays empty.
			if (ResourceManager.ExitsCache(EaNativeLoadingWindow.messageJsonPath)) {
				byte[] bytes = ResourceManager.LoadCache(EaNativeLoadingWindow.messageJsonPath);
				string text = Encoding.UTF8.GetString(bytes);

				JSONObject json = new JSONObject(text);

				EaNativeLoadingWindow.messageJsonWrap = new JSONObjectWrapper( json );
			}
		}
		
		var keys = messageJsonWrap != null ? messageJsonWrap.GetKeys() : null;

		if (EaNativeLoadingWindow.messageJsonWrap != null && keys != null) {
			IList messageList = EaNativeLoadingWindow.messageJsonWrap.GetArray("messageList");
			
			if(messageList != null) {
				// With int bounds Random.Range excludes the upper value, so it picks an index from
				// 0 to Count-1.
				int messageIndex = Random.Range(0, messageList.Count);

				JSONObject messageObj = messageList[messageIndex] as JSONObject;

				JSONObjectWrapper messageObjectWrapper = new JSONObjectWrapper( messageObj );

				this.messageText = messageObjectWrapper.GetUrlEncodeString("message", string.Empty);
			}
		}
	}
	
	void PlayToBarPercent(float percent, float delay = 0.0f) {
		if(isLoadingTextBg) { this.toPercent = percent; return; } //まだ全部読めていなければ目標値だけ保持する
		
		// A running animation is cut short by snapping to its target, so the next tween starts
		// where the previous one would have ended.
		if(this.isPlayingBar) {
			iTween.Stop(this.gameObject);
			SetBarPercent(this.toPercent);
			this.barPercent = this.toPercent;
			this.isPlayingBar = false;
		}
		
		this.toPercent = percent;
		// A full sweep from 0 to 100 takes 1.5 seconds, scaled by distance. Example: from 40 to
		// 100 takes 0.9 seconds.
		float time = (this.toPercent - this.barPercent) / 100.0f * 1.5f;
		
		iTween.ValueTo(this.gameObject, iTween.Hash(
			"from", this.barPercent, "to", this.toPercent, 
			"time", time, "delay", delay, "easetype", iTween.EaseType.linear, 
			"onupdate", "OnUpdateBarPercent", "onupdatetarget", this.gameObject, "oncomplete", "OnEndBarPercent", "oncompletetarget", this.gameObject
			)
		);
		this.isPlayingBar = true;
	}
	
	void SetBarPercent(float percent) {
		if(barTexture != null) {
			if(percent >= 100.0f) {
				barTexture.SetDimensions((int)barMaxWidth, (int)barTexture.height);
			}
			else if(percent <= 0) {
				barTexture.SetDimensions(0, (int)barTexture.height);
			}
			else {
				// Example: with barMaxWidth 300, 25 percent gives a width of 75.
				float width = (barMaxWidth / 100.0f) * percent;
				barTexture.SetDimensions((int)width, (int)barTexture.height);
			}
		}
	}
	
	void OnUpdateBarPercent(float val) {
		SetBarPercent(val);
	}
	
	/// <summary>
	/// iTween calls this by name when the tween finishes. It commits the target as the starting
	/// point for the next animation.
	/// </summary>
	void OnEndBarPercent() {
		this.barPercent = this.toPercent;
		SetBarPercent(this.barPercent);
		this.isPlayingBar = false;
	}
}

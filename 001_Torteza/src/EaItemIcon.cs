/*
 * Item icon with an optional count label. Load releases any previous loader, requests the new
 * image from EaItemIconManager and stores the count. Update applies the texture once the loader is
 * done. It then shows the label as x<count>, or as the bare number when isUsedCrossMark is false,
 * and hides it for negative counts. SetVisible hides the icon through alpha only, and OnDestroy
 * returns the loader to the manager.
 */
using UnityEngine;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaItemIcon : MonoBehaviour {
	public UITexture iconTex;
	public UILabel countLabel;
	
	EaNativeIconLoader loader;
	int count;
	bool isLoading;
	
	//通常は×をつける。()
	public bool isUsedCrossMark = true;
	
	void Start(){
		if(iconTex == null) {
			iconTex = gameObject.GetComponentInChildren<UITexture>();
		}
		// The label stays hidden until a load completes.
		if(countLabel != null) {
			countLabel.gameObject.SetActive(false);
		}
	}
	
	void OnDestroy(){
		Destroy();
	}
	
	public void Destroy(){
		//古い画像を削除する
		if(loader != null){
			EaItemIconManager.GetInstance().ReleaseTexture(loader);
			loader = null;
		}
	}
	
	public void Load(int pattern, string fileName, int _count, bool isStorageSave = true){
		// An empty file name returns early, leaving the current icon and loader untouched.
		if(string.IsNullOrEmpty(fileName)) {
			return;
		}
		
		//画像パスの取得クラスを取得
		ImageIconPathTable path = ImageIconPathTable.GetInstance();

		//古い画像を削除する
		if(loader != null){
			EaItemIconManager.GetInstance().ReleaseTexture(loader);
			loader = null;
		}

		//新しい画像をロードする
		string fullPath = path.GetIconFullPath(pattern, fileName);
		loader = EaItemIconManager.GetInstance().LoadTexture(fullPath, true/*モデレーションフラグ*/);
		count = _count;
		
		
		isLoading = true;//ロード開始
	}
	
	/// <summary>
	/// 指定表示.
	/// 「行って！クエスト」バナー内で利用したので、疑似的に景品が見えないようにする。見たくないケースも出てきそうだが、それはその時考える。
	/// </summary>
	public void SetVisible(bool _visible){
		if(iconTex != null){
			if(_visible == true) {
				iconTex.alpha = 1.0f;
			}
			else{
				iconTex.alpha = 0.0f;
			}
		}
	}
	
	public bool IsDone(){
		return !isLoading;
	}
	
	void Update(){
		if(loader != null){
			if(isLoading == true) {
				if(loader.IsDone()){
					//取得したものをセットする
					iconTex.material = loader.GetMaterial();
					iconTex.mainTexture = loader.GetTexture();
						
						if(countLabel != null) {
							// Example: a count of 0 shows x0, while -1 hides the label.
							if(count >= 0) {
								countLabel.gameObject.SetActive(true);
								SetCount(count);
							}
							else {
								countLabel.gameObject.SetActive(false);
							}
						}
						
					isLoading = false;
				}
			}
		}
	}
	
	/// <summary>
	/// ロード完了後に残りの個数を直接変えられるようにする
	/// </summary>
	/// <param name="_count"></param>
	public void SetCount (int _count) {
		if(countLabel != null) {
			if(isUsedCrossMark){
				countLabel.text = "x" + _count.ToString();
			}
			else{
				countLabel.text = _count.ToString();
			}
		}
	}
}

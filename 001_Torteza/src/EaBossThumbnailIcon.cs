/*
 * Shows a boss thumbnail on bossTex. Load resolves the path through ImageIconPathTable, asks
 * EaBossThumbnailIconManager for a loader with the moderation check on, and opens a loading view
 * sized to the texture. Update polls the loader every frame. When it is done, Update applies its
 * material and texture at the stored depth and removes the loading view. Destroy hands the loader
 * back to the manager and tears down the loading view.
 */
using UnityEngine;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaBossThumbnailIcon : EaBaseIcon {
	public UITexture bossTex;
	int baseDepth;
	EaNativeIconLoader bossLoader;
	EaBaseIconLoading loadingView;
	bool isLoading;
	
	/// <summary>
	/// bonusName is not read here. A negative depth keeps bossTex's current depth as the depth
	/// applied when the image arrives.
	/// </summary>
	public void Load(int pattern, string fileName, string bonusName = null, int depth = -1){
		if(depth >= 0) { baseDepth = depth; }	
		else		 { baseDepth = bossTex.depth; }

		ImageIconPathTable path = ImageIconPathTable.GetInstance();
		string fullPath = path.GetIconFullPath(pattern, fileName);

		//モデーションチェックをONにする
		bossLoader = EaBossThumbnailIconManager.GetInstance().LoadTexture(fullPath, true);
		loadingView = EaBaseIconLoading.Create(transform);
		loadingView.Open((int)bossTex.width, (int)bossTex.height);
		isLoading = true;//ロード開始
	}
	
	public void Destroy(){
		if(bossLoader != null) {
			EaBossThumbnailIconManager.GetInstance().ReleaseTexture(bossLoader);
			bossLoader = null;
		}

		if(loadingView != null) {
			loadingView.Destroy();
			loadingView = null;
		}
		isLoading = false;
	}		
	
	void Update(){
		UpdateLoading();
	}
	
	void UpdateLoading(){
		// isLoading gates the poll, so bossLoader is only read between Load and either completion
		// or Destroy.
		if(isLoading){
			bool isFinish = false;
				
			//タイムアウト / 正常受信何れかの場合は、イメージが川に表示される(モデレーションチェック中以外)
			if(bossLoader.IsDone()) {
				isFinish = true;
			}
						
			//ロード完了した
			if(isFinish){
				//アイコンをONにする
				bossTex.material = bossLoader.GetMaterial();
				bossTex.mainTexture = bossLoader.GetTexture();
				bossTex.depth = baseDepth;
				
				//ロード画像破棄
				if(loadingView != null) {
					loadingView.Destroy();
					loadingView = null;
				}
				//ビジブルを回復して処理は終了
				isLoading = false;
			}
		}
	}
}

/*
 * Shows a user's avatar on userTex. Load builds the path avatar/user/<userId>_s.jpg and requests
 * it from EaUserIconManager with moderation off. It also shows a loading view sized to the
 * texture, unless isUsedLoading is false. Update applies the texture at the stored depth once the
 * loader is done and removes the view. Destroy returns the loader and removes any loading view.
 */
using UnityEngine;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaUserIcon : EaBaseIcon {
	public UITexture userTex;
	int baseDepth;
	EaNativeIconLoader userLoader;
	EaBaseIconLoading loadingView;
	bool isLoading;
	
	/// <summary>
	/// ローディング表示を行うかどうか.
	/// </summary>
	public bool isUsedLoading = true;
	
	public void Load(string userId, int depth = -1) {
		// A negative depth keeps userTex's current depth for when the image is applied.
		if(depth >= 0) { baseDepth = depth; }	
		else		 { baseDepth = userTex.depth; }
		
		string url = "avatar/user/" + userId + "_s.jpg";
		
		//モデーションチェックはOFFにする.
		userLoader = EaUserIconManager.GetInstance().LoadTexture(url, false);
		
		if(isUsedLoading) {
			loadingView = EaBaseIconLoading.Create(transform);
			loadingView.Open((int)userTex.width, (int)userTex.height);
		}
		
		isLoading = true;//ロード開始
	}
	
	public void Destroy() {
		if(userLoader != null) { 
			EaUserIconManager.GetInstance().ReleaseTexture(userLoader);
			userLoader.PrintCount();
			userLoader = null;
		}
		// Cleared so that Update stops polling the released loader.
		isLoading = false;
		
		if(loadingView != null) {
			loadingView.Destroy();
			loadingView = null;
		}
	}

	void Update() {
		UpdateLoading();
	}
	
	void UpdateLoading() {
		if(isLoading) {
			bool isFinish = false;
				
			//タイムアウト / 正常受信何れかの場合は、イメージが川に表示される(モデレーションチェック中以外)
			if(userLoader.IsDone()) {
				isFinish = true;
			}
						
			//ロード完了した
			if(isFinish){
				//アイコンをONにする
				userTex.material = userLoader.GetMaterial();
				userTex.mainTexture = userLoader.GetTexture();
				userTex.depth = baseDepth;
				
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

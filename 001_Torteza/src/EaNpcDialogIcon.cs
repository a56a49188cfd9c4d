/*
 * Shows an NPC dialog icon on userTex. Load releases any loader it already holds, requests a new
 * one from EaNpcDialogIconManager for the given info, and marks the icon as loading. Update polls
 * the loader each frame and, once it is done, applies its material and texture at the stored
 * depth. Destroy returns the loader to the manager.
 */
using UnityEngine;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaNpcDialogIcon : EaBaseIcon {
	public UITexture userTex;
	int baseDepth;
	EaNativeIconLoader userLoader;
	bool isLoading;
	
	public void Load(EaNpcDialogIconInfo info, int depth = -1){
		// A negative depth keeps userTex's current depth for when the image is applied.
		if(depth >= 0) { baseDepth = depth; }	
		else		 { baseDepth = userTex.depth; }
		
		if (userLoader != null) {
			EaNpcDialogIconManager.GetInstance().ReleaseTexture(userLoader);
			userLoader = null;
		}
		
		userLoader = EaNpcDialogIconManager.GetInstance().LoadTextureOne( info );
		
		isLoading = true;//ロード開始
	}
	
	public void Destroy(){
		if(userLoader != null) {
			EaNpcDialogIconManager.GetInstance().ReleaseTexture(userLoader);
			userLoader.PrintCount();
			userLoader = null;
		}
	}

	
	void Update(){
		UpdateLoading();
	}
	
	void UpdateLoading() {
		// No loading placeholder is used here; the texture simply appears when ready.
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

				//ビジブルを回復して処理は終了
				isLoading = false;
			}
		}
	}
}

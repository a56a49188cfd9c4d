/*
 * Displays a card image with an optional bonus overlay, both fetched through EaCardIconManager
 * loaders. Load first cancels any load still in flight. It keeps a loader whose path matches the
 * last request and otherwise releases it and requests a new one. Only when a fresh request was
 * made does it spawn a loading prefab and set isLoading. Update waits for the card loader, and the
 * bonus loader if present, then applies both textures with the bonus one depth above, and destroys
 * the prefab. IsDone reports that no load is pending, and Destroy returns the loaders to the
 * manager.
 */
using UnityEngine;

/// <summary>
/// 画像アイコンを表示させる制御クラス.<br />
/// 各サイズのウインドウに、このアイコン部品を配置して利用する.
/// </summary>
public class EaCardIcon : EaBaseIcon {
	/// <summary>
	/// Path table pattern for bonus overlay files, which are named bonus_s_&lt;bonusName&gt;.png.
	/// </summary>
	private const int PATTERN_BONUS = 103;
	private const string LOADING_PREFAB_PATH = "common/EaCardLoading";

	public UITexture cardTex;
	public UITexture bonusTex;
	/// <summary>
	/// An empty value falls back to LOADING_PREFAB_PATH on the first load that needs a prefab, and
	/// the field keeps that value afterwards.
	/// </summary>
	public string loadingPrefabPath = string.Empty;
	
	int baseDepth;
	EaNativeIconLoader cardLoader;
	EaNativeIconLoader bonusLoader;
	GameObject loadingObj;
	bool isLoading;
	
	/// <summary>
	/// Paths of the last requested images, compared on the next Load so an unchanged image is not
	/// fetched again.
	/// </summary>
	string currentCardFilePath = string.Empty;
	string currentBonusFilePath = string.Empty;

	public void Load(int pattern, string fileName, string bonusName = null, int depth = -1){
		// After an interrupted load both loaders are null, so the card path below is always
		// requested anew in that case.
		CancelLoading();
		
		bool isStartLoad = false;
		if(depth >= 0) { baseDepth = depth; }	
		else		 			{ baseDepth = cardTex.depth; }
		ImageIconPathTable path = ImageIconPathTable.GetInstance();
		string cardPath = path.GetIconFullPath(pattern, fileName);
		
		//カードをロードする
		if(cardLoader != null){
			// Example: two Load calls with the same pattern and file leave the card loader alone.
			// If the bonus is also unchanged, isStartLoad stays false and no loading prefab
			// appears.
			if(cardPath.Equals(currentCardFilePath) == false) {
				EaCardIconManager.GetInstance().ReleaseTexture(cardLoader);
				cardLoader = EaCardIconManager.GetInstance().LoadTexture(cardPath, true/*モデーションフラグ*/);
				isStartLoad = true;
			}
		}
		else{
			cardLoader = EaCardIconManager.GetInstance().LoadTexture(cardPath, true/*モデーションフラグ*/);
			isStartLoad = true;
		}
		
		string bonusPath = string.Empty;
		//ボーナスをロードする
		if(bonusLoader != null){
			// An empty bonusName removes the current overlay at once without starting any load.
			if(string.IsNullOrEmpty(bonusName)) {
				//ボーナス消去
				EaCardIconManager.GetInstance().ReleaseTexture(bonusLoader);
				bonusLoader = null;
				bonusTex.material = null;
				bonusTex.mainTexture = null;
			}
			else{
				string bonusFileName = "bonus_s_" + bonusName + ".png";
				bonusPath = path.GetIconFullPath(PATTERN_BONUS, bonusFileName);		
				
				if(currentBonusFilePath.Equals(bonusPath) == false) {
					EaCardIconManager.GetInstance().ReleaseTexture(bonusLoader);
					bonusLoader = EaCardIconManager.GetInstance().LoadTexture(bonusPath, true/*モデーションフラグ*/);
					isStartLoad = true;
				}
			}
		}
		else if(!string.IsNullOrEmpty(bonusName)) {
			string bonusFileName = "bonus_s_" + bonusName + ".png";
			bonusPath = path.GetIconFullPath(PATTERN_BONUS, bonusFileName);		
			bonusLoader = EaCardIconManager.GetInstance().LoadTexture(bonusPath, true/*モデーションフラグ*/);
			isStartLoad = true;
		}
		
		// Recorded even when nothing was reloaded. bonusPath stays empty when there is no bonus,
		// so a later bonus path always differs from it.
		currentCardFilePath = cardPath;
		currentBonusFilePath = bonusPath;
		
		// When nothing new was requested, the textures already on the widgets stay, and IsDone
		// returns true at once.
		if(isStartLoad){
			if(string.IsNullOrEmpty(loadingPrefabPath)){
				loadingPrefabPath = LOADING_PREFAB_PATH;
			}
			loadingObj = PrefabTools.Instantiate(loadingPrefabPath, transform, true);
			isLoading = true;//ロード開始
		}
		else {
			//ロード処理自体を行わない
			isLoading = false;
		}
	}

	/// <summary>
	/// ロード中のアイコン画像を破棄する.
	/// 既存ロードアイコンをキャンセルし、新規に設定アイコンを表示する場合があるので、キャンセル処理として利用する。
	/// </summary>
	bool CancelLoading(){
		// Returns true only when a load was pending. It then blanks both widgets so no stale image
		// shows while the new request runs.
		if(isLoading){
			if(cardLoader != null){
				EaCardIconManager.GetInstance().ReleaseTexture(cardLoader);
				cardLoader = null;
				cardTex.material = null;
				cardTex.mainTexture = null;
			}
			if(bonusLoader != null){
				EaCardIconManager.GetInstance().ReleaseTexture(bonusLoader);
				bonusLoader = null;
				bonusTex.material = null;
				bonusTex.mainTexture = null;
			}
			if(loadingObj != null){
				GameObject.Destroy(loadingObj);
				loadingObj = null;
			}

			isLoading = false;
			return true;
		}
		return false;
	}
	
	public bool IsDone(){
		return !isLoading;
	}
	
	public void Destroy(){
		// The widget textures are left in place; only the loaders and the loading prefab are
		// released.
		isLoading = false;
		if(cardLoader != null){
			EaCardIconManager.GetInstance().ReleaseTexture(cardLoader);
			cardLoader.PrintCount();
			cardLoader = null;
		}
		if(bonusLoader != null){
			EaCardIconManager.GetInstance().ReleaseTexture(bonusLoader);
			bonusLoader = null;
		}


		if(loadingObj != null){
			GameObject.Destroy(loadingObj);
			loadingObj = null;
		}

	}
	
	void Update(){
		UpdateLoading();
	}
	
	void UpdateLoading(){
		// Completion waits for the card, and also for the bonus when one was requested, so both
		// appear in the same frame.
		if(isLoading){
			bool isFinish = false;
				
			//カード自体のロード
			//タイムアウト / 正常受信何れかの場合は、イメージが川に表示される(モデレーションチェック中以外)
			if(cardLoader.IsDone()){
				//ボーナスなしの場合はナシにする。
				if(bonusLoader == null){
					isFinish = true;
				}
				//ボーナスはタイムアウト / 正常受信何れかの場合は、イメージが川に表示される
				else if(bonusLoader.IsDone()) {
					isFinish = true;
				}
			}
						
			//ロード完了した
			if(isFinish){
				//カードをONにする
				cardTex.material = cardLoader.GetMaterial();
				cardTex.mainTexture = cardLoader.GetTexture();
				cardTex.depth = baseDepth;
				
				//ボーナスがあればONにする
				if(bonusLoader != null){
					bonusTex.material = bonusLoader.GetMaterial();
					bonusTex.mainTexture = bonusLoader.GetTexture();
					// One above the card so the overlay draws on top of it.
					bonusTex.depth = baseDepth + 1;
				}
				else{
					bonusTex.material = null;
					bonusTex.mainTexture = null;
				}
				
				//ロード画像破棄
				if(loadingObj != null){
					GameObject.Destroy(loadingObj);
					loadingObj = null;
				}
				//ビジブルを回復して処理は終了

				isLoading = false;
			}
		}
	}
}

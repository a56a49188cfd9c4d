/*
 * Manages one event pet in steps. The constructor stores the data, and LoadASync starts loading a
 * MonsterObject with a scale derived from the level. IsLoadDone is polled until the model is
 * ready. Create then builds a parent GameObject on the ortho 3D layer holding the monster, an
 * optional background prefab and a box collider. SetScaleByLevel rescales the pet after creation.
 * Destroy clears the monster, background and parent and drops the data, so LoadASync does nothing
 * afterwards.
 */
using UnityEngine;

using Torteza;
using Torteza.ea;
using Torteza.Scene;

/// <summary>
/// モンスターのデータとオブジェクトのセット<br />
/// データは予め読み込みを行見、読み込みの完了を待って表示処理を行う。<br />
/// </summary>
public class EventPetObject {
	string name = string.Empty;
	EventPetInfo info;
	GameObject gameObj;
	GameObject bgObj;
	MonsterObject monsterObj;
	bool isCreateDone = false;
	int currentLevel = -1;//現在のレベル値を取得する(BG:-1)

	//入力されたデータにより、Petオブジェクトを作成する。
	public EventPetObject(EventPetInfo _info, int _currentLevel = -1, string _name = "pet"){
		info = _info;
		currentLevel = _currentLevel;
		name = _name;
	}

	public void Destroy(){
		if(monsterObj != null){
			ModelObject.safeClear<MonsterObject>(ref monsterObj);
		}
		if(bgObj != null){
			GameObject.Destroy(bgObj);
			bgObj = null;
		}
		if(gameObj != null){
			GameObject.Destroy(gameObj);
			gameObj = null;
		}
		
		info = null;
		isCreateDone = false;
	}	
	
	/// <summary>
	/// 読み込みの始めに実行する。ペットなら必ず実行すること。
	/// </summary>
	public void LoadASync(){
		if(info == null){ return; }
		float scale = info.Scale;
		// A level of zero or less, including the default -1, uses the base Scale.
		if(currentLevel > 0) {
			scale = info.GetScaleByLevel(currentLevel);
		}
		MonsterInfo monsterInfo = new MonsterInfo {
			monsterModelId = info.ModelId,
			colorId = info.Color,
			scale = scale
		};
		monsterObj = monsterInfo.Load();
	}
	
	/// <summary>
	/// モンスターが作成可能かどうか.
	/// </summary>
	public bool IsLoadDone(){
		//モンスター自体はロードできているか
		if(monsterObj != null && monsterObj.IsLoadDone){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// シーンで呼び出す初期化&exit完了待ちフェーズ.<br />
	/// 完了したか
	/// </summary>
	public bool IsCreateDone(){
		return isCreateDone;
	}
	
	/// <summary>
	/// Petオブジェクトを作成する。
	/// </summary>
	public MonsterObject Create (string bgPrefabName = null, Camera bgCamera = null) {
		// Returns null until LoadASync has been called and the model reports loaded, so callers
		// poll IsLoadDone first.
		if(IsLoadDone() == false) {
			return null;
		}
		
		//アニメーション等も含めて制御が影響を受けないように、初動のアニメーションだけ設定画面でセットしていく
		monsterObj.Create();
		
		//親オブジェクト
		gameObj = new GameObject();
		gameObj.name = name;
		gameObj.transform.localPosition = Vector3.zero;
		gameObj.layer = LayerMask.NameToLayer(SceneBase.LAYER_ORTHO_3D);
		monsterObj.transform.parent = gameObj.transform;
		
		//バックグラウンド読み込み
		if(string.IsNullOrEmpty(bgPrefabName) == false) {
			// Loaded through Resources, so the name is a path under a Resources folder.
			bgObj = UnityEngine.Object.Instantiate(Resources.Load(bgPrefabName)) as GameObject;
			
			//カメラを指定して、同期処理を行っている部分を乗っ取る
			Base2DViewBehaviour viewBehaviour = bgObj.GetComponent<Base2DViewBehaviour>();
			// The background's view is pointed at the given camera only when both exist.
			if(viewBehaviour != null && bgCamera != null) {
				viewBehaviour.targetCamera = bgCamera;
			}
			bgObj.transform.parent = gameObj.transform;
		}
		
		//当たり判定より生成
		BoxCollider bCollider = monsterObj.obj.AddComponent<BoxCollider>();
		// Divided by the x scale of the monster transform, which treats the scale as uniform.
		// Example: a model 6 tall at scale 3 gives a collider 2 tall, centred at half height so
		// its bottom sits at the local origin.
		bCollider.size = monsterObj.GetModelSize() / monsterObj.transform.localScale.x;
		bCollider.center = new Vector3(0, bCollider.size.y / 2, 0);
		
		isCreateDone = true;
		PrintCameraInfo();
		return monsterObj;
	}

	//現在のスケール値をセットする
	public void SetScaleByLevel(int level) {
		this.currentLevel = level;
		if(this.monsterObj != null && this.info != null) {
			float scale = info.GetScaleByLevel(this.currentLevel);
			// Applies the same scale on all three axes.
			monsterObj.transform.localScale = new Vector3(scale, scale, scale);
		}
	}

	public GameObject GetGameObject() {
		return gameObj;
	}
	
	public MonsterObject GetMonsterObject() {
		// Null until Create has finished.
		return isCreateDone ? monsterObj : null;
	}
	
	public void PrintCameraInfo () {
		Camera cam = SceneBase.GetOrthoCamera();
	}
}

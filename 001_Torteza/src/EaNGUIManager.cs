/*
 * Wraps WLNGUITools prefab creation and adds two polled loaders. TextureLoader fetches a texture
 * either from local Resources beside the prefab or through ResourceManager's cache-or-download.
 * CreateFromLoader then applies that texture to every UISprite of a newly created prefab.
 * AtlasLoader loads a UIAtlas prefab and fills its sprite data and texture from a texture pack.
 * Both loaders start work in their constructors and must be polled with IsDone until it returns
 * true before their results are used.
 */
using UnityEngine;


public class EaNGUIManager {
	// 簡易的にWLNGUITools.Createをそのまま利用して実行する
	public static GameObject Create(string prefabPath, Transform attachTransform = null) {
		GameObject go = WLNGUITools.Create(prefabPath, attachTransform);
		return go;
	} 

	// テクスチャを差し替えるタイプのNGUIとする。
	// テクスチャを差し替えるNGUI生成手順
	// 1. とにかくテクスチャのダウンロード
	// 2. Loader
	public class TextureLoader {
		public string PrefabPath { get; private set;}
		public string TexturePath { get; private set;}
		public Texture NguiTexture { get; private set;}
		
		public TextureLoader(string _prefabPath, string _texturePath, bool _isLocal) {
			this.PrefabPath = _prefabPath;
			if (_isLocal) {
				// ローカルリソースから読む
				int lastIndex = this.PrefabPath.LastIndexOf("/");
				string replacePath = _texturePath;
				if (lastIndex != -1) {
					replacePath = this.PrefabPath.Substring(0, lastIndex+1);
					replacePath += _texturePath;
				}
				string resourcePath = WLNGUITools.GetFromResourcePath(replacePath);
				
				// A local texture is loaded synchronously here, and isDone keeps its initial true,
				// so IsDone returns true at once.
				this.NguiTexture = Resources.Load(resourcePath, typeof(Texture)) as Texture;
			}
			else {
				// テクスチャパス変更
				this.TexturePath = "textures/ngui/" + _texturePath;
				this.NguiTexture = null;
				
				// ローダー生成
				this.loader = Torteza.Resource.ResourceManager.LoadAssetCacheOrDownload(this.TexturePath);
				this.isDone = false;
			}
		}
		
		private Torteza.Resource.AssetLoader.IAssetLoader loader = null;
		/// <summary>
		/// Starts true so the local path needs no polling; only the download path sets it to false.
		/// </summary>
		private bool isDone = true;
		public bool IsDone()
		{
			if (this.isDone == false) {
				if (this.loader.IsDone) {
					//------------------
					// textureを取得
					Object obj = this.loader.GetAsset as Object;
					// NguiTexture is set only when the asset is an AssetBundle, from its
					// mainAsset; any other asset type leaves it null.
					if (obj is AssetBundle) {
						AssetBundle assetBundle = this.loader.GetAsset as AssetBundle;
						this.NguiTexture = assetBundle.mainAsset as Texture;					
					}
					
					// The loader is handed back to ResourceManager once; after that, this object
					// only reports its own isDone.
					Torteza.Resource.ResourceManager.RemoveActiveAssetLoader(loader, false);
					this.isDone = true;
				}
				else {
					return false;
				}
			}
			return this.isDone;			
		}
	}
	
	// プレハブ化したアトラスをロードする
	public class AtlasInfo {
		public string PrefabPath;
		public string PackFilePath;
		public AtlasInfo(string prefab, string packFile) {
			this.PrefabPath = prefab;
			this.PackFilePath = packFile;
		}
	}
	
	public class AtlasLoader {
		private UIAtlas atlas = null;
		
		public AtlasLoader(string _atlasPrefabPath, string _packPath) {
			this.AtlasPrefabPath = _atlasPrefabPath;
			this.PackPath = _packPath;
			
			//------------------
			// アトラスをリソースから
			string resourcePath = WLNGUITools.GetFromResourcePath(this.AtlasPrefabPath);
			GameObject atlasGo = Resources.Load(resourcePath, typeof(GameObject)) as GameObject;
			// The atlas prefab loads synchronously, while the pack loader supplies the texture and
			// sprite data asynchronously.
			this.atlas = atlasGo.GetComponent<UIAtlas>();
			
			//------------------
			// ローダー生成
			this.textuerPackLoader = Torteza.Resource.TexturePackManager.Load(this.PackPath);
			this.isDone = false;
			this.isError = false;
		}
		
		public void Release() 
		{
			if (this.atlas != null) {
				// Clears the texture on the atlas material before dropping the reference; after
				// Release, IsDone reports true and IsError false.
				this.atlas.spriteMaterial.mainTexture = null;
				this.atlas = null;
			}

			// 開放のみ
			if (this.textuerPackLoader != null) {
				Torteza.Resource.TexturePackManager.Release(this.textuerPackLoader);
				this.textuerPackLoader = null;
			}
			this.isDone = true;
			this.isError = false;
		}

		public string AtlasPrefabPath { get; private set;}
		public string PackPath { get; private set;}
		
		private Torteza.Resource.TexturePackLoader textuerPackLoader = null;
		private bool isError = false;
		private bool isDone = true;
		public bool IsDone()
		{
			if (this.isDone == false) {
				if (this.textuerPackLoader.IsDone()) {
					// On error the atlas is left untouched but isDone still becomes true, so
					// callers must check IsError after IsDone.
					if (this.textuerPackLoader.IsError()) {
						this.isError = true;
					} else {
						//------------------
						// textureを取得
						Texture nguiTexture = null;
						TextAsset nguiData = null;
						this.textuerPackLoader.GetData(ref nguiTexture, ref nguiData);
						
						// Sprite data is applied only when present, but the texture is assigned
						// even when it is null.
						if (nguiData != null) {
							EaNGUIJson.LoadSpriteData( this.atlas, nguiData );
							this.atlas.MarkAsChanged();
							this.atlas.pixelSize = 1.0f;
						}
						
						this.atlas.spriteMaterial.mainTexture = nguiTexture;
					}
					
					this.isDone = true;
				}
				else {
					return false;
				}
			}
			return this.isDone;
		}	
		public bool IsError()
		{
			return this.isError;
		}
	}
		
	
	
	public static AtlasLoader LoadAtlas(string prefabPath, string packFilePath)
	{
		AtlasLoader ret = new AtlasLoader(prefabPath, packFilePath);
		return ret;
	}
	public static AtlasLoader LoadAtlas(AtlasInfo info)
	{
		AtlasLoader ret = new AtlasLoader(info.PrefabPath, info.PackFilePath);
		return ret;
	}
	public static GameObject CreateFromLoader(TextureLoader loader)
	{
		GameObject go = WLNGUITools.Create(loader.PrefabPath, null);
		
		//--- テクスチャ差し替え
		UISprite[] sprite = go.GetComponentsInChildren<UISprite>();
		foreach (UISprite s in sprite) {
			s.material.mainTexture = loader.NguiTexture; // ちなみにデフォルトプレハブないのテクスチャは使われません！
		}
		return go;
	}


	public static TextureLoader LoadWithDownloadTexture(string prefabPath, string textureName, bool isLocal = false)
	{
		TextureLoader ret = new TextureLoader(prefabPath, textureName, isLocal);
		return ret;
	}
	
	
	public const int BASE_WIDTH = 640;
	public const int BASE_HEIGHT = 960;
	
	void Start ()
	{
		
	}
	
	void Update ()
	{
	}
}

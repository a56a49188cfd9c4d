/*
 * Loads one icon image into a texture and into a material using the "Unlit/Transparent Colored"
 * shader. It reads a cached copy or downloads the image, choosing between server and app sources.
 * The constructor registers Update with Main.RegistProceses. Update polls the asset loader and
 * puts in an error texture on failure or after five seconds. Release cancels a pending load and
 * marks the loader destroyed. Reference counts are driven by EaBaseIconManager.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;
using System;

/// <summary>
/// アイコンローダークラス
/// </summary>
public class EaNativeIconLoader {
	/// <summary>
	/// Static tables shared by all loaders: the constructor reuses an entry found for its path and
	/// skips loading, and Release removes the path.
	/// </summary>
	private static Dictionary<string, Texture2D> textureTable = new Dictionary<string, Texture2D>();
	private static Dictionary<string, Material> materialTable = new Dictionary<string, Material>();
	private static Texture2D defaultErrorImage = null;
	
	/// <summary>
	/// Starts at 1 because the LoadTexture call that creates the loader counts as its first
	/// reference.
	/// </summary>
	private int refCount = 1;
	
	private string path;
	private Texture2D texture;
	private Material material;

	private bool isDestroy = false;

	private const float LOAD_TIME = 5f;
	/// <summary>
	/// Update subtracts Time.deltaTime only while a load is pending, so the five-second limit
	/// measures active loading only.
	/// </summary>
	private float loadSeconds = LOAD_TIME;

	private IAssetLoader assetLoader;

	private System.Func<Texture2D> callbackErrorTexture;

	public EaNativeIconLoader(string _path, bool _withLocalSave, bool _isServerImage=true) {
		this.path = _path;
		this.refCount = 1;
		
		if (textureTable.ContainsKey(this.path)) {
			this.texture = textureTable[this.path];
			this.material = materialTable[this.path];
		}
		else {
			// The material exists before loading starts, so Update can set mainTexture whether the
			// load succeeds, fails or times out.
			this.material = new Material(Shader.Find("Unlit/Transparent Colored"));
			
			//サーバー画像バージョンによって読み込み先を変更
			if (_isServerImage){
				//サーバー画像
				if (ResourceManager.ExitsCacheForServerImage(this.path)) {
					this.assetLoader = ResourceManager.LoadAsyncCacheForServerImage(this.path);
				}
				else {
					this.assetLoader = ResourceManager.LoadImagesDownload(this.path, string.Empty, _withLocalSave);
				}
			}else{
				//アプリ側画像
				if (ResourceManager.ExitsCacheForAppImage(this.path)) {
					this.assetLoader = ResourceManager.LoadAsyncCacheForAppImage(this.path);
				}
				else {
					this.assetLoader = ResourceManager.LoadWebContentsDownload(this.path, string.Empty);
				}
			}

			Main.RegistProceses(this.Update);
		}
	}

	public void SetCallbackErrrorTexture(System.Func<Texture2D> _callbackErrorTexture) {
		this.callbackErrorTexture = _callbackErrorTexture;
	}
	
	public void Release() {
		textureTable.Remove(this.path);
		materialTable.Remove(this.path);
		
		if (this.texture != null) {
			this.texture = null;
		}
		
		if (this.material != null) {
			this.material = null;
		}

		if (this.assetLoader != null) {
			this.assetLoader.CancelHttpRequest();

			ResourceManager.RemoveActiveAssetLoader(this.assetLoader, false);
			this.assetLoader = null;
		}
		this.isDestroy = true;
	}
	
	/// <summary>
	/// Returns true on the frame the load finishes or times out, and on every call after Release.
	/// It returns false while waiting, and again after a normal finish.
	/// </summary>
	public bool Update() {
		if (this.assetLoader != null) {
			loadSeconds -= Time.deltaTime;

			if (this.assetLoader.IsDone) {
				// A not-found result counts as a failure, and both failure cases fall back to
				// GetErrorTexture.
				bool isSuccess = (!this.assetLoader.IsError && !this.assetLoader.IsNotFound);
				if (isSuccess) {
					this.texture = this.assetLoader.Image;
					this.material.mainTexture = this.texture;
				}
				else {
					this.texture = GetErrorTexture();
					this.material.mainTexture = GetErrorTexture();
				}

				ResourceManager.RemoveActiveAssetLoader(this.assetLoader, false);
				this.assetLoader = null;
				return true;
			}
			else {
				// Example: at 60 frames per second each frame subtracts about 0.0167, so an
				// unfinished load is cancelled after roughly 300 frames.
				if (loadSeconds <= 0f) {
					AppDebug.Log.Warning("[EaNativeIconLoader] TimeOut - " + this.path);
					this.assetLoader.CancelHttpRequest();
					ResourceManager.RemoveActiveAssetLoader(this.assetLoader, false);
					this.assetLoader = null;
					this.texture = GetErrorTexture();
					this.material.mainTexture = GetErrorTexture();

					return true;
				}
			}
		}

		return this.isDestroy;
	}
	
	public void CountUp() {
		this.refCount++;
	}
	
	public void CountDown() {
		this.refCount--;
	}

	public void PrintCount() {

	}
	
	public bool IsCountZero() {
		if (this.refCount <= 0) {
			return true;
		}
		return false;
	}
	
	public Texture2D GetTexture() {
		return this.texture;
	}
	
	public Material GetMaterial() {
		return this.material;
	}
	
	/// <summary>
	/// Done means a texture is set and no load is pending. IsError below covers the case of no
	/// pending load and no texture, as after Release.
	/// </summary>
	public bool IsDone() {
		if (this.texture != null && this.assetLoader == null) {
			return true;
		}
		return false;
	}
	
	public bool IsError() {
		if (this.assetLoader == null && this.texture == null) {
			return true;
		}
		return false;
	}

	public string GetPath() {
		return this.path;
	}

	/// <summary>
	/// A callback set through SetCallbackErrrorTexture takes priority. Without one, a Resources
	/// image is loaded once and kept in a static field shared by all loaders.
	/// </summary>
	protected Texture2D GetErrorTexture() {
		if (this.callbackErrorTexture != null) {
			return this.callbackErrorTexture();
		}
		if (defaultErrorImage == null) {
			defaultErrorImage = (Texture2D)Resources.Load("texture/avatar/avatar_icon_none", typeof(Texture2D));
		}
		return defaultErrorImage;
	}
}

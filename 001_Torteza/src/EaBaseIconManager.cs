/*
 * Shares reference-counted EaNativeIconLoader instances by path. LoadTexture reuses an existing
 * loader and counts it up. ReleaseTexture counts down and frees the loader at zero. ReleaseAll
 * frees every loader whatever its count. The class also keeps a fallback texture for failed
 * images, loaded from Resources or taken from an asynchronous loader.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;

/// <summary>
/// アイコン管理基底クラス
/// </summary>
public class EaBaseIconManager {
	protected Dictionary<string, EaNativeIconLoader> loaderTable = new Dictionary<string, EaNativeIconLoader>();

	protected IAssetLoader imageErrorLoader;

	protected Texture2D imageErrorTexture;

	protected bool isServerImage = true;

	public EaNativeIconLoader LoadTexture(string path, bool withLocalSave=false) {
		EaNativeIconLoader loader = null;
		// A new loader starts with a count of 1, so each LoadTexture call needs exactly one
		// matching ReleaseTexture.
		if (loaderTable.ContainsKey(path)) {
			loader = loaderTable[path];
			loader.CountUp();
			return loader;
		}
		
		loader = new EaNativeIconLoader(path, withLocalSave, isServerImage);
		loaderTable.Add(path, loader);
		return loader;
	}
	
	public void ReleaseTexture(EaNativeIconLoader loader) {
		loader.CountDown();
		if (loader.IsCountZero()) {
			loaderTable.Remove(loader.GetPath());
			loader.Release();
		}
	}
	
	public void ReleaseAll() {
		foreach (KeyValuePair<string, EaNativeIconLoader> pair in loaderTable) {
			pair.Value.Release();
		}
		loaderTable.Clear();
	}

	protected virtual void LoadImageError() {
		if (imageErrorTexture == null) {
			imageErrorTexture = (Texture2D)Resources.Load("texture/avatar/avatar_icon_none", typeof(Texture2D)); 
		}
	}
	
	/// <summary>
	/// Returns true only on the poll where imageErrorLoader finishes; the loader is then dropped,
	/// so later calls return false.
	/// </summary>
	protected bool ProcessLoadImageError() {
		if (imageErrorLoader == null) {
			return false;
		}
		if (imageErrorLoader.IsDone) {
			imageErrorTexture = imageErrorLoader.Image;
			ResourceManager.RemoveActiveAssetLoader(imageErrorLoader, false);
			imageErrorLoader = null;
			return true;
		}
		return false;
	}
	
	public Texture2D GetImageErrorTexture() {
		return imageErrorTexture;
	}
}

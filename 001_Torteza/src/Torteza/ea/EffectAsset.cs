/*
 * Loads one effect asset bundle through an IAssetLoader and spawns named effect prefabs from it as
 * EffectObject wrappers. Building with a loader calls LoadStart, which hands LoadCheck to
 * Main.RegistProceses. Once the loader reports IsDone, LoadCheck keeps its asset, registers it
 * with ResourceManager and drops the loader. Create works only after that point, since it returns
 * null while assetBundle is unset, and Clear releases the bundle again.
 */
using UnityEngine;
using System;
using Torteza.Resource.AssetLoader;
using System.Collections.Generic;
using Torteza.Resource;

namespace Torteza.ea
{
	public class EffectAsset
	{
		public static readonly string Path = "effect/eff_001";

		protected IAssetLoader loadObj;
		protected UnityEngine.Object assetBundle;
		public virtual bool IsLoadDone { get; protected set; }

		/// <summary>
		/// Prefabs already fetched by Create, keyed by the name passed in, so repeat requests skip
		/// bundle.Load.
		/// </summary>
		Dictionary<string, UnityEngine.Object> loadedAssets = new Dictionary<string, UnityEngine.Object>();

		public EffectAsset ()
		{
			IsLoadDone = false;
			loadObj = null;
			assetBundle = null;
		}
		public EffectAsset (IAssetLoader loader) : this()
		{
			LoadStart(loader);
		}
		protected virtual void LoadStart (IAssetLoader loader)
		{
			IsLoadDone = false;
			loadObj = loader;
			Main.RegistProceses(LoadCheck);
		}
		/// <summary>
		/// Returns false while the loader is still busy and true once it has finished; a null
		/// loader counts as finished at once.
		/// </summary>
		protected virtual bool LoadCheck ()
		{
			if (loadObj == null) {
				IsLoadDone = true;
				return true;
			}
			if (loadObj.IsDone) {
				IsLoadDone = true;

				if (loadObj != null) {
					assetBundle = (loadObj.GetAsset) as UnityEngine.Object;
					ResourceManager.UseAssetBundle(loadObj.Name, assetBundle as UnityEngine.AssetBundle);
				}

				ResourceManager.RemoveActiveAssetLoader(loadObj);
				loadObj = null;
				return true;
			}
			return false;
		}
		public EffectObject Create(string name){
			if (assetBundle == null) {
				return null;
			}
			if (string.IsNullOrEmpty (name)) {
				return null;
			}
			var bundle = assetBundle as AssetBundle;
			if (bundle == null) {
				return null;
			}
			// For the name fire, the bundle entry fire_prefab is loaded as a GameObject.
			var prefab = loadedAssets.ContainsKey(name) ? loadedAssets[name] : bundle.Load(name + "_prefab",typeof(GameObject));
			var clone = (GameObject)UnityEngine.Object.Instantiate(prefab);
			if (clone == null) {
				return null;
			}
			loadedAssets[name] = prefab;
			return new EffectObject(clone);
		}

		public virtual void Clear() 
		{
			if (assetBundle != null) {
				ResourceManager.UnuseAssetBundleWithUnload(assetBundle as UnityEngine.AssetBundle, Path);
				assetBundle = null;
			}
		}

		
	}
}

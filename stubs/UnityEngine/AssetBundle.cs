// Stand-in for the Unity engine (AssetBundle, AssetBundleCreateRequest): placeholder bundles that keep their name and
// the assets put in them; the bytes they are made from are not read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, Object>> assets = new List<KeyValuePair<string, Object>>();

		// An empty bundle; the start or a test fills it with Add and mainAsset.
		public AssetBundle(string name)
		{
			this.name = name;
		}

		// The art is not here: a downloaded bundle is a blank placeholder. Its text names the assets it holds, a line
		// each, "main TYPE NAME" for the main asset and "asset TYPE NAME" for the others (GameObject, Texture2D,
		// AudioClip, AnimationClip NAME SECONDS, TextAsset), the lines below a GameObject describing it as a blank
		// prefab does (Resources.Describe). A bundle whose text names no main asset has an empty object, named after
		// the bundle with the "_prefab" ending the game's code cuts off.
		internal static AssetBundle FromBytes(byte[] data, string name)
		{
			AssetBundle bundle = new AssetBundle(name);
			GameObject described = null;
			foreach (string line in System.Text.Encoding.UTF8.GetString(data).Split('\n'))
			{
				string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length < 3 || (words[0] != "main" && words[0] != "asset"))
				{
					if (described != null)
					{
						Resources.Describe(described, line);
					}
					continue;
				}
				Object asset = Blank(words[1], words[2], words.Length > 3 ? words[3] : string.Empty);
				described = asset as GameObject;
				bundle.Add(words[2], asset);
				if (words[0] == "main")
				{
					bundle.mainAsset = asset;
				}
			}
			if (ReferenceEquals(bundle.mainAsset, null))
			{
				bundle.mainAsset = new GameObject(System.IO.Path.GetFileNameWithoutExtension(name) + "_prefab", false);
			}
			return bundle;
		}

		static Object Blank(string type, string name, string seconds)
		{
			Object asset;
			switch (type)
			{
				case "Texture2D":
					asset = new Texture2D(1, 1);
					break;
				case "AudioClip":
					asset = new AudioClip();
					break;
				case "AnimationClip":
					return Resources.Clip(name, seconds);
				case "TextAsset":
					asset = new TextAsset(new byte[0]);
					break;
				default:
					asset = new GameObject(name, false);
					break;
			}
			asset.name = name;
			return asset;
		}

		public Object mainAsset { get; set; }

		// Puts an asset in the bundle under its name (for the start or a test).
		public void Add(string assetName, Object asset)
		{
			assets.Add(new KeyValuePair<string, Object>(assetName, asset));
		}

		public Object Load(string assetName)
		{
			return Load(assetName, typeof(Object));
		}

		// The first asset of that name whose type fits, else null.
		public Object Load(string assetName, Type type)
		{
			foreach (KeyValuePair<string, Object> asset in assets)
			{
				if (asset.Key == assetName && asset.Value != null && type.IsInstanceOfType(asset.Value))
				{
					return asset.Value;
				}
			}
			return null;
		}

		public Object[] LoadAll()
		{
			List<Object> all = new List<Object>();
			foreach (KeyValuePair<string, Object> asset in assets)
			{
				if (asset.Value != null)
				{
					all.Add(asset.Value);
				}
			}
			return all.ToArray();
		}

		// The bundle is gone (compares equal to null from now on); with true the assets loaded from it go too.
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (KeyValuePair<string, Object> asset in assets)
				{
					if (!ReferenceEquals(asset.Value, null))
					{
						asset.Value.isDestroyed = true;
					}
				}
				if (!ReferenceEquals(mainAsset, null))
				{
					mainAsset.isDestroyed = true;
				}
			}
			assets.Clear();
			mainAsset = null;
			isDestroyed = true;
		}

		// A placeholder bundle for any bytes given; none for null or empty bytes.
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundle bundle = null;
			if (binary != null && binary.Length > 0)
			{
				bundle = FromBytes(binary, string.Empty);
			}
			return new AssetBundleCreateRequest(bundle);
		}
	}

	// Done as soon as it is made: a placeholder bundle needs no decoding.
	public class AssetBundleCreateRequest : IPendingYield
	{
		readonly AssetBundle bundle;

		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			this.bundle = bundle;
		}

		public AssetBundle assetBundle
		{
			get { return bundle; }
		}

		public bool isDone
		{
			get { return true; }
		}

		bool IPendingYield.IsPending
		{
			get { return false; }
		}
	}
}

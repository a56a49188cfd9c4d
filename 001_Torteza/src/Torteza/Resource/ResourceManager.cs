/*
 * Resolves asset names to bytes, Unity objects or asynchronous loaders by looking in the memory
 * cache, the storage cache, the Resources folder and remote URLs. Asynchronous requests go through
 * activeAssetLoader, which returns the existing loader for a repeated key and counts references,
 * so RemoveActiveAssetLoader can destroy a loader once its last holder releases it. Loaders that
 * need repeated work are queued on one of three locked lists, and each list is drained by a
 * process callback registered with Main. A second pair of dictionaries tracks loaded AssetBundles
 * by name with their own reference counts and unloads a bundle when its count falls to zero. Hash
 * and modified dictionaries hold MD5 hex strings that IsSameHash compares data against, and
 * modified values used when building bundle downloads.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza.Resource.AssetLoader;

namespace Torteza.Resource
{

	/// <summary>
	/// リソースを管理する
	/// </summary>
	public static class ResourceManager
	{
		/// <summary>
		/// Subfolder under GetCachePath() for server images, joined with "/" by the server-image
		/// cache, existence and download methods.
		/// </summary>
		public static string	ServerImagesDirectory = "server/images";
		/// <summary>
		/// Subfolder under GetCachePath() for app images, and a prefix that the app-image methods
		/// strip from incoming names.
		/// </summary>
		public static string	AppImagesDirectory = "images";


		/// <summary>起動DLのフラグ</summary>
		public static bool IsBootDownloading = false;

		/// <summary>
		/// Object loaders waiting for Process to drive them, guarded by LockObj.
		/// </summary>
		private static List<ObjectAssetLoader> LoadObjectList = new List<ObjectAssetLoader>();

		/// <summary>
		/// Streaming-asset loaders driven by ProcessStreaming, guarded by streamingLockObj.
		/// </summary>
		private static List<StreamingAssetLoader> StreamingList = new List<StreamingAssetLoader>();

		/// <summary>
		/// Cache-image loaders driven by ProcessCacheImages, guarded by cacheImagesLockObj.
		/// </summary>
		private static List<CacheImageLoader> CacheImagesList = new List<CacheImageLoader>();

		/// <summary>
		/// Shared by every caching request method, so the same key string returns the same loader
		/// whatever method created it. Cache-image methods key by full cache path, the others by
		/// the name passed in.
		/// </summary>
		private static Dictionary<string, IAssetLoader> activeAssetLoader = new Dictionary<string, IAssetLoader>();

		/// <summary>
		/// Number of holders per loader. Each return from a caching request method adds one, and
		/// RemoveActiveAssetLoader takes one away.
		/// </summary>
		private static Dictionary<IAssetLoader, int> activeAssetLoaderRefCount = new Dictionary<IAssetLoader, int>();

		/// <summary>
		/// Each of the three locks covers only its own list and the Main registration for that
		/// list.
		/// </summary>
		private static object LockObj = new object();

		private static object streamingLockObj = new object();

		private static object cacheImagesLockObj = new object();

		/// <summary>
		/// Keys always carry AppConfig.AssetBundleExtension, because UseAssetBundle appends it when
		/// it is missing.
		/// </summary>
		private static Dictionary<string, AssetBundle> loadedAssetBundle = new Dictionary<string, AssetBundle>();

		/// <summary>
		/// Counts are per bundle, not per name, so one bundle registered under two names shares one
		/// count.
		/// </summary>
		private static Dictionary<AssetBundle, int> assetBundleRefCount = new Dictionary<AssetBundle, int>();

		/// <summary>
		/// キャッシュ上のリソースを読む。
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static byte[] LoadCache(string filename)
		{
			// Passes 0 for both offset and size, and File.Load decides what that means.
			return LoadCache(filename, 0, 0);
		}
		/// <summary>
		/// キャッシュ上のリソースを読む。
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		/// <returns></returns>
		public static byte[] LoadCache(string filename, int offset, int size)
		{
			// filename is relative to the platform cache folder chosen by GetCachePath.
			string		cachePath = GetCachePath() + filename;
			return File.Load(cachePath, offset, size);
		}
		/// <summary>
		/// 非同期にアプリイメージファイル読み込み
		/// </summary>
		/// <returns>The async cache image for app.</returns>
		/// <param name="filename">image/からのパス</param>
		public static IAssetLoader LoadAsyncCacheForAppImage(string filename)
		{
			// Accepts names with or without the "images/" prefix. For example "images/icon.png"
			// and "icon.png" both give the key GetCachePath()+"images/icon.png", so they share one
			// loader.
			string directoryName = AppImagesDirectory + "/";
			if (filename.StartsWith(directoryName))
			{
				filename = filename.Substring(directoryName.Length);
			}

			string cachePath = GetCachePath() + directoryName + filename;
			if(activeAssetLoader.ContainsKey(cachePath))
			{
				// A hit adds a reference, so each caller must release through
				// RemoveActiveAssetLoader.
				AddRefActiveAssetLoader(activeAssetLoader[cachePath]);
				return activeAssetLoader[cachePath];
			}

			IAssetLoader loader = null;

			if(loader == null)
			{
				// The stripped name goes to the loader, and false here marks an app image, unlike
				// the true passed for server images.
				CacheImageLoader cacheImageLoader = new CacheImageLoader(filename);
				cacheImageLoader.Request(false);
				// Queues the loader so ProcessCacheImages drives it until IsDone.
				RegistLoad(cacheImageLoader);
				loader = cacheImageLoader;
			}
			activeAssetLoader[cachePath] = loader;
			AddRefActiveAssetLoader(activeAssetLoader[cachePath]);
			return loader;
		}
		/// <summary>
		/// サーバー画像ファイルを読み込む
		/// </summary>
		/// <returns>The cache for sever image.</returns>
		/// <param name="filename">server/images以降のパス</param>
		public static byte[] LoadCacheForSeverImage(string filename)
		{
			// Synchronous read. The asynchronous, shared version is LoadAsyncCacheForServerImage.
			return File.Load(GetCachePath() +  ServerImagesDirectory + "/" + filename);
		}
		/// <summary>
		/// Same flow as LoadAsyncCacheForAppImage, but the name is not stripped, it is placed under
		/// server/images, and Request gets true.
		/// </summary>
		public static IAssetLoader LoadAsyncCacheForServerImage(string filename)
		{
			// Cacheのフォルダに保存されたImageを読み込む。

			string cachePath =  GetCachePath() + ServerImagesDirectory + "/" + filename;
			if(activeAssetLoader.ContainsKey(cachePath))
			{
				AddRefActiveAssetLoader(activeAssetLoader[cachePath]);
				return activeAssetLoader[cachePath];
			}


			IAssetLoader loader = null;

			if(loader == null)
			{
				CacheImageLoader cacheImageLoader = new CacheImageLoader(filename);
				cacheImageLoader.Request(true);
				RegistLoad(cacheImageLoader);
				loader = cacheImageLoader;
			}
			activeAssetLoader[cachePath] = loader;
			AddRefActiveAssetLoader(activeAssetLoader[cachePath]);
			return loader;
		}
		public static bool ExitsCache(string filename)
		{
			// The path is relative to the cache folder and no subfolder is added.
			string cachePath = GetCachePath() + filename;
			return System.IO.File.Exists(cachePath);
		}
		/// <summary>
		/// アプリ用画像ファイルの存在チェック
		/// </summary>
		/// <returns>The cache for app image.</returns>
		/// <param name="filename">image/からのパス</param>
		public static bool ExitsCacheForAppImage(string filename)
		{
			// Strips the "images/" prefix in the same way as LoadAsyncCacheForAppImage, so both
			// methods look at the same file.
			string directoryName = AppImagesDirectory + "/";
			if (filename.StartsWith(directoryName))
			{
				filename = filename.Substring(directoryName.Length);
			}

			string cachePath = GetCachePath() + directoryName + filename;
			
			return System.IO.File.Exists(cachePath);
		}
		/// <summary>
		/// サーバー画像ファイルの存在チェック。
		/// </summary>
		/// <returns>The cache for sever image.</returns>
		/// <param name="filename">server/images以降のパス</param>
		public static bool ExitsCacheForServerImage(string filename)
		{
			string cachePath = GetCachePath() + ServerImagesDirectory + "/" + filename;
			return System.IO.File.Exists(cachePath);
		}
		#region HashDictionary
		/// <summary>
		/// Maps a key to the expected MD5 hex string of its data.
		/// </summary>
		public static Dictionary<string, string>	hashDictionary = new Dictionary<string, string>();
		
		/// <summary>
		/// Merges instead of replacing: old entries whose key is absent from dic are copied into
		/// it, and dic's own values win on conflicts. For example, old {a:1,b:2} and new {b:9} give
		/// {b:9,a:1}. The passed dictionary itself is then stored and changed.
		/// </summary>
		public static void	SetHashDictionary(Dictionary<string, string> dic)
		{
			//呼び出しが一定順ではない。
			//Clearは登録分を消してしまうことがあるので、現在のものを引き継ぐ

			if(hashDictionary != null)
			{
				foreach(var key in hashDictionary.Keys)
				{
					var val = hashDictionary[key];

					if(!dic.ContainsKey(key))
					{
						dic.Add(key,val );
					}
				}
			}

			hashDictionary = dic;
		}
		
		public static void	ClearHashDictionary()
		{
			// Unlike SetHashDictionary, this drops every entry, including entries added through
			// AddHash.
			hashDictionary.Clear();
		}
		
		/// <summary>
		/// The first value for a key is kept, and later values for it are ignored.
		/// </summary>
		public static void	AddHash(string key, string val)
		{
			if(hashDictionary.ContainsKey(key) == false){
				hashDictionary.Add(key, val);
			}
		}
		
		/// <summary>
		/// HASH値とDATAから生成したHash値を比較する
		/// </summary>
		public static bool	IsSameHash(string key, byte[] bytes)
		{
			// A missing dictionary or key counts as a match, so data with no registered hash
			// passes with only a warning.
			if(hashDictionary == null || !hashDictionary.ContainsKey(key))
			{
				AppDebug.Log.Warning("[Warning]None Hash Key");
				return true;
			}

			string hash = hashDictionary[key];
			// Hashes the whole byte array and compares it with the stored string, with CompareTo
			// returning 0 meaning equal.
			string hashStr = Torteza.Utility.MD5Utility.ToHex(bytes);

			if(hash.CompareTo(hashStr) == 0){
				return true;
			}

			return false;		
		}
		
		/// <summary>
		/// 指定したキーを持ってるか
		/// </summary>
		public static bool	HasHash(string key)
		{
			if(hashDictionary == null){
				return false;
			}

			return hashDictionary.ContainsKey(key); 
		}
		
		/// <summary>
		/// ハッシュを取得する。辞書がなければ空文字
		/// </summary>
		public static string	GetHash(string key)
		{
			if(hashDictionary == null){
				return string.Empty;
			}

			// Only a null dictionary is handled. A key that is absent makes the indexer throw
			// KeyNotFoundException, so call HasHash first.
			return hashDictionary[key]; 
		}
		#endregion
		#region ModifiedDictionary
		/// <summary>
		/// Maps an extended key to a modified value used for bundle downloads.
		/// </summary>
		public static Dictionary<string, string>	modifiedDictionary = new Dictionary<string, string>();
		
		public static void	ClearModifiedDictionary()
		{
			modifiedDictionary.Clear();
		}
		
		/// <summary>
		/// The first value for a key is kept, as in AddHash.
		/// </summary>
		public static void	AddModified(string key, string val)
		{
			if(modifiedDictionary.ContainsKey(key) == false){
				modifiedDictionary.Add(key, val);
			}
		}
		
		static private string	GetModifiedFromDictionary(string path)
		{
			// Builds the same key shape that AddModified entries are expected to use: the Unity
			// version with dots turned into underscores, then the platform folder, then the path.
			string platform = UnityEngine.Application.unityVersion.Replace(".", "_") + "/" + AppConfig.GetPlatformFolderName();
			string key = platform + "/" + path;

			if(modifiedDictionary.ContainsKey(key))
			{
				return modifiedDictionary[key];
			}

			// An empty result leaves the HttpAssetLoader with no modified value.
			return string.Empty;
		}
		#endregion
		/// <summary>Texuture をロードする</summary>
		/// <remarks>
		/// ローカルの画像ファイルを読み込む
		/// 大規模ではなく小規模のテクスチャを読む形態を想定
		/// </remarks>
		public static Texture LoadLocalTexture(string filename)
		{
			// ロード
			Texture texture = null;
			// Returns null when nothing is found or the resource is not a Texture.
			texture = LoadLocalResources(filename, typeof(Texture)) as Texture;
			
			return texture;
		}

		public static byte[]	Load(string filename)
		{
			return Load(filename, 0, 0);
		}
		/// <summary>
		/// 概要：自動でアセットを取得します
		/// 1.MemoryCache
		/// 2.StorageCache
		/// 3.Resourcesフォルダ内に存在するファイル
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public static byte[]	Load(string filename, int offset, int length)
		{
			// offset and length are not used in the lookup.
			byte[] bytes = null;
			bytes = MemoryCache.cache.Get(filename);
			if(bytes != null){
				return bytes;
			}

			FileCache.FileInfo		info = StorageCache.cache.Find(filename);
			if(null != info)
			{
				// A storage record whose Get returns null falls through to Resources instead of
				// ending the search.
				bytes = StorageCache.cache.Get(filename, info);
				if(bytes != null){
					return bytes;
				}
			}

			// 直接読み込み
			bytes = LoadLocalFile(filename);
			if(bytes != null)
			{
				return bytes;
			}

			return null;
		}
		/// <summary>
		/// オブジェクトファイル読み込み要求
		/// </summary>
		/// <remarks>
		/// prefabはResourcesから、それ以外はアセットバンドルかResourcesから読み込みます
		/// </remarks>
		public static IAssetLoader	LoadAsset(string name, System.Type type)
		{
			ObjectAssetLoader loader = null;

			// ロード
			if(name.ToLower().Contains("prefabs/"))
			{
				//　Resourcesフォルダから prefabを読み込む
				var obj = LoadLocalResources(name, type);
				if( obj == null)
				{
					return null;
				}
				loader = new ObjectAssetLoader(name, obj);
				
				// Object loaders are queued for Process, but they are not put in activeAssetLoader
				// or reference-counted here.
				RegistLoad(loader);
				return loader;
			}

			// assetBundleとして読み込む
			 byte[] assetData = Load(name);
				if(assetData != null)
				{
					AssetBundleCreateRequest request = null;
						// The bytes are a serialized AssetBundle. The request completes
						// asynchronously, and the ObjectAssetLoader wraps it.
						request = AssetBundle.CreateFromMemory(assetData);

					loader = new ObjectAssetLoader(name, request);
					RegistLoad(loader);
					return loader;
				}

			string resName = name;
			// LoadAssetCacheOrDownload appends the bundle extension, so it is removed again before
			// Resources.Load. For example, "ui/icon" becomes "ui/icon"+extension for the cache
			// lookup and then "ui/icon" for Resources.
			if(resName.EndsWith(AppConfig.AssetBundleExtension))
			{
				resName = resName.Substring(0, resName.Length - AppConfig.AssetBundleExtension.Length);
			}

			// Resourcesフォルダから読み込む
			object obj2 = LoadLocalResources(resName, type);
			if( obj2 != null){
				loader = new ObjectAssetLoader(resName, obj2);
				RegistLoad(loader);
				return loader;
			}
			return null;
		}
		/// <summary>
		/// 概要：内部のキャッシングシステムで読み込まれる際にのみ使用します
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static IAssetLoader	LoadAsset(string name)
		{
			// A null type makes LoadLocalResources call the untyped Resources.Load.
			return LoadAsset(name, null);
		}
		/// <summary>
		/// リクエストされたリソースを返却します
		/// 読み込まれていない場合ダウンロードを開始する。
		/// </summary>
		public static IAssetLoader	LoadAssetCacheOrDownload(string filename)
		{
			// No modified value, any type and priority 1. The modified value then comes from
			// modifiedDictionary when a download is needed.
			return LoadAssetCacheOrDownload(filename, string.Empty, null, 1);
		}
		public static IAssetLoader LoadWebContentsDownload(string filename, string modified = "")
		{
			//Web用リソースをダウンロードする。

			// 読み込み済みならそれを返す
			if(activeAssetLoader.ContainsKey(filename))
			{
				// Returns any loader already stored under this key, even one that a different
				// method created.
				AddRefActiveAssetLoader(activeAssetLoader[filename]);
				return activeAssetLoader[filename];
			}

			IAssetLoader loader = null;

			// ダウンロード
			if(loader == null)
			{
				// Priority 0, and the loader is not put on any process list here.
				HttpAssetLoader httpLoader = new HttpAssetLoader(filename, modified, null, 0);
				// Fetches from the web-contents URL with no subfolder, passing true as the last
				// argument.
				httpLoader.RequestNoAssetResource(AppConfig.ResourceWebContentsURL, null, true);
				loader = httpLoader;
			}
			activeAssetLoader[filename] = loader;
			AddRefActiveAssetLoader(activeAssetLoader[filename]);
			return loader;
		}
		/// <summary>
		/// コンテンツ画像の読み込み(バナーなど)
		/// </summary>
		/// <param name="fileName">image/からのパス</param>
		public static IAssetLoader	LoadImagesDownload(string fileName, string modified, bool isSavedStorage = true)
		{
			// modified is used only when a new loader is made. A key that is already active
			// returns the existing loader unchanged.
			string url = AppConfig.ResourceImagesURL;

			// 読み込み済みならそれを返す
			if(activeAssetLoader.ContainsKey(fileName))
			{
				AddRefActiveAssetLoader(activeAssetLoader[fileName]);
				return activeAssetLoader[fileName];
			}

			IAssetLoader loader = null;

			// ダウンロード
			HttpAssetLoader loader2 = new HttpAssetLoader(fileName, modified, null, 1);
			// The ServerImagesDirectory subfolder and the isSavedStorage flag go to the loader
			// together with the images URL.
			loader2.RequestNoAssetResource(url, ServerImagesDirectory, isSavedStorage);
			loader = loader2;

			activeAssetLoader[fileName] = loader;
			AddRefActiveAssetLoader(activeAssetLoader[fileName]);
			return loader;
		}


		/// <summary>
		/// StreamingAsssetsフォルダのでのファイルの読み込み。
		/// </summary>
		public static IAssetLoader	LoadStreamingAssets(string fileName)
		{
			// 読み込み済みならそれを返す
			if(activeAssetLoader.ContainsKey(fileName))
			{
				AddRefActiveAssetLoader(activeAssetLoader[fileName]);
				return activeAssetLoader[fileName];
			}

			IAssetLoader loader = null;

			// 読み込み
			StreamingAssetLoader loader2 = new StreamingAssetLoader(fileName);
			// Request runs before RegistLoad, so the loader has started before ProcessStreaming
			// first drives it.
			loader2.Request();
			loader = loader2;
			RegistLoad(loader2);

			activeAssetLoader[fileName] = loader;
			AddRefActiveAssetLoader(activeAssetLoader[fileName]);
			return loader;
		}
		
		/// <summary>
		/// アセットバンドル用hashファイルのダウンロードリクエスト
		/// </summary>
		public static IAssetLoader	LoadHashFileForAssetBundle()
		{
			string platform = AppConfig.GetPlatformFolderName();
			// For example, a platform folder "Android" gives "assetbundle_Android_hash.json".
			string filename = "assetbundle_" + platform + "_hash.json";
			HttpAssetLoader loader = new HttpAssetLoader(filename, string.Empty, null, 0);
			loader.RequestNoAssetResource(AppConfig.ResourceURL, null, true);
			// Not put in activeAssetLoader, so the caller owns this loader and it is never shared
			// or reference-counted.
			return loader;
		}
		//サーバー上のパスをキャッシュ用のパスに変換する
		public static string	ToAssetBundleCachePath(string serverPath)
		{
			// Removes every occurrence of "<resource version>/Unity/<Unity version>/<platform>/",
			// with dots in both versions turned into underscores, leaving the path relative to
			// that prefix.
			string anchor = AppConfig.ResourceVersion.Replace(".","_")+"/Unity/"+UnityEngine.Application.unityVersion.Replace(".", "_")+"/"+AppConfig.GetPlatformFolderName() + "/";
			string localPath = serverPath.Replace(anchor, string.Empty);

			return localPath;
		}
		public static IAssetLoader	LoadAssetCacheOrDownload(string filename, string modified, System.Type type, int priority = 1)
		{
			// 読み込み済みならそれを返す
			if(activeAssetLoader.ContainsKey(filename))
			{
				// Keyed by the name without extension, while loads and downloads use the extended
				// name.
				AddRefActiveAssetLoader(activeAssetLoader[filename]);
				return activeAssetLoader[filename];
			}

			// 読み込み
			string assetBundlename = filename+AppConfig.AssetBundleExtension;
			// Tries the memory cache, storage cache and Resources first. A download starts only
			// when all of these miss.
			IAssetLoader loader = LoadAsset(assetBundlename, type);
			// ダウンロード
			if(loader == null)
			{
				// モディファイド指定なければローカルから取る
				if(string.IsNullOrEmpty(modified)){
					// An explicit modified argument takes precedence over the dictionary value.
					modified = GetModifiedFromDictionary(assetBundlename);
				}

				HttpAssetLoader httpLoader = new HttpAssetLoader(assetBundlename, modified, type, priority);
				// Bundle downloads go to ResourceURL, and the loader is not queued on any of the
				// three process lists here.
				httpLoader.Request(AppConfig.ResourceURL);
				loader = httpLoader;
		
			}

			activeAssetLoader[filename] = loader;

			AddRefActiveAssetLoader(activeAssetLoader[filename]);
		
			return loader;
		}

		public static void	AddRefActiveAssetLoader(IAssetLoader loader)
		{
			// A loader not yet counted starts at 1.
			if(activeAssetLoaderRefCount.ContainsKey(loader))
			{
				activeAssetLoaderRefCount[loader]++;
			}
			else
			{
				activeAssetLoaderRefCount[loader] = 1;
			}
		}

		/// <summary>
		/// A loader with no count does nothing. force ignores other holders and releases the loader
		/// at once.
		/// </summary>
		public static void	RemoveActiveAssetLoader(IAssetLoader loader, bool force=false)
		{
			if(activeAssetLoaderRefCount.ContainsKey(loader))
			{
				if(force){
					activeAssetLoaderRefCount[loader] = 0;
				}
				else{
					activeAssetLoaderRefCount[loader]--;
				}


				// With a count of 2, two plain calls reach 0, and only then is the loader removed
				// and destroyed.
				if(activeAssetLoaderRefCount[loader] <= 0)
				{
					activeAssetLoaderRefCount.Remove(loader);

					// 参照していないものを削除
					string activeKey = string.Empty;
					// Reverse lookup by value, because the key form depends on which method made
					// the loader. Only the first matching key is removed.
					foreach(var pair in activeAssetLoader)
					{
						if(pair.Value == loader){
							activeKey = pair.Key;
							break;
						}
					}
					if(!string.IsNullOrEmpty(activeKey))
					{
						activeAssetLoader.Remove(activeKey);
					}


					//　アセットバンドルなどのオブジェクトを破棄、リソース解放
					loader.Destroy();
				 }
			}
		}

		public static void ClearActiveAssetLoader()
		{
			// Iterates over a copy because each forced removal deletes entries from
			// activeAssetLoader, and changing a dictionary during foreach would throw.
			Dictionary<string, IAssetLoader> tempDic = new Dictionary<string, IAssetLoader>(activeAssetLoader);
			foreach(var pair in tempDic)
			{
				RemoveActiveAssetLoader(pair.Value, true);
			}
			tempDic.Clear();
			tempDic = null;

			// BundleからロードしたMaterialなどもここで破棄する
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Only looks up the loader and adds no reference, so the result must not be released
		/// through RemoveActiveAssetLoader.
		/// </summary>
		public static IAssetLoader	FindActiveAssetLoader(string filename)
		{
			if(activeAssetLoader.ContainsKey(filename))
			{
				return activeAssetLoader[filename];
			}

			return null;
		}

		private static byte[]	LoadLocalFile(string filename)
		{
			byte[] bytes = null;
			
			// ローカルファイルが存在するかどうか
			TextAsset textAsset = LoadLocalResources(filename, typeof(TextAsset)) as TextAsset;
			if(textAsset != null)
			{
				// The bytes are copied before UnloadAsset, so the returned array stays valid after
				// the TextAsset is freed.
				bytes = textAsset.bytes.Clone() as byte[];

				Resources.UnloadAsset(textAsset);
				textAsset = null;
			}
			return bytes;
		}

		private static object		LoadLocalResources(string name, System.Type type)
		{
			// A null type means any resource type, which LoadAsset(name) depends on.
			return (type == null) ? Resources.Load(name) : Resources.Load(name, type);
		}

		internal static void		RegistLoad(ObjectAssetLoader LoadObj)
		{
			lock(LockObj)
			{
				LoadObjectList.Add(LoadObj);
				// The process is registered only when the list grows from empty to one entry.
				// Process reports true once it has emptied the list, so the next load after that
				// registers it again.
				if(LoadObjectList.Count == 1)
				{
					Main.RegistProceses(Process);
				}
			}
		}

		internal static void		RegistLoad(StreamingAssetLoader LoadObj)
		{
			lock(streamingLockObj)
			{
				StreamingList.Add(LoadObj);
				if(StreamingList.Count == 1)
				{
					// Uses the same register-on-first-entry rule as the object list.
					Main.RegistProceses(ProcessStreaming);
				}
			}
		}

		internal static void		RegistLoad(CacheImageLoader LoadObj)
		{
			lock(cacheImagesLockObj)
			{
				CacheImagesList.Add(LoadObj);
				if(CacheImagesList.Count == 1)
				{
					// Uses the same register-on-first-entry rule as the object list.
					Main.RegistProceses(ProcessCacheImages);
				}
			}
		}

		#region Main.ProcessからのReggist用メソッド群
		/// <summary>
		/// Runs under LockObj, so RegistLoad cannot add to the list during the foreach or the
		/// RemoveAll.
		/// </summary>
		private static bool	Process()
		{
			lock(LockObj)
			{
				foreach( var LoadObject in LoadObjectList )
				{
					LoadObject.Process();
				}

				// Finished loaders are dropped only after every loader has had its Process call
				// for this pass.
				LoadObjectList.RemoveAll((o)=>
				{
					return o.IsDone;
				});

				// True means nothing is left to drive.
				return LoadObjectList.Count == 0;
			}
		}

		/// <summary>
		/// Same drain pattern as Process, under streamingLockObj.
		/// </summary>
		private static bool	ProcessStreaming()
		{
			lock(streamingLockObj)
			{
				foreach( var LoadObject in StreamingList )
				{
					LoadObject.Process();
				}
				
				StreamingList.RemoveAll((o)=>
				{
					return o.IsDone;
				});
				
				return StreamingList.Count == 0;
			}
		}

		/// <summary>
		/// Same drain pattern as Process, under cacheImagesLockObj.
		/// </summary>
		private static bool	ProcessCacheImages()
		{
			lock(cacheImagesLockObj)
			{
				foreach( var LoadObject in CacheImagesList )
				{
					LoadObject.Process();
				}
				
				CacheImagesList.RemoveAll((o)=>
				 {
					return o.IsDone;
				 });
				
				return CacheImagesList.Count == 0;
			}
		}
		#endregion

		/// <summary>
		/// Writes under the storage folder, which is separate from the cache folder except on
		/// Android, where both use persistentDataPath.
		/// </summary>
		public static bool	SaveStrage(string filename, byte[] data)
		{
			// アプリケーションデータパス
			string path = GetStragePath() + filename;
			return File.Save(path, data);
		}
		/// <summary>
		/// キャッシュ上のリソースを作成する。
		/// </summary>
		public static bool        SaveCache(string filename, byte[] data)
		{
			string cachePath = GetCachePath() + filename;
			// The result of File.Save is passed straight back to the caller.
			if(!File.Save(cachePath, data))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// キャッシュ上のリソースを削除する
		/// </summary>
		/// <param name="filename"></param>
		public static void        DeleteCache(string filename)
		{
			// キャッシュから削除
			string cachePath = GetCachePath() + filename;
			// Removes only the file in the cache folder. Entries in StorageCache are handled by
			// DeleteStorageCache.
			File.Delete(cachePath);
		}

		/// <summary>
		/// データストレージ上の記録を削除する
		/// </summary>
		public static void        DeleteStorageCache(string filename)
		{
			StorageCache.cache.Delete(filename);
		}
		/// <summary>
		/// データストレージのパスを取得する
		/// </summary>
		public static string GetStragePath()
		{
			// Mobile players use persistentDataPath.
			if(Application.platform == RuntimePlatform.IPhonePlayer) {
				return Application.persistentDataPath + "/";
			} 

			if(Application.platform == RuntimePlatform.Android)
			{
				return Application.persistentDataPath + "/";
			}

			// In other environments this drops the trailing "Assets" from dataPath and uses a
			// PersistentData folder inside the project folder.
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "/PersistentData/";
		}

		/// <summary>
		/// キャッシュディレクトリを取得する
		/// </summary>
		public static string GetCachePath()
		{
			// OSによって書き込めるパスが異なっているので、プラットフォームで分岐しています。
			if(Application.platform == RuntimePlatform.IPhonePlayer) {
				// On iOS the cache goes to temporaryCachePath, unlike storage. On Android the two
				// share persistentDataPath.
				return Application.temporaryCachePath + "/";
			} 
			
			if(Application.platform == RuntimePlatform.Android)
			{
				return Application.persistentDataPath + "/";
			}
			
			// Other environments use a CacheData folder next to Assets.
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "/CacheData/";
			
		}

		/// <summary>
		/// アセットバンドルロード済み情報を登録する
		/// </summary>
		public static void	UseAssetBundle(string name, AssetBundle assetBundle)
		{
			// A null bundle is ignored, so it is neither named nor counted.
			if(assetBundle == null){
				return;
			}

			// 拡張子を付ける
			if(name.IndexOf(AppConfig.AssetBundleExtension) == -1)
			{
				name += AppConfig.AssetBundleExtension;
			}
			// A new bundle under an existing name replaces the mapping, and the old bundle keeps
			// its own count.
			loadedAssetBundle[name] = assetBundle;
			// 参照カウントを上げる
			if(assetBundleRefCount.ContainsKey(assetBundle))
			{
				assetBundleRefCount[assetBundle]++;
			}
			else
			{
				assetBundleRefCount[assetBundle] = 1;
			}
		}

		/// <summary>
		/// アセットバンドル読み込み解除
		/// </summary>
		/// <returns>参照カウント</returns>
		public static int	UnuseAssetBundle(AssetBundle assetBundle)
		{
			// 参照カウントを変更(下げる)
			if(assetBundleRefCount.ContainsKey(assetBundle))
			{
				// The count is clamped at 0 and never unloads. An untracked bundle returns -1.
				int refCount = assetBundleRefCount[assetBundle];
				
				refCount--;
				refCount = Mathf.Max(refCount, 0);
				assetBundleRefCount[assetBundle] = refCount;

				return refCount;
			}

			return -1;
		}

		/// <summary>
		/// アセットバンドル使用削除　参照カウントを減らした上で自動でUnloadもします
		/// </summary>
		public static bool UnuseAssetBundleWithUnload(AssetBundle assetBundle , string debugName = "")
		{
			// 参照カウントを変更(下げる)
			int nextRefCnt = -1;

			if(assetBundleRefCount.ContainsKey(assetBundle))
			{
				// Decrements like UnuseAssetBundle. An untracked bundle keeps -1 and is never
				// unloaded here.
				nextRefCnt = assetBundleRefCount[assetBundle];
				
				nextRefCnt--;
				nextRefCnt = Mathf.Max(nextRefCnt, 0);
				assetBundleRefCount[assetBundle] = nextRefCnt;

			}

			if(string.IsNullOrEmpty(debugName)){
				debugName = GetAssetBundleKeyName( assetBundle);
			}


			// For example, a count of 1 drops to 0 and the bundle is unloaded. A count already at
			// 0 stays 0 and also unloads.
			if(nextRefCnt == 0)
			{
				
				UnloadAssetBundle(assetBundle, debugName);
				return true;
			}
			return false;
		}
		/// <summary>
		/// アセットバンドル全クリア
		/// </summary>
		public static void	ClearAssetBundleAll()
		{
			// Unloadしてしまわないといけないので、減らすのではなく一度Unloadする
			if(loadedAssetBundle != null){
				// Unload(true) also frees objects loaded from each bundle, whatever its count.
				foreach(KeyValuePair<string, AssetBundle> item in loadedAssetBundle)
				{
					if(item.Value != null){
						//強制Unloadですね
						item.Value.Unload(true);
					}
				}
			}

			// クリアはあとで行う
			assetBundleRefCount.Clear();
			loadedAssetBundle.Clear();

			// BundleからロードしたMaterialなどもここで破棄する
			Resources.UnloadUnusedAssets();
		}

		public static AssetBundle	FindAssetBundle(string name)
		{
			// Applies the same extension rule as UseAssetBundle, so callers can pass the name with
			// or without it.
			if(name.IndexOf(AppConfig.AssetBundleExtension) == -1)
			{
				name += AppConfig.AssetBundleExtension;
			}

			return loadedAssetBundle.ContainsKey(name) ? loadedAssetBundle[name] : null;
		}

		public static int	GetRefCountAssetBundle(AssetBundle assetBundle)
		{
			// -1 marks a bundle that is not tracked, so it is distinct from a tracked bundle at 0.
			return assetBundleRefCount.ContainsKey(assetBundle) ? assetBundleRefCount[assetBundle] : -1;
		}
		/// <summary>
		/// debugName=追跡用の名称
		/// </summary>
		public static void			UnloadAssetBundle(AssetBundle assetBundle, string debugName)
		{
			if(assetBundle == null){
				return;
			}

			// Only tracked bundles are unloaded. An untracked bundle is left loaded.
			if(assetBundleRefCount.ContainsKey(assetBundle))
			{
				// 参照カウントから削除
				assetBundleRefCount.Remove(assetBundle);

				// ロード済み情報からも削除
				foreach(KeyValuePair<string, AssetBundle> item in loadedAssetBundle)
				{
					if(item.Value == assetBundle)
					{
						// Breaking right after Remove keeps the enumeration from continuing over a
						// changed dictionary. Only the first name mapped to this bundle is
						// removed.
						loadedAssetBundle.Remove(item.Key);
						break;
					}
				}

				// アンロード
		   		assetBundle.Unload(true);
			}
		}

		public static void	UnloadAssetBundleByName(string assetName)
		{
			// Exact key match with no extension added, unlike FindAssetBundle, so assetName must
			// carry the extension.
			if(loadedAssetBundle.ContainsKey(assetName))
			{
				AssetBundle assetBundle = loadedAssetBundle[assetName];
				UnloadAssetBundle(assetBundle, string.Empty);
			}
		}

		/// <summary>
		/// Reverse lookup that returns the first name mapped to the bundle, or an empty string when
		/// there is none.
		/// </summary>
		static string	GetAssetBundleKeyName(AssetBundle assetBundle)
		{
			//全ロード済みAssetBundleの一覧
			foreach(KeyValuePair<string, AssetBundle> item in loadedAssetBundle)
			{
				if(item.Value == assetBundle)
				{
					return item.Key;
				}
			}
			return string.Empty;
		}
	}
}//namespace

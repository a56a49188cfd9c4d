/*
 * Loads an image from the local cache directory through a WWW request and exposes it as a texture.
 * Request builds a file URL and starts the load. Process must then be called repeatedly until the
 * load finishes. At that point it stores the texture or sets IsError, disposes the request and
 * calls DoneDelegate.
 */
using UnityEngine;

using Torteza.Net;

namespace Torteza.Resource.AssetLoader
{
	public class CacheImageLoader : IAssetLoader
	{
		public bool IsError { get; private set; }

		public string  Name											{ get; private set; }

		#pragma warning disable 414
		private WWW assetWWW = null;
		#pragma warning restore 414

		#pragma warning disable 649
		private object Obj;
		private bool Done;
		#pragma warning restore 649

		private Texture2D _image;

		public Texture2D Image
		{
			get
			{
				return _image;
			}
		}

		public string	Text
		{
			get
			{
				return null;
			}
		}

		public IHttpData HttpObj
		{
			get
			{
				return null;
			}
		}

		public bool IsNotFound
		{
			get
			{
				return false;
			}
		}

		protected internal CacheImageLoader(string name)
		{
			this.Name = name;
			this.Obj = null;
			this.Done = false;
			this.DoneDelegate = null;

			this.IsError = false;
		}

		public void CancelHttpRequest()
		{
		}

		public void Destroy()
		{
			if (Obj is AssetBundle)
			{
				ResourceManager.UnuseAssetBundleWithUnload((AssetBundle)Obj, this.Name);
			}
			Obj = null;
		}

		public void Request(bool serverImage = true)
		{
			string url;
			// True reads from ServerImagesDirectory and false from AppImagesDirectory, both under
			// the cache path with Name as the file name.
			if (serverImage)
			{
				url = "file://" + ResourceManager.GetCachePath() + ResourceManager.ServerImagesDirectory + "/" + this.Name;
			}
			else
			{
				url = "file://" + ResourceManager.GetCachePath() + ResourceManager.AppImagesDirectory + "/" + this.Name;
			}
			this.assetWWW = new WWW(url);
		}

		public CacheImageLoader SetDoneDelegate(System.Action<object> del)
		{
			this.DoneDelegate = del;
			return this;
		}

		public bool IsDone
		{
			get 
			{
				// Done covers the error case, where Obj stays null and would otherwise never
				// report completion.
				return (Obj != null) || Done;
			}
		}

		public object GetAsset
		{
			get 
			{
				return Obj;
			}
		}

		public System.Action<object> DoneDelegate { get; set; }

		protected internal void Process()
		{
			if (this.assetWWW != null && this.assetWWW.isDone)
			{
				if (!string.IsNullOrEmpty(this.assetWWW.error))
				{
					AppDebug.Log.Warning("CacheImageLoader::Error: " + this.assetWWW.error);
					this.IsError = true;
				}
				else
				{
					this._image = this.assetWWW.texture as Texture2D;
					this.Obj = this._image;
				}
				// Nulling assetWWW makes later Process calls do nothing, so the delegate fires
				// once per Request.
				this.assetWWW.Dispose();
				this.assetWWW = null;

				this.Done = true;

				// データがきたらコールバックを読んで終わり
				if (DoneDelegate != null)
				{
					// On error this passes null, and IsError is already true.
					DoneDelegate(this.Obj);
				}
			}
		}
	}
}

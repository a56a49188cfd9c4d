/*
 * Loads a texture pack asynchronously: TexturePackManager prefixes the requested path and hands
 * the resulting asset loader to a new TexturePackLoader, which registers its Process method with
 * Main to be polled. When the loader finishes, Process scans the AssetBundle for one Texture and
 * one TextAsset, registers the bundle with ResourceManager and drops the loader's active count.
 * Callers poll IsDone and IsError, read results through GetData, and undo the registrations with
 * Release.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;

namespace Torteza.Resource
{
	//TexturePackクラス
	public class TexturePackLoader
	{
		AssetBundle				assetBundle;
		IAssetLoader			assetLoader;

		bool					isDone;
		bool					isError;

		Texture					texture;
		TextAsset				textAsset;

		public TexturePackLoader(IAssetLoader _assetLoader){
			assetLoader = _assetLoader;
			isDone = false;
			
			Main.RegistProceses(Process);
		}


		//解除
		public void		Release()
		{
			// Undoes what Process or the constructor registered and resets the flags, so IsDone
			// reports false again afterwards.
			if(assetBundle != null)
			{
				ResourceManager.UnuseAssetBundleWithUnload(assetBundle);
				assetBundle = null;
			}

			if(assetLoader != null)
			{
				ResourceManager.RemoveActiveAssetLoader(assetLoader);
				assetLoader = null;
			}

			isDone = false;
			isError = false;

			texture = null;
			textAsset = null;
		}

		public bool		Process()
		{
			if(null != assetLoader && assetLoader.IsDone)
			{
				// This local shadows the field; the field is set only after the scan succeeds.
				AssetBundle assetBundle = assetLoader.GetAsset as AssetBundle;
				if(null != assetBundle)
				{
					// リクエストしたAssetBundleのアセットを全読み込みし、
					// Texture と TextAsset を取得する。
					UnityEngine.Object[] assets = assetBundle.LoadAll();
					// A later Texture replaces an earlier one until both a Texture and a TextAsset
					// are held; the loop then stops.
					foreach(UnityEngine.Object asset in assets)
					{
						// 読み込み済なら、以降処理しない。
						if(null != texture && null != textAsset)
						{
							break;
						}

						// Texture に変換できれば、取得
						if((asset as Texture) != null)
						{
							texture = asset as Texture;
						}
						// TextAsset に変換できれば、取得
						else if((asset as TextAsset) != null)
						{
							textAsset = asset as TextAsset;
						}
					}

					// AssetBundle管理に登録。
					this.assetBundle = assetBundle;
					ResourceManager.UseAssetBundle(assetLoader.Name, this.assetBundle);
					
					// active カウントを下げる。
					ResourceManager.RemoveActiveAssetLoader(assetLoader);
					// Cleared so that Release does not remove this loader from the active count a
					// second time.
					assetLoader = null;
				}
				else
				{
					// AssetBundle が存在しない場合は、エラー
					isError = true;
				}
				
				// assetLoader の処理は完了している。本クラスの処理も完了。
				// Main.RegistProceses で登録されているのでそれを解除。
				isDone = true;
				
				// True once the loader has finished, whether or not a bundle was found; false
				// while still waiting.
				return true;
			}
			return false;
		}

		public bool		IsDone()
		{
			return isDone;
		}

		public bool		IsError()
		{
			return isError;
		}

		// データ取得
		public void		GetData(ref Texture _texture, ref TextAsset _textAsset)
		{
			_texture = texture;
			_textAsset = textAsset;
		}
	}

	//TexturePackの管理クラス
	public class TexturePackManager
	{
		public TexturePackManager(){}
		//TexturePackのロードを要求
		public static TexturePackLoader Load(string path)
		{
			// For example, "abc" becomes "texturepack/abc".
			string texturePath = "texturepack/"+path;

			IAssetLoader loader = ResourceManager.LoadAssetCacheOrDownload(texturePath);
			
			TexturePackLoader packLoader = new TexturePackLoader(loader);
			return packLoader;
		}
		//TexturePackを破棄する
		public static void	Release(TexturePackLoader packLoader)
		{
			packLoader.Release();
		}
	}
}

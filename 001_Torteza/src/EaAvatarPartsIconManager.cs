/*
 * Lazily created singleton that shares icon loaders by path with reference counting. LoadTexture
 * returns the existing loader with its count raised, or creates and registers a new one.
 * ReleaseTexture lowers the count, and at zero it unregisters and releases the loader. Each new
 * loader gets GetImageErrorTexture, which returns the placeholder texture loaded from Resources
 * when the instance is created.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;

public class EaAvatarPartsIconManager
{
	const int ICON_WIDTH = 110;
	const int ICON_HEIGHT = 110;

	public static EaAvatarPartsIconManager GetInstance()
	{
		if( instance == null ) {
			instance = new EaAvatarPartsIconManager();
			instance.LoadImageError();
		}

		return instance;
	}

	public EaNativeIconLoader LoadTexture( string path )
	{
		EaNativeIconLoader item = null;
		if( loaderTable.ContainsKey( path ) ) {
			item = loaderTable[path];
			item.CountUp();

			return item;
		}

		item = new EaNativeIconLoader( path, true, true );
		// エラー時の設定を行う.
		item.SetCallbackErrrorTexture( GetImageErrorTexture );
		loaderTable.Add( path, item );

		return item;
	}

	public void ReleaseTexture( EaNativeIconLoader loader )
	{
		loader.CountDown();

		if( loader.IsCountZero() ) {
			// Unregistered by the loader's own path, which is the key LoadTexture stored it under.
			loaderTable.Remove( loader.GetPath() );
			loader.Release();
		}
	}

	/// <summary>
	/// 全てのアイコンをリリース.
	/// </summary>
	public void ReleaseAll()
	{
		// Releases every loader whatever its count and empties the table, so later LoadTexture
		// calls create fresh loaders.
		foreach( KeyValuePair<string, EaNativeIconLoader> item in loaderTable ) {
			item.Value.Release();
		}
		loaderTable.Clear();
	}

	/// <summary>
	/// イメージエラーのロード.
	/// </summary>
	private void LoadImageError()
	{
		if( imageErrorTexture == null ) {
			imageErrorTexture = Resources.Load( "texture/avatar/avatar_icon_none", typeof( Texture2D ) ) as Texture2D;
		}
	}

	/// <summary>
	/// イメージエラーロード処理.
	/// </summary>
	private bool ProcessLoadImageError()
	{
		// Returns true only on the call that finds the loader done; that call stores its image and
		// drops the loader, so later calls return false.
		if( imageErrorLoader == null ) {
			return false;
		}
		
		if( imageErrorLoader.IsDone ) {
			imageErrorTexture = imageErrorLoader.Image;

			ResourceManager.RemoveActiveAssetLoader( imageErrorLoader, false );
			imageErrorLoader = null;
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// エラー時のテクスチャを返す.
	/// </summary>
	public Texture2D GetImageErrorTexture()
	{
		return imageErrorTexture;
	}

	private static EaAvatarPartsIconManager instance = null;
	private Dictionary<string, EaNativeIconLoader> loaderTable = new Dictionary<string, EaNativeIconLoader>();

	private IAssetLoader imageErrorLoader = null;
	private Texture2D imageErrorTexture = null;
}

/*
 * Loads one image through ResourceManager and shows it on a UITexture. Load picks a cached or a
 * download loader. Update polls that loader, wraps the finished image in a new material, and sets
 * it on the texture. SetMaterialToTexture can also resize the widget to the image's aspect.
 * OnDestroy routes through the virtual Destroy so subclasses free their own resources.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;

using Object = UnityEngine.Object;
using Material = UnityEngine.Material;

/// <summary>
/// バナー.
/// </summary>
public class EaBannerView  : MonoBehaviour
{
	/// <summary>
	/// バナー.
	/// </summary>
	public UITexture bannerTex;

	/// <summary>
	/// アプリイメージか.
	/// </summary>
	public bool isAppImage;

	/// <summary>
	/// アス比を同期するか
	/// </summary>
	public bool isSyncAspect = true;

	/// <summary>
	/// 初期化処理画像.
	/// </summary>
	public string initilizePath = string.Empty;

	/// <summary>
	/// ローダー.
	/// </summary>
	protected IAssetLoader loader;

	/// <summary>
	/// Banner material.
	/// </summary>
	protected UnityEngine.Material bannerMat;

	/// <summary>
	/// ロード完了時に表示状態にするか.
	/// </summary>
	public bool isLoadEndVisible = true;

	/// <summary>
	/// 初期化処理.
	/// </summary>
	private void Start()
	{
		// Falls back to a UITexture on the same object when none is assigned.
		if(null == bannerTex) {
			bannerTex = this.gameObject.GetComponent<UITexture>();
		}
		if (string.IsNullOrEmpty(initilizePath) == false) {
			Load(initilizePath);
		}
	}

	/// <summary>
	/// 破棄処理.
	/// </summary>
	private void OnDestroy()
	{
		// Destroy is virtual, so a subclass override runs here too.
		Destroy();
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public virtual void Destroy()
	{
		if (bannerMat != null) {
			bannerMat.mainTexture = null;
			bannerMat = null;
		}
		if (loader != null) {
			Torteza.Resource.ResourceManager.RemoveActiveAssetLoader(loader);
			loader = null;
		}
	}

	/// <summary>
	/// サーバーから画像ファイルを読み込み、設定.
	/// </summary>
	/// <param name="fileName">画像ファイル名.</param>
	public virtual IAssetLoader Load(string fileName, bool isSavedStorage = false)
	{
		// An empty name returns null and leaves the loader field untouched.
		if(string.IsNullOrEmpty(fileName) == true) {
			return null;
		}
		// isAppImage selects the app-image cache/download pair; otherwise the server-image pair is
		// used. Either way, the cache is preferred when it exists.
		if (isAppImage == true) {
			if (Torteza.Resource.ResourceManager.ExitsCacheForAppImage(fileName) == true) {
				loader = Torteza.Resource.ResourceManager.LoadAsyncCacheForAppImage(fileName);
			} else {
				loader = Torteza.Resource.ResourceManager.LoadWebContentsDownload(fileName);
			}
		} else {
			if(Torteza.Resource.ResourceManager.ExitsCacheForServerImage(fileName) == true) {
				loader = Torteza.Resource.ResourceManager.LoadAsyncCacheForServerImage(fileName);
			} else {
				// isSavedStorage is used only on this server-download branch.
				loader = Torteza.Resource.ResourceManager.LoadImagesDownload(fileName, string.Empty , isSavedStorage );
			}
		}
		// The loader is also kept in the field so that Update polls it.
		return loader;
	}

	/// <summary>
	/// バナーを表示または非表示.
	/// </summary>
	public void SetVisible(bool _visible)
	{
		// Visibility is changed through alpha, so the object stays active.
		if ( bannerTex != null ) {
			if ( _visible ) {
				bannerTex.alpha = 1.0f;
			} else {
				bannerTex.alpha = 0.0f;
			}
		}
	}

	/// <summary>
	/// 読み込み完了したかどうか.
	/// </summary>
	/// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
	public bool IsDone() {
		// This becomes true only after a successful load; an error leaves it false.
		return bannerMat != null;
	}

	/// <summary>
	/// 毎フレーム更新.
	/// </summary>
	private void Update()
	{
		if (loader != null) {
			bool isLoadEnd = false;
			// An error ends polling without creating a material.
			if (loader.IsError) {
				AppDebug.Log.Warning("[EaBannerView] error");
				isLoadEnd = true;
			} else if (loader.IsDone) {
				var img = loader.Image;

				bannerMat = new UnityEngine.Material(EaUtility.GetUiDefaultShader());
				bannerMat.mainTexture = img;
				SetMaterialToTexture(bannerMat);
				isLoadEnd = true;
			}
			if (isLoadEnd) {
				Torteza.Resource.ResourceManager.RemoveActiveAssetLoader(loader);
				loader = null;
				// The banner is hidden after loading ends whenever isLoadEndVisible is false, and
				// this applies to the error case too.
				if (isLoadEndVisible == false) {
					SetVisible(false);
				}
			}
		}
	}

	/// <summary>
	/// テクスチャにマテリアルを設定.
	/// </summary>
	/// <param name="mat"></param>
	protected void SetMaterialToTexture(Material mat)
	{
		bannerTex.material = mat;
		if (isSyncAspect) {
			// For a wide image the widget width is kept: a 400x200 texture with width 300 gives a
			// scale of 0.5 and a height of 150. Tall or square images keep the height instead:
			// 200x400 with height 300 gives a width of 150. The int cast truncates.
			if (mat.mainTexture.width > mat.mainTexture.height) {
				var scale = (float)mat.mainTexture.height / (float)mat.mainTexture.width;
				float height = (float)(bannerTex.width * scale);
				bannerTex.height = (int)height;
			} else {
				var scale = (float)mat.mainTexture.width / (float)mat.mainTexture.height;
				float width = (float)(bannerTex.height * scale);
				bannerTex.width = (int)width;
			}
		}
	}
}

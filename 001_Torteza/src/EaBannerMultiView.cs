/*
 * Shows several downloaded images on one UITexture and rotates them on a timer. Start queues every
 * path, and Load records each loader. Each frame, ProcessLoadFile turns finished loaders into
 * materials, and ProcessChangeBanner cycles through those materials. materialList is the shared
 * state between the two steps: it is filled in the order loads finish and read by index when
 * switching.
 */
using System.Collections.Generic;
using Torteza.Resource.AssetLoader;

/// <summary>
/// バナー(複数枚のバナー切り替え可能).
/// </summary>
public class EaBannerMultiView : EaBannerView
{
	/// <summary>
	/// 読み込みリスト.
	/// </summary>
	public List<string> initilizePathList = new List<string>();

	/// <summary>
	/// バナー切り替え時間.
	/// </summary>
	public float changeBannerTime = DEFAULT_CHANGE_BANNER_SECONDS;

	/// <summary>
	/// The default change banner seconds.
	/// </summary>
	protected const float DEFAULT_CHANGE_BANNER_SECONDS = 5.0f;

	/// <summary>
	/// ローダーリスト.
	/// </summary>
	private List<IAssetLoader> loaderList = new List<IAssetLoader>();

	/// <summary>
	/// 現在のバナー番号.
	/// </summary>
	protected int currentBannerIndex = 0;

	/// <summary>
	/// The material list.
	/// </summary>
	private List<UnityEngine.Material> materialList = new List<UnityEngine.Material>();

	/// <summary>
	/// 削除対象ローダーリスト.
	/// </summary>
	private List<IAssetLoader> removeLoaderList = new List<IAssetLoader>();

	/// <summary>
	/// 切替時間保持用変数.
	/// </summary>
	protected float changeTimeSpan;

	/// <summary>
	/// 初期化処理.
	/// </summary>
	private void Start()
	{
		// Loading starts here only when bannerTex was left unassigned. initilizePath from the base
		// class is appended so it loads together with the list entries.
		if (bannerTex == null) {
			bannerTex = gameObject.GetComponent<UITexture>();
			if (string.IsNullOrEmpty(initilizePath) == false) {
				initilizePathList.Add(initilizePath);
			}
			LoadList(initilizePathList);
		}
	}

	/// <summary>
	/// 破棄処理.
	/// </summary>
	public override void Destroy()
	{
		// Detaches textures from the materials this class created, then releases any loaders that
		// are still pending.
		foreach (var mat in this.materialList) {
			mat.mainTexture = null;
		}
		this.materialList.Clear();
		foreach (var loader in loaderList) {
			Torteza.Resource.ResourceManager.RemoveActiveAssetLoader(loader);
		}
		loaderList.Clear();
	}

	/// <summary>
	/// サーバーから画像ファイルを読み込み.
	/// </summary>
	/// <param name="fileName">画像ファイル名.</param>
	public override IAssetLoader Load(string fileName, bool isSavedStorage = false)
	{
		var loader = base.Load(fileName, isSavedStorage);
		// A null loader (empty file name) is not tracked, so nothing polls it.
		if (loader != null) {
			loaderList.Add(loader);
		}
		return loader;
	}

	/// <summary>
	/// サーバーから画像ファイルリストを読み込み.
	/// </summary>
	/// <param name="fileNameList">画像ファイル名リスト.</param>
	public void LoadList(List<string> fileNameList)
	{
		foreach (var fileName in fileNameList) {
			Load(fileName);
		}
	}

	/// <summary>
	/// 毎フレーム更新.
	/// </summary>
	private void Update()
	{
		ProcessLoadFile();
		ProcessChangeBanner();
	}

	/// <summary>
	/// ファイルロードの処理.
	/// </summary>
	protected void ProcessLoadFile()
	{
		// Finished loaders are collected first and removed after the loop, because loaderList
		// cannot change while foreach walks it.
		removeLoaderList.Clear();
		foreach (var loader in loaderList) {
			bool isLoadEnd = false;
			// A failed load adds no material and is simply dropped.
			if (loader.IsError) {
				AppDebug.Log.Warning("[EaBannerView] error");
				isLoadEnd = true;
			} else if (loader.IsDone) {
				var img = loader.Image;
				var newMat = new UnityEngine.Material(EaUtility.GetUiDefaultShader());
				newMat.mainTexture = img;
				this.materialList.Add(newMat);

				// The first image to finish is shown at once, with the index and the timer reset.
				// Later images only join the rotation.
				if (bannerTex.material == null) {
					// 1つもセットされていない場合は先頭をセット.
					SetMaterialToTexture(newMat);
					currentBannerIndex = 0;
					changeTimeSpan = changeBannerTime;
				}

				isLoadEnd = true;
			}
			if (isLoadEnd) {
				// 破棄候補のリストに追加.
				removeLoaderList.Add(loader);
			}
		}
		// Loader削除.
		foreach (var loader in removeLoaderList) {
			Torteza.Resource.ResourceManager.RemoveActiveAssetLoader(loader);
			loaderList.Remove(loader);
		}
		removeLoaderList.Clear();
	}

	/// <summary>
	/// バナー切替の処理.
	/// </summary>
	protected void ProcessChangeBanner()
	{
		// Rotation needs a positive interval and at least two materials. With one image, or with
		// changeBannerTime at 0, the first image stays.
		if (changeBannerTime > 0.0f && materialList.Count > 1) {
			changeTimeSpan -= UnityEngine.Time.deltaTime;
			if (changeTimeSpan <= 0.0f) {
				// バナー切り替え.
				currentBannerIndex++;
				// Wraps around; for example, with 3 materials, index 2 goes to 3 and then back to
				// 0.
				if (currentBannerIndex >= materialList.Count) {
					currentBannerIndex = 0;
				}
				SetMaterialToTexture(materialList[currentBannerIndex]);
				// The timer restarts at the full interval, and any overshoot from this frame is
				// discarded.
				changeTimeSpan = changeBannerTime;
			}
		}
	}
}

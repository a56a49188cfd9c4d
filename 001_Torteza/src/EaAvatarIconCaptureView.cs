/*
 * Renders a copy of an avatar into an off-screen texture and saves it as a square icon file.
 * Capture stores the source avatar and group id and starts a state machine that Update advances at
 * most one step per frame. The steps clone and pose the model, wait for it to load, point the
 * camera at a render texture, then composite the middle square over a job background and under a
 * frame, write the file to the cache directory, and clean up. Static helpers build icon paths from
 * the group id and delete saved icons.
 */
using UnityEngine;
using Torteza.Resource;
using Torteza.ea;

/// <summary>
/// アバターアイコンのキャプチャ描画
/// </summary>
public class EaAvatarIconCaptureView : MonoBehaviour
{
	// スクリーンショットファイルの形式
	public enum CaptureFormat
	{
		Jpeg = 0,		// Jpeg形式
		Png,			// Png形式
	}

	public Camera IconCamera;		// キャプチャカメラ

	private const float	 DELAY_SECONDS		= 0.5f;	// キャプチャ待ち時間
	private const int	 RENDER_SIZE_WIDTH	= 160;	// 描画サイズ横幅
	public  const int	 ICON_SIZE_WIDTH	= 160;	// アイコンサイズ横幅
	public  const int	 ICON_SIZE_HEIGHT	= 160;	// アイコンサイズ高さ
	
	// Properties =======================================
	public RenderTexture texture { get; private set; }	// キャプチャテクスチャ

	// ステータス
	private enum State
	{
		None = 0,			// なし
		SetupModel,			// モデル初期化中
		StartCapture,		// キャプチャ開始
		WaitLoad,			// 読み込み待ち
		Save,				// テクスチャへの保存
		Finish				// 終了
	}

	private int					setGroupId	= 1;		// キャプチャ対象のセットグループ
	private State				state;					// 現在の状態
	private AvatarObject		baseAvatarObj;			// ベースアバター
	private AvatarObject		cloneAvatarObj;			// コピーしたアバター
	private int					renderHeight = 0;		// レンダリング高さ値
	private bool				isSaving;				// 保存中フラグ
	private float				delayTime;				// キャプチャ後保存までの待ち時間

	/// <summary>
	/// 初期化.
	/// </summary>
	void Start()
	{
		// renderHeight keeps the screen's height-to-width ratio at a width of 160, and the
		// orthographic size is scaled relative to a ratio of 1.5. On a 640×960 screen the ratio is
		// 1.5, renderHeight is 240 and the size is unchanged. Without a camera, renderHeight stays
		// 0.
		if (this.IconCamera != null)
		{
			// 画面のアスペクト比を求める
			float scrAspect = (float)(Screen.height) / (float)(Screen.width);
			
			// レンダーテクスチャの縦幅を作成したスクリーンから求める
			this.renderHeight = (int)(RENDER_SIZE_WIDTH * scrAspect);
			
			// フレームに合ったカメラサイズを設定する
			this.IconCamera.orthographicSize = this.IconCamera.orthographicSize * (scrAspect / 1.5f);
		}
	}

	/// <summary>
	/// キャプチャ更新.
	/// </summary>
	void Update()
	{
		if (this.delayTime > 0)
		{
			this.delayTime -= Time.deltaTime;
			if (this.delayTime <= 0)
			{
				this.delayTime = 0;
			}
		}

		// Capture sets SetupModel, and the steps then run in order on successive frames, with
		// StartCapture repeating until the clone has loaded. The state stays at Finish, so
		// IsEndCapture stays true until the next Capture. Its cleanup acts only once because it
		// nulls the fields it checks.
		switch (state)
		{
		case State.None :
			break;
			
		case State.SetupModel :
			// The clone is what gets posed, moved and later destroyed; the caller's avatar is only
			// read again for its job id.
			this.cloneAvatarObj = this.baseAvatarObj.Clone();
			this.cloneAvatarObj.gameObj.transform.parent        = this.transform;
			this.cloneAvatarObj.gameObj.transform.localScale    = Vector3.one;
			this.cloneAvatarObj.gameObj.transform.localRotation = Quaternion.Euler(new Vector3(0, -160, 0));
			
			this.state = State.StartCapture;
			break;
			// キャプチャ開始
		case State.StartCapture :
			if (this.cloneAvatarObj.IsLoadDone())
			{
				// 武器を外す
				this.cloneAvatarObj.RemoveWeapon();
				
				// IDLE
				this.cloneAvatarObj.PlayMotion(CharObject.Motions.IdlingIcon);
				this.cloneAvatarObj.SetVisible(true);
				this.cloneAvatarObj.SetLayer(LayerMask.NameToLayer("Icon3D"));
				
				// モデル位置
				Vector3 pos = this.cloneAvatarObj.GetBoneHeadObject().transform.localPosition;
				pos.z = -600;
				pos.y += 3.4f;
				// The head bone's local offset is negated, with Z forced to 600 and Y lowered a
				// further 3.4. A head at (0, 150, 10) puts the model at (0, -153.4, 600).
				this.cloneAvatarObj.gameObj.transform.localPosition = pos * -1;
				
				// From here on the camera renders into a 160 by renderHeight texture with a 32-bit
				// depth buffer, and the Save step reads it on the next frame.
				this.texture = new RenderTexture(RENDER_SIZE_WIDTH, this.renderHeight, 32);
				this.texture.enableRandomWrite = false;
				this.IconCamera.targetTexture  = this.texture;		// キャプチャカメラのターゲットテクスチャ設定
				this.IconCamera.enabled        = true;				// キャプチャ開始				
				
				// テクスチャの保存
				this.delayTime = DELAY_SECONDS;
				this.state = State.Save;
			}
			break;
			// テクスチャの保存判定.
		case State.Save :
			// なぜか保存判定で保存する間隔を開けることによってちゃんと二枚目以降も生きたテクスチャを保存できる様になる
			int jobId = this.baseAvatarObj.GetJobID();
			// The source avatar's job id picks the background, and the icon is always written as
			// Jpeg.
			this.SaveTexture(jobId, CaptureFormat.Jpeg);
			this.state = State.Finish;
			break;
			// 終了処理
		case State.Finish :
			if (this.cloneAvatarObj != null)
			{
				this.cloneAvatarObj.Destroy();
				this.cloneAvatarObj  = null;
				this.baseAvatarObj   = null;
			}
			// キャプチャ対象をnullにする
			if (this.texture != null)
			{
				// Detaching the texture and disabling the camera stop further rendering. The null
				// texture is what SaveTexture treats as nothing to save.
				this.IconCamera.targetTexture = null;
				this.texture                  = null;
				// キャプチャ停止
				this.IconCamera.enabled = false;
			}
			break;
		}
	}
	
	/// <summary>
	/// 破棄.
	/// </summary>
	public void Destroy()
	{
		UnityEngine.Object.Destroy(this.gameObject);
	}

	/// <summary>
	/// キャプチャ開始
	/// </summary>
	/// <param name="_avatarObj"> アバター情報 </param>
	/// <param name="_setGroupId"> キャプチャ対象のセットグループ </param>
	public void Capture(AvatarObject _avatarObj, int _setGroupId)
	{
		this.baseAvatarObj = _avatarObj;
		this.setGroupId = _setGroupId;
		this.state = State.SetupModel;
	}

	/// <summary>
	/// キャプチャ終了判定
	/// </summary>
	/// <returns></returns>
	public bool IsEndCapture()
	{
		if (state == State.Finish)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// キャプチャしたアバターアイコンのセットグループ獲得
	/// </summary>
	/// <returns></returns>
	public int GetCaptureSetGroupID()
	{
		return setGroupId;
	}




// =====================================================================================================
//===========Function
// =====================================================================================================
	/// <summary>
	/// テクスチャの保存
	/// </summary>
	private void SaveTexture(int jobId, CaptureFormat format)
	{
		// Does nothing when there is no captured texture or while isSaving is set.
		if (this.texture != null && !this.isSaving)
		{
			this.isSaving = true;
			
			Texture2D frameTexture = Resources.Load("texture/avatar/avatar_frame") as Texture2D;
			// The background is chosen by the job id written with two digits, so job 3 loads
			// texture/avatar/avatar_03.
			Texture2D bgTexture    = Resources.Load(string.Format("texture/avatar/avatar_{0:D2}", jobId)) as Texture2D;
			// テクスチャ表示位置の格納
			int y = (this.renderHeight - RENDER_SIZE_WIDTH) / 2;

			// キャプチャしたテクスチャを綺麗な画像に加工・合成
			RenderTexture.active = this.texture;
			Texture2D capTexture = new Texture2D(RENDER_SIZE_WIDTH, RENDER_SIZE_WIDTH, TextureFormat.ARGB32, false);
			// ReadPixels copies from RenderTexture.active, so that must be set first. The source
			// row y = (renderHeight - 160) / 2 centres the square; for a height of 240 it is 40.
			capTexture.ReadPixels(new Rect(0, y, RENDER_SIZE_WIDTH, RENDER_SIZE_WIDTH), 0, 0);

			Color32[] colors1;
			Color32[] colors2 = bgTexture.GetPixels32();
			Color32[] colors3 = capTexture.GetPixels32();
			Color32[] colors4 = frameTexture.GetPixels32();

			// The capture is laid over the background, then the frame over that result.
			// BlendColors indexes both arrays by the first one's length, so all three textures
			// must hold 160×160 = 25600 pixels.
			colors1 = BlendColors(colors2, colors3);
			colors1 = BlendColors(colors1, colors4);

			Texture2D iconTexture = new Texture2D(ICON_SIZE_WIDTH, ICON_SIZE_HEIGHT, TextureFormat.ARGB32, false);
			iconTexture.SetPixels32(colors1);
			iconTexture.Apply();

			byte[] pngData = null;
			switch(format) {
				default :
					pngData = iconTexture.EncodeToJPG();
					break;
				case CaptureFormat.Png :
					pngData = iconTexture.EncodeToPNG();
					break;
			}
			
			// 出力フォルダが無かったら作る
			var path = GetCaptureIconDirectory();
			if (System.IO.Directory.Exists(path) == false)
			{
				System.IO.Directory.CreateDirectory(path);
			}
			
			// Png出力
			var filePath = GetCaptureIconFullPath(this.setGroupId, format);
			// An existing icon for the same group and format is deleted, then replaced.
			if (System.IO.File.Exists(filePath) == true)
			{
				File.Delete(filePath);
			}
			System.IO.File.WriteAllBytes(filePath, pngData);
			
			// オブジェクト破棄
			Object.DestroyImmediate(capTexture);
			RenderTexture.active = null;
			
			this.isSaving = false;
		}
	}

	/// <summary>
	/// 色合成
	/// </summary>
	/// <param name="srcColors"></param>
	/// <param name="destColors"></param>
	/// <returns></returns>
	private Color32[] BlendColors(Color32[] srcColors, Color32[] destColors)
	{
		// Composites each destColors pixel over the srcColors pixel: alpha = dA + (1 − dA)·sA, and
		// each channel is the alpha-weighted sum divided by that alpha. An opaque dest pixel wins
		// outright. A dest alpha of 0.5 over an opaque source gives alpha 1 and half of each
		// colour.
		Color32[] result = new Color32[srcColors.Length];

		for (int i = 0; i < srcColors.Length; i++)
		{
			Color32 srcColor = srcColors[i];
			Color32 destColor = destColors[i];

			// ピクセル透明度の加算値を求めたりごちゃごちゃした取得
			float srcAlpha = srcColor.a / 255f;
			float destAlpha = destColor.a / 255f;

			Color blendColor;
			blendColor = new Color();

			float bA = destAlpha + (1f - destAlpha) * srcAlpha;
			blendColor.r = (((destColor.r / 255f) * destAlpha) + ((srcColor.r / 255f) * (1 - destAlpha) * srcAlpha)) / bA;
			blendColor.g = (((destColor.g / 255f) * destAlpha) + ((srcColor.g / 255f) * (1 - destAlpha) * srcAlpha)) / bA;
			blendColor.b = (((destColor.b / 255f) * destAlpha) + ((srcColor.b / 255f) * (1 - destAlpha) * srcAlpha)) / bA;
			blendColor.a = bA;
			result[i] = new Color32((byte)(blendColor.r * 255.0f), (byte)(blendColor.g * 255.0f), (byte)(blendColor.b * 255.0f), (byte)(blendColor.a * 255.0f));
		}

		return result;
	}

	/// <summary>
	/// キャプチャしたアバターアイコンの削除
	/// </summary>
	public static void DeleteCaptureIcon()
	{
		// Group ids run from 1 to SET_GROUP_MAX inclusive, and only the Jpeg file of each is
		// removed.
		for (int i = 1; i <= EaAvatarBaseUtility.SET_GROUP_MAX; i ++)
		{
			var iconFilePath = GetCaptureIconFullPath(i); 
			if (System.IO.File.Exists(iconFilePath))
			{
				File.Delete(iconFilePath);
			}
		}
	}
		
	/// <summary>
	/// キャプチャしたアバターアイコンのファイルパス取得
	/// </summary>
	public static string GetCaptureIconDirectory()
	{
		var iconDir = EaUtility.GetCachePath() + "avatar/icon";
		return iconDir;
	}

	/// <summary>
	/// キャプチャしたアバターアイコンのURL取得
	/// </summary>
	/// <param name="_setGroupId"> セットグループID </param>
	/// <returns></returns>
	public static string GetCaptureIconPath(int _setGroupId)
	{
		// The path is relative to the cache path and always uses the Jpeg name, e.g.
		// avatar/icon/face_icon_3.jpg for group 3.
		var path = "avatar/icon/" + GetIconFileName(_setGroupId, CaptureFormat.Jpeg);
		return path;
	}

	/// <summary>
	/// キャプチャしたアバターアイコンのフルパスの取得
	/// </summary>
	/// <param name="_setGroupId"> セットグループID </param>
	/// <returns></returns>
	public static string GetCaptureIconFullPath(int _setGroupId)
	{
		return GetCaptureIconFullPath(_setGroupId, CaptureFormat.Jpeg);
	}

	/// <summary>
	/// キャプチャしたアバターアイコンのフルパスの取得
	/// </summary>
	/// <param name="_setGroupId">セットグループID</param>
	/// <param name="format"></param>
	/// <returns></returns>
	public static string GetCaptureIconFullPath(int _setGroupId, CaptureFormat format)
	{
		var path = GetCaptureIconDirectory();
		var fullPath = path + "/" + GetIconFileName(_setGroupId, format);

		return fullPath;
	}

	/// <summary>
	/// アバタアイコン用ファイル名の取得
	/// </summary>
	/// <param name="_setGroupId"> セットグループID </param>
	/// <returns></returns>
	private static string GetIconFileName(int _setGroupId, CaptureFormat format)
	{
		string ext;
		switch (format)
		{
			default:
				ext = ".jpg";
				break;
			case CaptureFormat.Png:
				ext = ".png";
				break;
		}

		// Group 3 as Png gives face_icon_3.png; any other format gets .jpg.
		return "face_icon_" + _setGroupId + ext;
	}
}

/*
 * Captures the screen to a PNG file through one MonoBehaviour host, which is created on first use
 * if none has awoken. CaptureFullAsync picks the save path and a crop rectangle, then starts a
 * coroutine. The coroutine shows an info layout, waits for the frame to finish, reads the pixels,
 * replaces any existing file and clears the busy flag. isFinished stops a second capture from
 * starting while one runs, and the static getters report on the current instance. Clear deletes
 * the file and destroys the host.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using Torteza.Net;
using Gui;

public class AppCapture : MonoBehaviour
{
	#region Constants
	/// <summary>オブジェクト名定数</summary>
	private const string OBJECT_NAME = "AppCapture";
	#endregion

	#region private

	private static GameObject gameObj;
	/// <summary>スクショを保存するパス</summary>
	private string savePath;

	/// <summary>
	/// Starts true, so IsFinishedCaptue reports idle before any capture has run.
	/// </summary>
	private bool isFinished = true;
	#endregion

	#region Method
	/// <summary>インスタンス</summary>
	private static AppCapture instance = null;

	private void Awake()
	{
		instance = this;
		gameObj = this.gameObject;
	}

	/// <summary>
	/// The file is deleted before instance is nulled, because DeleteSaveFile finds the path through
	/// instance.
	/// </summary>
	public static void Clear()
	{
		if (gameObj != null)
		{
			DeleteSaveFile();

			Destroy(gameObj);
			gameObj = null;
			instance = null;
		}
	}

	public static void CaptureFullAsync(string _savePath = null, string runningUrl = null)
	{
		int width = UnityEngine.Screen.width;
		int height = UnityEngine.Screen.height;

		if (instance == null)
		{
		instance = CreateInstance();
		}

		// A call made while a capture runs is dropped, so the running capture keeps its path.
		if (instance.isFinished == false) return;

		if(_savePath == null)
		{
			instance.savePath = GetDefaultSaveFileFullPath();
		}
		else
		{
			instance.savePath = _savePath;	
		}

		if ( runningUrl == null )
		{
			runningUrl = Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.RUNNING );
		}
		
		instance.isFinished = false;
		Rect rect = new Rect(0, 0, (float)width, (float)height);
		// Tall screens are cut to a centered band 1.5 times the width: 1080x1920 gives a band 1620
		// tall starting 150 from the edge. Because the band is centered, that offset is the same
		// from top or bottom. Wider screens keep the full frame.
		if (height > width * 1.5f)
		{
			rect.y = (int)((height - (width * 1.5f)) / 2);
			rect.height = (int)(width * 1.5f);
		}
		instance.StartCoroutine(instance.CaptureSizeASync(rect, runningUrl));
	}

	public static bool IsFinishedCaptue()
	{
		if (instance == null)
		return true;
	
		return instance.isFinished;
	}

	public static string GetSaveFileFullPath()
	{
		if (instance == null)
		return null;

		return instance.savePath;
	}

	public static string GetDefaultSaveFileFullPath()
	{
		string fileName = "capture.png";

		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return NativeSystemInfo.DocumentsPath + "/" + fileName;
		} else if (Application.platform == RuntimePlatform.Android) {
			return Application.persistentDataPath + "/" + fileName;
		} else {
			return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "/" + fileName;
		}
	}
	public static void DeleteSaveFile()
	{
		if (instance == null || string.IsNullOrEmpty(instance.savePath))
			return;

		if (System.IO.File.Exists(instance.savePath))
		{
			System.IO.File.Delete(instance.savePath);
		}
	}

	public static bool IsExitsSaveFile()
	{
		if (instance != null && instance.savePath != null)
		{
			return System.IO.File.Exists(instance.savePath);
		}

		return false;
	}

	private static AppCapture CreateInstance()
	{
		GameObject obj = new GameObject();
		gameObj = Instantiate(obj) as GameObject;
		gameObj.name = OBJECT_NAME;

		// Adding the component by name works only while OBJECT_NAME matches this class's name.
		gameObj.AddComponent(OBJECT_NAME);

		instance = gameObj.GetComponent<AppCapture>();

		return instance;
	}

	#region CoRoutine
	/// <summary>
	/// キャプチャする非同期処理
	/// </summary>
	IEnumerator CaptureSizeASync(Rect rect, string runningUrl)
	{
		LayoutManager lm = LayoutManager.GetInstance();
		lm.OpenInfo(runningUrl);
		yield return new WaitForSeconds(0.1f);
		// ReadPixels must read the finished frame, so the read waits for end of frame.
		yield return new WaitForEndOfFrame();

		Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.ARGB32, false);
		tex.ReadPixels(rect, 0, 0);
		tex.Apply();

		byte[] bytes = tex.EncodeToPNG();
		Destroy(tex);

		// Any old file at savePath is removed before the new bytes are written.
		DeleteSaveFile();
		System.IO.File.WriteAllBytes(savePath, bytes);

		isFinished = true;
		lm.CloseInfo("[AppCapture] CaptureSizeASync");
	}
	#endregion
	#endregion
}

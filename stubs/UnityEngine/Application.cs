// Stand-in for the Unity engine: Application, the running player (an Android device) and its folders.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		IPhonePlayer = 8,
		Android = 11,
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal const int DefaultFrameRate = 30;
		internal static LogCallback logCallback;

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.Android; }
		}

		// The Unity version the game was built with; the game puts it in its asset bundle paths.
		public static string unityVersion
		{
			get { return "4.6.9f1"; }
		}

		// Frames per second; the frame loop advances Time by 1/targetFrameRate per frame.
		public static int targetFrameRate { get; set; } = DefaultFrameRate;

		// The folders of the device, under EngineLoop.DataFolder, created when first asked for.
		public static string dataPath
		{
			get { return Folder("Assets"); }
		}

		public static string persistentDataPath
		{
			get { return Folder("files"); }
		}

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		// Beside the Resources folder, as in the game's project.
		public static string streamingAssetsPath
		{
			get { return Path.Combine(Path.GetDirectoryName(EngineLoop.ResourcesFolder), "StreamingAssets"); }
		}

		static string Folder(string name)
		{
			string path = Path.Combine(EngineLoop.DataFolder, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static void RegisterLogCallback(LogCallback handler)
		{
			logCallback = handler;
		}

		// The player ends at the end of the current frame (EngineLoop.HasQuit then says so).
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			EngineLoop.RequestQuit();
		}

		// No browser here: the URL is logged, and kept for whoever checks what was opened.
		public static void OpenURL(string url)
		{
			LastOpenedUrl = url;
			Debug.Log("Application.OpenURL " + url);
		}

		public static string LastOpenedUrl { get; private set; }

		internal static void Reset()
		{
			logCallback = null;
			LastOpenedUrl = null;
			targetFrameRate = DefaultFrameRate;
		}
	}
}

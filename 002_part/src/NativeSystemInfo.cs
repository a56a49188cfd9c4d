/*
 * Exposes Android device and app details to Unity code through a Java system-info object and a
 * phone-info Java class: version, locale, OS version, screen size, heap figures, free storage,
 * saved account values and hardware-acceleration settings. GetInstance creates one instance on its
 * own GameObject, then sends the build target and an optional server target to Java. The static
 * setters forward to Java only once that instance exists. Initialize must run before Version,
 * Locale, DeviceOs or LowSpecAndroidOS reflect the device. The badge, notification and iOS-named
 * members return fixed defaults.
 */
using UnityEngine;

public class NativeSystemInfo : MonoBehaviour
{
	public enum AndroidHeap
	{
		LINUX_ALL,
		LINUX_FREE,
		NATIVE_ALL,
		NATIVE_FREE,
		DALVIK_ALL,
		DALVIK_FREE
	}

	/// <summary>
	/// IsLowerLimitFreeStorage compares the Java free-storage figure against this: 99.5 counts as
	/// low, 100.0 does not.
	/// </summary>
	public const double LIMIT_FREE_STORAGE_SIZE = 100.0;

	/// <summary>
	/// Server target codes for SetServerTarget, sent to Java as the strings "0", "1" and "2".
	/// </summary>
	public const int SERVER_TARGET_JAPAN = 0;

	public const int SERVER_TARGET_KOREA = 1;

	public const int SERVER_TARGET_AMERICA = 2;

	private AndroidJavaObject nativeInstance;

	private static NativeSystemInfo Instance = null;

	private static string ApplicationVersion;

	private static string ApplicationLocale;

	private static string debugDomain = null;

	private static int serverTarget = 0;

	public static string Version => ApplicationVersion;

	public static string Locale => ApplicationLocale;

	private static string _DeviceOs = string.Empty;

	public static string DeviceOs => _DeviceOs;

	private static string _DocumentsPath = string.Empty;

	public static string DocumentsPath => _DocumentsPath;

	private static string _CachesPath = string.Empty;

	public static string CachesPath => _CachesPath;

	private static string _UuId = string.Empty;

	/// <summary>
	/// Only Initialize sets this, and nothing here resets it to false.
	/// </summary>
	public static bool LowSpecAndroidOS = false;

	/// <summary>
	/// The arguments apply only on the first call, and later calls ignore them. A server target of
	/// -1 leaves it unset. Instance is assigned before SetBuildTarget runs so that its null check
	/// passes.
	/// </summary>
	public static NativeSystemInfo GetInstance(int buildTarget, int _serverTarget = -1)
	{
		if (Instance == null)
		{
			Instance = new GameObject("NativeSystemInfo").AddComponent<NativeSystemInfo>();
			SetBuildTarget(buildTarget);
			if (_serverTarget != -1)
			{
				SetServerTarget(_serverTarget);
			}
		}
		return Instance;
	}

	/// <summary>
	/// Runs when AddComponent builds the component: it creates the Java object, calls Init and
	/// clears the version until Initialize fills it.
	/// </summary>
	private NativeSystemInfo()
	{
		ApplicationVersion = string.Empty;
		nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
		nativeInstance.Call("Init");
	}

	~NativeSystemInfo()
	{
	}

	public static void SetBadgeNumber(int number)
	{
	}

	public static int GetBadgeNumber()
	{
		return 0;
	}

	/// <summary>
	/// Caches the Java UUID. A null or empty result is not cached, so the next call asks Java
	/// again.
	/// </summary>
	public string GetUUID()
	{
		if (string.IsNullOrEmpty(_UuId))
		{
			string text = string.Empty;
			text = nativeInstance.Call<string>("GetUUID");
			_UuId = text;
		}
		return _UuId;
	}

	public static void PrintLog(string log)
	{
		Debug.Log(log);
	}

	public static void FlushLog()
	{
	}

	/// <summary>
	/// OS versions starting "2." or "4.0." mark a low-spec device: "4.0.4" matches, while "4.1.2"
	/// and "4.03" do not.
	/// </summary>
	public void Initialize()
	{
		ApplicationVersion = nativeInstance.Call<string>("getVersionName");
		AndroidJavaClass androidJavaClass = new AndroidJavaClass("jp.co.torteza.util.PhoneInfo");
		ApplicationLocale = androidJavaClass.CallStatic<string>("getNativeLocale");
		_DeviceOs = androidJavaClass.CallStatic<string>("getNativeOsVersion");
		if (!string.IsNullOrEmpty(_DeviceOs) && (_DeviceOs.StartsWith("2.") || _DeviceOs.StartsWith("4.0.")))
		{
			LowSpecAndroidOS = true;
		}
	}

	public int GetVersionCode()
	{
		return nativeInstance.Call<int>("getVersionCode");
	}

	public string GetVersionName()
	{
		return nativeInstance.Call<string>("getVersionName");
	}

	public int GetWidth()
	{
		return nativeInstance.Call<int>("getWidth");
	}

	public int GetHeight()
	{
		return nativeInstance.Call<int>("getHeight");
	}

	public string GetPassword()
	{
		return nativeInstance.Call<string>("getPassword");
	}

	/// <summary>
	/// Each enum value maps to one Java getter, and any value outside the enum returns 0.
	/// </summary>
	public long GetAndroidHeapSize(AndroidHeap androidHeap)
	{
		long num = 0L;
		switch (androidHeap)
		{
		case AndroidHeap.LINUX_ALL:
			return nativeInstance.Call<long>("getLinuxHeapAll");
		case AndroidHeap.LINUX_FREE:
			return nativeInstance.Call<long>("getLinuxHeapFree");
		case AndroidHeap.NATIVE_ALL:
			return nativeInstance.Call<long>("getNativeHeapAll");
		case AndroidHeap.NATIVE_FREE:
			return nativeInstance.Call<long>("getNativeHeapFree");
		case AndroidHeap.DALVIK_ALL:
			return nativeInstance.Call<long>("getDalvikHeapAll");
		case AndroidHeap.DALVIK_FREE:
			return nativeInstance.Call<long>("getDalvikHeapFree");
		default:
			return num;
		}
	}

	/// <summary>
	/// Replaces nativeInstance with a fresh Java object that every later instance call then uses.
	/// False selects setNotFinishActivityOnPause.
	/// </summary>
	public void SetFinishActivityOnPause(bool flag)
	{
		nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
		nativeInstance.Call((!flag) ? "setNotFinishActivityOnPause" : "setFinishActivityOnPause");
	}

	public double GetFreeStorageSize(string path)
	{
		return nativeInstance.Call<double>("getFreeStorageSize", path);
	}

	public bool IsLowerLimitFreeStorage(string path)
	{
		double freeStorageSize = GetFreeStorageSize(path);
		// Strictly less than: a figure exactly at the limit is not low.
		if (freeStorageSize < LIMIT_FREE_STORAGE_SIZE)
		{
			return true;
		}
		return false;
	}

	public string GetAndroidDataPath()
	{
		return nativeInstance.Call<string>("getDataDirectory");
	}

	public bool SaveAccountForPlatform(string id, string pw)
	{
		return nativeInstance.Call<bool>("saveAccount", id, pw);
	}

	/// <summary>
	/// Both out values are always assigned from Java, and the result is true only when both are
	/// non-empty.
	/// </summary>
	public bool GetAccountForPlatform(out string id, out string pw)
	{
		bool result = false;
		id = nativeInstance.Call<string>("getAccountId");
		pw = nativeInstance.Call<string>("getAccountPassword");
		if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(pw))
		{
			result = true;
		}
		return result;
	}

	public bool SaveHardwareAcceleration(bool enabled)
	{
		return nativeInstance.Call<bool>("saveHardwareAcceleration", enabled);
	}

	public bool IsEnabledHardwareAcceleration()
	{
		return nativeInstance.Call<bool>("isEnabledHardwareAcceleration");
	}

	public string GetDocumentsPathForiOS()
	{
		return null;
	}

	public string GetCachesPathForiOS()
	{
		return null;
	}

	public static void RegistRemoteNotification()
	{
	}

	public static string GetDeviceToken()
	{
		return null;
	}

	/// <summary>
	/// Does nothing before GetInstance has created the instance. It creates the Java object if it
	/// is missing and passes the target as a decimal string.
	/// </summary>
	public static void SetBuildTarget(int target)
	{
		if (Instance != null)
		{
			if (Instance.nativeInstance == null)
			{
				Instance.nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
			}
			Instance.nativeInstance.CallStatic("SetBuildTarget", target.ToString());
		}
	}

	public static void SetServerTarget(int target)
	{
		if (Instance != null)
		{
			if (Instance.nativeInstance == null)
			{
				Instance.nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
			}
			Instance.nativeInstance.CallStatic("SetServerTarget", target.ToString());
		}
		// Stored even when no instance exists yet, unlike the build target.
		serverTarget = target;
	}

	public static void SetDebugDomain(string domain)
	{
		// Stored first, so GetDebugDomain returns it whether or not Java was told.
		debugDomain = domain;
		if (Instance != null)
		{
			if (Instance.nativeInstance == null)
			{
				Instance.nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
			}
			Instance.nativeInstance.CallStatic("SetDebugDomain", debugDomain);
		}
	}

	public static string GetDebugDomain()
	{
		return debugDomain;
	}
}

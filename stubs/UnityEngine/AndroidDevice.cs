// Stand-in for the device (the Android side of the app): the Java classes the game names, answering with values of
// this machine, and the device's messages to the game (UnitySendMessage), delivered on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class AndroidDevice
	{
		// The package's version (the manifest's versionName / versionCode).
		const string VersionName = "1.0.0";
		const int VersionCode = 1;

		static string folder;

		// Where the device keeps what outlives the app's data (its id, the saved account):
		// by default "device" in EngineLoop.DataFolder.
		public static string Folder
		{
			get { return folder ?? Path.Combine(EngineLoop.DataFolder, "device"); }
			set { folder = value; }
		}

		// What the game told the device (jp.co.torteza.ea.SystemInfo).
		public static string BuildTarget { get; internal set; }
		public static string ServerTarget { get; internal set; }
		public static string DebugDomain { get; internal set; }
		public static bool FinishActivityOnPause { get; internal set; }
		public static bool HardwareAcceleration { get; internal set; }

		static readonly object sync = new object();
		static readonly List<Message> pending = new List<Message>();
		static GameObject pump;

		internal class Message
		{
			internal string ObjectName;
			internal string Method;
			internal string Text;
			internal object Sender;
		}

		// As the device does: the message reaches the object's method on the next frame (or at DeliverMessages).
		internal static void Post(string gameObjectName, string methodName, string message, object sender)
		{
			lock (sync)
			{
				pending.Add(new Message { ObjectName = gameObjectName, Method = methodName, Text = message ?? string.Empty, Sender = sender });
			}
			if (pump == null)
			{
				pump = new GameObject("AndroidDeviceMessages");
				pump.AddComponent<MessagePump>();
			}
		}

		// Drops the messages of a sender not delivered yet (a web view that stops loading).
		internal static void Withdraw(object sender, string methodName)
		{
			lock (sync)
			{
				pending.RemoveAll(m => m.Sender == sender && m.Method == methodName);
			}
		}

		// Delivers every message waiting, in order: GameObject.Find(name).SendMessage(method, message).
		public static void DeliverMessages()
		{
			List<Message> now;
			lock (sync)
			{
				now = new List<Message>(pending);
				pending.Clear();
			}
			foreach (Message m in now)
			{
				GameObject target = GameObject.Find(m.ObjectName);
				if (target == null)
				{
					Debug.LogWarning("UnitySendMessage: object " + m.ObjectName + " not found (" + m.Method + ")");
					continue;
				}
				target.SendMessage(m.Method, m.Text);
			}
		}

		sealed class MessagePump : MonoBehaviour
		{
			void Update()
			{
				DeliverMessages();
			}
		}

		// Forgets what the device was told and the messages not delivered yet (the files in Folder stay),
		// for a test that starts the game again after EngineLoop.Reset.
		public static void Reset()
		{
			lock (sync)
			{
				pending.Clear();
			}
			BuildTarget = null;
			ServerTarget = null;
			DebugDomain = null;
			FinishActivityOnPause = false;
			HardwareAcceleration = false;
			AndroidWebView.Reset();
			AndroidAlertDialog.Reset();
			AndroidNotifications.Reset();
		}

		// A stable id of this device, made once and kept in Folder.
		public static string DeviceId
		{
			get { return KeptId("device_id"); }
		}

		// The path of a file the device keeps in Folder (the folder made if need be).
		internal static string FileInFolder(string name)
		{
			Directory.CreateDirectory(Folder);
			return Path.Combine(Folder, name);
		}

		// An id made once and kept in that file of Folder.
		internal static string KeptId(string name)
		{
			string file = FileInFolder(name);
			if (File.Exists(file))
			{
				string id = File.ReadAllText(file).Trim();
				if (id.Length > 0)
				{
					return id;
				}
			}
			string made = Guid.NewGuid().ToString();
			File.WriteAllText(file, made);
			return made;
		}

		// Java's form of the current culture ("ja_JP"); "en_US" where the machine sets none.
		public static string Locale
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentCulture;
				if (string.IsNullOrEmpty(culture.Name))
				{
					return "en_US";
				}
				return culture.Name.Replace('-', '_');
			}
		}

		// This machine's OS version ("6.1.0").
		public static string OsVersion
		{
			get { return Environment.OSVersion.Version.ToString(); }
		}

		// Megabytes free on the file system holding path (or its nearest existing folder).
		internal static double FreeStorageMegabytes(string path)
		{
			string dir = string.IsNullOrEmpty(path) ? Folder : Path.GetFullPath(path);
			while (!Directory.Exists(dir) && Path.GetDirectoryName(dir) != null)
			{
				dir = Path.GetDirectoryName(dir);
			}
			DriveInfo drive = new DriveInfo(dir);
			return drive.AvailableFreeSpace / (1024.0 * 1024.0);
		}

		static readonly Dictionary<string, Func<JavaPeer>> classes = new Dictionary<string, Func<JavaPeer>>
		{
			{ "jp.co.torteza.ea.SystemInfo", () => new SystemInfoPeer() },
			{ "jp.co.torteza.util.PhoneInfo", () => new PhoneInfoPeer() },
			{ "java.lang.Runtime", () => new RuntimePeer() },
			{ "net.gree.unitywebview.WebViewPlugin", () => new AndroidWebView.Peer() },
			{ "jp.co.torteza.ea.EaAlertDialog", () => new AndroidAlertDialog.Peer() },
			{ "jp.co.torteza.ea001.gp.free.GpFreeGCMNotification", () => new AndroidNotifications.PushPeer() },
			{ "jp.co.torteza.androidlocalpush.gp.free.GpFreeLocalPushPlugin", () => new AndroidNotifications.LocalPushPeer() },
		};

		internal static JavaPeer NewObject(string className, object[] args)
		{
			JavaPeer peer = Make(className);
			if (args.Length != 0)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor with " + args.Length + " argument(s) in class " + className);
			}
			return peer;
		}

		internal static JavaPeer FindClass(string className)
		{
			JavaPeer peer = Make(className);
			peer.ClassOnly = true;
			return peer;
		}

		static JavaPeer Make(string className)
		{
			Func<JavaPeer> make;
			if (className == null || !classes.TryGetValue(className, out make))
			{
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
			JavaPeer peer = make();
			peer.ClassName = className;
			return peer;
		}

		// jp.co.torteza.ea.SystemInfo: the app's and the machine's facts, the account kept on the device.
		sealed class SystemInfoPeer : JavaPeer
		{
			protected override object Invoke(string method, object[] args)
			{
				switch (method)
				{
				case "Init":
					NoArgs(method, args);
					return null;
				case "GetUUID":
					NoArgs(method, args);
					return DeviceId;
				case "getVersionName":
					NoArgs(method, args);
					return VersionName;
				case "getVersionCode":
					NoArgs(method, args);
					return VersionCode;
				case "getWidth":
					NoArgs(method, args);
					return Screen.width;
				case "getHeight":
					NoArgs(method, args);
					return Screen.height;
				case "getFreeStorageSize":
					return FreeStorageMegabytes(Arg<string>(method, args, 1, 0));
				case "getDataDirectory":
					NoArgs(method, args);
					Directory.CreateDirectory(Application.persistentDataPath);
					return Application.persistentDataPath;
				case "saveAccount":
					File.WriteAllLines(FileInFolder("account"), new string[] { Arg<string>(method, args, 2, 0) ?? string.Empty, Arg<string>(method, args, 2, 1) ?? string.Empty });
					return true;
				case "getAccountId":
					NoArgs(method, args);
					return AccountLine(0);
				case "getAccountPassword":
					NoArgs(method, args);
					return AccountLine(1);
				case "saveHardwareAcceleration":
					HardwareAcceleration = Arg<bool>(method, args, 1, 0);
					return true;
				case "isEnabledHardwareAcceleration":
					NoArgs(method, args);
					return HardwareAcceleration;
				case "setFinishActivityOnPause":
					NoArgs(method, args);
					FinishActivityOnPause = true;
					return null;
				case "setNotFinishActivityOnPause":
					NoArgs(method, args);
					FinishActivityOnPause = false;
					return null;
				}
				return base.Invoke(method, args);
			}

			protected override object InvokeStatic(string method, object[] args)
			{
				switch (method)
				{
				case "SetBuildTarget":
					BuildTarget = Arg<string>(method, args, 1, 0);
					return null;
				case "SetServerTarget":
					ServerTarget = Arg<string>(method, args, 1, 0);
					return null;
				case "SetDebugDomain":
					DebugDomain = Arg<string>(method, args, 1, 0);
					return null;
				}
				return base.InvokeStatic(method, args);
			}

			static string AccountLine(int index)
			{
				string file = Path.Combine(Folder, "account");
				if (!File.Exists(file))
				{
					return string.Empty;
				}
				string[] lines = File.ReadAllLines(file);
				return index < lines.Length ? lines[index] : string.Empty;
			}
		}

		// jp.co.torteza.util.PhoneInfo: locale and OS version of this machine.
		sealed class PhoneInfoPeer : JavaPeer
		{
			protected override object InvokeStatic(string method, object[] args)
			{
				switch (method)
				{
				case "getNativeLocale":
					NoArgs(method, args);
					return Locale;
				case "getNativeOsVersion":
					NoArgs(method, args);
					return OsVersion;
				}
				return base.InvokeStatic(method, args);
			}
		}

		// java.lang.Runtime: freeMemory is what this process may still allocate (the memory the runtime can use, less its heap).
		sealed class RuntimePeer : JavaPeer
		{
			protected override object Invoke(string method, object[] args)
			{
				switch (method)
				{
				case "freeMemory":
					NoArgs(method, args);
					return Math.Max(0L, GC.GetGCMemoryInfo().TotalAvailableMemoryBytes - GC.GetTotalMemory(false));
				}
				return base.Invoke(method, args);
			}

			protected override object InvokeStatic(string method, object[] args)
			{
				switch (method)
				{
				case "getRuntime":
					NoArgs(method, args);
					RuntimePeer runtime = new RuntimePeer();
					runtime.ClassName = ClassName;
					return runtime;
				}
				return base.InvokeStatic(method, args);
			}
		}
	}
}

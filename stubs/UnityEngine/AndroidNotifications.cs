// Stand-in for the device's notification services (the GCM push plug-in and the local push plug-in): no push service
// is reached from here. The device registers once under a token of its own, kept on the device; a push the player
// touched waits in the device's file push_id until the game clears it; local notifications are kept and logged.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class AndroidNotifications
	{
		// The game object the push plug-in reports to (given to Initialize).
		public static string PushObjectName { get; private set; }
		public static string DeviceToken { get; private set; }

		// Local notifications scheduled and not cancelled: id -> (time "yyyy-MM-dd HH:mm:ss", message).
		public static readonly Dictionary<string, KeyValuePair<string, string>> Scheduled = new Dictionary<string, KeyValuePair<string, string>>();

		internal static void Reset()
		{
			PushObjectName = null;
			DeviceToken = null;
			Scheduled.Clear();
		}

		// The push the player touched, waiting on the device.
		static string PushId()
		{
			string file = AndroidDevice.FileInFolder("push_id");
			return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
		}

		internal sealed class PushPeer : JavaPeer
		{
			protected override object Invoke(string method, object[] args)
			{
				switch (method)
				{
				case "Initialize":
					PushObjectName = Arg<string>(method, args, 1, 0);
					if (DeviceToken == null)
					{
						DeviceToken = AndroidDevice.KeptId("push_token");
					}
					return DeviceToken;
				case "HasPushID":
					NoArgs(method, args);
					return !string.IsNullOrEmpty(PushId());
				case "GetPushID":
					NoArgs(method, args);
					return PushId() ?? string.Empty;
				case "ClearPushID":
					NoArgs(method, args);
					File.Delete(AndroidDevice.FileInFolder("push_id"));
					return null;
				}
				return base.Invoke(method, args);
			}
		}

		internal sealed class LocalPushPeer : JavaPeer
		{
			protected override object InvokeStatic(string method, object[] args)
			{
				switch (method)
				{
				case "setNotification":
					Scheduled[Arg<string>(method, args, 3, 0)] = new KeyValuePair<string, string>(Arg<string>(method, args, 3, 1), Arg<string>(method, args, 3, 2));
					Debug.Log("local notification " + Arg<string>(method, args, 3, 0) + " at " + Arg<string>(method, args, 3, 1) + ": " + Arg<string>(method, args, 3, 2));
					return null;
				case "cancelNotification":
					Scheduled.Remove(Arg<string>(method, args, 1, 0));
					return null;
				}
				return base.InvokeStatic(method, args);
			}
		}
	}
}

// Stand-in for the device's notification services (the GCM push plug-in and the local push plug-in): no push service
// is reached from here; local notifications are kept, and a push or a registration is given by the start or a test.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class AndroidNotifications
	{
		// The game object the push plug-in reports to (given to Initialize), and the push id waiting to be read.
		public static string PushObjectName { get; private set; }
		public static string PendingPushId { get; set; }
		public static string DeviceToken { get; private set; }

		// Local notifications scheduled and not cancelled: id -> (time "yyyy-MM-dd HH:mm:ss", message).
		public static readonly Dictionary<string, KeyValuePair<string, string>> Scheduled = new Dictionary<string, KeyValuePair<string, string>>();

		internal static void Reset()
		{
			PushObjectName = null;
			PendingPushId = null;
			DeviceToken = null;
			Scheduled.Clear();
		}

		// The push service gives the device a token: the push game object's "registered" gets it on the next frame.
		public static void Register(string token)
		{
			DeviceToken = token;
			AndroidDevice.UnitySendMessage(PushObjectName, "registered", token);
		}

		internal sealed class PushPeer : JavaPeer
		{
			protected override object Invoke(string method, object[] args)
			{
				switch (method)
				{
				case "Initialize":
					// No token yet: registration with the push service never completes from this machine.
					PushObjectName = Arg<string>(method, args, 1, 0);
					return DeviceToken ?? string.Empty;
				case "HasPushID":
					NoArgs(method, args);
					return !string.IsNullOrEmpty(PendingPushId);
				case "GetPushID":
					NoArgs(method, args);
					return PendingPushId ?? string.Empty;
				case "ClearPushID":
					NoArgs(method, args);
					PendingPushId = null;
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

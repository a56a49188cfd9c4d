using UnityEngine;
using System.Runtime.InteropServices;

public class AppLocalNotification {
	private static string androidClassName = "jp.co.torteza.androidlocalpush.gp.free.GpFreeLocalPushPlugin";

#if UNITY_IPHONE
	[DllImport("__Internal")]
	private static extern void _Notify(string message, int hour, int minute, int second, int month, int day, int year);

	[DllImport("__Internal")]
	private static extern void _Cancel(string message);
#endif

	/// <summary>
	/// Notify the specified message and date.
	/// </summary>
	/// <param name="id">Id.</param>
	/// <param name="date">Date.</param>
	/// <param name="message">Message.</param>
	public static void Notify(string id, System.DateTime date, string message)
	{
		#if UNITY_IPHONE
		_Notify(message, date.Hour, date.Minute, date.Second, date.Month, date.Day, date.Year);
		#endif

		#if UNITY_ANDROID
		AndroidJavaObject obj = new AndroidJavaObject(androidClassName);
		obj.CallStatic("setNotification", new string[]{ id, date.ToString("yyyy-MM-dd HH:mm:ss"), message });
		#endif
        
	}

	/// <summary>
	/// Cancel the specified notification.
	/// </summary>
	/// <param name="id">Id.</param>
	public static void Cancel(string id)
	{
		#if UNITY_IPHONE
		_Cancel("");
		#endif

		#if UNITY_ANDROID
		AndroidJavaObject obj = new AndroidJavaObject(androidClassName);
		obj.CallStatic("cancelNotification", id);
		#endif
	}
}

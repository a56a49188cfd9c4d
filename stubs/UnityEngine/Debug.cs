// Stand-in for the Unity engine: Debug, printing to the console and passing each message to the log callback.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		/// <summary>
		/// Unity's LogType also has Assert = 1 here; this stub has no such member.
		/// </summary>
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Debug
	{
		static readonly object consoleLock = new object();

		public static void Log(object message)
		{
			Write(LogType.Log, message, new StackTrace(1, true).ToString());
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message, new StackTrace(1, true).ToString());
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message, new StackTrace(1, true).ToString());
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (consoleLock)
			{
				Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
				if (type == LogType.Exception)
				{
					Console.WriteLine(stackTrace);
				}
			}
			Application.LogCallback callback = Application.logCallback;
			if (callback != null)
			{
				callback(text, stackTrace, type);
			}
		}
	}
}

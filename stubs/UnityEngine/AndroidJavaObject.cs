// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJavaClass): calls go to the device stand-in
// (AndroidDevice), which answers the Java classes the game names; any other class or method throws, as the bridge does.
using System;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message)
			: base(message)
		{
		}
	}

	public class AndroidJavaObject
	{
		internal readonly JavaPeer peer;

		public AndroidJavaObject(string className, params object[] args)
		{
			peer = AndroidDevice.NewObject(className, args ?? new object[0]);
		}

		internal AndroidJavaObject(JavaPeer peer)
		{
			this.peer = peer;
		}

		public void Call(string methodName, params object[] args)
		{
			peer.Call(methodName, args ?? new object[0]);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(peer.Call(methodName, args ?? new object[0]));
		}

		public void CallStatic(string methodName, params object[] args)
		{
			peer.CallStatic(methodName, args ?? new object[0]);
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(peer.CallStatic(methodName, args ?? new object[0]));
		}

		static ReturnType Convert<ReturnType>(object value)
		{
			if (value == null)
			{
				return default(ReturnType);
			}
			JavaPeer javaObject = value as JavaPeer;
			if (javaObject != null)
			{
				return (ReturnType)(object)new AndroidJavaObject(javaObject);
			}
			if (value is ReturnType)
			{
				return (ReturnType)value;
			}
			return (ReturnType)System.Convert.ChangeType(value, typeof(ReturnType), System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	// A Java class: only its static methods can be called.
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(AndroidDevice.FindClass(className))
		{
		}
	}

	// The device side of one Java object (or of a class alone, for AndroidJavaClass).
	internal abstract class JavaPeer
	{
		internal string ClassName;
		internal bool ClassOnly;

		internal object Call(string method, object[] args)
		{
			if (ClassOnly)
			{
				throw NoMethod(method, args);
			}
			return Invoke(method, args);
		}

		internal object CallStatic(string method, object[] args)
		{
			return InvokeStatic(method, args);
		}

		protected virtual object Invoke(string method, object[] args)
		{
			throw NoMethod(method, args);
		}

		protected virtual object InvokeStatic(string method, object[] args)
		{
			throw NoMethod(method, args);
		}

		protected AndroidJavaException NoMethod(string method, object[] args)
		{
			return new AndroidJavaException("java.lang.NoSuchMethodError: no method with name='" + method + "' and " + args.Length + " argument(s) in class " + ClassName);
		}

		// The argument at index, after checking the count of arguments.
		protected T Arg<T>(string method, object[] args, int count, int index)
		{
			if (args.Length != count)
			{
				throw NoMethod(method, args);
			}
			object value = args[index];
			if (value == null || value is T)
			{
				return (T)value;
			}
			return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		protected void NoArgs(string method, object[] args)
		{
			if (args.Length != 0)
			{
				throw NoMethod(method, args);
			}
		}
	}
}

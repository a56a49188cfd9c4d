/*
 * Measures frame rate and memory for debugging through one lazily created shared instance.
 * CountFps should run every frame: it keeps two sampling windows, refreshed after at least 0.1 and
 * 1 second, and returns the one-second rate. checkMem samples memory into a field that GetMem
 * later reports.
 */
using System;
using UnityEngine;
using Application = UnityEngine.Application;
using Object = System.Object;
using Type = System.Type;

namespace AppDebug
{
	public class System
	{
		public const string SVN_DATE = "2015/08/25";
		long Free;

		public struct FpsInfo
		{
			public int DeltaFrameCount;
			public float DeltaTime;
			public float Fps;
		};

		FpsInfo FpsInfo1 = new FpsInfo();
		FpsInfo FpsInfo2 = new FpsInfo();

		private System()
		{
		}

		private static System Instance = null;

		~System()
		{
		}

		public static System GetInstance()
		{
			if (Instance == null) 
				Instance = new System();
			return Instance;
		}

		public float CountFps()
		{
			var t1 = Time.time - FpsInfo1.DeltaTime;

			if (t1 >= 0.1f) {
				FpsInfo1.Fps = (Time.frameCount - FpsInfo1.DeltaFrameCount) / t1;
				FpsInfo1.DeltaTime = Time.time;
				FpsInfo1.DeltaFrameCount = Time.frameCount;
			}

			var t2 = Time.time - FpsInfo2.DeltaTime;

			if (t2 >= 1.0f) {
				// Rate is frames elapsed over seconds elapsed since the last refresh, e.g. 55
				// frames over 1.1 s gives 50; both marks then reset to now.
				FpsInfo2.Fps = (Time.frameCount - FpsInfo2.DeltaFrameCount) / t2;
				FpsInfo2.DeltaTime = Time.time;
				FpsInfo2.DeltaFrameCount = Time.frameCount;
			}

			return GetFps();
		}

		public float GetFps()
		{
			// Stays 0 until the first one-second window closes.
			return FpsInfo2.Fps;
		}

		public long checkMem()
		{
			// Holds used heap bytes, but on Android it is overwritten with the Java runtime's free
			// memory, so its meaning depends on platform.
			Free = Profiler.usedHeapSize;
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass pickerClass= new AndroidJavaClass("java.lang.Runtime");
				AndroidJavaObject pickerInstance=pickerClass.CallStatic<AndroidJavaObject>("getRuntime"); 
				Free=pickerInstance.Call<long>("freeMemory");
			}
			return GetMem();
		}

		public long GetMem()
		{
			return Free;
		}

		public void Update()
		{
		}

	};
}

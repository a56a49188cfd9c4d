// Stand-in for the Unity engine: Profiler, the memory figures of this process.
using System;

namespace UnityEngine
{
	public static class Profiler
	{
		// Bytes of managed heap in use.
		public static uint usedHeapSize
		{
			get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
		}
	}
}

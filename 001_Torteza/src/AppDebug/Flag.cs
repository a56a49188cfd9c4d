/*
 * Compile-time debug switches; every flag is false except IsErrorInfoToServer, and as consts their
 * values are fixed into callers when they are built.
 */
namespace AppDebug
{
	public static class Flag
	{
		public const bool IsDebug = false;
		public const bool Log = false;
		public const bool LogWarning = false;
		public const bool LogError = false;
		public const bool LogLocalError = false;
		public const bool TutorialControllFlag = false;
		public const bool IsErrorInfoToServer = true;
	}
}

// Stand-in for the device's alert dialog (jp.co.torteza.ea.EaAlertDialog): keeps the dialog shown; no player answers
// it here.
namespace UnityEngine
{
	public static class AndroidAlertDialog
	{
		public static bool IsOpen { get; private set; }
		public static string Title { get; private set; }
		public static string Message { get; private set; }
		public static string OkButton { get; private set; }
		public static string CancelButton { get; private set; }
		public static int TimesOpened { get; private set; }

		internal static void Reset()
		{
			IsOpen = false;
			Title = null;
			Message = null;
			OkButton = null;
			CancelButton = null;
			TimesOpened = 0;
		}

		internal sealed class Peer : JavaPeer
		{
			protected override object InvokeStatic(string method, object[] args)
			{
				if (method == "open")
				{
					Title = Arg<string>(method, args, 4, 0);
					Message = Arg<string>(method, args, 4, 1);
					OkButton = Arg<string>(method, args, 4, 2);
					CancelButton = Arg<string>(method, args, 4, 3);
					IsOpen = true;
					TimesOpened++;
					return null;
				}
				return base.InvokeStatic(method, args);
			}
		}
	}
}

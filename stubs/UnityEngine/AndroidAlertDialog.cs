// Stand-in for the device's alert dialog (jp.co.torteza.ea.EaAlertDialog): keeps the dialog shown; the player's
// answer is given by the start or a test and reaches the game object "AlertDialog" as on the device.
namespace UnityEngine
{
	public static class AndroidAlertDialog
	{
		const string ObjectName = "AlertDialog";

		public static bool IsOpen { get; private set; }
		public static string Title { get; private set; }
		public static string Message { get; private set; }
		public static string OkButton { get; private set; }
		public static string CancelButton { get; private set; }
		public static int TimesOpened { get; private set; }

		// When set, each dialog is answered so at once (true: OK, false: cancel); when null it waits for Answer.
		public static bool? PresetAnswer { get; set; }

		internal static void Reset()
		{
			IsOpen = false;
			Title = null;
			Message = null;
			OkButton = null;
			CancelButton = null;
			TimesOpened = 0;
			PresetAnswer = null;
		}

		// The player touches OK (true) or cancel (false): AlertDialog.SelectedOk / SelectedCancel on the next frame.
		public static void Answer(bool ok)
		{
			IsOpen = false;
			if (ok)
			{
				AndroidDevice.UnitySendMessage(ObjectName, "SelectedOk", OkButton);
			}
			else
			{
				AndroidDevice.UnitySendMessage(ObjectName, "SelectedCancel", CancelButton);
			}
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
					if (PresetAnswer.HasValue)
					{
						Answer(PresetAnswer.Value);
					}
					return null;
				}
				return base.InvokeStatic(method, args);
			}
		}
	}
}

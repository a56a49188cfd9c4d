/*
 * Keeps the Noah connection flag and its matching cookie string, and pushes the cookie to the
 * layout manager on every change. Connecting also sends the GUID through the controller.
 */
using UnityEngine;

/// <summary>
/// [EaNoahManager.cs] implements : Noah連携状態のクッキー管理
/// </summary>
public class EaNoahManager
{
	private static bool isConnected = false;
	private static string cookie = string.Empty;

	public static void SetConnected(bool b ) {
		EaNoahManager.isConnected = b;
		if (b) {
			EaNoahManager.cookie = "noah-enabled=1";
			DrateDor.Controller.SendNoahGUID();
		}
		else {
			EaNoahManager.cookie = "noah-enabled=0";
		}
		
		// HTMLに貼り付け
		Gui.LayoutManager.GetInstance().SetCookie(EaNoahManager.cookie);
	}
	public static bool IsConnected() {
		return EaNoahManager.isConnected;
	}
	public static string GetCookie() {
		return EaNoahManager.cookie;
	}
}

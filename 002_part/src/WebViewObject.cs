using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public static string SCHEME_DIRECT = "http://ea.direct.localhost:";
	private static UnityEngine.Object lockObject = new UnityEngine.Object();
#if !UNITY_WEBPLAYER
	private Action<int, string> callback;
#endif

	private AndroidJavaObject webView;
	private int m_type;


#if !UNITY_WEBPLAYER
public void Init(int type, int target, bool useWebCache, Action<int, string> cb = null)
	{
		callback = cb;
		m_type = type;

		lock (lockObject) {

			webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
			webView.Call("Init", name, type, useWebCache);
		}
	}

	public void Destroy()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("Destroy");
		}
	}

	public void CreateNextView()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {

			webView.Call("CreateNextView");
		}
	}

	public void SwapNextView()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("SwapNextView");
		}
	}

	public void SetMargins(int left, int top, int right, int bottom, bool enableScrollBar)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("SetMargins", left, top, right, bottom, enableScrollBar);
		}
	}

	public void SetVisibility(bool v, bool touchLock)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("SetVisibility", v, touchLock);
		}
	}

	public void LoadURL(string url, string gid, string sid)
	{
		if (webView == null) {
			return;
		}

		if (gid == null) gid = " ";
		if (sid == null) sid = " ";

		lock (lockObject) {
			webView.Call("LoadURL", url, gid, sid);
		}
	}

	public void CancelLoad()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("CancelLoad");
		}
	}

	public void PutSetCookie(string key, string val, int target)
	{
		lock (lockObject) {
			string keyval = key + "=" + val;
			LocalLog.Print ("setcookie key=" + key);
			webView.Call("PutSetCookie", keyval);
		}
	}

	public void RequestCookie()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("RequestCookie");
		}
	}

	public void PutSetCookieToConnect(string key, string val, int target)
	{
		lock (lockObject) {
			string keyval = key + "=" + val;
			webView.Call("PutSetCookieToConnect", keyval);
		}
	}

	public void ClearCookie(string key, int target)
	{
		lock (lockObject) {
			webView.Call("ClearCookie", key);
		}
	}

	public void ClearCacheUrl(string url)
	{

	}

	public void ClearCacheAll()
	{
	}

	public void ClearCacheDisk()
	{
		if (webView == null) {
			return;
		}
		lock (lockObject) {
			webView.Call("clearWebViewCache");
		}
	}

	public void SetBackgroundAlpha(int alpha)
	{
		if (webView == null) {
			return;
		}
		lock (lockObject) {
			webView.Call("setBackgroundAlpha", alpha);
		}
	}

	public void StartPaymentObserver(string sid)
	{
		if (webView == null) {
			return;
		}
		lock (lockObject) {
			webView.Call("StartPaymentObserver",sid);
		}
	}

	public void EvaluateJS(string js)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("EvaluateJS", js);
		}
	}

	public void SetFinishedTutorialFlag (bool flag)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call("setFinishedTutorialFlag", flag);
		}
	}

	public void Capture ()
	{
		lock (lockObject) {
			webView.Call ("capture");
		}
	}

	public bool CanUrlScheme(string scheme)
	{
		if (webView == null) {
			return false;
		}

		lock (lockObject) {
			return webView.Call<bool>("hasPackage",scheme);
		}
	}

	public static void SetRetryMode(int mode)
	{
	}

	public void OpenIndicator()
	{
		lock (lockObject) {
			webView.Call ("openIndicator");
		}
	}

	public void CloseIndicator()
	{
		lock (lockObject) {
			webView.Call ("closeIndicator");
		}
	}

	public void StartFadeOut(float seconds)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call ("startFadeOut",seconds);
		}
	}

	public void StartFadeIn(float seconds)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call ("startFadeIn",seconds);
		}
	}

	public void ResetFade()
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call ("resetFade");
		}
	}

	public void SetFooterButtonImage(int index, string imageName)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call ("setFooterButtonImage",index, imageName);
		}
	}

	public void SetFooterButtonUrl(int index, string url)
	{
		if (webView == null) {
			return;
		}

		lock (lockObject) {
			webView.Call ("setFooterButtonUrl",index, url);
		}
	}

	public void SetFooterButtonCount(int index, int count)
	{
		lock (lockObject) {
			webView.Call ("setFooterButtonCount",index, count);
		}
	}

	public void SetVisibleFooterButtonMark(int index, bool visible)
	{
		lock (lockObject) {
			webView.Call ("setVisibilityFooterButtonMark",index, visible);
		}
	}

	public void SetDebugTextView (string msg)
	{
		LocalLog.Print ("LUWP [U] " + msg);
	}

	public void GoBack()
	{
		webView.Call ("goBack");
	}

	public void CloseFooterMenu()
	{
		webView.Call ("closeFooterMenu");
	}

	public bool IsOpenFooterMenu()
	{
		return webView.Call<bool> ("isOpenFooterMenu");
	}

	public static void SetViewDirection(int direction)
	{
	}

	public void CallFromJS(string message) {LocalLog.Print("CallFromJs message: "+message);if (callback != null) callback(0, message); }

	public void CallFromCookie(string cookie) { if (callback != null) callback(1, cookie); }

	public void CallFromUrl(string url) { if (callback != null) callback(2, url);}//このURLを開く

	public void CallFromButton(string url) { if (callback != null) callback(3, url); }

	public void CallFromWebViewLoadFinish(string partsId) { if (callback != null) callback(4, partsId); }

	public void CallFromWebViewLoadStart(string partsId) { if (callback != null) callback(5, partsId); }

	public void CallFromPayment(string url) { if (callback != null) callback(6, url); }

	public void CallFromPaymentClose(string param) { if (callback != null) callback(7, param); }

	public void CallFromSNS(string param) { if (callback != null) callback(8, param); }

	public void CallFromCaptureSucceeded(string param) { if (callback != null) callback(9, param); }

	public void CallFromCaptureFailed(string param) { if (callback != null) callback(10, param); }
#endif
}

/*
 * Wraps an Android Java plugin object so Unity code can start the auID binding and authorization,
 * unbind, toggle plugin logging, show a dialog and open a URL. Awake creates the plugin object,
 * and every other method calls static methods on it. BindAndAuthorize and Dialog are coroutines:
 * each resets a shared field, calls the plugin, then yields once per frame until a public handler
 * method sets that field. The On... handlers carry the plugin's outcome back into result, and
 * OnClickedDialog sets clickedDialog.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// AuスマートパスPluginの制御クラス.
/// </summary>
public class AuSmartPass : MonoBehaviour
{
		/// <summary>
		/// Null until Awake runs, so calling any method before Awake throws a null reference.
		/// </summary>
		AndroidJavaObject androidJavaObject;
		/// <summary>
		/// Outcome of the latest BindAndAuthorize call, where NONE means still waiting; each On...
		/// handler below overwrites it.
		/// </summary>
		AuSmartPassStatus.Result result;
		/// <summary>
		/// Set false by Dialog and true by OnClickedDialog.
		/// </summary>
		bool clickedDialog;

		/// <summary>
		/// AuSmartPassPluginの初期化.
		/// </summary>
		void Awake ()
		{
				androidJavaObject = new AndroidJavaObject ("jp.co.torteza.ausmartpass.AuSmartPassPlugin");
		}

		/// <summary>
		/// Auスマートパスのデータ連携を実行する.
		/// 利用の際には、初期化が終了し、利用規約が表示された後. Unity環境ではstartのタイミングで呼び出してください。<br>
		/// AuスマートパスからのcallBackを、BindAndAuthorizeメソッドで受け取り、コールバック関数で結果を受け取る。
		/// </summary>
		/// <param name="publicKey">クレデンシャルに署名の公開鍵.未登録時はnull</param>
		/// <param name="seed">呼出毎変わる文字列（24桁）.登録済時はnull</param>
		/// <param name="callback">処理終了後に呼び出されるコールバック関数</param>
		public IEnumerator BindAndAuthorize (string publicKey, string seed, Action<AuSmartPassStatus.Result> callback)
		{
				// Reset first so a status left over from an earlier call can't end the wait
				// straight away.
				result = AuSmartPassStatus.Result.NONE;
				// The object[] cast makes publicKey and seed two separate arguments, in that
				// order; either one may be null as the parameter notes describe.
				androidJavaObject.CallStatic ("bindAndAuthorize", (object[])new string[]{publicKey,seed});

				// Checks once per frame; if no handler ever sets a status other than NONE, the
				// coroutine never finishes and callback is never called.
				while (result == AuSmartPassStatus.Result.NONE) {
						yield return null;
				}

				// A null callback is allowed, and the outcome is then only kept in result.
				if (callback != null) {
						callback (result);
				}
		}

		/// <summary>
		/// 端末のauIDとの連携を解除する.
		/// </summary>
		public void Unbind ()
		{
				androidJavaObject.CallStatic ("unbind");
		}

		/// <summary>
		/// プラグインのログ出力を制御する. 
		/// </summary>
		/// <param name="enable">true=ログ出力を有効にする</param>
		public void Log (bool enable)
		{
				// Picks one of two plugin methods, since neither takes the flag as an argument.
				if (enable) {
						androidJavaObject.CallStatic ("enableLog");
				} else {
						androidJavaObject.CallStatic ("disableLog");
				}
		}

		/// <summary>
		/// ダイアログを表示. サンプルで使用し、本番では使用しない想定.
		/// </summary>
		public IEnumerator Dialog (string title, string message, string button)
		{
				// Reset so that a click from an earlier dialog doesn't end this wait.
				clickedDialog = false;
				androidJavaObject.CallStatic ("dialog", (object[])new string[]{ title, message, button });
				// Ends only when OnClickedDialog runs; nothing here times out.
				while (!clickedDialog) {
						yield return null;
				}
		}

		public void Browser(string url)
		{
				// The url is passed unchanged as the single argument.
				androidJavaObject.CallStatic("browser", url);
		}
	
	public void AST() {
		androidJavaObject.CallStatic("aST");
	}

		#region Android Intent
		/// <summary>
		/// Each handler ignores arg and sets one fixed status. If two handlers run before the next
		/// frame's check, the later one decides what BindAndAuthorize reports.
		/// </summary>
		public void OnSucceed (string arg)
		{
				result = AuSmartPassStatus.Result.SUCCEED;
		}

		public void OnFailedGeneratePublicKey (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_GENERATE_PUBLIC_KEY;
		}

		public void OnFailedBindMarketAppNothing (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_BIND_MARKET_APP_NOTHING;
		}

		public void OnFailedBindPermissionError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_BIND_PERMISSION_ERROR;
		}

		public void OnFailedBindApplicationError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_BIND_APPLICATION_ERROR;
		}

		public void OnFailedAuthorizeConnectError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_CONNECT_ERROR;
		}

		public void OnFailedAuthorizeServerError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_SERVER_ERROR;
		}

		public void OnFailedAuthorizeServerMaintenance (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_SERVER_MAINTENANCE;
		}

		public void OnFailedAuthorizeAuthError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_AUTH_ERROR;
		}

		public void OnFailedAuthorizeUpdating (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_UPDATING;
		}

		public void OnFailedAuthorizeNeedVersionUp (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_NEED_VERSION_UP;
		}

		public void OnFailedAuthorizeIllegalAccess (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_ILLEGAL_ACCESS;
		}

		public void OnFailedAuthorizeInputError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_INPUT_ERROR;
		}

		public void OnFailedAuthorizeCaptchaError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_CAPTCHA_ERROR;
		}

		public void OnFailedAuthorizeAuoneTokenNotSetup (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_AUONE_TOKEN_NOT_SETUP;
		}

		public void OnFailedAuthorizeDisabledAuidsetting (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_DISABLED_AUIDSETTING;
		}

		public void OnFailedAuthorizeMarketAppDisconnect (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_MARKET_APP_DISCONNECT;
		}

		public void OnFailedAuthorizeApplicationError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_AUTHORIZE_APPLICATION_ERROR;
		}

		public void OnFailedApassStatusNotApassAppli (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_APASS_STATUS_NOT_APASS_APPLI;
		}

		public void OnFailedApassStatusNotJoined (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_APASS_STATUS_NOT_JOINED;
		}

		public void OnFailedApassStatusError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_APASS_STATUS_ERROR;
		}

		public void OnFailedDecodeError (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_DECODE_ERROR;
		}

		public void OnFailedDecodeIllegal (string arg)
		{
				result = AuSmartPassStatus.Result.FAILED_DECODE_ILLEGAL;
		}

		/// <summary>
		/// Only ends the Dialog wait and leaves result unchanged.
		/// </summary>
		public void OnClickedDialog (string arg)
		{
				clickedDialog = true;
		}
		#endregion
}

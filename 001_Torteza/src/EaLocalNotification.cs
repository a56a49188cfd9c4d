/*
 * Fetches a notification schedule from the server once the player is logged in and has entered
 * home, then turns each future entry into a local notification. It also manages fixed-key HP and
 * AP recovery notifications. Update drives a small state machine. RequestSchedule waits for login,
 * and ProcessWaitSchedule polls the ApiConnect. A failure parks in WaitRetry while a coroutine
 * waits RETRY_SPAN_SECOND and then restores RequestSchedule. A successful parse ends in End, and
 * Restart returns to RequestSchedule to fetch again. Most static helpers cancel by id before
 * scheduling.
 */
using System;
using System.Collections;
using UnityEngine;
using Gui;
using Torteza;
using Torteza.Net;
using MiniJSON;
using Torteza.ea;

public class EaLocalNotification : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so GetInstance returns null until this component has started.
	/// </summary>
	private static EaLocalNotification instance = null;
	public static EaLocalNotification GetInstance( )
	{
		return instance;
	}
	
	private enum ServerEntriesState {
		None,
		RequestSchedule,
		ProcessWaitSchedule,
		WaitRetry,
		End,
	}

	private const float RETRY_SPAN_SECOND = 60f;

	private const string KEY_HP_RECOVER = "key_hp_recover";
	private const string KEY_AP_RECOVER = "key_ap_recover";


	private ApiConnect notificationConnect;
	private ServerEntriesState serverEntriesState;

	public void Restart()
	{
		this.serverEntriesState = ServerEntriesState.RequestSchedule;
	}

	private void Start()
	{
		this.serverEntriesState = ServerEntriesState.RequestSchedule;
		this.notificationConnect = new ApiConnect();
		instance = this;
	}

	private void Update()
	{
		switch (this.serverEntriesState) {
		case ServerEntriesState.RequestSchedule:
			RequestSchedule();
			break;
		case ServerEntriesState.ProcessWaitSchedule:
			ProcessWaitSchedule();
			break;
		case ServerEntriesState.WaitRetry:
			// コルーチン側で状態変更まで待つ
			break;
		default:
			break;
		}
		this.ClearReceiveNotification();
	}

	private void ClearReceiveNotification()
	{
	}


	private void RequestSchedule()
	{
		// The state stays in RequestSchedule and this check repeats each frame until login and
		// home entry are both true; no request is sent before then.
		if (DrateDor.Controller.CheckLogin() && GameVariables.HasEnteredHome) {
			this.notificationConnect.Init(Web.ApiUrl.API_ID.LOCAL_NOTIFICATION_SCHEDULE, true, true, false);
			this.notificationConnect.Start();
			this.serverEntriesState = ServerEntriesState.ProcessWaitSchedule;
		}
	}

	private void ProcessWaitSchedule()
	{
		if (this.notificationConnect.IsDone) {
			// STATE_SUCCESS with resultCode 1 is the only path that registers schedules. Any other state
			// or code schedules a retry.
			if (this.notificationConnect.State == ApiConnect.STATE_SUCCESS) {
				if (this.notificationConnect.resultCode == 1) {
					RegistSchedule();
				} else {
					// 失敗でここにきたらリトライ
					StartCoroutine(RetryRequestSchedule());
					this.serverEntriesState = ServerEntriesState.WaitRetry;
				}
			} else {
				// ネットワークエラーでここにきたらリトライ
				StartCoroutine(RetryRequestSchedule());
				this.serverEntriesState = ServerEntriesState.WaitRetry;
			}
		}
	}

	private IEnumerator RetryRequestSchedule() 
	{
		// Only this coroutine leaves WaitRetry, because Update does nothing in that state; the
		// next request therefore comes 60 seconds after the failure.
		yield return new WaitForSeconds(RETRY_SPAN_SECOND);
		this.serverEntriesState = ServerEntriesState.RequestSchedule;
		yield return null;
	}
	
	private void RegistSchedule()
	{
		// 成功
		IDictionary dic = Json.Deserialize(this.notificationConnect.ResponseJson) as IDictionary;
		// A response without an entries list ends the cycle without scheduling anything; only
		// Restart leaves End.
		IList iList = dic["entries"] as IList;
		if (iList == null) {
			this.serverEntriesState = ServerEntriesState.End;
			return;
		}
		//--------------------------
		DateTime now = DateTime.Now;
		for (int i = 0; i < iList.Count; ++i) {
			IDictionary d = iList[i] as IDictionary;
			string id = d["id"].ToString();
			// The date must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws a
			// FormatException. The parsed value is compared against local DateTime.Now.
			DateTime date = DateTime.ParseExact(d["date"].ToString(), "yyyy-MM-dd HH:mm:ss", null);
			string message = d["message"].ToString();
			if (date <= now) {
				// 過去日付は無視
				continue;
			}
			// Cancelling the same id first replaces any earlier notification instead of adding a
			// second one.
			CancelNotification(id); //古い通知は削除
			RegistNotification(id, date, message);
		}
		this.serverEntriesState = ServerEntriesState.End;
	}

	// 通知の登録
	public static void RegistNotification(string id, DateTime dateTime, string message)
	{
		// Schedules directly, without cancelling or checking the time, unlike the override and
		// HP/AP helpers.
		AppLocalNotification.Notify(id, dateTime, message);
	}
	// キャンセルしてから登録する
	public static void RegistNotificationWithOverride(string id, DateTime dateTime, string message)
	{
		AppLocalNotification.Cancel(id);
		DateTime now = DateTime.Now;
		// A past or current time only cancels, so an expired time clears that id's notification.
		if (dateTime > now) {
			AppLocalNotification.Notify(id, dateTime, message);			
		}
	}

	// 通知のキャンセル
	public static void CancelNotification(string id)
	{
		AppLocalNotification.Cancel(id);
	}


#region HP AP
	public static void RegistHpNotification(string dateString)
	{
		// Always uses KEY_HP_RECOVER, so each call replaces the previous HP notification; the text
		// comes from the local_notification_hp word.
		DateTime dateTime = DateTime.ParseExact(dateString, "yyyy-MM-dd HH:mm:ss", null);
		AppLocalNotification.Cancel(KEY_HP_RECOVER);
		DateTime now = DateTime.Now;
		if (dateTime > now) {
			AppLocalNotification.Notify(KEY_HP_RECOVER, dateTime, Localize.GetWord("local_notification_hp", null));			
		}
	}

	public static void CancelHpNotification()
	{
		AppLocalNotification.Cancel(KEY_HP_RECOVER);
	}


	public static void RegistApNotification(string dateString)
	{
		DateTime dateTime = DateTime.ParseExact(dateString, "yyyy-MM-dd HH:mm:ss", null);
		AppLocalNotification.Cancel(KEY_AP_RECOVER);
		DateTime now = DateTime.Now;
		if (dateTime > now) {
			AppLocalNotification.Notify(KEY_AP_RECOVER, dateTime, Localize.GetWord("local_notification_ap", null));			
		}
	}

	public static void CancelApNotification()
	{
		AppLocalNotification.Cancel(KEY_AP_RECOVER);
	}
#endregion
}

/*
 * Holds the state one task shares with its three callbacks, each of which receives this same
 * object: timing values, started, killed and sleep flags, an optional sound-effect id, and
 * free-form user data.
 */
using UnityEngine;
using System.Collections;
using System;

namespace Torteza.ea
{
	public class TaskInfo
	{
		public System.Action<TaskInfo> OnStart;		///< タスク起動時に一度だけコールされる
		public System.Action<TaskInfo> OnProgress;	///< タスク起動中にフレーム毎にコールされる
		public System.Action<TaskInfo> OnKilling;		///< タスク破棄直前にコールされる
		public float ElapsedTime;					///< 実行経過時間
		public float DeltaTime;					///< 起動中のフレーム時間
		public CntlAudio.SE_ID seID = CntlAudio.SE_ID.none;	///< SE
		public bool Killed;						///< 破棄フラグ
		public bool Started;						///< 起動済みか
		public float SleepTime;					///< スリープ時間
		public object UserData;					///< ユーザーデータ
		public Hashtable UserDataTable = new Hashtable();						///< ユーザーデータ
		/// <summary>
		/// Free-form label string; no code in this document reads it.
		/// </summary>
		public string tag;
	}
}

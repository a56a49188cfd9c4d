using System;
using UnityEngine;

using Torteza.Resource;


namespace Torteza.Net
{
	/// <summary>
	/// パケットの状態
	/// </summary>
	public enum HttpStatus {

		/// <summary>
		/// Only OK means success. Every ERROR_ value is a failure and CANCEL comes from the caller.
		/// </summary>
		NONE,				// 何もしていない
		OK,					// 正常
		COMMUNICATING,		// 通信中
		ERROR_ROUTE,		// 経路異常
		ERROR_SERVER,		// サーバー異常　（Internal server error:500）
		ERROR_APP,			// 致命的なアプリのエラー
		ERROR_DAMAGE_FILE,	// データ破損
		ERROR_TIME_OUT,		// タイムアウト
		CANCEL,				// キャンセル
	}

	/// <summary>
	/// HTTPInfoの参照のみインタフェース
	/// </summary>
	public interface IHttpData
	{
		// URLファイルが配置されている場所
		string		Url { get; }

		/// <summary>
		/// Whether the downloaded data is also written to a file.
		/// </summary>
		bool		IsSaveFile { get; }

		byte[] 		Bytes { get; }

		/// <summary>画像</summary>
		Texture2D 	Image { get; }

		/// <summary>テキスト</summary>
		string 		Text { get; }

		/// <summary>読み込み状態</summary>
		bool 		IsDone { get; }

		/// <summary>進捗</summary>
		int 		Progress { get; }

		/// <summary>状態</summary>
		HttpStatus 		Status { get; }

		/// <summary>エラー文字列</summary>
		string 		ErrorString { get; }

		/// <summary>指定ファイルがない状態か</summary>
		bool 		IsNotFound { get; }
	}
}

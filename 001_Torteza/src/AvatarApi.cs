/*
 * Issues avatar-related server requests (equipment, box and repository moves, sales, tutorial
 * submission, gacha) through one shared object and lets callers poll for the result. Each Request
 * method first resets the shared result fields through ClearApiParams. Most then re-initialise the
 * single ApiConnect with an API id and post parameters and start it. The two icon uploads instead
 * hand the bytes to the AvatarFileUploader and switch IsDone and IsError over to it. Callers poll
 * IsDone until it returns true, then check IsError and read the parsed response through
 * GetJsonObject. Starting a new request clears the previous result, so it must be read first.
 */
using System.Collections.Generic;
using UnityEngine;
using Torteza.Net;
using Torteza.ea;
using Web;

/// <summary>
/// アバターAPIアクセスクラス
/// </summary>
public class AvatarApi
{
	/// <summary>
	/// The one connection reused by every non-upload request; each Request method calls Init on it
	/// before adding post parameters and calling Start.
	/// </summary>
	private ApiConnect connect;
	private bool isError;
	private int errorCode;
	private JSONObject jsonObj;

	/// <summary>
	/// Starts true so IsDone reports finished before any request is made; ClearApiParams sets it
	/// false and only the polling branch in IsDone sets it back to true.
	/// </summary>
	private bool isDone;

	private bool isDebugMode;

	private AvatarFileUploader fileUploader;
	/// <summary>
	/// Set by the two upload methods and cleared by ClearApiParams; while true, IsDone and IsError
	/// answer from fileUploader instead of connect, and jsonObj stays null.
	/// </summary>
	bool isUseFileUploader;

	public AvatarApi()
	{
		connect = new ApiConnect();

		isDone = true;

		fileUploader = new AvatarFileUploader();
	}

	#region シングルトン
	/// <summary>
	/// Created on the first GetInstance call; the constructor is public, so separately constructed
	/// instances keep their own connection and state.
	/// </summary>
	private static AvatarApi instance = null;
	public static AvatarApi GetInstance()
	{
		if (instance == null)
		{
			instance = new AvatarApi();
		}
		return instance;
	}
	#endregion

	/// <summary>
	/// デバッグモードの設定
	/// </summary>
	public void SetDebugMode(bool _isDebug)
	{
		isDebugMode = _isDebug;
	}

	/// <summary>
	/// 装備アバター情報取得の初期リクエスト
	/// </summary>
	public void RequestEquipmentInit()
	{
		// Resetting before Init makes a caller polling IsDone see the new request as unfinished,
		// with no stale JSON or error left from the previous one.
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_INIT, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// 自分のアバター情報をリクエストする
	/// </summary>
	public void RequestEquipmentAvatarInfo()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_PLAYER_INFO, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// パーツ情報を指定IDでリクエストする
	/// </summary>
	public void RequestEquipmentPartsInfoOne(AvatarInfo.PartsCategory category, int partsId)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_PARTS_ONE_INFO, true, true, isDebugMode);
		// The category enum is posted as its integer value.
		connect.AddPostParam("category", (int)category);
		// アバターパーツID
		connect.AddPostParam("partsId", partsId);

		connect.Start();
	}

	/// <summary>
	/// パーツ情報の全権をリクエストする
	/// </summary>
	public void RequestEquipmentPartsInfoAll()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_PARTS_ALL_INFO, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// アバター情報を提出する
	/// </summary>
	/// <param name="info"></param>
	public void RequestEquipmentSubmitAvatarInfo(AvatarInfo info)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_SUBMIT, true, true, isDebugMode);

		// カスタマイズグループID
		connect.AddPostParam("setGroupId", info.SetGroupId);
		string json = info.ToSubmitJsonString();
		connect.AddPostParam("avatar", json);

		connect.Start();
	}


	/// <summary>
	/// アバター情報を切り替える
	/// </summary>
	/// <param name="changeGroupId">カスタマイズグループID</param>
	public void RequestEquipmentChangeAvatarInfo(int changeGroupId)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_EQUIP_CHANGE, true, true, isDebugMode);

		// カスタマイズグループID
		connect.AddPostParam("setGroupId", changeGroupId);

		connect.Start();
	}

	/// <summary>
	/// アイコン画像をアップロードする
	/// </summary>
	public void RequestUploadAvatarIcon(byte[] data)
	{
		ClearApiParams();
		// The upload bypasses ApiConnect and its API id table; its URL is built from a path string
		// by LayoutUrl.
		string url = LayoutUrl.GetUrl("avatar_equipment-api/upload-thumbnail");
		fileUploader.RequestIconJpeg(url, data);
		// Set after the upload is requested so later IsDone and IsError calls are answered by the
		// uploader.
		isUseFileUploader = true;
	}

	/// <summary>
	/// 初期ページに必要な情報を要求する
	/// </summary>
	public void RequestBoxInit()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_INIT, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// 自分のアバター情報をリクエストする
	/// </summary>
	public void RequestBoxAvatarInfo()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_PLAYER_INFO, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// クローゼットのパーツ情報をリクエストする(全部)
	/// </summary>
	public void RequestBoxClosetInfo()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_PARTS_CLOSET, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// 倉庫のパーツ情報をリクエストする(全部)
	/// </summary>
	public void RequestBoxRepositoryAllInfo()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_PARTS_REPOSITORY, true, true, isDebugMode);
		connect.Start();
	}

	/// <summary>
	/// 送られてきたパーツを売却する
	/// </summary>
	/// <param name="sellPartsList"></param>
	public void RequestBoxSale(List<AvatarInfo.PartsInfo> sellPartsList)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_SALE, true, true, isDebugMode);

		JSONObject json = new JSONObject();
		// Each part becomes a field named by its list position, e.g. two parts give the keys
		// "parts0" and "parts1"; an empty list produces an object with no fields.
		int num = 0;
		foreach(AvatarInfo.PartsInfo parts in sellPartsList)
		{
			json.AddField("parts" + num, parts.ToSendJson());
			num++;
		}

		JSONObjectWrapper wrap = new JSONObjectWrapper(json);
		// The whole object is turned into one string through the wrapper and posted as the single
		// partsList parameter.
		string jsonStr = wrap.ToJsonString("partsList");

		connect.AddPostParam("partsList", jsonStr);

		connect.Start();
	}

	/// <summary>
	/// パーツを倉庫へしまう
	/// </summary>
	/// <param name="repository">指定された倉庫</param>
	/// <param name="movePartsList">移動するパーツ</param>
	public void RequestBoxMoveToRepository(int repository, List<AvatarInfo.PartsInfo> movePartsList)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_MOVE_TO_REPOSITORY, true, true, isDebugMode);

		connect.AddPostParam("targetRepository", repository);

		JSONObject json = new JSONObject();
		int num = 0;
		foreach (AvatarInfo.PartsInfo parts in movePartsList)
		{
			json.AddField("parts" + num, parts.ToSendJson());
			num++;
		}

		JSONObjectWrapper wrap = new JSONObjectWrapper(json);
		string jsonStr = wrap.ToJsonString("partsList");

		connect.AddPostParam("partsList", jsonStr);

		connect.Start();
	}

	/// <summary>
	/// パーツをクローゼットにしまう
	/// </summary>
	/// <param name="repository">倉庫</param>
	/// <param name="movePartsList">移動するパーツ</param>
	public void RequestBoxMoveToCloset(int repository, List<AvatarInfo.PartsInfo> movePartsList)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_BOX_MOVE_TO_CLOSET, true, true, isDebugMode);

		// The target repository is sent under the same parameter name as in the move-to-repository
		// request.
		connect.AddPostParam("targetRepository", repository);

		JSONObject json = new JSONObject();
		int num = 0;
		foreach (AvatarInfo.PartsInfo parts in movePartsList)
		{
			json.AddField("parts" + num, parts.ToSendJson());
			num++;
		}

		JSONObjectWrapper wrap = new JSONObjectWrapper(json);
		string jsonStr = wrap.ToJsonString("partsList");

		connect.AddPostParam("partsList", jsonStr);

		connect.Start();
	}

	// ----------------------

	/// <summary>
	/// チュートリアル用の装備パーツ情報をリクエストする(全部)
	/// </summary>
	public void RequestTutorialEquipmentPartsInfoAll()
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_TUTORIAL_EQUIP_PARTS_ALL_INFO, true, true, isDebugMode);
		connect.Start();
	}
	/// <summary>
	/// アバター情報を提出する
	/// </summary>
	public void RequestTutorialSubmitAvatarInfo()
	{
		ClearApiParams();
		// Prefers the avatar held in game variables and falls back to the one stored in the
		// tutorial data when none is set.
		AvatarInfo info = GameVariables.GetMyselfAvatarInfo();
		if (info == null)
		{
			info = GameVariables.tutorialData.LoadAvatarInfo();
		}

		string playerName = WWW.EscapeURL(GameVariables.tutorialData.PlayerName);
		string inviteCode = WWW.EscapeURL(GameVariables.tutorialData.InviteCode);

		// The debug flag is passed as false here, so SetDebugMode has no effect on this request.
		connect.Init(ApiUrl.API_ID.AVATAR_TUTORIAL_SUBMIT, true, true, false);

		// カスタマイズグループID
		connect.AddPostParam("setGroupId", 1);
		// プレイヤー名
		connect.AddPostParam("playerName", playerName);
		// 招待コード
		connect.AddPostParam("inviteCode", inviteCode);
		// 職業ID
		connect.AddPostParam("jobId", (int)info.GetJob());
		// 性別ID
		connect.AddPostParam("gender", (int)info.GetSex());
		// アバター情報
		connect.AddPostParam("avatar", info.ToSubmitJsonString());

		// リクエストを送る
		connect.Start();
	}

	/// <summary>
	/// アイコン画像をアップロードする
	/// </summary>
	public void RequestTutorialUploadAvatarIcon(byte[] data)
	{
		ClearApiParams();
		string url = LayoutUrl.GetUrl("tutorial_avatar-api/upload-thumbnail");
		fileUploader.RequestIconJpeg(url, data);
		isUseFileUploader = true;
	}
	
	/// <summary>
	/// ガチャを引く
	/// <param name="gachaId">引くガチャのID</param>
	/// </summary>
	public void RequestGachaStart(string gachaId)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_GACHA_START, true, true, isDebugMode);
		connect.AddPostParam("gachaId", gachaId);

		connect.Start();
	}

	/// <summary>
	/// スポット画面のガチャ演出用のデータをリクエストする
	/// </summary>
	public void RequestShowAniamtionInfo(int theme, int group)
	{
		ClearApiParams();

		connect.Init(ApiUrl.API_ID.AVATAR_SHOW_ANIMTION_INFO, true, true, isDebugMode);

		connect.AddPostParam("theme", theme);
		connect.AddPostParam("group", group);

		connect.Start();
	}

	/// <summary>
	/// API通信が終了しているかどうか
	/// </summary>
	/// <returns></returns>
	public bool IsDone()
	{
		// Once finished, IsDone returns true without further work until the next request clears
		// the flag.
		if (!isDone)
		{
			if (isUseFileUploader)
			{
				// In upload mode isDone is not set here, so each call asks the uploader again.
				return fileUploader.IsDone();
			}
			else
			{
				// connect.Process is called on every poll, so the caller is expected to call
				// IsDone repeatedly until it returns true.
				connect.Process();
				// Only STATE_SUCCESS counts as success and is the only case that parses a response. Any
				// other finished state leaves jsonObj null and sets the error flag.
				if (connect.IsDone)
				{
					// 通信成功
					if (connect.State == ApiConnect.STATE_SUCCESS)
					{
						// とりあえずレスポンスはJSONの一種
						jsonObj = new JSONObject(connect.ResponseJson, -2, false, false);
						isError = false;
					}
					// 通信失敗
					else
					{
						isError = true;
					}

					// Set in both branches, so a failed request also ends polling; the caller must
					// check IsError to tell the outcomes apart.
					isDone = true;
				}
			}
		}

		return isDone;
	}

	/// <summary>
	/// エラーの発生状況
	/// </summary>
	/// <returns></returns>
	public bool IsError()
	{
		// Upload errors come from the uploader; otherwise this is the flag set by IsDone, which
		// stays false until polling sees the connection finish.
		if (isUseFileUploader)
		{
			return fileUploader.IsError();
		}

		return isError;
	}

	/// <summary>
	/// レスポンスのJSONを返します
	/// </summary>
	/// <returns></returns>
	public JSONObject GetJsonObject()
	{
		// Null until an ApiConnect request finishes in the success state, and null after uploads
		// or failed requests, since those paths never assign it.
		return jsonObj;
	}

	/// <summary>
	/// refresh（jsonObj・isDone・isError・isUseFileUploaderを初期化）
	/// </summary>
	private void ClearApiParams()
	{
		// Runs at the start of every Request method, discarding the previous response.
		jsonObj = null;
		isDone = false;
		isError = false;
		isUseFileUploader = false;
	}
}

/*
 * Helpers shared by scenes derived from SceneBase: a network-error alert, handling of server-sent
 * JSON that may send the user to another page, command, layout or info view, and a polled sequence
 * that captures the player's avatar as an icon and uploads it. StartAvatarIconUpload builds the
 * capture view and registers ProcessAvatarIconCapture with Main. When the capture ends, that step
 * hands off to UploadAvatarIcon, which reads the saved file, sends it through AvatarApi and
 * registers ProcessAvatarIconUpload to wait for the reply. Subclasses poll IsEndAvatarIconUpload
 * and IsErrorAvatarIconUpload for the outcome. ActionTiming scales one of three preset timings by
 * a speed factor.
 */
using System.IO;
using File = System.IO.File;
using UnityEngine;

using Gui;
using Web;
using Torteza.Scene;
using Torteza.Resource;
using Torteza.Net;

namespace Torteza.ea
{
	public class SceneEaBase : SceneBase
	{
		/// <summary>
		/// Created lazily by CaptureAvatarIcon and kept across attempts until DestroyAvatarUI runs.
		/// </summary>
		private EaAvatarIconCaptureView iconCaptureView = null;
		/// <summary>
		/// True from StartAvatarIconUpload until the upload reply arrives or the capture file is
		/// found missing; IsEndAvatarIconUpload reports its negation.
		/// </summary>
		private bool isPlayingIconUpload = false;
		/// <summary>
		/// Outcome of the last finished sequence; cleared at each start and on a successful upload.
		/// </summary>
		private bool isErrorIconUpload = false;

		//------------------------------------------------------------
		// 動作パターン
		//------------------------------------------------------------

		/**
		 * インターセプト処理結果
		 */
		protected enum InterceptResult
		{
			None = 0,		// なにもしない
			Continue,		// 処理を継続
			ExitScene,		// 出る
			OpenInfo,		// お知らせページ
		}

		//------------------------------------------------------------
		// 初期化処理
		//------------------------------------------------------------
		public SceneEaBase()
		{
		}

		/**
		 *	シーンの開始、通常初期化
		 */
		public override void OnStart()
		{
			
		}

		/**
		 *	シーンの終了
		 */
		public override void OnEnd()
		{
		}

		/**
		 * 滞留カウンタを進める
		 */
		public override void OnProcess()
		{
			
		}

		/*
		 * シーン滞留中の描画処理
		 */
		public override void OnDraw()
		{
		}

		/**
		 * シーンを滞留状態にさせます。
		 * 別のシーンに遷移せず コールされる
		 */
		public override void OnSuspend()
		{
		}

		/**
		 * シーンが再開した時にコールされる
		 * 別のシーンに遷移している場合コールされない
		 */
		public override void OnResume()
		{
		}

		/// <summary>
		/// 通信エラーアラート表示
		/// </summary>
		protected void OpenErrorCommonWindow()
		{
			LayoutManager lm = LayoutManager.GetInstance();
			if (lm != null)
			{
				string url = string.Empty;
				// Tutorial players get the alert that returns to the title, everyone else the one
				// that returns to my page; with no LayoutManager instance nothing is shown.
				if (lm.IsTutorial())
				{
					url = LocalUrl.GetLocalUrl(LayoutUrl.PARTS_URL.NETWORK_ERROR_TO_TITLE);
				}
				else
				{
					url = LocalUrl.GetLocalUrl(LayoutUrl.PARTS_URL.NETWORK_ERROR_TO_MYPAGE);
				}

				lm.OpenAlert(url);
			}
		}

		/// <summary>
		/// インターセプト処理
		/// </summary>
		/// <param name="jObj"></param>
		/// <returns></returns>
		protected InterceptResult ExecuteIntercept(JSONObject jObj)
		{
			// Keys are checked in a fixed priority: page, then appcommand, then layout together
			// with url, then url alone, and only the first match acts. A null object or none of
			// these keys yields None.
			InterceptResult iRet = InterceptResult.None;

			LayoutManager lm = LayoutManager.GetInstance();

			if (jObj != null)
			{
				JSONObjectWrapper jObjInfo = new JSONObjectWrapper(jObj);

				// Read up front because both the layout branch and the info branch use it; empty
				// when the key is absent.
				string urlString = jObjInfo.GetUrlEncodeString("url", string.Empty);

				// ページ移動
				if (jObjInfo.ContainsKey("page"))
				{
					string page = jObjInfo.GetString("page");
					if (!string.IsNullOrEmpty(page))
					{
						string appCommandUrl = "appcommand://page=" + page;

						AppCommand command = new AppCommand(appCommandUrl);
						command.Execute();

						iRet = InterceptResult.ExitScene;
					}
				}
				// AppCommand
				else if (jObjInfo.ContainsKey("appcommand"))
				{
					string appCommnadUrl = jObjInfo.GetUrlEncodeString("appcommand", string.Empty);
					if (!string.IsNullOrEmpty(appCommnadUrl))
					{
						// The value arrives URL-encoded, so it is unescaped before AppCommand
						// parses it; the result then follows whether the command actually changed
						// scene.
						string commandUrl = WWW.UnEscapeURL(appCommnadUrl);
						AppCommand command = new AppCommand(commandUrl);
						command.Execute();

						if (command.IsChangedScene)
						{
							iRet = InterceptResult.ExitScene;
						}
						else
						{
							iRet = InterceptResult.Continue;
						}
					}
				}
				// CodeLayoutで画面を開く
				else if (jObjInfo.ContainsKey("layout") && jObjInfo.ContainsKey("url"))
				{
					int layoutType = lm.GetLayoutTypeForString(jObjInfo.GetString("layout"));
					// A layout type of 0 does nothing and leaves the result None; type 1 switches
					// to the web main scene, and any other type opens a layout over the current
					// scene.
					if (!(layoutType == 0))
					{
						if (layoutType == 1)
						{
							// マイページはシーン遷移する
							lm.ChangeSceneWebmain(LayoutUrl.GetUrl(urlString));
							iRet = InterceptResult.ExitScene;
						}
						else
						{
							lm.OpenLayout(layoutType, LayoutUrl.GetUrl(urlString));
							iRet = InterceptResult.Continue;
						}
					}
				}
				// InfoViewで画面を開く
				else if (jObjInfo.ContainsKey("url"))
				{
					// Reached only when url is present without page, appcommand or layout.
					lm.OpenInfo(LayoutUrl.GetUrl(urlString));
					iRet = InterceptResult.Continue;
				}
			}
			return iRet;
		}

		/// <summary>
		/// アバターのアイコンアップロードを開始する
		/// </summary>
		protected void StartAvatarIconUpload()
		{
			// キャプチャーを作る
			CaptureAvatarIcon();

			// フラグを立てる
			isPlayingIconUpload = true;
			// Clearing the error flag here means IsErrorAvatarIconUpload reflects only the current
			// attempt.
			isErrorIconUpload = false;
		}

		/// <summary>
		/// アバターのアップロードシーケンスが完了したかどうか
		/// </summary>
		/// <returns></returns>
		protected bool IsEndAvatarIconUpload()
		{
			return (isPlayingIconUpload == false);
		}

		/// <summary>
		/// アバターのアップロードシーケンスがエラーかどうか
		/// </summary>
		/// <returns></returns>
		protected bool IsErrorAvatarIconUpload()
		{
			return isErrorIconUpload;
		}

		/// <summary>
		/// アバターのキャプチャ関連インスタンスを破棄する
		/// （release()じゃないので注意。release()は、シーン内で。）
		/// </summary>
		protected void DestroyAvatarUI()
		{
			// Only the capture view is destroyed; after an upload error it is left in place, so
			// the next StartAvatarIconUpload reuses it instead of instantiating the prefab again.
			if (null != iconCaptureView)
			{
				iconCaptureView.Destroy();
				iconCaptureView = null;
			}
		}

		/// <summary>
		/// 省略版でアイコンをキャプチャ
		/// </summary>
		private void CaptureAvatarIcon()
		{
			// キャプチャ用レイアウトを作る
			if (null == iconCaptureView)
			{
				// Instantiated once; later calls reuse the same view.
				GameObject go = PrefabTools.Instantiate("avatar/AvatarIconCaptureView");
				iconCaptureView = go.GetComponent<EaAvatarIconCaptureView>();
			}

			// キャプチャを撮る
			AvatarObject ao = GameVariables.GetMyselfAvatarObject();
			// The capture is keyed by the avatar's set group id, which UploadAvatarIcon later uses
			// to find the saved file.
			iconCaptureView.Capture(ao, ao.GetInfo().SetGroupId);

			// 描き終わるまで終わらない
			Main.RegistProceses(ProcessAvatarIconCapture);
		}

		/// <summary>
		/// 省略版でアイコンをアップロード
		/// </summary>
		private void UploadAvatarIcon()
		{
			AvatarApi api = AvatarApi.GetInstance();

			// キャプチャしたファイル名を読み込む
			int avatarSetId = GameVariables.GetMyselfAvatarInfo().SetGroupId;
			string path = EaAvatarIconCaptureView.GetCaptureIconFullPath(avatarSetId);
			// If the capture file is missing this returns without registering the upload process,
			// ending the sequence as an error.
			if (!File.Exists(path))
			{
				isErrorIconUpload = true;
				isPlayingIconUpload = false;
				return;
			}

			// キャプチャをdatにアップロード
			byte[] data = File.ReadAllBytes(path);
			// Completion of this request is polled by ProcessAvatarIconUpload through the same
			// AvatarApi instance.
			api.RequestUploadAvatarIcon(data);

			// あげ終わるまで終わらない
			Main.RegistProceses(ProcessAvatarIconUpload);
		}

		/// <summary>
		/// Polled callback: returns false while the capture is still being drawn, and true once the
		/// view is gone or the capture is done and the upload has been started.
		/// </summary>
		private bool ProcessAvatarIconCapture()
		{
			// もういなければOK
			if (null == iconCaptureView)
			{
				return true;
			}

			// ローカルにキャプチャが出来たら、タスク終了
			if (iconCaptureView.IsEndCapture())
			{
				UploadAvatarIcon();

				return true;
			}

			// まだダメ
			return false;
		}
		/// <summary>
		/// Polled callback for the upload: returns false until AvatarApi reports done, then records
		/// error or success, clears the playing flag and returns true.
		/// </summary>
		private bool ProcessAvatarIconUpload()
		{
			AvatarApi api = AvatarApi.GetInstance();
			if (api.IsDone())
			{
				if (api.IsError())
				{
					isErrorIconUpload = true;
				}
				else
				{
					DestroyAvatarUI();
					isErrorIconUpload = false;
				}

				isPlayingIconUpload = false;
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Timing of one action as a start value and two impact factors; the static templates cover a
	/// player and two monster cases.
	/// </summary>
	internal class ActionTiming
	{
		public float start = 0;
		public float impactFactor = 0;
		public float impactFactorAllRange = 0;
		
		/// <summary>
		/// Single shared result: every selectTemplate call overwrites and returns this same
		/// instance, so a caller must read or copy the values before the next call.
		/// </summary>
		static private ActionTiming workTiming = new ActionTiming();
		static private ActionTiming[] template =
		{
		// プレイヤー
		new ActionTiming(){start = 0.30f, impactFactor = 0.6f, impactFactorAllRange = 0.6f},
		// 2桁モンスター
		new ActionTiming(){start = 0.30f, impactFactor = 0.72f, impactFactorAllRange = 0.72f},
		// 4桁モンスター
		new ActionTiming(){start = 0.30f, impactFactor = 0.40f, impactFactorAllRange = 0.72f},
		};

		/// <summary>
		/// テンプレートからコピー
		/// </summary>
		static public ActionTiming selectTemplate(CharacterID id, int monsterModelId, float speed=1.0f)
		{
			// Players always take template 0; non-players with a model id of 9511 or more take
			// template 2, and all others take template 1.
			ActionTiming src = null;

			// プレイヤー
			if (BossScenarioInfo.IsPlayer(id))
			{
				src = template[0];
			}
			// ボス
			else if (9511 <= monsterModelId)
			{
				src = template[2];
			}

			// デフォ
			if (null == src)
			{
				src = template[1];
			}

			// Each value is divided by speed, so a higher speed shortens the timing: a player at
			// speed 2 gets start 0.15 and both impact factors 0.3. A speed of 0 gives infinite
			// floats.
			workTiming.start  = src.start / speed;
			workTiming.impactFactor = src.impactFactor / speed;
			workTiming.impactFactorAllRange = src.impactFactorAllRange / speed;
			return workTiming;
		}
	}
}

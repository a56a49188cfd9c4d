/*
 * Scene shown when a resource file fails: it reads the failing file name and details from the
 * scene parameters, reports them to the error log, drops the file from the asset-bundle cache when
 * it is an asset bundle, and then shows a file-error alert. A small state machine stepped by
 * OnProcess does the work. MODE_INIT reports and then waits for layout loading before opening the
 * alert. It then moves to MODE_HOME, whose handlers are empty, so the scene idles there. Init runs
 * on both start and resume, so resuming repeats the whole report.
 */
using System;
using Gui;
using Web;
using Torteza.Scene;
using Torteza.Resource;
using UnityEngine;

namespace Torteza.ea
{
	public class SceneFileError : SceneEaBase
	{

		// ================================================================================
		// メンバ変数
		// ================================================================================
		private enum Modes
		{
			MODE_INIT = 0,
			MODE_HOME,
			MODE_EXIT,
		}
		private LayoutManager lm;
		private ProcessStateTransition<Modes> Processes;

		/// <summary>
		/// ファイルパス
		/// </summary>
		private string fileName = string.Empty;

		/// <summary>
		/// エラー詳細
		/// </summary>
		private string fileDetails = string.Empty;
		
		/// <summary>
		/// アプリ内保存先ファイルパス
		/// </summary>
		private string localFileName = string.Empty;

		// ================================================================================
		// コンストラクタ
		// ================================================================================
		public SceneFileError(){}

		/// <summary>
		/// Resets every field from the received parameters before use; a missing parameter leaves
		/// an empty string.
		/// </summary>
		private void Init()
		{
			lm = LayoutManager.GetInstance();
			Processes = new ProcessStateTransition<Modes>();
			Processes.Add(Modes.MODE_INIT, ModeInitStart, ModeInitProcess, ModeInitEnd);
			Processes.Add(Modes.MODE_HOME, ModeHomeStart, ModeHomeProcess, ModeHomeEnd);
			Processes.Change(Modes.MODE_INIT);

			fileName = string.Empty;
			fileDetails = string.Empty;
			localFileName = string.Empty;
			object name = GetReceiveParam("fileName");
			if (name != null)
			{
				fileName = name.ToString();
				
				if(!string.IsNullOrEmpty(fileName))
				{
					// ファイル名作成
					string tmpIphoneFilePath = "iphone/";
					// Strips everything up to and including the last iphone/ or android/ segment,
					// so res/iphone/ui/top.dat gives ui/top.dat. The android check runs second and
					// wins when both appear, and without either segment localFileName stays empty.
					int tmpIphoneFilePathIdx = fileName.LastIndexOf(tmpIphoneFilePath);
					if(tmpIphoneFilePathIdx != -1)
					{
						localFileName = fileName.Substring(tmpIphoneFilePathIdx + tmpIphoneFilePath.Length);
					}
					
					string tmpAndroidFilePath = "android/";
					int tmpAndroidFilePathIdx = fileName.LastIndexOf(tmpAndroidFilePath);
					if(tmpAndroidFilePathIdx != -1)
					{
						localFileName = fileName.Substring(tmpAndroidFilePathIdx + tmpAndroidFilePath.Length);
					}
				}
			}
			else
			{
				fileName = string.Empty;
			}
			
			// ファイルエラー詳細
			object details = GetReceiveParam("fileDetails");
			if (details != null)
			{
				fileDetails = details.ToString();
			}
			else
			{
				fileDetails = string.Empty;
			}
		}
		
		public override void OnStart()
		{
			Init();
		}
		
		public override void OnResume()
		{
			Init();
		}

		public override void OnSuspend()
		{
		}

		public override void OnEnd()
		{
		}

		public override void OnProcess()
		{
			Processes.Process();
		}
		
		public override void OnDraw()
		{
		}

		// ================================================================================
		// プロセス関数
		// ================================================================================
		private void ModeInitStart()
		{
			lm.IsReloadUnityFileHash = true;
			lm.ClosePartsAll("SceneFileError.ModeInitStart()");
			lm.SetBgGUITexture(null);
			Loading.end();
			
			// エラーログを送る
			Main.SendErrorLog("FileError : " + fileName + "\n Details :" + fileDetails, true);
			
			// AssetBundleなら削除する
			if(!string.IsNullOrEmpty(fileName) && 
				(fileName.EndsWith(AppConfig.AssetBundleExtension)))
			{
				// スキームを除去した相対パスを取得
				string localPath = ResourceManager.ToAssetBundleCachePath(fileName);
				// Unloaded from memory and then deleted from storage, so the failing copy is held
				// in neither place.
				ResourceManager.UnloadAssetBundleByName(localPath);
				ResourceManager.DeleteStorageCache(localPath);
			}

			lm.CloseIndicator("SceneFileError.ModeInitProcess");
		}

		private void ModeInitProcess()
		{
			// Until the layout manager reports loaded, the state stays in MODE_INIT and this check
			// repeats each frame; only then are game objects cleared and the alert opened.
			if(lm.IsLoadFinish(8))
			{
				GameVariables.ClearObject();

				string url = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.FILE_ERROR);
				// finishedAlertView is empty, so closing the alert does not move this scene
				// anywhere.
				lm.OpenAlert(url, finishedAlertView);
				Processes.Change(Modes.MODE_HOME);
			}
		}

		private void ModeInitEnd()
		{
		}


		private void ModeHomeStart()
		{
		}

		private void ModeHomeProcess()
		{
		}
		
		private void ModeHomeEnd()
		{
		}
		
		// ================================================================================
		// 処理関数
		// ================================================================================
		/**
		 * アラートを閉じた時の動き
		 */
		private void finishedAlertView()
		{
		}
	}
}

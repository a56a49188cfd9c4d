/*
 * Abstract scene that SceneManager drives through the abstract lifecycle hooks (start, end,
 * per-frame process and draw, suspend, resume) and through optional transition and layout hooks.
 * Before a scene starts, SceneManager.Change fills FromSceneName and Params, and SceneStartTime is
 * stamped just before OnStart. The parameter helpers read Params, which may be null when nothing
 * was handed over; they treat that case as every key missing. SceneManager reads the back flag on
 * each Android back press and resets it to false around OnStart and OnEnd.
 */
using Gui;
using UnityEngine;

/// <summary>
/// シーンのベースとなるアブストラクトクラス
/// </summary>
namespace Torteza.Scene
{
	/// <summary>シーンクラスのSceneNodeへの依存を抜くため、足した中間クラス。</summary>
	public abstract class SceneBase
	{
		/// <summary>遷移前のシーン名</summary>
		public string FromSceneName = null;

		/// <summary>シーンパラメータ</summary>
		public System.Collections.IDictionary Params = null;
		
		/// <summary>現在のシーン時間。</summary>
		public System.DateTime SceneStartTime;
		
		#region Public methods.
		
		/// <summary>シーン遷移用カメラのデフォルト名</summary>
		public static string CAMERA_ORTHO_3D = "OrthoCamera";
		/// <summary>シーン遷移用レイヤーのデフォルト名</summary>
		public static string LAYER_ORTHO_3D = "Ortho3D";
		/// <summary>シーン遷移用カメラのデフォルトオーソグラフィックサイズ</summary>
		public static float ORTHO_SIZE = 640f;
		/// <summary>シーン遷移用NGUIアンカー名</summary>
		public static string NGUI_ANCHOR = "NGUIAnchor";
		
		/// <summary>OrthoCameraを見つけて返す</summary>
		static public Camera GetOrthoCamera() 
		{	
			// GameObject.Find matches by name among active objects only, so an inactive or renamed
			// camera yields null here.
			GameObject cameraObject = GameObject.Find(CAMERA_ORTHO_3D);
			if(cameraObject != null) return cameraObject.GetComponent<Camera>();
			return null;
		}	
		static public Transform GetOrthoCameraTransform() 
		{	
			GameObject cameraObject = GameObject.Find(CAMERA_ORTHO_3D);
			if(cameraObject != null) return cameraObject.transform;
			return null;
		}	

		#endregion
		
		#region シーン遷移イベント
		// サブクラスから名前を公開するにはここにpublicで実装
		
		/// <summary>[シーンStart]</summary>
		public abstract void OnStart();
		/// <summary>[シーン終了]</summary>
		public abstract void OnEnd();
		/// <summary>[シーン情報更新]</summary>
		public abstract void OnProcess();
		/// <summary>[シーン描画]</summary>
		public abstract void OnDraw();
		/// <summary>[シーン中断・スタックイン]</summary>
		public abstract void OnSuspend();
		/// <summary>[シーン再開・スタックアウト]</summary>
		public abstract void OnResume();
		
		
		/// <summary>[シーン遷移エフェクト開始]</summary>
		public virtual void OnEnterTransitionStart() {}
		/// <summary>[シーン遷移エフェクト終了]</summary>
		public virtual void OnEnterTransitionEnd() {}
		/// <summary>[シーン遷移エフェクト開始（退場）]</summary>
		public virtual void OnExitTransitionStart() {}
		/// <summary>[シーン遷移エフェクト終了（退場）]</summary>
		public virtual void OnExitTransitionEnd() {}
		/// <summary>[レイアウトの即時クローズ]</summary>
		public virtual void OnCloseLayout() {}
		
		public virtual void OnReceivedParams(System.Collections.Generic.Dictionary<string, object> param) {}
		
		/// <summary>ヘッダーを表示する。</summary>
		public virtual void OnOpenHeader() {}
		
		/// <summary>終了確認ダイアログを開く。メニューが開いている時は閉じる。</summary>
		public void OpenApplicationQuitDialog()
		{
			// Exactly one action per call: a visible application menu is closed; otherwise the
			// quit confirmation opens only when no alert is showing. With an alert up, nothing
			// happens.
			var layout = LayoutManager.GetInstance();
			// メニューが開いている時
			if (layout.Visibility(LayoutManager.Menu.APPLICAION))
			{
				layout.CloseApplicationMenu("OpenApplicationQuitDialog");
			}
			else if (layout.IsAlertVisibility() == false)
			{
				layout.OpenApplicationMenu
				(
					Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUIT_CONFIRM_APPLICATION_MENU),
					null
				);
			}
		}

		/// <summary>マイページに戻る</summary>
		public virtual void OnBackScene()
		{
			LayoutManager.GetInstance().ChangeSceneMypage();
		}

		/// <summary>シーン戻るがKeyUpで呼ばれるかどうか判定をするフラグ。</summary>
		private bool isEnabledBack = false;
		
		/// <summary>シーン戻るフラグの設定</summary>
		public void SetEnabledBackScene(bool b)
		{
			// A scene that wants back-key handling must set this after OnStart, because
			// SceneManager forces it to false right after calling OnStart.
			this.isEnabledBack = b;
		}
		/// <summary>シーン戻るがKeyUpで呼ばれるかどうか判定をするフラグ。</summary>
		public bool IsEnabledBackScene()
		{
			return this.isEnabledBack;
		}
		
		#endregion
		
		#region EVENTS for parameter
		
		/// <summary>パラメータを取得する</summary>
		protected object GetReceiveParam(object key)
		{
			// Returns null both for a missing key and for a key stored with a null value.
			if (HasReceiveParam(key))
			{
				return Params[key];
			}
			return null;
		}
		
		/// <summary>パラメータを取得する</summary>
		protected string GetReceiveParam(object key, string defaultValue)
		{
			if (HasReceiveParam(key))
			{
				return Params[key].ToString();
			}
			return defaultValue;
		}
		
		/// <summary>パラメータを取得する。Not Found の時と 値がnull の時を区別しない。</summary>
		protected bool HasReceiveParam(object key)
		{
			if (this.Params != null)
			{
				return Params.Contains(key);
			}
			return false;
		}
		
		/// <summary>パラメータを返す。もしパラメータがなかったら、defParam を返す。</summary>
		protected object TryGetReceiveParam(object key, object defParam)
		{
			// Only an absent key or a null Params falls back to defParam; a key stored with a null
			// value still returns null.
			if (HasReceiveParam(key))
			{
				return Params[key];
			}
			return defParam;
		}
		
		#endregion
	}	
}

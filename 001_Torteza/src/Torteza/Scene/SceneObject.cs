/*
 * Wraps a SceneBase with the lifecycle state SceneManager tracks: STATE_NONE on creation,
 * STATE_PROCESS while current, STATE_SUSPEND while stacked by a push, and STATE_END once ended.
 * The parameterless constructor wraps an empty private scene, which SceneManager uses as its
 * fallback when no real scene is set.
 */
namespace Torteza.Scene
{
	/// <summary>シーンクラスのSceneNodeへの依存を抜くため、足した中間クラス。</summary>
	public sealed class SceneObject
	{
		/// <summary>[シーン状態]</summary>
		public enum States
		{
			/// <summary>ステートなし</summary>
			STATE_NONE = 0,
			/// <summary>シーン処理中</summary>
			STATE_PROCESS,
			/// <summary>シーン停止中</summary>
			STATE_SUSPEND,
			/// <summary>シーン終了</summary>
			STATE_END
		};

		#region プロパティ
		/// <summary>[シーンクラス]シーン状態の参照・設定</summary>
		public States Status { get; set; }
		internal SceneBase Instance { get; set; }
		private object[] paramObjs { get; set; }
		#endregion
		#region コンストラクタ

		/// <summary>このクラスを初期化する。</summary>
		public SceneObject() : this(new SceneDummy(), null) {}
		/// <summary>[シーンクラスコンストラクタ]</summary>
		public SceneObject(SceneBase sceneBase, params object[] o)
		{
			this.Instance = sceneBase;
			// Passing null explicitly for the params array leaves paramObjs null rather than
			// empty; the shown code only stores it.
			this.paramObjs = o;
			this.Status = States.STATE_NONE;
		}
		#endregion
		#region インナークラス

		/// <summary>空シーン</summary>
		private sealed class SceneDummy : SceneBase
		{
			/// <summary>OnStart.</summary>
			public override void OnStart() { }
			/// <summary>OnEnd.</summary>
			public override void OnEnd() { }
			/// <summary>OnProcess.</summary>
			public override void OnProcess() { }
			/// <summary>OnDraw.</summary>
			public override void OnDraw() { }
			/// <summary>OnSuspend.</summary>
			public override void OnSuspend() { }
			/// <summary>OnResume.</summary>
			public override void OnResume() { }
		}
		#endregion
	}
}

/*
 * Effect with no drawing that walks through waiting, processing and done on successive calls, so a
 * transition using it still takes a couple of frames instead of swapping at once. It is not among
 * the types TransitionEffectCreator builds.
 */
namespace Torteza.Scene 
{
	/// <summary>ダミーエフェクト（エフェクトなし）クラス</summary>
	public class TransitionEffectNoEffect : TransitionEffectBase
	{
		private enum Status
		{
			/// <summary>エフェクト状態：none</summary>
			STATE_NONE = 0,	// エフェクトなし
			/// <summary>エフェクト状態：wait</summary>
			STATE_WAIT,	// エフェクト未実行
			/// <summary>エフェクト状態：update</summary>
			STATE_PROCESS,	// エフェクト実行中
			/// <summary>エフェクト状態：done</summary>
			STATE_DONE	// エフェクト実行完了
		};
		// ステートプロパティ
		private Status State { get; set; }
		/// <summary>TransitionEffectNoEffect のコンストラクタ</summary>
		public TransitionEffectNoEffect()
			: base()
		{
			State = Status.STATE_NONE;
		}
		internal override void OnInit()
		{
			State = Status.STATE_WAIT;
		}
		internal override void OnStart()
		{
			State = Status.STATE_PROCESS;
		}
		internal override void OnProcess()
		{
			// Under SceneManager, the request arms it and the first Update starts it; the next
			// Update's OnProcess marks it done, so the swap happens in that frame.
			if (State == Status.STATE_PROCESS)
			{
				State = Status.STATE_DONE;
			}
		}
		internal override void OnEnd()
		{
			State = Status.STATE_NONE;
		}
		internal override void OnDraw()
		{
		}
		internal override bool IsWaiting()
		{
			return (State == Status.STATE_WAIT);
		}
		internal override bool IsProcessing()
		{
			return (State != Status.STATE_NONE);
		}
		internal override bool IsDone()
		{
			return (State == Status.STATE_DONE);
		}
	}
}

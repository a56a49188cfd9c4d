/*
 * Effect that does nothing. Since IsProcessing is always false, SceneManager skips its per-frame
 * hooks and never reads IsDone, which here returns false; OnInit may still be called and does
 * nothing.
 */
namespace Torteza.Scene 
{
	/// <summary>ダミーエフェクトクラス</summary>
	public class TransitionEffectDummy : TransitionEffectBase
	{
		public TransitionEffectDummy()
			: base()
		{
		}

		internal override void OnInit()
		{
		}
		internal override void OnStart()
		{
		}
		internal override void OnProcess()
		{
		}
		internal override void OnEnd()
		{
		}
		internal override void OnDraw()
		{
		}
		internal override bool IsWaiting()
		{
			return false;
		}
		internal override bool IsProcessing()
		{
			return false;
		}
		internal override bool IsDone()
		{
			return false;
		}
	}
}

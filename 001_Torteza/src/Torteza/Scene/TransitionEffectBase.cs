/*
 * Contract that SceneManager polls each frame. The default queries report not waiting, not
 * processing and done, so a subclass that overrides none of them stays inert.
 */
using UnityEngine;

namespace Torteza.Scene
{
	/// <summary>[シーンエフェクトクラス(抽象)]</summary>
	public abstract class TransitionEffectBase
	{
		internal virtual bool IsWaiting() {return false;}
		internal virtual bool IsProcessing() {return false;}
		internal virtual bool IsDone() {return true;}
		internal abstract void OnInit();
		internal abstract void OnStart();
		internal abstract void OnEnd();
		internal abstract void OnProcess();
		internal abstract void OnDraw();
	}
}

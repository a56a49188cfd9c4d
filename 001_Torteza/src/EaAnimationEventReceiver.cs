/*
 * Receives animation events. End-of-animation names go to the controller set through
 * SetController, and sound effect events play through a CntlAudio on the same object, passing 1.5.
 */
using UnityEngine;

/// <summary>
/// アニメーションイベントレシーバ
/// </summary>
public class EaAnimationEventReceiver : MonoBehaviour {
	private EaBaseAnimationController animationController;

	void EventAnimationEnd(string name) {
		if (animationController != null) {
			animationController.OnEndAnimation(name);
		}
	}

	void EventPlaySE(CntlAudio.SE_ID se) {
		CntlAudio audio = this.GetComponent<CntlAudio>();
		if (audio != null) {
			audio.playSe(se, 1.5f);
		}
	}

	public void SetController(EaBaseAnimationController _controller) {
		animationController = _controller;
	}
}

using UnityEngine;
using System.Collections;

public abstract class EaAvatarBaseEquipLoadingWindow : MonoBehaviour {
	/// <summary>
	/// 表示する.
	/// </summary>
	/// <param name="message">Message.</param>
	public abstract void Open( string message );
	/// <summary>
	/// 非表示する.
	/// </summary>
	public abstract void Close();
	/// <summary>
	/// 表示中か否か.
	/// </summary>
	/// <returns></returns>
	public abstract bool IsOpened();
	/// <summary>
	/// アニメーション停止する.
	/// </summary>
	public abstract void StopAnimation();
	/// <summary>
	/// メッセージ設定する.
	/// </summary>
	public abstract void SetMessage( string message );


	public void Destroy()
	{
		Object.Destroy( this.gameObject );
	}

	/// <summary>
	/// 指定秒後にClose.
	/// </summary>
	public void CloseDelay( float seconds ) {
		// The coroutine runs on this object, so deactivating or destroying it before the delay
		// ends stops Close from running.
		StartCoroutine( CloseDelayCoroutine( seconds ) );
	}

	// ============================================
	// Coroutine
	// ============================================
	private IEnumerator CloseDelayCoroutine( float seconds ) {
		// 指定秒待ち.
		yield return new WaitForSeconds( seconds );
		Close();
		yield break;
	}
}

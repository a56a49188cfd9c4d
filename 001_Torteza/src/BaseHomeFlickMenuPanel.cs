/*
 * Applies one alpha to the UIPanel on the same object and keeps a background BoxCollider enabled
 * only while that alpha is above zero, so a fully faded panel stops taking hits. The collider is
 * the assigned bgCollider or, if none is assigned, the first BoxCollider found under the panel on
 * the first lookup.
 */
using UnityEngine;

public class BaseHomeFlickMenuPanel : MonoBehaviour {

	/// <summary>
	/// 表示状態を最適化する為の BoxCollider
	/// </summary>
	public BoxCollider bgCollider;

	protected UIPanel panel;
	protected float panelAlpha = 1f;

	private bool isFirstGetCollider = true;

	/// <summary>
	/// パネルのAlpha設定
	/// </summary>
	public virtual void SetPanelAlpha(float _alpha)
	{
		this.panelAlpha = _alpha;
		
		if(this.panel == null)
		{
			this.panel = this.GetComponent<UIPanel>();
		}
		this.panel.alpha = _alpha;

		// bgColliderのEnable設定
		BoxCollider _collider = GetBgCollider();
		if(_collider != null)
		{
			if(this.panelAlpha > 0f)
			{
				_collider.enabled = true;
			}
			else
			{
				_collider.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// bgColliderの取得
	/// </summary>
	private BoxCollider GetBgCollider()
	{
		BoxCollider _collider = null;
		
		// 高速処理の為にすごく泥臭い...
		if(this.bgCollider != null)
		{
			// 既に持ってる
			_collider = this.bgCollider;
		}
		else if(this.isFirstGetCollider)
		{
			// 持ってない場合は初回のみキャッシュ
			this.bgCollider = this.GetComponentInChildren<BoxCollider>();
			// The search runs at most once. If it found nothing, later calls return null without
			// searching again.
			this.isFirstGetCollider = false;
			_collider = this.bgCollider;
		}
		
		return _collider;
	}

	/// <summary>
	/// 表示状態か
	/// </summary>
	protected bool IsVisiblePanel()
	{
		if(panel.alpha > 0)
		{
			return true;
		}
		return false;
	}
	
}

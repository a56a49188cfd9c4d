using UnityEngine;
using System;

/// <summary>
/// Base for battle UI scripts; measures frame time with the wall clock rather than Unity time, so
/// it is unaffected by Time.timeScale.
/// </summary>
public class EaMatchBaseUI : MonoBehaviour
{
	/// <summary>
	/// UIデルタ時間（秒）
	/// </summary>
	protected float uiDeltaTime = 0.0f;
	/// <summary>
	/// UIデルタ時間間隔用
	/// </summary>
	private DateTime beforeTime = DateTime.Now;

	// Use this for initialization
	void Start ()
	{
		this.beforeTime = DateTime.Now;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public virtual void Update ()
	{
		this.UpdateDeltaTime();
	}

	/// <summary>
	/// UIデルタ時間の更新
	/// </summary>
	protected void UpdateDeltaTime()
	{
		DateTime now = DateTime.Now;
		
		// The first frame's delta covers the time since Start or since the field was set.
		this.uiDeltaTime = (float)(now - this.beforeTime).TotalSeconds;

		this.beforeTime = now;
	}

}

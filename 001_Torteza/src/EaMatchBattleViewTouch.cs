using UnityEngine;

/// <summary>
/// Placeholder touch handler; none of its handlers or the view position do anything yet.
/// </summary>
public class EaMatchBattleViewTouch : MonoBehaviour
{
	/// <summary>
	/// ビューの位置
	/// </summary>
	private Vector3 viewPos;

	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}

	/// <summary>
	/// Raises the press event.
	/// </summary>
	/// <param name="isDown">If set to <c>true</c> is down.</param>
	void OnPress(bool isDown)
	{
	}

	/// <summary>
	/// Raises the drag event.
	/// </summary>
	/// <param name="delta">Delta.</param>
	void OnDrag(Vector2 delta)
	{
	}

	/// <summary>
	/// Raises the click event.
	/// </summary>
	void OnClick()
	{
	}
}

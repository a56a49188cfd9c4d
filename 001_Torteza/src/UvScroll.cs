using UnityEngine;

/// <summary>
/// Scrolls the main texture of the renderer on its object by uvAnimationRate (UV units a second).
/// ModelObject adds it to the parts whose names carry "_uvscr_X_Y" (water, lava...).
/// </summary>
public class UvScroll : MonoBehaviour
{
	public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);

	/// <summary>
	/// The offset reached so far.
	/// </summary>
	private Vector2 uvOffset = Vector2.zero;

	void LateUpdate()
	{
		uvOffset += uvAnimationRate * Time.deltaTime;
		Renderer target = renderer;
		if (target != null && target.enabled)
		{
			target.material.mainTextureOffset = uvOffset;
		}
	}
}

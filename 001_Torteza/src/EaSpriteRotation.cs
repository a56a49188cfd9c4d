/*
 * Spins the attached sprite around Z, adding angle times speedScale degrees every frame, so its
 * speed follows the frame rate.
 */
using UnityEngine;


public class EaSpriteRotation: MonoBehaviour
{
	private UISprite sprite;

	private float rotZ ;

	public float angle = -10f; // 暫定値

	public float speedScale = 1.0f; // 暫定値

	void Start ()
	{
		sprite = base.GetComponent<UISprite>();
	}

	void Update ()
	{
		if (sprite != null)
		{
			rotZ += angle * speedScale;
			sprite.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, rotZ));
		}
	}
}

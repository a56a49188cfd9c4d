/*
 * Makes a UISprite and/or UILabel on the same object pulse in alpha, rising linearly from 0 to 1
 * over spanSeconds, falling back, and repeating. Each Update first checks whether spanSeconds
 * differs from the last value applied; if so, SetUpSpanSeconds restarts from alpha 0, rising.
 * Otherwise UpdateSpriteAlpha advances one frame.
 */
using UnityEngine;

public class EaNGUIAlphaAnimation : MonoBehaviour {

	private UISprite sprite;
	private UILabel label;
	private float currentAlpha;
	private float oldSeconds;
	private float deltaTime;
	
	public float spanSeconds = 1.0f;
	private bool isUpAnimetion = true;
	
	void Start () {
		sprite = GetComponent<UISprite>();
		label = GetComponent<UILabel>();
	}
	
	void Update () {
		if( oldSeconds != spanSeconds )
		{
			SetUpSpanSeconds(spanSeconds);
		}
		else
		{
			UpdateSpriteAlpha();
		}
	}
	
	private void UpdateSpriteAlpha()
	{
		if(isUpAnimetion) deltaTime += Time.deltaTime;
		else              deltaTime -= Time.deltaTime;
		
		currentAlpha = deltaTime / spanSeconds;
		
		// Clamping at either end turns the ramp around; e.g. spanSeconds 2 with deltaTime 2.1
		// gives alpha 1, deltaTime 2, then falling.
		if(currentAlpha >= 1) 
		{
			currentAlpha = 1;
			deltaTime = spanSeconds;
			isUpAnimetion = false;
		}
		else if(currentAlpha <= 0) 
		{
			currentAlpha = 0;
			deltaTime = 0;
			isUpAnimetion = true;
		}
		
		if(sprite != null)
		{
			sprite.alpha = currentAlpha;
		}
		
		if(label != null)
		{
			label.alpha = currentAlpha;
		}
	}
	
	private void SetUpSpanSeconds(float spanSeconds)
	{
		oldSeconds = spanSeconds;
		currentAlpha = 0.0f;
		deltaTime = 0.0f;
		isUpAnimetion = true;
		
		if(sprite != null)
		{
			sprite.alpha = currentAlpha;
		}
		
		if(label != null)
		{
			label.alpha = currentAlpha;
		}
	}
}

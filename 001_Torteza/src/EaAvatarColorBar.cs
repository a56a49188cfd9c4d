/*
 * Mirrors a Color onto three 0–255 slider labels and back. SetColor scales each channel by 255 and
 * truncates, so 0.5 shows as 127. GetColor divides each label's current value by 255 and fixes
 * alpha at 1.
 */
using UnityEngine;

public class EaAvatarColorBar : MonoBehaviour
{
	public EaSliderValueLabel redValueLabel;
	public EaSliderValueLabel greenValueLabel;
	public EaSliderValueLabel blueValueLabel;

	// Use this for initialization
	void Start()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{

	}

	public void SetColor(Color col)
	{
		this.redValueLabel.SetValue((int)(col.r * 255.0f));
		this.greenValueLabel.SetValue((int)(col.g * 255.0f));
		this.blueValueLabel.SetValue((int)(col.b * 255.0f));
	}

	public Color GetColor()
	{
		Color main = new Color();
		main.a = 1.0f;
		main.r = this.redValueLabel.currentValue / 255.0f;
		main.g = this.greenValueLabel.currentValue / 255.0f;
		main.b = this.blueValueLabel.currentValue / 255.0f;
		return main;
	}
}

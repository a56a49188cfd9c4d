// Stand-in for NGUI's UIInput: a text field holding the text typed into it.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	// The on-screen keyboard the field asks for.
	public enum KeyboardType
	{
		Default,
		NumberPad,
	}

	[SerializeField]
	string mValue = string.Empty;

	public KeyboardType keyboardType = KeyboardType.Default;

	public string value
	{
		get { return mValue; }
		set { mValue = value ?? string.Empty; }
	}
}

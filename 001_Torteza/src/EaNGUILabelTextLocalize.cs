/*
 * On the first Update only, sets this object's UILabel text to the localized word for localizeKey.
 */
using UnityEngine;
using Torteza;

public class EaNGUILabelTextLocalize : MonoBehaviour {
	
	public string localizeKey = string.Empty;
	private bool isFirstUpdate = true;

	// Update is called once per frame
	void Update () 
	{
		if (isFirstUpdate)
		{
			UILabel text = GetComponent<UILabel>();
			if (text != null)
			{
				text.text = Torteza.Localize.GetWord(localizeKey);
			}
			isFirstUpdate = false;
		}
	}
}

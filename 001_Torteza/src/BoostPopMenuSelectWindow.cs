/*
 * A pop-up menu of localized labels that reports the chosen entry's index and displayed text to a
 * one-shot callback, then hides itself. Labels come from the inspector list; if that list is
 * empty, Start fills it with every child UILabel. Open stores the callback and shows the window,
 * and OnSelectedMenu maps the clicked label to its position in the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BoostPopMenuSelectWindow : MonoBehaviour
{
	public List<UILabel> menuLabelList;

	//-----------------------------------------------------------

	private Action<int, string> callbackSelected;

	//-----------------------------------------------------------

	void Start() 
	{
		if(menuLabelList == null || menuLabelList.Count == 0)
		{
			if(menuLabelList == null)
			{
				menuLabelList = new List<UILabel>();
			}
			UILabel[] labels = this.gameObject.GetComponentsInChildren<UILabel>();
			foreach(UILabel label in labels)
			{
				menuLabelList.Add(label);
			}
		}
	}

	public void SetMenuText(List<string> textList)
	{
		// Text entries beyond the label count are ignored, and labels without an entry keep their
		// current text.
		for(int i = 0; i < textList.Count; i++)
		{
			if(i < menuLabelList.Count)
			{
				menuLabelList[i].text = Torteza.Localize.GetWord(textList[i]);
			}
		}
	}

	public string GetMenuTextAt(int index)
	{
		if(index < menuLabelList.Count)
		{
			return menuLabelList[index].text;
		}
		else
		{
			return string.Empty;
		}
	}

	public void Open(Action<int, string> _callbackSelected = null)
	{
		callbackSelected = _callbackSelected;
		this.gameObject.SetActive (true);
	}
	
	public void Close()
	{
		this.gameObject.SetActive (false);
	}

	public void OnSelectedMenu(GameObject obj)
	{
		UILabel label = obj.GetComponent<UILabel>();

		if(label != null)
		{
			int index = menuLabelList.IndexOf(label);

			// A click on a label that is not in the list is ignored and leaves the window open.
			if(index >= 0)
			{
				if(callbackSelected != null)
				{
					callbackSelected(index, label.text);
					// Cleared after one call, so a later click without a new Open reports nothing.
					callbackSelected = null;
				}

				Close();
			}
		}
	}

	public void OnClose()
	{
		Close();
	}
}

using UnityEngine;
using System;

/// <summary>
/// タブボタンのグループ.
/// Tabs of which one at most is selected (-1: none). A tap selects the tab and calls the
/// callback with the group and the tab's index, also when the tab was selected already;
/// SetSelectedIndex selects without calling it. The group number tells several groups apart.
/// </summary>
public class EaTabButtonGroup : MonoBehaviour
{
	public EaTabButton[] buttons = new EaTabButton[0];

	private Action<EaTabButtonGroup, int> callbackSelected = null;
	private int selectedIndex = -1;
	private int groupNumber = 0;

	void Awake()
	{
		foreach (EaTabButton button in buttons)
		{
			button.SetGroup(this);
		}
	}

	public void SetCallbackSelected(Action<EaTabButtonGroup, int> callback)
	{
		this.callbackSelected = callback;
	}

	public int GetSelectedIndex()
	{
		return this.selectedIndex;
	}

	public void SetSelectedIndex(int index)
	{
		this.selectedIndex = index;
		for (int i = 0; i < buttons.Length; ++i)
		{
			buttons[i].SetSelected(i == index);
		}
	}

	public void SetGroupNumber(int number)
	{
		this.groupNumber = number;
	}

	public int GetGroupNumber()
	{
		return this.groupNumber;
	}

	public void SetEnabledButton(bool enabled)
	{
		foreach (EaTabButton button in buttons)
		{
			button.SetEnabled(enabled);
		}
	}

	/// <summary>
	/// A tab of this group was tapped.
	/// </summary>
	public void OnClickedTab(EaTabButton button)
	{
		int index = Array.IndexOf(buttons, button);
		if (index < 0)
		{
			return;
		}
		SetSelectedIndex(index);
		if (this.callbackSelected != null)
		{
			this.callbackSelected(this, index);
		}
	}
}

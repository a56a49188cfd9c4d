// Stand-in for NGUI's UIEventTrigger: calls a list of event delegates when its object is clicked.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	// The trigger whose delegates are running, for them to see which object was clicked.
	public static UIEventTrigger current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick()
	{
		if (!enabled || current != null)
		{
			return;
		}
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}
}

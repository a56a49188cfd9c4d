// Stand-in for NGUI's UIButtonMessage: sends a message of a chosen name to a target object on a click, press or release.
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public enum Trigger
	{
		OnClick,
		OnPress,
		OnRelease,
	}

	// The object the message goes to; this object when not set.
	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick()
	{
		if (enabled && trigger == Trigger.OnClick)
		{
			Send();
		}
	}

	void OnPress(bool isPressed)
	{
		if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease)))
		{
			Send();
		}
	}

	// The message carries this object.
	void Send()
	{
		MessageSender.Send(target != null ? target : gameObject, functionName, gameObject);
	}
}

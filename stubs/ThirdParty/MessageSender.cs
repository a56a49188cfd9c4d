// Stand-in for NGUI and iTween: how their events and callbacks reach the game's scripts (a message no script has to receive).
using System;
using System.Reflection;
using UnityEngine;

static class MessageSender
{
	// Sends the message as Unity's SendMessage with DontRequireReceiver does: nothing happens when no script of the
	// object has a method of that name, and a method without parameters is called also when a value goes with it.
	internal static void Send(GameObject target, string methodName, object value)
	{
		if (target == null || string.IsNullOrEmpty(methodName))
		{
			return;
		}
		bool received = false;
		bool takesValue = false;
		foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
		{
			for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName)
					{
						received = true;
						takesValue |= m.GetParameters().Length == 1;
					}
				}
			}
		}
		if (received)
		{
			target.SendMessage(methodName, takesValue ? value : null);
		}
	}
}

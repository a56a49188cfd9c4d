// Stand-in for NGUI's EventDelegate: a method of a script, named in the editor or in code, that an event calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	[SerializeField]
	MonoBehaviour mTarget;
	[SerializeField]
	string mMethodName;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethodName = methodName;
	}

	public MonoBehaviour target
	{
		get { return mTarget; }
	}

	// Calls the method (it takes no parameters) on the target; false when the target is gone or has no such method.
	public bool Execute()
	{
		if (mTarget == null || string.IsNullOrEmpty(mMethodName))
		{
			return false;
		}
		for (Type t = mTarget.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			MethodInfo method = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null)
			{
				try
				{
					method.Invoke(mTarget, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return true;
			}
		}
		Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType());
		return false;
	}

	// Adds the delegate to the list unless the list already calls that method of that target.
	public static void Add(List<EventDelegate> list, EventDelegate ev)
	{
		if (list == null || ev == null)
		{
			return;
		}
		foreach (EventDelegate d in list)
		{
			if (d != null && d.mTarget == ev.mTarget && d.mMethodName == ev.mMethodName)
			{
				return;
			}
		}
		list.Add(ev);
	}

	// Calls every delegate of the list, in order.
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate d in list.ToArray())
		{
			if (d != null)
			{
				d.Execute();
			}
		}
	}
}

// Stand-in for the Unity engine: coroutines and what a coroutine may yield.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Implemented by every yielded object the frame loop waits on (WWW, AsyncOperation, ...):
	// the coroutine resumes on the first frame where IsPending is false.
	internal interface IPendingYield
	{
		bool IsPending { get; }
	}

	public class YieldInstruction
	{
	}

	// Resumes the coroutine once this many seconds of game time (Time.time) have passed.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// Resumes the coroutine at the end of the frame, after LateUpdate and OnGUI.
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A running coroutine: a stack of iterators (a yielded IEnumerator runs nested on top of its caller)
	// and what the top one waits for.
	public sealed class Coroutine : YieldInstruction
	{
		enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Pending,
			Coroutine,
		}

		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		readonly List<Coroutine> waiters = new List<Coroutine>();
		internal bool isDone;
		bool running;

		Wait wait;
		int yieldFrame;
		float resumeTime;
		int endOfFrame;
		IPendingYield pending;
		Coroutine awaited;

		Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			stack.Push(routine);
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				return null;
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(owner, routine, methodName);
			owner.coroutines.Add(c);
			EngineLoop.coroutines.Add(c);
			c.Resume();
			return c;
		}

		internal static Coroutine StartByName(MonoBehaviour owner, string methodName, object value)
		{
			MethodInfo method = null;
			for (Type t = owner.GetType(); t != null && method == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName && m.GetParameters().Length <= 1)
					{
						method = m;
						break;
					}
				}
			}
			if (method == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
			IEnumerator routine = method.Invoke(owner, args) as IEnumerator;
			return Start(owner, routine, methodName);
		}

		internal static void StopByName(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in owner.coroutines.ToArray())
			{
				if (c.methodName == methodName)
				{
					c.Stop();
				}
			}
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in owner.coroutines.ToArray())
			{
				c.Stop();
			}
		}

		// Ends the coroutine without resuming it again (a coroutine waiting on it keeps waiting).
		internal void Stop()
		{
			isDone = true;
			stack.Clear();
			owner.coroutines.Remove(this);
			EngineLoop.coroutines.Remove(this);
		}

		// Whether the frame loop's coroutine step should resume it now.
		internal bool ReadyInFrame()
		{
			if (isDone || running)
			{
				return false;
			}
			switch (wait)
			{
				case Wait.NextFrame:
					return Time.frameCount > yieldFrame;
				case Wait.Seconds:
					return Time.time + 1E-05f >= resumeTime;
				case Wait.Pending:
					return Time.frameCount > yieldFrame && !pending.IsPending;
				case Wait.Coroutine:
					return awaited.isDone;
				default:
					return false;
			}
		}

		// Whether the end-of-frame step of the current frame should resume it.
		internal bool ReadyAtEndOfFrame()
		{
			return !isDone && !running && wait == Wait.EndOfFrame && Time.frameCount >= endOfFrame;
		}

		// Runs the top iterator up to its next yield and records what it waits for.
		internal void Resume()
		{
			if (isDone || running)
			{
				return;
			}
			running = true;
			try
			{
				while (true)
				{
					if (owner.isDestroyed)
					{
						Stop();
						return;
					}
					IEnumerator top = stack.Peek();
					bool more;
					try
					{
						more = top.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
						Finish();
						return;
					}
					if (isDone)
					{
						// Stopped by its own code (StopAllCoroutines, Destroy, SetActive(false)).
						return;
					}
					if (!more)
					{
						stack.Pop();
						if (stack.Count == 0)
						{
							Finish();
							return;
						}
						continue;
					}
					if (SetWait(top.Current))
					{
						return;
					}
				}
			}
			finally
			{
				running = false;
			}
		}

		// Records the wait; false when the coroutine goes on at once (a nested routine, a finished coroutine).
		bool SetWait(object yielded)
		{
			pending = null;
			awaited = null;
			yieldFrame = Time.frameCount;
			IEnumerator nested = yielded as IEnumerator;
			if (nested != null)
			{
				stack.Push(nested);
				return false;
			}
			Coroutine other = yielded as Coroutine;
			if (other != null)
			{
				if (other.isDone)
				{
					return false;
				}
				wait = Wait.Coroutine;
				awaited = other;
				other.waiters.Add(this);
				return true;
			}
			WaitForSeconds seconds = yielded as WaitForSeconds;
			if (seconds != null)
			{
				wait = Wait.Seconds;
				resumeTime = Time.time + seconds.seconds;
				return true;
			}
			if (yielded is WaitForEndOfFrame)
			{
				wait = Wait.EndOfFrame;
				endOfFrame = EngineLoop.BeforeEndOfFrame ? Time.frameCount : Time.frameCount + 1;
				return true;
			}
			IPendingYield p = yielded as IPendingYield;
			if (p != null)
			{
				wait = Wait.Pending;
				pending = p;
				return true;
			}
			// null and anything else: the next frame.
			wait = Wait.NextFrame;
			return true;
		}

		void Finish()
		{
			isDone = true;
			stack.Clear();
			owner.coroutines.Remove(this);
			EngineLoop.coroutines.Remove(this);
			foreach (Coroutine w in waiters.ToArray())
			{
				if (w.awaited == this)
				{
					w.Resume();
				}
			}
			waiters.Clear();
		}
	}
}

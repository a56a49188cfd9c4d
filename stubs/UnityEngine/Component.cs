// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject != null ? gameObject.transform : null; }
		}

		// A component is named after its GameObject.
		public override string name
		{
			get { return gameObject != null ? gameObject.name : base.name; }
			set
			{
				if (gameObject != null)
				{
					gameObject.name = value;
				}
				else
				{
					base.name = value;
				}
			}
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value)
				{
					return;
				}
				isEnabled = value;
				EngineLoop.EnabledChanged(this);
			}
		}

		// Set on the engine's side once Awake has run, once Start has run, while OnEnable is in force.
		internal bool awoken;
		internal bool started;
		internal bool enableCalled;
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		// Runs the routine up to its first yield now, then on the frame loop.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutine.Start(this, routine, null);
		}

		// Starts the coroutine method of this name (with at most one argument).
		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			return Coroutine.StartByName(this, methodName, value);
		}

		// Stops the coroutines started by this name.
		public void StopCoroutine(string methodName)
		{
			Coroutine.StopByName(this, methodName);
		}

		public void StopAllCoroutines()
		{
			Coroutine.StopAll(this);
		}
	}
}

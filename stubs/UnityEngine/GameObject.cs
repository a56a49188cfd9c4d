// Stand-in for the Unity engine: GameObject, a node of the scene hierarchy holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		bool isActiveSelf = true;
		string objectTag = "Untagged";

		public GameObject()
			: this("New Game Object")
		{
		}

		public GameObject(string name)
			: this(name, true)
		{
		}

		// An asset (a prefab loaded from Resources) is not in the scene: only its clones are.
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (inScene)
			{
				EngineLoop.Register(this);
			}
		}

		public Transform transform { get; private set; }

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag
		{
			get { return objectTag; }
			set { objectTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
		}

		public bool activeSelf
		{
			get { return isActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject.isActiveSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		// The Unity 3 name of activeInHierarchy (read only here).
		public bool active
		{
			get { return activeInHierarchy; }
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

		public void SetActive(bool value)
		{
			if (isActiveSelf == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			isActiveSelf = value;
			EngineLoop.ActivationChanged(this, wasActive);
		}

		// Sets the flag alone (used by Instantiate before anything woke).
		internal void SetActiveSelfQuietly(bool value)
		{
			isActiveSelf = value;
		}

		// Sets this object and every descendant active or inactive.
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform child in transform.ChildrenCopy())
			{
				child.gameObject.SetActiveRecursively(state);
			}
			SetActive(state);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Creates the component; on an active object Awake then OnEnable run at once.
		public Component AddComponent(Type componentType)
		{
			return EngineLoop.AddComponent(this, componentType);
		}

		// Adds the component whose class has this name.
		public Component AddComponent(string className)
		{
			Type type = EngineLoop.FindComponentType(className);
			if (type == null)
			{
				Debug.LogError("AddComponent: the class '" + className + "' does not exist.");
				return null;
			}
			return AddComponent(type);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.isDestroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			CollectComponents(found);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		// This object first, then its children depth first; inactive objects only when asked.
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectComponents<T>(List<T> found)
		{
			foreach (Component c in components)
			{
				if (!c.isDestroyed && c is T)
				{
					found.Add((T)(object)c);
				}
			}
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			CollectComponents(found);
			foreach (Transform child in transform.ChildrenCopy())
			{
				child.gameObject.CollectInChildren(found, includeInactive);
			}
		}

		// Calls the method of this name on every MonoBehaviour of the object.
		public void SendMessage(string methodName, object value)
		{
			EngineLoop.SendMessage(this, methodName, value);
		}

		// An active object by name, or by a path of names ("a/b", "/root/b").
		public static GameObject Find(string name)
		{
			return EngineLoop.FindGameObject(name);
		}

		public static GameObject FindWithTag(string tag)
		{
			return EngineLoop.FindGameObjectWithTag(tag);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			return EngineLoop.CreatePrimitive(type);
		}
	}

	public enum PrimitiveType
	{
		Plane = 4,
	}
}

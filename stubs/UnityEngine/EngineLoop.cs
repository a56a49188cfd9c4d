// Stand-in for the Unity engine: the player loop (scene registry, magic methods, frames), driven by the start or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> gameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		static string dataFolder;
		static string resourcesFolder;
		static bool quitRequested;

		// The folder holding what the device keeps: PlayerPrefs, Application.persistentDataPath and kin.
		// Default: the environment variable UNITY_STANDIN_DATA, else ".unity-data" under the current directory.
		public static string DataFolder
		{
			get
			{
				if (dataFolder == null)
				{
					string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
					dataFolder = Path.GetFullPath(string.IsNullOrEmpty(fromEnvironment) ? Path.Combine(Directory.GetCurrentDirectory(), ".unity-data") : fromEnvironment);
				}
				return dataFolder;
			}
			set { dataFolder = value == null ? null : Path.GetFullPath(value); }
		}

		// The folder that Resources.Load reads (default: DataFolder/Resources).
		public static string ResourcesFolder
		{
			get { return resourcesFolder ?? Path.Combine(DataFolder, "Resources"); }
			set { resourcesFolder = value == null ? null : Path.GetFullPath(value); }
		}

		// True once Quit has run (by the caller or by Application.Quit at the end of a frame); frames then do nothing.
		public static bool HasQuit { get; private set; }

		// True inside Frame() until the end-of-frame step.
		internal static bool BeforeEndOfFrame { get; private set; }

		// One frame: time advances by 1/Application.targetFrameRate; Start for the components not started yet,
		// Update, the coroutines, LateUpdate, OnGUI, the coroutines waiting for the end of the frame, then the
		// objects destroyed during the frame go.
		public static void Frame()
		{
			if (HasQuit)
			{
				return;
			}
			Time.Advance();
			BeforeEndOfFrame = true;
			try
			{
				foreach (MonoBehaviour b in behaviours.ToArray())
				{
					if (!b.started && b.awoken && IsRunning(b))
					{
						b.started = true;
						object result = Call(b, "Start");
						IEnumerator routine = result as IEnumerator;
						if (routine != null)
						{
							b.StartCoroutine(routine);
						}
					}
				}
				CallOnStarted("Update");
				foreach (Coroutine c in coroutines.ToArray())
				{
					if (c.ReadyInFrame())
					{
						c.Resume();
					}
				}
				CallOnStarted("LateUpdate");
				CallOnStarted("OnGUI");
			}
			finally
			{
				BeforeEndOfFrame = false;
			}
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.ReadyAtEndOfFrame())
				{
					c.Resume();
				}
			}
			FlushDestroyQueue();
			if (quitRequested)
			{
				Quit();
			}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !HasQuit; i++)
			{
				Frame();
			}
		}

		// Runs frames until done() is true (checked before each frame); false when maxFrames went by first.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
				{
					return true;
				}
				if (HasQuit)
				{
					return false;
				}
				Frame();
			}
			return done();
		}

		// The application ends: OnApplicationQuit to every script, PlayerPrefs saved, then every object destroyed.
		public static void Quit()
		{
			if (HasQuit)
			{
				return;
			}
			HasQuit = true;
			quitRequested = false;
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.isDestroyed && b.awoken)
				{
					Call(b, "OnApplicationQuit");
				}
			}
			PlayerPrefs.Save();
			DestroyAll();
		}

		// The application goes to the background (true) or comes back (false): OnApplicationPause to every script.
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!b.isDestroyed && b.awoken && b.gameObject.activeInHierarchy)
				{
					Call(b, "OnApplicationPause", paused);
				}
			}
		}

		// Destroys every object and clears the engine's state (time, log callback, PlayerPrefs read from
		// the file again, loaded resources), so the game can start again in the same process.
		public static void Reset()
		{
			DestroyAll();
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			quitRequested = false;
			HasQuit = false;
			BeforeEndOfFrame = false;
			Time.Reset();
			Application.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
		}

		static void DestroyAll()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.isDestroyed && go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			destroyQueue.Clear();
		}

		internal static void RequestQuit()
		{
			quitRequested = true;
		}

		static bool IsRunning(MonoBehaviour b)
		{
			return !b.isDestroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		static void CallOnStarted(string methodName)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (b.started && IsRunning(b))
				{
					Call(b, methodName);
				}
			}
		}

		// ---- magic methods ----

		// The method of this name taking parameterCount parameters (one that accepts the argument's type), on the
		// class or a base class.
		static MethodInfo FindMethod(Type type, string methodName, int parameterCount, Type argumentType)
		{
			string key = type.AssemblyQualifiedName + ":" + methodName + ":" + parameterCount + ":" + (argumentType == null ? string.Empty : argumentType.FullName);
			MethodInfo found;
			lock (methodCache)
			{
				if (methodCache.TryGetValue(key, out found))
				{
					return found;
				}
			}
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != methodName || m.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] parameters = m.GetParameters();
					if (parameters.Length == parameterCount && (parameterCount == 0 || argumentType == null || parameters[0].ParameterType.IsAssignableFrom(argumentType)))
					{
						found = m;
						break;
					}
				}
			}
			lock (methodCache)
			{
				methodCache[key] = found;
			}
			return found;
		}

		// Calls a magic method if the script has it; an exception is logged as Unity does and the loop goes on.
		static object Call(MonoBehaviour b, string methodName)
		{
			MethodInfo method = FindMethod(b.GetType(), methodName, 0, null);
			return method == null ? null : Invoke(b, method, null);
		}

		static object Call(MonoBehaviour b, string methodName, bool argument)
		{
			MethodInfo method = FindMethod(b.GetType(), methodName, 1, typeof(bool));
			return method == null ? null : Invoke(b, method, argument);
		}

		static object Invoke(MonoBehaviour b, MethodInfo method, object argument)
		{
			object[] args = method.GetParameters().Length == 1 ? new object[] { argument } : null;
			try
			{
				return method.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		// ---- scene ----

		internal static void Register(GameObject go)
		{
			gameObjects.Add(go);
		}

		internal static Component AddComponent(GameObject go, Type componentType)
		{
			if (go.isDestroyed)
			{
				throw new InvalidOperationException("AddComponent on a destroyed GameObject.");
			}
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent: '" + componentType + "' is not a component that can be added.");
				return null;
			}
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (required.requiredType != null && go.GetComponent(required.requiredType) == null)
				{
					AddComponent(go, required.requiredType);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(go, c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && go.activeInHierarchy)
			{
				Awaken(b);
			}
			return c;
		}

		// Puts a created component on its GameObject (Awake and OnEnable are the caller's).
		internal static void AttachComponent(GameObject go, Component c)
		{
			c.gameObject = go;
			go.components.Add(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				behaviours.Add(b);
			}
		}

		// Awake (once), then OnEnable when the script is enabled.
		static void Awaken(MonoBehaviour b)
		{
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			if (!b.isDestroyed && b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy)
			{
				b.enableCalled = true;
				Call(b, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour b)
		{
			if (b.enableCalled)
			{
				b.enableCalled = false;
				Call(b, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b == null || b.gameObject == null || b.isDestroyed || !b.awoken || !b.gameObject.activeInHierarchy)
			{
				return;
			}
			if (b.enabled)
			{
				Awaken(b);
			}
			else
			{
				Disable(b);
			}
		}

		// The object and its descendants whose own active flags (below the object) are set, parents first.
		static void CollectActiveBranch(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.ChildrenCopy())
			{
				if (child.gameObject.activeSelf)
				{
					CollectActiveBranch(child.gameObject, list);
				}
			}
		}

		// After SetActive or a new parent: Awake/OnEnable for what became active, OnDisable (and the end of
		// its coroutines) for what became inactive.
		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool nowActive = go.activeInHierarchy;
			if (wasActive == nowActive)
			{
				return;
			}
			List<GameObject> branch = new List<GameObject>();
			CollectActiveBranch(go, branch);
			foreach (GameObject o in branch)
			{
				foreach (Component c in o.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b == null || b.isDestroyed)
					{
						continue;
					}
					if (nowActive)
					{
						if (o.activeInHierarchy)
						{
							Awaken(b);
						}
					}
					else
					{
						Disable(b);
						Coroutine.StopAll(b);
					}
				}
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.isDestroyed || obj.destroyQueued)
			{
				return;
			}
			obj.destroyQueued = true;
			destroyQueue.Add(obj);
		}

		static void FlushDestroyQueue()
		{
			while (destroyQueue.Count > 0)
			{
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object obj in queued)
				{
					DestroyNow(obj);
				}
			}
		}

		// Destroys at once: a GameObject with its descendants (OnDisable, then OnDestroy for every script that
		// woke), a component, or any other object (it then compares equal to null).
		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.isDestroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead.");
				obj.destroyQueued = false;
				return;
			}
			Component component = obj as Component;
			if (component != null)
			{
				MonoBehaviour b = component as MonoBehaviour;
				if (b != null)
				{
					Disable(b);
					Coroutine.StopAll(b);
					if (b.awoken)
					{
						Call(b, "OnDestroy");
					}
					behaviours.Remove(b);
				}
				if (component.gameObject != null)
				{
					component.gameObject.components.Remove(component);
				}
			}
			obj.isDestroyed = true;
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			CollectAll(go, all);
			if (go.activeInHierarchy)
			{
				List<GameObject> active = new List<GameObject>();
				CollectActiveBranch(go, active);
				foreach (GameObject o in active)
				{
					foreach (Component c in o.components.ToArray())
					{
						MonoBehaviour b = c as MonoBehaviour;
						if (b != null && !b.isDestroyed)
						{
							Disable(b);
						}
					}
				}
			}
			foreach (GameObject o in all)
			{
				foreach (Component c in o.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && !b.isDestroyed)
					{
						Coroutine.StopAll(b);
						if (b.awoken)
						{
							Call(b, "OnDestroy");
						}
					}
				}
			}
			go.transform.Detach();
			foreach (GameObject o in all)
			{
				foreach (Component c in o.components)
				{
					c.isDestroyed = true;
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null)
					{
						behaviours.Remove(b);
					}
				}
				o.isDestroyed = true;
				gameObjects.Remove(o);
			}
		}

		static void CollectAll(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.ChildrenCopy())
			{
				CollectAll(child.gameObject, list);
			}
		}

		// Awake/OnEnable for a hierarchy just made by Instantiate, if it is active.
		internal static void AwakenHierarchy(GameObject root)
		{
			if (!root.activeInHierarchy)
			{
				return;
			}
			List<GameObject> active = new List<GameObject>();
			CollectActiveBranch(root, active);
			foreach (GameObject o in active)
			{
				foreach (Component c in o.components.ToArray())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && !b.isDestroyed && o.activeInHierarchy)
					{
						Awaken(b);
					}
				}
			}
		}

		internal static void SendMessage(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.isDestroyed)
				{
					continue;
				}
				MethodInfo method = value == null ? FindMethod(b.GetType(), methodName, 0, null) : null;
				if (method == null)
				{
					method = FindMethod(b.GetType(), methodName, 1, value == null ? null : value.GetType());
				}
				if (method != null)
				{
					received = true;
					Invoke(b, method, value);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		internal static GameObject FindGameObject(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in gameObjects)
			{
				if (go.isDestroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.gameObject.name == parts[i];
				}
				if (match && (!fromRoot || t.parent == null))
				{
					return go;
				}
			}
			return null;
		}

		internal static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in gameObjects)
			{
				if (!go.isDestroyed && go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		internal static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>();
			return go;
		}

		// The component class of this name in any loaded assembly.
		internal static Type FindComponentType(string className)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && (t.Name == className || t.FullName == className) && typeof(Component).IsAssignableFrom(t))
					{
						return t;
					}
				}
			}
			return null;
		}
	}
}

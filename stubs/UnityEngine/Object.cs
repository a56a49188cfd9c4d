// Stand-in for the Unity engine (UnityEngine.Object): the base of everything the engine owns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string objectName = string.Empty;

		// Set once the engine has destroyed the object; from then on it compares equal to null.
		internal bool isDestroyed;
		// Set by Destroy: the object goes at the end of the frame.
		internal bool destroyQueued;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		// Destroys the object at the end of the current frame (a GameObject with its children and components).
		public static void Destroy(Object obj)
		{
			EngineLoop.QueueDestroy(obj);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineLoop.DestroyNow(obj);
		}

		// Clones the object: a GameObject with its whole hierarchy and components, a Component with its GameObject
		// (the clone's component is returned), any other object by a copy of its fields.
		public static Object Instantiate(Object original)
		{
			if (ReferenceEquals(original, null) || original.isDestroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			return Cloner.Instantiate(original);
		}

		public override string ToString()
		{
			if (isDestroyed)
			{
				return "null";
			}
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		// A copy of every field (used by Instantiate for objects that are not in the scene).
		internal Object CloneMembers()
		{
			return (Object)MemberwiseClone();
		}

		static bool IsAlive(Object o)
		{
			return !ReferenceEquals(o, null) && !o.isDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aliveA = IsAlive(a);
			bool aliveB = IsAlive(b);
			if (!aliveA || !aliveB)
			{
				return aliveA == aliveB;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object exists)
		{
			return IsAlive(exists);
		}
	}

	// Instantiate: copies a GameObject hierarchy with its components, references inside the copied hierarchy
	// pointing to the copies. The game's scripts get the fields Unity would keep (public or [SerializeField],
	// of a type Unity can save); the engine's own components get all their fields.
	static class Cloner
	{
		const int MaxDepth = 7;

		internal static Object Instantiate(Object original)
		{
			GameObject go = original as GameObject;
			Component component = original as Component;
			if (go == null && component == null)
			{
				return CloneAsset(original);
			}
			GameObject source = go ?? component.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(source, map);
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				Component from = pair.Key as Component;
				if (from != null && !(from is Transform))
				{
					CopyComponent(from, (Component)pair.Value, map);
				}
			}
			clone.name = source.name + "(Clone)";
			clone.transform.localPosition = source.transform.position;
			clone.transform.localRotation = source.transform.rotation;
			clone.transform.localScale = source.transform.localScale;
			EngineLoop.AwakenHierarchy(clone);
			return go != null ? (Object)clone : map[component];
		}

		static Object CloneAsset(Object original)
		{
			Object copy = original.CloneMembers();
			copy.isDestroyed = false;
			copy.destroyQueued = false;
			for (Type t = copy.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Array array = field.GetValue(copy) as Array;
					if (array != null)
					{
						field.SetValue(copy, array.Clone());
					}
				}
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// New objects and components for the hierarchy (no Awake yet), mapped from the originals.
		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone.SetActiveSelfQuietly(source.activeSelf);
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.CopyLocal(source.transform);
			foreach (Component c in source.components)
			{
				if (c is Transform || c.isDestroyed)
				{
					continue;
				}
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				EngineLoop.AttachComponent(clone, copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform.ChildrenCopy())
			{
				GameObject childClone = CloneTree(child.gameObject, map);
				childClone.transform.AttachKeepingLocal(clone.transform);
			}
			return clone;
		}

		static void CopyComponent(Component from, Component to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engineType)
					{
						field.SetValue(to, CopyValue(field.GetValue(from), map, false, 0));
					}
					else if (IsSerialized(field))
					{
						field.SetValue(to, CopyValue(field.GetValue(from), map, true, 0));
					}
				}
			}
			Behaviour behaviour = from as Behaviour;
			if (behaviour != null)
			{
				((Behaviour)to).enabled = behaviour.enabled;
			}
		}

		static bool IsSerialized(FieldInfo field)
		{
			if (field.IsInitOnly || field.IsLiteral || field.IsNotSerialized)
			{
				return false;
			}
			if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
			{
				return false;
			}
			return IsSerializableType(field.FieldType, 0);
		}

		static bool IsSerializableType(Type type, int depth)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && depth == 0 && IsSerializableType(type.GetElementType(), depth + 1);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return depth == 0 && IsSerializableType(type.GetGenericArguments()[0], depth + 1);
			}
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
			{
				return true;
			}
			return !type.IsAbstract && !type.IsGenericType && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type);
		}

		// The value for the copy: references into the copied hierarchy go to the copies; arrays and lists are
		// new; the game's serializable classes are copied field by field (deep), as Unity's serializer does.
		static object CopyValue(object value, Dictionary<Object, Object> map, bool deep, int depth)
		{
			if (value == null)
			{
				return null;
			}
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, deep, depth + 1), i);
				}
				return copy;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, deep, depth + 1));
				}
				return copy;
			}
			if (deep && depth < MaxDepth && !type.IsValueType && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly && type.Assembly != typeof(object).Assembly)
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						field.SetValue(copy, IsSerialized(field) ? CopyValue(field.GetValue(value), map, true, depth + 1) : field.GetValue(value));
					}
				}
				return copy;
			}
			return value;
		}
	}
}

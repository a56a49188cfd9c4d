// Stand-in for the Unity engine: the attributes the game's scripts carry.
using System;

namespace UnityEngine
{
	// The script's place in the editor's Component menu (no editor here).
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	// Keeps a public field out of the editor's inspector (no editor here).
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	// Saves a non-public field with the object: Instantiate copies it.
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	// AddComponent first adds the component this one needs, when the object has none.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type requiredType;

		public RequireComponent(Type requiredComponent)
		{
			requiredType = requiredComponent;
		}
	}
}

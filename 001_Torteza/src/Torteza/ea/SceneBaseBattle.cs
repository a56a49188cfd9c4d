/*
 * Keeps one cached instance per concrete battle scene type in a static table, created on first
 * request through that type's parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gui;
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
	public abstract class SceneBaseBattle : SceneEaBase
	{
		private static Dictionary<Type, SceneBaseBattle> instanceTable = new Dictionary<Type, SceneBaseBattle>();

		public static SceneBaseBattle GetInstance(Type type)
		{
			SceneBaseBattle instance;
			if(!instanceTable.ContainsKey(type))
			{
				// The cast fails with an exception if the type does not derive from
				// SceneBaseBattle.
				object o = Activator.CreateInstance(type);
				instance = (SceneBaseBattle)o;
				instanceTable.Add(type, instance);
			}
			else
			{
				instance = instanceTable[type];
			}
			
			return instance;
		}
		
		public void RemoveInstance()
		{
			// Removes this instance's entry; the loop breaks right after Remove so it never
			// continues over the changed table.
			if(instanceTable.ContainsValue(this))
			{
				foreach(KeyValuePair<Type, SceneBaseBattle> e in instanceTable)
				{
					if(e.Value.Equals(this))
					{
						instanceTable.Remove(e.Key);
						break;
					}
				}
			}
		}
		
		public abstract void StartSetupObject (IDictionary data);
		public abstract bool IsCreateDone();
		
		public abstract int getLoadDataMaxCount();
		
		public abstract int getLoadDataCurrentCount();

	}
}

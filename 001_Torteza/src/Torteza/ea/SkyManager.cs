/*
 * Keeps a global sky setting, a Types value plus camera clear flags, and applies it to the camera
 * and Skybox found under the SkyCamera object. Callers change Type or clearFlags and then call
 * Enable to apply them. PushParams and PopParams save and restore the setting but do not apply it.
 * Init sets the starting state with clear flags Nothing, so the skybox stays off until Skybox
 * flags are chosen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Torteza.Resource.AssetLoader;

namespace Torteza.ea
{
	public static class SkyManager
	{
		public enum Types
		{
			Type_1 = 1,
			Type_2,
			Type_3,
			Type_4,
			Type_5,
			Type_6,
			Type_7,
			Type_8,
			Type_9,
			Custom = 10,
		}

		private class StackData
		{
			public Types type;
			public CameraClearFlags clearFlags;
		}
		
		public static Types Type {
			get;
			set;
		}
		
		public static CameraClearFlags clearFlags {
			get;
			set;
		}
		
		private static readonly Dictionary<Types,string> materialName = new Dictionary<Types,string>() {
			{Types.Type_1, "skybox1"},
			{Types.Type_2, "skybox2"},
			{Types.Type_3, "skybox3"},
			{Types.Type_4, "skybox4"},
			{Types.Type_5, "skybox5"},
			{Types.Type_6, "skybox6"},
			{Types.Type_7, "skybox7"},
			{Types.Type_8, "skybox8"},
			{Types.Type_9, "skybox9"},
		};
		
		
		/// <summary>
		/// These lookups run when the class is first used, so an object named SkyCamera must exist
		/// by then or the type initializer fails.
		/// </summary>
		private static Camera camObj = GameObject.Find("SkyCamera").GetComponentInChildren<Camera>();
		private static Skybox skyObj = GameObject.Find("SkyCamera").GetComponentInChildren<Skybox>();
		
		private static Stack<StackData> statckData = new Stack<StackData>();

		/// <summary>
		/// Matches enum names ending in an underscore and the number, so 4 gives Type_4; Custom and
		/// any number outside 1 to 9 fall back to Type_1.
		/// </summary>
		public static Types ToType (int no)
		{
			Types type = Types.Type_1;
			foreach (Types t in System.Enum.GetValues(typeof(Types))) {
				if (t.ToString ().EndsWith ("_" + no.ToString ())) {
					type = t;
					break;
				}
			}
			return type;
		}
		
		public static void Enable (Types type)
		{
			Type = type;
			Enable ();
		}
		
		public static void Enable ()
		{
			// Only Skybox clear flags load a material, from sky/skyboxN, and Custom has no entry,
			// so it changes nothing. Other flags are applied with a null material.
			if (SkyManager.clearFlags == CameraClearFlags.Skybox) {
				string name;
				if (SkyManager.materialName.TryGetValue (SkyManager.Type, out name)) {
					IAssetLoader load = Torteza.Resource.ResourceManager.LoadAsset ("sky/" + name);
					Material mat = load.GetAsset as Material;
					Enable(mat);
				}
			}
			else {
				// スカイボックスを無効にする.
				Enable(null);
			}
		}
		
		public static void Enable(Material mat)
		{
			camObj.clearFlags = SkyManager.clearFlags;
			
			skyObj.material = mat;
			skyObj.enabled = true;
		}
		
		public static void Disable ()
		{
			camObj.clearFlags = CameraClearFlags.Depth;
			skyObj.enabled = false;
		}
		
		public static void Init()
		{
			SkyManager.Disable();
			// The camera then renders only objects on the SkyCamera layer.
			camObj.cullingMask = 1 << LayerMask.NameToLayer("SkyCamera");
			SkyManager.Type = SkyManager.Types.Type_1;
			SkyManager.clearFlags = CameraClearFlags.Nothing;
		}
		
		public static void PushParams()
		{
			StackData val = new StackData();
			val.type = Type;
			val.clearFlags = clearFlags;
			
			SkyManager.statckData.Push(val);
		}
		
		/// <summary>
		/// An empty stack leaves the setting as it is.
		/// </summary>
		public static void PopParams()
		{
			if(SkyManager.statckData.Count > 0)
			{
				StackData val = SkyManager.statckData.Pop();
				
				SkyManager.Type = val.type;
				SkyManager.clearFlags = val.clearFlags;
			}
		}
		
	}
}

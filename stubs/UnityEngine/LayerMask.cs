// Stand-in for the Unity engine: LayerMask, the layer names of the project's tag manager.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		// Unity's built-in layers, then the project's own layers from 8 on (the names the game asks for).
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 },
			{ "TransparentFX", 1 },
			{ "Ignore Raycast", 2 },
			{ "Water", 4 },
			{ "2D", 8 },
			{ "2D UI", 9 },
			{ "Ortho3D", 10 },
			{ "Avatar", 11 },
			{ "Icon3D", 12 },
			{ "Production", 13 },
			{ "SkyCamera", 14 },
		};

		// The layer's number, or -1 for a name the project does not have.
		public static int NameToLayer(string layerName)
		{
			int layer;
			return layerName != null && layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}
}

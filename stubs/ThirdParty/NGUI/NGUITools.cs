// Stand-in for NGUI's NGUITools: helpers for building the UI hierarchy.
using UnityEngine;

public static class NGUITools
{
	// A copy of the prefab placed under the parent, at its origin with no rotation and unit scale, on the parent's layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}
}

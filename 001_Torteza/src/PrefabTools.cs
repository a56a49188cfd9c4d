/*
 * Instantiates a prefab loaded from the Resources "prefabs/" folder and reparents it. It then
 * restores the prefab's own local rotation, scale and, optionally, position, which reparenting
 * would otherwise change to keep the world pose.
 */
using UnityEngine;

public class PrefabTools {
	public static GameObject Instantiate(string path, Transform parent = null, bool useLocalPosition = true)
	{
		GameObject obj = (GameObject)MonoBehaviour.Instantiate(Resources.Load("prefabs/" + path));
		
		Vector3 pos = obj.transform.localPosition;
		Quaternion rot = obj.transform.localRotation;
		Vector3 scale = obj.transform.localScale;
		
		obj.transform.parent = parent;
		if(useLocalPosition) {
			obj.transform.localPosition = pos;
		} 
		obj.transform.localRotation = rot;
		obj.transform.localScale = scale;

		return obj;
	}

	/// <summary>
	/// NGUIのトランスフォームで生成する
	/// </summary>
	public static GameObject InstantiateInNguiTransform(string path)
	{
		return Instantiate(path, WLNGUITools.GetDefaultAttachTransform());
	}

}

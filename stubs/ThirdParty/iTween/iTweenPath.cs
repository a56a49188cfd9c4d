// Stand-in for iTweenPath: a named list of points set on an object, for iTween's "path" argument.
using System.Collections.Generic;
using UnityEngine;

public class iTweenPath : MonoBehaviour
{
	// The enabled paths.
	static readonly List<iTweenPath> paths = new List<iTweenPath>();

	public string pathName = string.Empty;
	public List<Vector3> nodes = new List<Vector3>();

	public int nodeCount
	{
		get { return nodes.Count; }
	}

	void OnEnable()
	{
		paths.Add(this);
	}

	void OnDisable()
	{
		paths.Remove(this);
	}

	// The points, as they are now, of the enabled path of that name; null when there is none.
	public static Vector3[] GetPath(string requestedName)
	{
		foreach (iTweenPath path in paths)
		{
			if (path != null && path.pathName == requestedName)
			{
				return path.nodes.ToArray();
			}
		}
		Debug.Log("No path with that name (" + requestedName + ") exists! Are you sure you wrote it correctly?");
		return null;
	}
}

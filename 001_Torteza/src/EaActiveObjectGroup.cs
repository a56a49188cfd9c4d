/*
 * Shows one GameObject of the list at a time and switches to a neighbour on click. Start points
 * each object's UIEventListener onClick at OnSelect and shows index 0, and OnDestroy unhooks the
 * listeners again.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 表示オブジェクトグループ
/// </summary>
public class EaActiveObjectGroup : MonoBehaviour {
	public List<GameObject> activeObjList = new List<GameObject>();

	private int activeIndex = -1;

	// Use this for initialization
	void Start () {
		if (activeObjList.Count > 0) {
			foreach(GameObject obj in activeObjList) {
				UIEventListener listner = UIEventListener.Get(obj);
				if (listner != null) {
					listner.onClick = OnSelect;
				}
			}
			SetActiveAt(0);
		}
	}

	void OnDestroy()
	{
		foreach(GameObject obj in activeObjList) {
			UIEventListener listner = UIEventListener.Get(obj);
			if (listner != null) {
				listner.onClick = null;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	/// <summary>
	/// Clicking the first object shows index 1, and clicking the object at any other index i shows
	/// i-1. With a single entry, index 1 matches nothing, so SetActiveAt hides every object.
	/// </summary>
	void OnSelect(GameObject obj) {
		for(int i = 0; i < activeObjList.Count; ++i) {
			if (obj == activeObjList[i]) {
				if (i == 0) {
					SetActiveAt(i + 1);
				}
				else {
					SetActiveAt(i - 1);
				}
				break;
			}
		}
	}

	void SetActiveAt(int index) {
		for(int i = 0; i < activeObjList.Count; ++i) {
			if (i == index) {
				activeObjList[i].SetActive(true);
			}
			else {
				activeObjList[i].SetActive(false);
			}
		}
		activeIndex = index;
	}
}

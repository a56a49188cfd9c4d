// Stand-in for NGUI's UICenterOnChild: the setting of a scroll view that centres on its items.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	// How far a drag has to go to move to the next item.
	public float nextPageThreshold = 0f;
}

/*
 * A MonoBehaviour whose Start and Update hooks are both empty.
 */
using UnityEngine;
using Torteza;
using Torteza.ea;

public class EaAvatarGachaSelectUI : MonoBehaviour {
	void Start () {
	
	}
	
	void Update () {
	
	}
}

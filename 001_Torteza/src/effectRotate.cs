/*
 * Spins the object about its local z axis by speedFactor degrees per second.
 */
using UnityEngine;

[AddComponentMenu("Torteza-ea/effectRotate")]
public class effectRotate : MonoBehaviour {
	public float speedFactor = 90f;
	
	void Start () {
	
	}
	
	void Update () {
		transform.Rotate(0,0,Time.deltaTime * speedFactor);
	}
}

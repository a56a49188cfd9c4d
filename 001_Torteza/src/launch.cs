/*
 * Calls Partytrack.start once, with fixed arguments, when the component starts.
 */
using UnityEngine;

public class launch : MonoBehaviour {

  void Start() {
	Partytrack.start(1,"sample");
}
void Update () {
 }
}

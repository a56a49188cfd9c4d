using UnityEngine;
using Torteza;
using Torteza.ea;
using MiniJSON;

/// <summary>
/// ペット生成→アニメーション→画像化
/// </summary>
public class PetModelAnimationScript : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

using UnityEngine;

[AddComponentMenu("Torteza-ea/particleTrailer")]
public class particleTrailer : MonoBehaviour {
	private Camera mainCamera;
	private Vector3 pos;
	public 	bool dash = false;
	void Start () {
		mainCamera = Camera.main;
	}
	
	void Update () {
		if(mainCamera){
			Transform mainTransform = mainCamera.transform;
			// 移動の残像。とりあえず目標をちょっと前へ
			if(dash){
				// While dashing, the trail races forward at 1600 units per second. Once it gets 30
				// units ahead of the camera, it jumps back to its spot in front of the camera,
				// pushed 75 units back.
				transform.position +=  Vector3.forward*Time.deltaTime*1600;
				pos = transform.localPosition;
				if(transform.position.z - mainTransform.position.z >= 30){
					pos.Set(mainTransform.position.x + 5,mainTransform.position.y-10 + mainTransform.forward.y*20,mainTransform.position.z + mainTransform.forward.z*25);
					transform.position = pos;
					transform.position += Vector3.back*75;
					pos = transform.localPosition;
				}
			}else{
				// Without a dash, the trail stays locked 5 units right of and 10 units below the
				// camera, 25 units along its forward Z.
				pos.Set(mainTransform.position.x + 5,mainTransform.position.y-10 + mainTransform.forward.y*20,mainTransform.position.z + mainTransform.forward.z*25);
				transform.position = pos;
			}
			
			// 移動時に機体を傾ける練習
			Vector3 rot=transform.localEulerAngles;
			rot.Set(mainTransform.localEulerAngles.x,0,0);
		}
	}
}

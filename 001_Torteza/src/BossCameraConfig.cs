/*
 * Holds per-mode boss camera targets set in the Inspector; BossCamera eases toward them and fills
 * bossCamera.
 */
using UnityEngine;
using Torteza.ea;

public class BossCameraConfig : MonoBehaviour {
	
	public BossCameraMode Mode;
	public float Rotation;
	public float Height;
	public float DistanceOffset;
	public Vector3 LookAtOffset;
	public Vector3 LookAt;
	
	[HideInInspector]
	public BossCamera bossCamera;
}

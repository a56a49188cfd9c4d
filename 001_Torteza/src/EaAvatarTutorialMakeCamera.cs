/*
 * Preview camera that replaces the base face-zoom position after initialization.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

public class EaAvatarTutorialMakeCamera : EaAvatarPreviewCamera
{
	void Start()
	{
		Initialize();
		zoomFacePosition = new Vector3( 0.0f, 270.0f, 260.0f );
	}
}

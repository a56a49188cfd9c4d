/*
 * Drives the main camera during boss battles by orbiting a Center point. The constructor saves the
 * far clip plane and sets the field of view; Destroy restores both and removes the config object,
 * so the two calls form a pair. LoadConfig binds a config prefab whose children hold one
 * BossCameraConfig per mode. ChangeMode selects the child named after the mode. Update, run each
 * frame, eases the current values toward that config, adds player input offsets and then shake.
 */
using UnityEngine;

namespace Torteza.ea
{
	public class BossCamera
	{
		public BossCamera(float fieldOfView, float far)
		{
			mainCamera = Camera.main;
			far0 = mainCamera.farClipPlane;
			GameVariables.cameraManager.setFov( fieldOfView, true);
			mainCamera.farClipPlane = far;
			configList = null;
			shaker = new Shaker();
		}
		
		/// <summary>
		/// Must run before ChangeMode or getConfig, which read configList. An existing object with
		/// the name is reused; otherwise the prefab is loaded from Resources.
		/// </summary>
		public void LoadConfig( string configName=CONFIG_NAME)
		{
			
			configList = GameObject.Find(configName);
			if(!configList)
			{
				GameObject go = Resources.Load("prefabs/" + configName) as GameObject;
				configList = GameObject.Instantiate(go) as GameObject;
				configList.name = configName;
			}
			
			if(configList)
			{
				BossCameraConfig[] cfg = configList.GetComponentsInChildren<BossCameraConfig>();
				
				foreach(BossCameraConfig c in cfg)
				{
					c.bossCamera = this;
				}				
			}
		}
		
		public void Destroy()
		{
			GameVariables.cameraManager.revertFov();
			mainCamera.farClipPlane = far0;
			if(configList)
			{
				GameObject.Destroy(configList);
				configList = null;
			}
		}
		
		public void ChangeMode( BossCameraMode mode, Vector3 lookAt)
		{
			ChangeMode( mode, lookAt, 5f);
		}
		
		
		/// <summary>
		/// The child is found by mode.ToString(), so child names must equal the enum names. A
		/// target rotation more than 120 degrees away (0 to 180, say) triggers SkipMove, which
		/// jumps straight there instead of easing.
		/// </summary>
		public void ChangeMode( BossCameraMode mode, Vector3 lookAt, float iScale)
		{
			Mode = mode;
			Config = configList.transform.FindChild( mode.ToString()).GetComponent<BossCameraConfig>();
			Config.LookAt = lookAt;
			if (Mathf.Abs(Config.Rotation - Rotation) > 120)
			{
				SkipMove();
			}
			ResetInputValue();
			InterpScale = iScale;
		}

		public BossCameraConfig getConfig( BossCameraMode mode)
		{
			return configList.transform.FindChild( mode.ToString()).GetComponent<BossCameraConfig>();
		}

		public void Update( float deltaTime)
		{

			// Exponential easing: with deltaTime 0.02 and InterpScale 5, Interp is 0.1, so each
			// frame closes 10% of the remaining gap.
			float Interp = deltaTime * InterpScale;
			Interp = Mathf.Clamp01( Interp);
			
			this.LookAt += (Config.LookAt + Config.LookAtOffset - this.LookAt) * Interp;
			this.Rotation += (Config.Rotation - this.Rotation) * Interp;
			this.Height += (Config.Height - this.Height) * Interp;
			this.DistanceOffset += (Config.DistanceOffset -this.DistanceOffset) * Interp;
			
			float distance = RotateRadius + this.DistanceOffset + InputDistanceOffset;
			float height = this.Height + InputHeight; 
			
			// InputHeight is rewritten after the clamp so accumulated input cannot drift past the
			// limits. With Height 290 and InputHeight 20, height becomes 300 and InputHeight 10.
			height = Mathf.Clamp( height, 1f, 300f );
			InputHeight = height - this.Height;
			
			Vector3 pos = new Vector3( 0f, height, distance);
			// The offset (0, height, distance) is rotated about Y by Rotation plus InputRotation
			// and added to Center.
			pos = Quaternion.Euler( 0, this.Rotation + InputRotation, 0) * pos + Center;
			mainCamera.transform.localPosition = pos;
			mainCamera.transform.LookAt( this.LookAt);
			// Shake is added after LookAt, so it moves the camera without turning it.
			mainCamera.transform.localPosition += shaker.Process();
		}
		
		public void SkipMove()
		{
			// A delta of 10000 makes Interp clamp to 1 for any InterpScale of at least 0.0001, so
			// every value reaches its target at once.
			Update(10000);
		}
		
		public void StopShake()
		{
			if (shaker != null)
			{
				shaker.Stop();
			}
		}
		
		public void ResetInputValue()
		{
			InputHeight = 0;
			InputRotation = 0;
			InputDistanceOffset = 0;
		}

		public Shaker shaker
		{
			get;
			set;
		}

		public readonly float RotateRadius = 240f;
		public const string CONFIG_NAME = "BossCameraConfig";
		private const float interpDefault = 5f;
		public BossCameraMode Mode;
		public BossCameraConfig Config;
		
		public Vector3 LookAt;
		public Vector3 Center;
		public float Rotation;
		public float Height;
		public float DistanceOffset;
		
		private float InterpScale;

		public float InputRotation;
		public float InputHeight;
		public float InputDistanceOffset;

		//=========================================================

		public Camera mainCamera;
		private float far0;
		private GameObject configList;

	}
}

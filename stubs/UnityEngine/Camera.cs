// Stand-in for the Unity engine: Camera (nothing is rendered; the projection maths are real) and CameraClearFlags.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	// Looks down its transform's forward (z) axis with y up; the transform's scale plays no part. Viewport points run from (0, 0) at the bottom left to
	// (1, 1) at the top right of the camera's rect; screen points are pixels from the bottom left of the screen; the z
	// of both is the distance in front of the camera along forward.
	public class Camera : Behaviour
	{
		// Every camera made, in the order made; destroyed ones drop out when the list is read.
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera()
		{
			lock (cameras)
			{
				cameras.Add(this);
			}
		}

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public bool orthographic { get; set; }

		// Half the height of the view in world units, for an orthographic camera.
		public float orthographicSize { get; set; } = 5f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0.019607844f);

		// Where on the screen the camera draws, in fractions of the screen.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public RenderTexture targetTexture { get; set; }

		// The Unity 3 names of nearClipPlane and orthographic.
		public float near
		{
			get { return nearClipPlane; }
			set { nearClipPlane = value; }
		}

		public bool isOrthoGraphic
		{
			get { return orthographic; }
			set { orthographic = value; }
		}

		// rect in pixels of the render target (the screen, or the target texture), cut to fit on it.
		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				float x0 = Mathf.Clamp01(r.x);
				float y0 = Mathf.Clamp01(r.y);
				float x1 = Mathf.Clamp01(r.x + r.width);
				float y1 = Mathf.Clamp01(r.y + r.height);
				return new Rect(x0 * w, y0 * h, Mathf.Max(0f, x1 - x0) * w, Mathf.Max(0f, y1 - y0) * h);
			}
		}

		// Width over height of pixelRect.
		public float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
		}

		// The first enabled camera on an active object tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCameras)
				{
					if (c.gameObject.tag == "MainCamera")
					{
						return c;
					}
				}
				return null;
			}
		}

		// The Unity 3 name of main.
		public static Camera mainCamera
		{
			get { return main; }
		}

		// The enabled cameras on active objects.
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> live = new List<Camera>();
				lock (cameras)
				{
					cameras.RemoveAll(c => c.isDestroyed);
					foreach (Camera c in cameras)
					{
						if (c.gameObject != null && !c.gameObject.isDestroyed && c.enabled && c.gameObject.activeInHierarchy)
						{
							live.Add(c);
						}
					}
				}
				return live.ToArray();
			}
		}

		// Half the width and half the height of the view at distance 1 (perspective) or in all (orthographic).
		void HalfExtents(out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfWidth = halfHeight * aspect;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 p = Quaternion.Inverse(t.rotation) * (position - t.position);
			float hw;
			float hh;
			HalfExtents(out hw, out hh);
			float scale = orthographic ? 1f : p.z;
			float nx = p.x / (scale * hw);
			float ny = p.y / (scale * hh);
			return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hw;
			float hh;
			HalfExtents(out hw, out hh);
			float scale = orthographic ? 1f : position.z;
			Vector3 p = new Vector3((position.x * 2f - 1f) * hw * scale, (position.y * 2f - 1f) * hh * scale, position.z);
			Transform t = transform;
			return t.position + t.rotation * p;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			float x = p.width != 0f ? (position.x - p.x) / p.width : 0f;
			float y = p.height != 0f ? (position.y - p.y) / p.height : 0f;
			return new Vector3(x, y, position.z);
		}

		// The ray from the near plane through the viewport point (z is ignored).
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
			{
				return new Ray(onNear, transform.forward);
			}
			Vector3 eye = transform.position;
			return new Ray(onNear, onNear - eye);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}
}

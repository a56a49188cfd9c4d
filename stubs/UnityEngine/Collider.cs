// Stand-in for the Unity engine: Collider, BoxCollider, MeshCollider and Rigidbody. No physics runs; a ray is tested
// against one collider's shape with the plain geometry.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// Whether the ray meets this collider within distance; hitInfo tells where. An enabled collider on an active
		// object only.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = default(RaycastHit);
			if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
			{
				return false;
			}
			float t;
			Vector3 normal;
			if (!Intersect(ray, distance, out t, out normal))
			{
				return false;
			}
			hitInfo.point = ray.GetPoint(t);
			hitInfo.normal = normal;
			hitInfo.distance = t;
			hitInfo.collider = this;
			return true;
		}

		// The distance along the ray to the nearest hit in [0, maxDistance], with the surface normal there.
		internal virtual bool Intersect(Ray ray, float maxDistance, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			return false;
		}
	}

	// A box of size around center, in the object's own space.
	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }

		public Vector3 size { get; set; } = Vector3.one;

		// The ray is taken into the object's space, where the box has its sides along the axes; the transform is affine,
		// so a distance along the ray is the same number in both spaces.
		internal override bool Intersect(Ray ray, float maxDistance, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Transform tr = transform;
			Vector3 o = tr.InverseTransformPoint(ray.origin);
			Vector3 d = tr.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = center - size * 0.5f;
			Vector3 hi = center + size * 0.5f;
			float tNear = float.NegativeInfinity;
			float tFar = float.PositiveInfinity;
			int axisNear = -1;
			for (int axis = 0; axis < 3; axis++)
			{
				float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
				float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
				float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z;
				float ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
				if (Mathf.Abs(da) < 1E-12f)
				{
					if (oa < la || oa > ha)
					{
						return false;
					}
					continue;
				}
				float t1 = (la - oa) / da;
				float t2 = (ha - oa) / da;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > tNear)
				{
					tNear = t1;
					axisNear = axis;
				}
				tFar = Mathf.Min(tFar, t2);
				if (tNear > tFar)
				{
					return false;
				}
			}
			if (tFar < 0f)
			{
				return false;
			}
			// From inside the box the ray meets it where it starts.
			t = Mathf.Max(tNear, 0f);
			if (t > maxDistance)
			{
				return false;
			}
			if (tNear >= 0f && axisNear >= 0)
			{
				// The face hit, facing the ray: two of its edges taken to world space give its normal.
				Vector3 p = o + d * t;
				Vector3 u = axisNear == 0 ? Vector3.up : Vector3.right;
				Vector3 v = axisNear == 2 ? Vector3.up : Vector3.forward;
				Vector3 wp = tr.TransformPoint(p);
				normal = Vector3.Cross(tr.TransformPoint(p + u) - wp, tr.TransformPoint(p + v) - wp).normalized;
				if (Vector3.Dot(normal, ray.direction) > 0f)
				{
					normal = -normal;
				}
			}
			else
			{
				normal = -ray.direction;
			}
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		// The shape is the mesh of the MeshFilter beside it.
		Mesh ShapeMesh
		{
			get
			{
				MeshFilter filter = gameObject != null ? GetComponent<MeshFilter>() : null;
				return filter != null ? filter.sharedMesh : null;
			}
		}

		// The nearest triangle whose front (the side its clockwise winding faces) meets the ray.
		internal override bool Intersect(Ray ray, float maxDistance, out float t, out Vector3 normal)
		{
			t = 0f;
			normal = Vector3.zero;
			Mesh m = ShapeMesh;
			if (m == null)
			{
				return false;
			}
			Transform tr = transform;
			Vector3[] local = m.vertices;
			Vector3[] world = new Vector3[local.Length];
			for (int i = 0; i < local.Length; i++)
			{
				world[i] = tr.TransformPoint(local[i]);
			}
			int[] tris = m.triangles;
			bool found = false;
			float best = maxDistance;
			Vector3 dir = ray.direction;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = world[tris[i]];
				Vector3 e1 = world[tris[i + 1]] - a;
				Vector3 e2 = world[tris[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, dir) >= 0f)
				{
					continue;
				}
				// Moller-Trumbore: solve origin + s dir = a + u e1 + v e2.
				Vector3 pv = Vector3.Cross(dir, e2);
				float det = Vector3.Dot(e1, pv);
				if (Mathf.Abs(det) < 1E-12f)
				{
					continue;
				}
				float inv = 1f / det;
				Vector3 tv = ray.origin - a;
				float u = Vector3.Dot(tv, pv) * inv;
				if (u < 0f || u > 1f)
				{
					continue;
				}
				Vector3 qv = Vector3.Cross(tv, e1);
				float v = Vector3.Dot(dir, qv) * inv;
				if (v < 0f || u + v > 1f)
				{
					continue;
				}
				float s = Vector3.Dot(e2, qv) * inv;
				if (s < 0f || s > best)
				{
					continue;
				}
				best = s;
				normal = n.normalized;
				found = true;
			}
			t = best;
			return found;
		}
	}

	public class Rigidbody : Component
	{
	}
}

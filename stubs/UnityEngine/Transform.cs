// Stand-in for the Unity engine: Transform, the position of a GameObject in the hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		Vector3 localPositionValue = Vector3.zero;
		Quaternion localRotationValue = new Quaternion(0f, 0f, 0f, 1f);
		Vector3 localScaleValue = Vector3.one;

		internal Transform()
		{
		}

		// Setting it keeps the world position, rotation and scale, as Unity does.
		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = value; }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
			set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : TransformMath.Multiply(parentTransform.rotation, localRotationValue); }
			set { localRotationValue = parentTransform == null ? value : TransformMath.Multiply(TransformMath.Inverse(parentTransform.rotation), value); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotationValue = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return TransformMath.Rotate(rotation, new Vector3(0f, 0f, 1f)); }
		}

		// The scale of the object in the world (exact without skew).
		Vector3 WorldScale
		{
			get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.WorldScale, localScaleValue); }
		}

		// A point of this transform's space in world space.
		internal Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPositionValue + TransformMath.Rotate(localRotationValue, Vector3.Scale(localScaleValue, point));
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		// A world point in this transform's space.
		internal Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = TransformMath.Rotate(TransformMath.Inverse(localRotationValue), p - localPositionValue);
			return new Vector3(TransformMath.Divide(p.x, localScaleValue.x), TransformMath.Divide(p.y, localScaleValue.y), TransformMath.Divide(p.z, localScaleValue.z));
		}

		void SetParent(Transform newParent)
		{
			if (newParent == parentTransform)
			{
				return;
			}
			for (Transform t = newParent; t != null; t = t.parentTransform)
			{
				if (t == this)
				{
					Debug.LogError("Transform.parent: a transform cannot be the parent of its own ancestor.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = WorldScale;
			bool wasActive = gameObject.activeInHierarchy;

			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}

			position = worldPosition;
			rotation = worldRotation;
			if (newParent == null)
			{
				localScaleValue = worldScale;
			}
			else
			{
				Vector3 parentScale = newParent.WorldScale;
				localScaleValue = new Vector3(TransformMath.Divide(worldScale.x, parentScale.x), TransformMath.Divide(worldScale.y, parentScale.y), TransformMath.Divide(worldScale.z, parentScale.z));
			}
			EngineLoop.ActivationChanged(gameObject, wasActive);
		}

		// Moves by the translation given in the space of relativeTo (world space when it is null).
		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if (relativeTo != null)
			{
				translation = TransformMath.Rotate(relativeTo.rotation, translation);
			}
			position = position + translation;
		}

		// Rotates by Euler angles in degrees about the local axes.
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotationValue = TransformMath.Multiply(localRotationValue, Quaternion.Euler(xAngle, yAngle, zAngle));
		}

		// Rotates by angle degrees about an axis given in local space.
		public void Rotate(Vector3 axis, float angle)
		{
			localRotationValue = TransformMath.Multiply(localRotationValue, Quaternion.AngleAxis(angle, axis));
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}

		// Turns the forward axis to the point, the up axis towards the world's up.
		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude < 1E-10f)
			{
				return;
			}
			rotation = TransformMath.LookRotation(direction, new Vector3(0f, 1f, 0f));
		}

		// The descendant at a path of child names ("a/b/c"), or null.
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (!child.isDestroyed && child.gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return Find(name);
		}

		// The children at the moment of the call, so the loop body may re-parent or destroy them.
		public IEnumerator GetEnumerator()
		{
			return ChildrenCopy().GetEnumerator();
		}

		internal List<Transform> ChildrenCopy()
		{
			return children.FindAll(c => !c.isDestroyed);
		}

		// Detaches from the parent without keeping any world value (used when the object is destroyed).
		internal void Detach()
		{
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
				parentTransform = null;
			}
		}

		// Copies the local values of another transform (used by Instantiate).
		internal void CopyLocal(Transform from)
		{
			localPositionValue = from.localPositionValue;
			localRotationValue = from.localRotationValue;
			localScaleValue = from.localScaleValue;
		}

		// Attaches under a parent keeping the local values as they are (used by Instantiate).
		internal void AttachKeepingLocal(Transform newParent)
		{
			parentTransform = newParent;
			newParent.children.Add(this);
		}
	}

	// The rotation formulas the transform needs, on unit quaternions (x, y, z, w).
	static class TransformMath
	{
		internal static Quaternion Multiply(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n < 1E-20f)
			{
				return new Quaternion(0f, 0f, 0f, 1f);
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		// q * v * q^-1 for a unit quaternion.
		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}

		// The rotation whose forward (z) axis is the direction and whose up (y) axis leans to up.
		internal static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			Vector3 f = forward.normalized;
			Vector3 r = Vector3.Cross(up, f);
			if (r.sqrMagnitude < 1E-10f)
			{
				// Looking straight along up: any right axis perpendicular to forward will do.
				r = Vector3.Cross(Math.Abs(f.x) < 0.9f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 0f, 1f), f);
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromAxes(r, u, f);
		}

		// The rotation of the basis whose columns are the right, up and forward axes.
		static Quaternion FromAxes(Vector3 r, Vector3 u, Vector3 f)
		{
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			if (m00 > m11 && m00 > m22)
			{
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			if (m11 > m22)
			{
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			float t = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
			return new Quaternion((m02 + m20) / t, (m12 + m21) / t, 0.25f * t, (m10 - m01) / t);
		}

		internal static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}
	}
}

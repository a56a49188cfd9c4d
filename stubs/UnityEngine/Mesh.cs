// Stand-in for the Unity engine: Mesh (vertex data kept, bounds and normals computed) and MeshFilter.
namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0];
		Color[] colorArray = new Color[0];
		int[] triangleArray = new int[0];

		// Each read gives a copy, as the engine does.
		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set { vertexArray = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])normalArray.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])uvArray.Clone(); }
			set { uvArray = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
		}

		public Color[] colors
		{
			get { return (Color[])colorArray.Clone(); }
			set { colorArray = value != null ? (Color[])value.Clone() : new Color[0]; }
		}

		// Three vertex indices per triangle.
		public int[] triangles
		{
			get { return (int[])triangleArray.Clone(); }
			set
			{
				int[] t = value ?? new int[0];
				foreach (int index in t)
				{
					if (index < 0 || index >= vertexArray.Length)
					{
						Debug.LogError("Mesh.triangles: an index is out of the vertex range; the triangles are not set.");
						return;
					}
				}
				triangleArray = (int[])t.Clone();
			}
		}

		// The box around the vertices, as RecalculateBounds last found it.
		public Bounds bounds { get; private set; }

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Bounds b = new Bounds(vertexArray[0], Vector3.zero);
			for (int i = 1; i < vertexArray.Length; i++)
			{
				b.Encapsulate(vertexArray[i]);
			}
			bounds = b;
		}

		// Each vertex normal is the sum of the normals of the triangles it is in, made length 1 (front faces wind
		// clockwise, the engine's way).
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[vertexArray.Length];
			for (int i = 0; i + 2 < triangleArray.Length; i += 3)
			{
				int a = triangleArray[i];
				int b = triangleArray[i + 1];
				int c = triangleArray[i + 2];
				Vector3 face = Vector3.Cross(vertexArray[b] - vertexArray[a], vertexArray[c] - vertexArray[a]);
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for (int i = 0; i < n.Length; i++)
			{
				n[i] = n[i].normalized;
			}
			normalArray = n;
		}

		// Reorders the data for the graphics card; there is none.
		public void Optimize()
		{
		}
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		// The mesh that is this filter's own; Instantiate copies the fields, and a copy finds a holder not its own.
		OwnedMesh owned;

		sealed class OwnedMesh
		{
			public MeshFilter owner;
			public Mesh mesh;
		}

		public Mesh sharedMesh
		{
			get { return shared; }
			set { shared = value; }
		}

		// This filter's own mesh: a shared one is copied on first read.
		public Mesh mesh
		{
			get
			{
				if (shared == null)
				{
					return null;
				}
				if (owned == null || owned.owner != this || owned.mesh != shared)
				{
					Mesh copy = (Mesh)Instantiate(shared);
					copy.name = shared.name + " Instance";
					shared = copy;
					Own(copy);
				}
				return shared;
			}
			set
			{
				shared = value;
				Own(value);
			}
		}

		void Own(Mesh m)
		{
			owned = new OwnedMesh();
			owned.owner = this;
			owned.mesh = m;
		}
	}
}

// Stand-in for the Unity engine: Renderer, MeshRenderer and SkinnedMeshRenderer; nothing is drawn, the values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// The materials assigned (shared ones until this renderer reads material or materials).
		Material[] slots = new Material[0];
		// The materials that are this renderer's own. Instantiate copies the fields of a component, so the holder knows
		// its owner: a copy of the renderer finds a holder that is not its own and makes instances again.
		OwnedMaterials owned;
		MaterialPropertyBlock propertyBlock;

		sealed class OwnedMaterials
		{
			public Renderer owner;
			public readonly HashSet<Material> set = new HashSet<Material>();
		}

		public bool enabled { get; set; } = true;

		HashSet<Material> Owned()
		{
			if (owned == null || owned.owner != this)
			{
				owned = new OwnedMaterials();
				owned.owner = this;
			}
			return owned.set;
		}

		// This renderer's own copy of the slot's material, made on first use.
		Material Instance(int i)
		{
			Material m = slots[i];
			if (m == null || Owned().Contains(m))
			{
				return m;
			}
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			slots = (Material[])slots.Clone();
			slots[i] = copy;
			Owned().Add(copy);
			return copy;
		}

		// The first material, this renderer's own (a renderer with none gets a new one).
		public Material material
		{
			get
			{
				if (slots.Length == 0)
				{
					Material m = new Material(Shader.Find("Diffuse"));
					m.name = "Default-Diffuse (Instance)";
					slots = new Material[] { m };
					Owned().Add(m);
				}
				return Instance(0);
			}
			set
			{
				Material[] next = slots.Length == 0 ? new Material[1] : (Material[])slots.Clone();
				next[0] = value;
				slots = next;
				if (value != null)
				{
					Owned().Add(value);
				}
			}
		}

		// Every material, each this renderer's own; a new array on each read.
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < slots.Length; i++)
				{
					Instance(i);
				}
				return (Material[])slots.Clone();
			}
		}

		// The box around the mesh in world space; a point at the position when there is no mesh.
		public Bounds bounds
		{
			get
			{
				Mesh mesh = RenderedMesh;
				if (mesh == null || transform == null)
				{
					return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
				}
				Bounds local = mesh.bounds;
				Vector3 lo = local.min;
				Vector3 hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		internal virtual Mesh RenderedMesh
		{
			get { return null; }
		}

		// A blank placeholder's materials, shared, named by the words from first on (Resources.Describe).
		internal void BlankMaterials(string[] names, int first)
		{
			slots = new Material[names.Length - first];
			for (int i = first; i < names.Length; i++)
			{
				slots[i - first] = new Material((Shader)null) { name = names[i] };
			}
		}

		// Values drawn over the materials' own for this renderer; a copy is kept.
		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			if (properties == null)
			{
				propertyBlock = null;
				return;
			}
			propertyBlock = new MaterialPropertyBlock();
			foreach (KeyValuePair<string, Color> pair in properties.colors)
			{
				propertyBlock.colors[pair.Key] = pair.Value;
			}
		}
	}

	// Draws the mesh of the MeshFilter beside it.
	public class MeshRenderer : Renderer
	{
		internal override Mesh RenderedMesh
		{
			get
			{
				MeshFilter filter = gameObject != null ? GetComponent<MeshFilter>() : null;
				return filter != null ? filter.sharedMesh : null;
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		internal override Mesh RenderedMesh
		{
			get { return sharedMesh; }
		}
	}
}

// Stand-in for the Unity engine: Shader, Material and MaterialPropertyBlock; nothing is drawn, the values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader(string name)
		{
			this.name = name;
		}

		// The shader of that name; the same object for the same name.
		public static Shader Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			lock (shaders)
			{
				Shader shader;
				if (!shaders.TryGetValue(name, out shader) || !shader)
				{
					shader = new Shader(name);
					shaders[name] = shader;
				}
				return shader;
			}
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		// A copy of source: its shader, name and property values.
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			floats = new Dictionary<string, float>(source.floats);
			mainTextureOffset = source.mainTextureOffset;
		}

		public Shader shader { get; set; }

		// The "_Color" property, white until set.
		public Color color
		{
			get
			{
				Color c;
				return colors.TryGetValue("_Color", out c) ? c : Color.white;
			}
			set { colors["_Color"] = value; }
		}

		// The "_MainTex" property.
		public Texture mainTexture
		{
			get
			{
				Texture t;
				return textures.TryGetValue("_MainTex", out t) ? t : null;
			}
			set { textures["_MainTex"] = value; }
		}

		// The shift of the "_MainTex" texture coordinates.
		public Vector2 mainTextureOffset { get; set; }

		public void SetFloat(string propertyName, float value)
		{
			floats[propertyName] = value;
		}

		// Activates the pass for drawing; always there is one.
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class MaterialPropertyBlock
	{
		internal readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void AddColor(string propertyName, Color value)
		{
			colors[propertyName] = value;
		}

		public void Clear()
		{
			colors.Clear();
		}
	}
}

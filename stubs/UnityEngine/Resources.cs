// Stand-in for the Unity engine: Resources (assets read from files under EngineLoop.ResourcesFolder) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		// The file's text (UTF-8 unless a byte order mark says otherwise).
		public string text
		{
			get
			{
				using (StreamReader reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
				{
					return reader.ReadToEnd();
				}
			}
		}

		public byte[] bytes
		{
			get { return (byte[])data.Clone(); }
		}
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".json", ".csv", ".bytes", ".xml", ".html", ".htm", ".yaml" };
		static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };

		// Loaded assets by file, so that loading again gives the same object, as in Unity.
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		// The asset at this path (relative to the Resources folder, without extension), or null.
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string folder = Path.GetDirectoryName(Path.Combine(EngineLoop.ResourcesFolder, path));
			string baseName = Path.GetFileName(path);
			if (!Directory.Exists(folder) || baseName.Length == 0)
			{
				return null;
			}
			foreach (string file in Directory.GetFiles(folder, baseName + ".*"))
			{
				if (Path.GetFileNameWithoutExtension(file) != baseName)
				{
					continue;
				}
				Object asset = LoadFile(file);
				if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
				{
					return asset;
				}
			}
			return null;
		}

		// Every asset of the type in the folder at this path and its subfolders.
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string folder = Path.Combine(EngineLoop.ResourcesFolder, path);
			if (Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
				Array.Sort(files, StringComparer.Ordinal);
				foreach (string file in files)
				{
					Object asset = LoadFile(file);
					if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
					{
						found.Add(asset);
					}
				}
			}
			return found.ToArray();
		}

		// Frees the assets nothing refers to. The engine cannot see the game's references, so every loaded asset
		// counts as used and stays (loading it again still gives the same object).
		public static void UnloadUnusedAssets()
		{
		}

		// The asset is dropped from memory: the next Load reads its file again.
		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in new List<KeyValuePair<string, Object>>(loaded))
			{
				if (ReferenceEquals(pair.Value, assetToUnload))
				{
					loaded.Remove(pair.Key);
				}
			}
		}

		internal static void Reset()
		{
			loaded.Clear();
		}

		// A text file gives a TextAsset, an image a Texture2D of its size, a .prefab, .anim or .mat file a blank
		// placeholder; anything else is no asset.
		static Object LoadFile(string file)
		{
			Object asset;
			if (loaded.TryGetValue(file, out asset) && asset)
			{
				return asset;
			}
			string extension = Path.GetExtension(file).ToLowerInvariant();
			string name = Path.GetFileNameWithoutExtension(file);
			if (Array.IndexOf(TextExtensions, extension) >= 0)
			{
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else if (Array.IndexOf(ImageExtensions, extension) >= 0)
			{
				int width;
				int height;
				ImageSize(File.ReadAllBytes(file), out width, out height);
				asset = new Texture2D(width, height);
			}
			else if (extension == ".prefab")
			{
				asset = LoadPrefab(file, name);
			}
			else if (extension == ".anim")
			{
				// A blank clip: its file holds the seconds it lasts.
				asset = Clip(name, File.ReadAllText(file));
			}
			else if (extension == ".mat")
			{
				asset = new Material((Shader)null);
			}
			else
			{
				return null;
			}
			asset.name = name;
			loaded[file] = asset;
			return asset;
		}

		// A prefab is an engine scene, which is not written here: its file is a blank placeholder, an empty object
		// described a line each (see Describe).
		static GameObject LoadPrefab(string file, string name)
		{
			GameObject prefab = new GameObject(name, false);
			foreach (string line in File.ReadAllLines(file))
			{
				Describe(prefab, line);
			}
			return prefab;
		}

		// One line of a blank placeholder object: a script the game expects on it, by type name, which keeps its
		// defaults ("AppRemoteNotification"), or on a part the code finds by name, made empty along its path
		// ("/ch1:mesh/ch1:body UnityEngine.SkinnedMeshRenderer"). An Animation's words are the clips it holds,
		// name:seconds ("UnityEngine.Animation wait:1 attack:1.5"); a renderer's words name its blank materials
		// ("UnityEngine.SkinnedMeshRenderer body_m leg_m").
		internal static void Describe(GameObject prefab, string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				return;
			}
			GameObject holder = prefab;
			int first = 0;
			if (words[0].StartsWith("/"))
			{
				foreach (string part in words[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Transform child = holder.transform.Find(part);
					if (child == null)
					{
						child = new GameObject(part, false).transform;
						child.parent = holder.transform;
					}
					holder = child.gameObject;
				}
				first = 1;
			}
			if (words.Length <= first)
			{
				return;
			}
			Type type = EngineLoop.FindComponentType(words[first]);
			if (type == null)
			{
				return;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = holder;
			holder.components.Add(c);
			Animation animation = c as Animation;
			for (int i = first + 1; animation != null && i < words.Length; i++)
			{
				string[] clip = words[i].Split(':');
				animation.AddClip(Clip(clip[0], clip.Length > 1 ? clip[1] : string.Empty), clip[0]);
			}
			Renderer renderer = c as Renderer;
			if (renderer != null && words.Length > first + 1)
			{
				renderer.BlankMaterials(words, first + 1);
			}
		}

		// A blank clip: it lasts the seconds written (one when none are) and moves nothing.
		internal static AnimationClip Clip(string name, string seconds)
		{
			seconds = seconds.Trim();
			return new AnimationClip { name = name, length = seconds.Length > 0 ? float.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture) : 1f };
		}

		// The pixel size written in a PNG or JPEG header (1x1 when the file does not say).
		static void ImageSize(byte[] data, out int width, out int height)
		{
			width = 1;
			height = 1;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = BigEndian(data, 16, 4);
				height = BigEndian(data, 20, 4);
				return;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
			{
				return;
			}
			int i = 2;
			while (i + 9 < data.Length)
			{
				if (data[i] != 0xFF)
				{
					i++;
					continue;
				}
				byte marker = data[i + 1];
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7) || marker == 0xFF)
				{
					i += marker == 0xFF ? 1 : 2;
					continue;
				}
				int length = BigEndian(data, i + 2, 2);
				bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
				if (startOfFrame)
				{
					height = BigEndian(data, i + 5, 2);
					width = BigEndian(data, i + 7, 2);
					return;
				}
				i += 2 + length;
			}
		}

		static int BigEndian(byte[] data, int offset, int count)
		{
			int value = 0;
			for (int k = 0; k < count; k++)
			{
				value = (value << 8) | data[offset + k];
			}
			return value;
		}
	}
}

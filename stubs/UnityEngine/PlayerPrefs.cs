// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file under EngineLoop.DataFolder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		const string FileName = "playerprefs.json";
		static Dictionary<string, string> values;
		static readonly object valuesLock = new object();

		static string FilePath
		{
			get { return Path.Combine(EngineLoop.DataFolder, FileName); }
		}

		// The values, read from the file on first use.
		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						Dictionary<string, string> read = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
						if (read != null)
						{
							values = read;
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key)
		{
			lock (valuesLock)
			{
				return Values.ContainsKey(key);
			}
		}

		public static string GetString(string key)
		{
			lock (valuesLock)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : string.Empty;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (valuesLock)
			{
				Values[key] = value ?? string.Empty;
			}
		}

		// Writes the values to the file (Unity also does it when the application quits).
		public static void Save()
		{
			lock (valuesLock)
			{
				if (values == null)
				{
					return;
				}
				Directory.CreateDirectory(EngineLoop.DataFolder);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
			}
		}

		// Forgets what is in memory, unsaved values included; the file is read again on next use.
		internal static void Reset()
		{
			lock (valuesLock)
			{
				values = null;
			}
		}
	}
}

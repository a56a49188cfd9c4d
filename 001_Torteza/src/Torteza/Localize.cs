/*
 * Loads one language's JSON word table once and answers lookups from it. Initialize maps an index
 * to a file name and prefers a copy found through ResourceManager's cache, decoding it as UTF-8.
 * Otherwise it falls back to a bundled TextAsset. isInitialized makes repeated calls no-ops until
 * ReloadDictionary clears it and reruns with the stored index.
 */
using AppDebug;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Torteza.Resource;

namespace Torteza
{
	internal class Localize
	{
		public const string KEY_MESSAGE_HP = "local_notification_hp";

		public const string KEY_MESSAGE_AP = "local_notification_ap";

		public const string KEY_STORAGE_LOWER_TITLE = "storage_lower_title";

		public const string KEY_STORAGE_LOWER_MESSAGE = "storage_lower_message";

		public const string KEY_STORAGE_LOWER_OK = "storage_lower_ok";

		public const string KEY_STORAGE_LOWER_CANCEL = "storage_lower_cancel";

		private static Dictionary<int, string> fileDictionary;

		private static bool isInitialized;

		/// <summary>
		/// Stays null until Initialize parses a file, and then HasWord is false for every key.
		/// </summary>
		private static IDictionary wordDictionary;

		private static int serverTarget;

		static Localize()
		{
			Dictionary<int, string> dictionary = new Dictionary<int, string>();
			dictionary.Add(0, "japanese");
			dictionary.Add(1, "korean");
			dictionary.Add(2, "english");
			fileDictionary = dictionary;
			isInitialized = false;
			wordDictionary = null;
			serverTarget = 0;
		}

		public static void Initialize(int _serverTarget)
		{
			if (!isInitialized)
			{
				serverTarget = _serverTarget;
				// An index other than 0, 1 or 2 throws KeyNotFoundException here, leaving
				// isInitialized false.
				string fileName = fileDictionary[serverTarget];
				string cachePath = "json/localize/" + fileName + ".txt";
				if (ResourceManager.ExitsCache(cachePath))
				{
					byte[] bytes = ResourceManager.LoadCache(cachePath);
					string json = Encoding.UTF8.GetString(bytes);
					// If the JSON is not an object, "as" yields null, and every lookup then takes
					// the fallback path.
					wordDictionary = Json.Deserialize(json) as IDictionary;
				}
				else
				{
					TextAsset textAsset = Resources.Load("text/localize/" + fileName) as TextAsset;
					wordDictionary = (Json.Deserialize(textAsset.text) as IDictionary);
				}
				isInitialized = true;
			}
		}

		public static bool HasWord(string key)
		{
			return wordDictionary != null && wordDictionary.Contains(key);
		}

		public static string GetWord(string key, string defaultWord = null)
		{
			if (HasWord(key))
			{
				// A value that is not a string comes back as null, not as the fallback.
				return wordDictionary[key] as string;
			}
			Log.Warning("[Localize] None Key Word : " + key);
			// An empty default counts as none: GetWord("k", "") for a missing key returns
			// "[Warning] None Word".
			if (!string.IsNullOrEmpty(defaultWord))
			{
				return defaultWord;
			}
			return "[Warning] None Word";
		}

		public static void ReloadDictionary()
		{
			// Clearing the flag lets Initialize read the file again, checking the cache path
			// first, with the previously chosen index.
			isInitialized = false;
			Initialize(serverTarget);
		}
	}
}

/*
 * Tests the internal Localize type through reflection: Call runs one of its public static methods
 * by name, and Word wraps its GetWord. The test starts from a fresh data folder, checks words from
 * the built-in table, puts downloaded tables into the cache, then shows that only ReloadDictionary
 * brings the cached words in.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Torteza.Resource;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// Localize is internal to the game: its members are reached by name.
	public class LocalizeTests
	{
		/// <summary>
		/// Passing true makes GetType throw if the type is missing, so the first use of the class
		/// fails instead of working on null.
		/// </summary>
		static readonly Type Localize = typeof(Initialize).Assembly.GetType("Torteza.Localize", true);

		static object Call(string method, params object[] args)
		{
			// The lookup is by name only, so an overloaded method name would make GetMethod throw
			// AmbiguousMatchException.
			return Localize.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
		}

		static string Word(string key, string defaultWord = null)
		{
			return (string)Call("GetWord", key, defaultWord);
		}

		// The built-in table serves until the title, its downloads done, reloads the one it downloaded into the cache.
		[Fact]
		public void WordsComeFromTheBuiltInTableUntilAReloadReadsTheDownloadedOne()
		{
			EngineLoop.Reset();
			EngineLoop.DataFolder = Path.Combine(Path.GetTempPath(), "torteza-localize-" + Guid.NewGuid().ToString("N"));
			EngineLoop.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			try
			{
				Call("ReloadDictionary");
				Assert.Equal("OK", Word("message_ok"));
				Assert.False((bool)Call("HasWord", "loading_list"));
				Assert.Equal("List Downloading ...", Word("loading_list", "List Downloading ..."));
				Assert.Equal("[Warning] None Word", Word("loading_list"));
				// An empty default is treated like a missing one: the warning text comes back, not
				// an empty string.
				Assert.Equal("[Warning] None Word", Word("loading_list", string.Empty));

				ResourceManager.SaveCache("json/localize/japanese.txt", Encoding.UTF8.GetBytes("{\"message_ok\":\"了解\",\"loading_list\":\"リスト取得中\"}"));
				ResourceManager.SaveCache("json/localize/english.txt", Encoding.UTF8.GetBytes("{\"message_ok\":\"Okay\"}"));
				// a second Initialize, of any server, changes nothing
				Call("Initialize", 2);
				Assert.Equal("OK", Word("message_ok"));
				Call("ReloadDictionary");
				Assert.Equal("了解", Word("message_ok"));
				Assert.Equal("リスト取得中", Word("loading_list", "List Downloading ..."));
			}
			finally
			{
				// Removes the Japanese table, which is the one the reload read, and reloads the
				// dictionary, so later tests do not start from the downloaded words.
				ResourceManager.DeleteCache("json/localize/japanese.txt");
				Call("ReloadDictionary");
				EngineLoop.ResourcesFolder = null;
			}
		}
	}
}

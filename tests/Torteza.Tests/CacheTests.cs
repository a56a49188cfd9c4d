using System;
using System.IO;
using System.Text;
using Torteza.Resource;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// The download caches the title and pages read through ResourceManager.Load; a restart is the cache made again from the device's files.
	public class CacheTests
	{
		[Fact]
		public void StorageCacheOutlivesARestartLessExpiredMissingEvictedAndOldVersionFiles()
		{
			EngineLoop.Reset();
			EngineLoop.DataFolder = Path.Combine(Path.GetTempPath(), "torteza-cache-" + Guid.NewGuid().ToString("N"));
			string webModified = AppConfig.WebResourceLastModified;
			string unityModified = AppConfig.UnityResourceLastModified;
			try
			{
				byte[] json = Encoding.ASCII.GetBytes("123456789");
				StorageCache.Init(10000);
				FileCache cache = StorageCache.cache;
				Assert.True(cache.Regist("json/loadingbg.json", "20150401120000", json, 0));
				cache.Regist("images/banner/gacha.png", "20150401120000", new byte[50], 0);
				cache.Regist("html/top.html", "20150401120000", new byte[70], 0);
				cache.Regist("sound/bgm_01.unity3d", "20150401120000", new byte[100], 1);
				cache.Regist("chr/avatar/0001.unity3d", "20150401120000", new byte[300], 1);
				cache.Regist("textures/bg_0001.unity3d", "20150401120000", new byte[30], 1);
				AppConfig.WebResourceLastModified = "20150402000000";
				Assert.True(cache.SaveList());
				AppConfig.WebResourceLastModified = string.Empty;

				StorageCache.Init(10000);
				FileCache.FileInfo info = StorageCache.cache.Find("json/loadingbg.json");
				Assert.Equal(("20150401120000", 9, 0xCBF43926L), (info.Modified, info.Size, info.Hash));
				Assert.Equal(json, ResourceManager.Load("json/loadingbg.json"));
				Assert.Equal("20150402000000", AppConfig.WebResourceLastModified);
				Assert.Equal(6, StorageCache.cache.GetFileList().Count);

				// unread for over 14 days, or its file gone: dropped from the list (and from the device) at the next start
				StorageCache.cache.Find("html/top.html").AccessDate = DateTime.Now.AddDays(-15);
				ResourceManager.DeleteCache("textures/bg_0001.unity3d");
				StorageCache.cache.SaveList();
				StorageCache.Init(10000);
				Assert.Null(StorageCache.cache.Find("html/top.html"));
				Assert.False(ResourceManager.ExitsCache("html/top.html"));
				Assert.Null(StorageCache.cache.Find("textures/bg_0001.unity3d"));

				// over half the size: the lowest priority numbers, then the smallest files, fill half; the rest go
				StorageCache.cache.SaveList();
				StorageCache.Init(600);
				Assert.Equal(new[] { "json/loadingbg.json", "images/banner/gacha.png", "sound/bgm_01.unity3d" }, Names(StorageCache.cache));
				Assert.False(ResourceManager.ExitsCache("chr/avatar/0001.unity3d"));

				// a change of resource version (here its record lost) drops the engine's files, not the web files
				StorageCache.cache.SaveList();
				ResourceManager.DeleteCache("storage_version.dat");
				StorageCache.Init(600);
				Assert.Equal(new[] { "json/loadingbg.json", "images/banner/gacha.png" }, Names(StorageCache.cache));
				Assert.False(ResourceManager.ExitsCache("sound/bgm_01.unity3d"));

				// the memory cache, off by default (size 0), takes nothing; on, it is read first, and a restart empties it
				MemoryCache.Init(0);
				Assert.False(MemoryCache.cache.Regist("json/loadingbg.json", "m", new byte[] { 1 }));
				MemoryCache.Init(1024);
				Assert.True(MemoryCache.cache.Regist("json/loadingbg.json", "m", new byte[] { 1 }));
				Assert.Equal(new byte[] { 1 }, ResourceManager.Load("json/loadingbg.json"));
				MemoryCache.cache.SaveList();
				MemoryCache.Init(1024);
				Assert.Equal(json, ResourceManager.Load("json/loadingbg.json"));
			}
			finally
			{
				MemoryCache.Init(0);
				AppConfig.WebResourceLastModified = webModified;
				AppConfig.UnityResourceLastModified = unityModified;
			}
		}

		static string[] Names(FileCache cache)
		{
			return cache.GetFileList().ConvertAll(f => f.Name).ToArray();
		}
	}
}

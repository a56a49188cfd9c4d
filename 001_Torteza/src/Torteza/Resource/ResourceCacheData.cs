namespace Torteza.Resource
{
	/// <summary>
	/// Names of the cached file kinds, for StorageCache.DeleteByType.
	/// </summary>
	public static class ResourceCacheData
	{
		public static class FileType
		{
			/// <summary>Files got from the server (css, csv, html, images, js, json).</summary>
			public const int ASSET_WEB = StorageCache.TYPE_WEB;
			/// <summary>Unity resources (characters, effects, maps, monsters, weapons, textures, sound).</summary>
			public const int ASSET_UNITY = StorageCache.TYPE_UNITY;
		}
	}
}

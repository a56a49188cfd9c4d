namespace Web
{
	/// <summary>
	/// URLs derived from the tables of LayoutUrl and LocalUrl.
	/// </summary>
	public static class UrlManager
	{
		public static class LocalUrl
		{
			/// <summary>
			/// The folder part of the "no file" image URL (Web.LocalUrl.GetFileNoneImageUrl), up to and
			/// including its last '/': every image served from that folder starts with it.
			/// </summary>
			public static string GetFileNoneImageUrlBase()
			{
				string url = Web.LocalUrl.GetFileNoneImageUrl();
				return url.Substring(0, url.LastIndexOf('/') + 1);
			}
		}
	}
}

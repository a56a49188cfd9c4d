namespace Torteza.Resource
{
	/// <summary>
	/// キャッシュアクセスに使用するアクセス
	/// </summary>
	public interface ICacheAccess
	{
		/// <summary>指定されたダウンロードデータをキャッシュにRegistする</summary>
		bool Regist(string name, byte[] data);

		/// <summary>指定ファイルの取り出す</summary>
		byte[] Get(string name);

		/// <summary>指定したファイルがあるか</summary>
		bool Exists(string name);

		/// <summary>指定ファイルを削除する</summary>
		void Delete(string name);

		/// <summary>すべてのファイルを削除する</summary>
		void DeleteAll();

		/// <summary>
		/// 破棄できないキャッシュか
		/// </summary>
		/// <returns>破棄しないならば true</returns>
		bool IsNoVolatile();			// データは永遠に破棄されないタイプのCacheAccessであるならば true
	}
}

using UnityEngine;
using System.Collections.Generic;

namespace Torteza.Resource
{
	/// <summary>
	/// メモリキャッシュアクセス
	/// </summary>
	public class CacheAccessMemory : ICacheAccess
	{

		/// <summary>
		/// データリスト
		/// </summary>
		private Dictionary<string, byte[]> dataList;


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public CacheAccessMemory()
		{
			Init();
		}


		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			dataList = new Dictionary<string, byte[]>();
		}


		/// <summary>
		/// キャッシュデータを登録する
		/// </summary>
		public bool Regist(string name, byte[] data)
		{
			// Overwrites any entry of the same name; the array is stored by reference, not copied.
			dataList[name] = data;
			return true;
		}


		/// <summary>
		/// キャッシュデータを取得する
		/// </summary>
		public byte[] Get(string name)
		{
			byte[] ret = null;
			// A missing name leaves ret null, so null means not cached.
			if( dataList.TryGetValue(name, out ret) )
			{
			}
			
			return ret;
		}


		/// <summary>
		/// キャッシュデータが指定の名前で登録されているか
		/// </summary>
		public bool Exists(string name)
		{
			return dataList.ContainsKey(name);
		}


		/// <summary>
		/// キャッシュデータを指定名で削除する
		/// </summary>
		public void Delete(string name)
		{
			// Removing an absent name does nothing.
			dataList.Remove(name);
		}


		/// <summary>
		/// 全てのキャッシュデータを削除する
		/// </summary>
		public void DeleteAll()
		{
			Init();
		}


		/// <summary>
		/// 不揮発性なキャッシュデータかどうかを返す
		/// </summary>
		public bool IsNoVolatile()
		{
			// Memory contents are lost on restart.
			return false;
		}

	}

}

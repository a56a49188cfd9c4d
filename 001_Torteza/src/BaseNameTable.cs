/*
 * Loads a table of names and descriptions keyed by 64-bit id from a CSV file named by a subclass.
 * Load either parses the cached file at once or starts a download and registers ProcessDownload to
 * be polled, which parses the cache once the download is done. GetName and GetDescription return
 * an empty string until the tables are filled and no loader remains.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Torteza.Resource;

/// <summary>
/// Name系データ基底
/// </summary>
public class BaseNameTable
{
	private const int COLUMN_MAX = 3;
	protected Torteza.Resource.AssetLoader.IAssetLoader loader = null;
	protected Dictionary<UInt64, string> nameTable = null;
	protected Dictionary<UInt64, string> descTable = null;

	public BaseNameTable()
	{
	}

	/// <summary>
	/// Subclasses override this; with the empty default, Load and LoadFromCache do nothing.
	/// </summary>
	public virtual string GetFileName() { return string.Empty; }

	public virtual string GetLocalName() { return string.Empty; }

	public void Load()
	{
		if (IsEndLoad())
		{
			// データロード済みです
			return;
		}

		string fileName = GetFileName();
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}

		if (ResourceManager.ExitsCache(fileName))
		{
			// キャッシュから読み込む
			LoadFromCache();
		}
		else
		{
			// ネットから取得
			loader = ResourceManager.LoadWebContentsDownload(fileName, string.Empty);
			Main.RegistProceses(ProcessDownload);
		}
	}

	public void Clear()
	{
		nameTable = null;
		descTable = null;
	}

	public bool IsEndLoad()
	{
		// Only nameTable is checked; ParseCsvText creates both tables on the first data row, so a
		// file with no data rows never counts as loaded.
		if (nameTable != null)
		{
			// データロード済みです
			return true;
		}

		return false;
	}

	public bool IsError()
	{
		if (loader != null && loader.IsError)
		{
			return true;
		}

		// A null table also reports an error while a download is still pending.
		if (nameTable == null)
		{
			return true;
		}

		return false;
	}


	private void LoadFromCache()
	{
		string fileName = GetFileName();
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}

		byte[] bytes = ResourceManager.LoadCache(fileName);
		string text = Encoding.UTF8.GetString(bytes);
		ParseCsvText(text);
	}
	private void ParseCsvText(string text)
	{
		string[,] grid = CSVReader.SplitCsvGrid(text);

		//グリッドサイズ
		int gridSizeX = grid.GetLength(1);
		// The grid is indexed [column, row]: dimension 0 is the column count and dimension 1 the
		// row count.
		int gridSizeY = grid.GetLength(0);

		for (int i = 0; i < gridSizeX; i += 1)
		{
			// Rows are read only with at least three columns (id, name, description); parsing
			// stops at the first empty id, and a non-numeric or repeated id throws.
			if (gridSizeY >= COLUMN_MAX)
			{
				if (string.IsNullOrEmpty(grid[0, i]))
				{
					break;
				}

				if (nameTable == null)
				{
					nameTable = new Dictionary<UInt64, string>();
				}

				if (descTable == null)
				{
					descTable = new Dictionary<UInt64, string>();
				}

				UInt64 id = UInt64.Parse(grid[0, i]);
				string name = grid[1, i];
				string desc = grid[2, i];
				nameTable.Add(id, name);
				descTable.Add(id, desc);
			}
		}
	}


	public bool ProcessDownload()
	{
		if (loader == null)
		{
			// loaderが無かった
			return true;
		}

		if (!loader.IsDone)
		{
			return false;
		}

		// On error the loader is kept, so IsError stays true and the getters keep returning empty
		// strings.
		if (loader.IsError)
		{
			return true;
		}

		LoadFromCache();
		ResourceManager.RemoveActiveAssetLoader(loader, false);
		loader = null;

		return true;
	}

	public string GetName(UInt64 id)
	{
		if (loader != null || nameTable == null)
		{
			// まだロードが終わっていない
			return string.Empty;
		}

		if (nameTable.ContainsKey(id))
		{
			return nameTable[id];
		}

		return string.Empty;
	}

	public string GetDescription(UInt64 id)
	{
		if (loader != null || descTable == null)
		{
			// まだロードが終わっていない
			return string.Empty;
		}

		if (descTable.ContainsKey(id))
		{
			return descTable[id];
		}

		return string.Empty;
	}

}

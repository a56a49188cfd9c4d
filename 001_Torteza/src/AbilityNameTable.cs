/// <summary>
/// アビリティ名テーブル (id, name, description of every ability, from the CSV of the web contents).
/// </summary>
public class AbilityNameTable : BaseNameTable
{
	private static AbilityNameTable instance = null;

	public AbilityNameTable()
	{
	}

	/// <summary>
	/// 全体で使い回すインスタンスを取得する
	/// </summary>
	public static AbilityNameTable GetInstance()
	{
		if (instance == null)
		{
			instance = new AbilityNameTable();
		}
		return instance;
	}

	/// <summary>
	/// True once no download is pending: the table is loaded, its download failed, or no load was started.
	/// </summary>
	public static bool IsDone()
	{
		AbilityNameTable table = GetInstance();
		if (table.loader == null)
		{
			return true;
		}
		return table.loader.IsError;
	}

	public override string GetFileName()
	{
		return "csv/ability-name.csv";
	}
}

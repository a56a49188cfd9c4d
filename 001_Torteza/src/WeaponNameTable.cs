/// <summary>
/// 武器名テーブル (id, name, description of every weapon, from the CSV of the web contents).
/// </summary>
public class WeaponNameTable : BaseNameTable
{
	private static WeaponNameTable instance = null;

	public WeaponNameTable()
	{
	}

	/// <summary>
	/// 全体で使い回すインスタンスを取得する
	/// </summary>
	public static WeaponNameTable GetInstance()
	{
		if (instance == null)
		{
			instance = new WeaponNameTable();
		}
		return instance;
	}

	/// <summary>
	/// True once no download is pending: the table is loaded, its download failed, or no load was started.
	/// </summary>
	public static bool IsDone()
	{
		WeaponNameTable table = GetInstance();
		if (table.loader == null)
		{
			return true;
		}
		return table.loader.IsError;
	}

	public override string GetFileName()
	{
		return "csv/weapon-name.csv";
	}
}

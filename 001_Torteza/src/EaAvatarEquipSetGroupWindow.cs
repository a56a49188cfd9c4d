using UnityEngine;

/// <summary>
/// Avatar装備UIウィンドウ
/// セット管理編集
/// </summary>
public class EaAvatarEquipSetGroupWindow : EaAvatarBaseWindow
{
	public EaAvatarEquipSetGroupItem[] items; /// 項目

	/// <summary>
	/// Numbers are 1-based, matching the numbering Start gives to items, so 1 selects the first
	/// item.
	/// </summary>
	private int editItemNumber = 1;
	private int useItemNumber = 1;
	public EaAvatarEquipSetGroupWindow()
	{
	}

	/// <summary>
	/// 描画前の初期化.
	/// </summary>
	void Awake()
	{
		Initialize();
	}

	// Use this for initialization
	void Start ()
	{
		// Item numbers follow the order of the items array, starting at 1; reordering the array
		// changes which set each number refers to.
		int no = 1;
		foreach(EaAvatarEquipSetGroupItem item in this.items)
		{
			item.SetItemNumber(no);			// 項目番号を設定
			item.SetCallbackEdit(OnEdit);			// 編集指定時を設定
			item.SetCallbackUsedGroup(OnUse);		// 使用指定時を設定
			no++;
		}

		// Hidden only after items are wired, so callbacks are in place before the window is first
		// opened.
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// 編集指定時
	/// </summary>
	/// <param name="itemNumber"></param>
	public void OnEdit(int itemNumber)
	{
		// Choosing a set to edit also closes the window; the caller reads the choice back through
		// GetEditGroupNumber.
		editItemNumber = itemNumber;
		Close();
	}

	/// <summary>
	/// 使用指定時
	/// </summary>
	/// <param name="itemNumber"></param>
	public void OnUse(int itemNumber)
	{
		// Unlike OnEdit, choosing a set to wear leaves the window open and only moves the used
		// mark.
		UseGroupNumber(itemNumber);
	}

	/// <summary>
	/// 閉じるが選択された時
	/// </summary>
	public void OnClose()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		this.Close();
	}

	///  <summary>
	/// ウィンドウを表示する
	/// </summary>
	/// <param name="_editItemNumber"></param>
	/// <param name="_useItemNumber"></param>
	public void Open(int _editItemNumber, int _useItemNumber)
	{
		base.Open();       // 親を表示する

		// Edit and use marks are set independently, so one item may show both at once.
		EditingGroupNumber(_editItemNumber);		// 編集中のグループ番号を有効にする
		UseGroupNumber(_useItemNumber);				// 使用中のグループ番号を有効にする
		foreach(EaAvatarEquipSetGroupItem item in this.items)
		{
			// Icons refresh after both marks are applied, so they reflect the new editing and used
			// state.
			item.UpdateIcon();
		}
	}

	/// <summary>
	/// ウィンドウが開いているなら true がかえる
	/// </summary>
	/// <returns></returns>
	public bool IsOpened()
	{
		return this.gameObject.activeSelf;
	}

	/// <summary>
	/// 編集しているグループ番号を返す
	/// </summary>
	/// <returns></returns>
	public int GetEditGroupNumber()
	{
		return this.editItemNumber;
	}

	/// <summary>
	/// 使用しているグループ番号を返す
	/// </summary>
	/// <value></value>
	public int GetUseGroupNumber()
	{
		return this.useItemNumber;
	}

	/// <summary>
	/// 指定の使用指定を行う
	/// </summary>
	/// <param name="number"></param>
	private void UseGroupNumber(int number)
	{
		// Stored even when no item has this number; then every item ends up unmarked.
		this.useItemNumber = number;
		foreach(EaAvatarEquipSetGroupItem item in this.items)
		{
			if(useItemNumber == item.GetItemNumber())
			{
				item.SetUsed(true);
			}
			else
			{
				item.SetUsed(false);
			}
		}
	}

	/// <summary>
	/// 指定の編集中を行う
	/// </summary>
	/// <param name="number"></param>
	private void EditingGroupNumber(int number)
	{
		this.editItemNumber = number;
		foreach(EaAvatarEquipSetGroupItem item in this.items)
		{
			if(editItemNumber == item.GetItemNumber())
			{
				item.SetEditing(true);
			}
			else
			{
				item.SetEditing(false);
			}
		}
	}
}

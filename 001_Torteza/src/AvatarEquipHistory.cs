/*
 * Keeps a lazily created shared stack of AvatarInfo snapshots: Push stores a newly constructed
 * AvatarInfo built from the argument, and Pop returns the newest one, or null when none remain.
 */
using System.Collections;
using System.Collections.Generic;
using Torteza;

/// <summary>
/// コーデ更新履歴管理クラス.
/// </summary>
public class AvatarEquipHistory
{
    /// <summary>シングルトン</summary>
    private static AvatarEquipHistory instance = null;
    
    /// <summary>更新リスト</summary>
    private Stack<AvatarInfo> historyList = new Stack<AvatarInfo>(10);

    /// <summary>
    /// 更新リストのカウント
    /// </summary>
    public int Count
    {
        get
        {
           // There is no upper limit; the 10 given to the stack is only its initial capacity.
           return this.historyList.Count;
        }
    }

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public AvatarEquipHistory()
    {
    }

    /// <summary>
    /// インスタンス取得処理.
    /// </summary>
    /// <returns>The instance.</returns>
    public static AvatarEquipHistory GetInstance()
    {
        // The instance is created on the first call only, and later calls return that same
        // instance.
        if (instance == null)
        {
            instance = new AvatarEquipHistory();
            instance.Clear();
        }
        return instance;
    }

    /// <summary>
    /// 更新管理リストをクリア
    /// </summary>
    public void Clear()
    {
        this.historyList.Clear();
    }

    /// <summary>
    /// 更新リストへ追加
    /// </summary>
    /// <param name="info">変更のあったコーディネート</param>
    public void Push(AvatarInfo info)
    {
        AvatarInfo backModel = new AvatarInfo(info);
        historyList.Push(backModel);
    }

    /// <summary>
    /// 最後に追加された履歴を取得(取得後削除)
    /// </summary>
    /// <returns>アバター情報</returns>
    public AvatarInfo Pop()
    {
        if (historyList.Count > 0)
        {
            return historyList.Pop();
        }

        // Returns null when the stack is empty, where Stack.Pop itself would throw
        // InvalidOperationException.
        return null;
    }

    private void Start()
    {
    
    }
    
    private void Update()
    {
        
    }
}

using UnityEngine;
using LitJson;

/// <summary>
/// EAにて作成するJsonテーブル読み込みワンパターン
/// </summary>
public partial class EaBaseJsonTable
{

    /// <summary>
    /// ロード終了
    /// </summary>
    /// <returns>ロードが終了していたらtrue</returns>
    public virtual bool IsEnd()
    {
        // A null loader means no load is in progress, so the table counts as finished.
        if (loader == null) return true;
        return IsEndLoad();
    }

}

using UnityEngine;
using LitJson;
using CSVReader;

using Raltevik.Fw;
using Raltevik.Fw.System;
using Raltevik.Fw.Asset;
using Raltevik.Fw.UI.Layout;
using Raltevik.Fw.Net;
using Raltevik.Fw.Crypto;

/// <summary>
/// EAにて作成するJsonテーブル読み込みワンパターン
/// </summary>
public partial class EaBaseJsonTable
{

    public virtual string GetFileName(){
        return "";
    }

    public virtual bool Load()
    {
        return LoadJson();
    }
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

/*
 * One row of the debug parts editor, holding a part ID and an attach position. It shows them in an
 * ID field and a position label and reports submit, Load, Remove and position changes through
 * callbacks set by the owner. The ID can be typed, stepped with the left and right buttons, or set
 * by the owner. The position comes from the shared position menu through OnSelectedPosition, and a
 * static table gives each position its label text.
 */
using UnityEngine;
using System.Collections.Generic;

public class EaAvatarDebugPartsInput : MonoBehaviour
{
    /// <summary>
    /// The static constructor fills this once for the type, and SetAttachPosition throws for any
    /// position that is not in it.
    /// </summary>
    private static Dictionary<AvatarInfo.AttachPosition, string> positionNameTable;     // ポジション名のテーブル

    public UILabel label;                                           // パーツ名を表示するラベル
    public UIInput idInput;                                         // パーツIDの入力欄
    public UILabel positionLabel;                                   // ポジションのラベル
    public System.Action<EaAvatarDebugPartsInput> callbackSubmit;   // ID入力完了ハンドラ
    public System.Action<EaAvatarDebugPartsInput> callbackLoad;     // ロード開始コールバック
    public System.Action<EaAvatarDebugPartsInput> callbackRemove;   // 削除開始コールバック

    public System.Action<EaAvatarDebugPartsInput> callbackChangePosition;   // ポジション変更コールバック

    private int     id;                                             // 設定されているパーツID
    private AvatarInfo.AttachPosition   attachPos;                  // 設定されているアタッチポジション

    static EaAvatarDebugPartsInput()
    {
        Dictionary<AvatarInfo.AttachPosition, string> table = new Dictionary<AvatarInfo.AttachPosition, string>();
        table.Add(AvatarInfo.AttachPosition.None, "Default");
        table.Add(AvatarInfo.AttachPosition.WeaponLeft, "WeaponLeft");
        table.Add(AvatarInfo.AttachPosition.WeaponRight, "WeaponRight");
        table.Add(AvatarInfo.AttachPosition.FaceUp, "FaceUp");
        table.Add(AvatarInfo.AttachPosition.FaceDown, "FaceDown");
        table.Add(AvatarInfo.AttachPosition.Hair, "Hair");
        table.Add(AvatarInfo.AttachPosition.Head, "Head");
        table.Add(AvatarInfo.AttachPosition.Shoulder, "Shoulder");
        table.Add(AvatarInfo.AttachPosition.Waist, "Waist");
        table.Add(AvatarInfo.AttachPosition.Root, "Root");
        // Left and right calf share one label, as do the two forearms, so the label alone does not
        // tell the sides apart.
        table.Add(AvatarInfo.AttachPosition.CalfLeft, "Calf");
        table.Add(AvatarInfo.AttachPosition.CalfRight, "Calf");
        table.Add(AvatarInfo.AttachPosition.ForearmLeft, "Forearm");
        table.Add(AvatarInfo.AttachPosition.ForearmRight, "Forearm");
        table.Add(AvatarInfo.AttachPosition.Armor, "Armor");

        positionNameTable = table;
    }

    /// <summary>
    /// 開始時アクション
    /// </summary>
    void Start ()
    {
        if (idInput != null)
        {
            // Start copies the stored id into the field; a row already filled by SetID gets the
            // same value written again.
            idInput.value = id.ToString();
        }
    }

    /// <summary>
    /// クリアする
    /// </summary>
    public void Clear()
    {
        // The stored values and the position label are reset, but the text in idInput is not.
        id = 0;
        attachPos = AvatarInfo.AttachPosition.None;
        if (positionLabel != null)
        {
            positionLabel.text = "Default";
        }
    }

    /// <summary>
    /// 表示/非表示を設定する
    /// </summary>
    /// <param name="b">true:表示 false:非表示</param>
    public void SetVisible(bool b)
    {
        // The parent object is toggled, matching the owner window, which removes rows by
        // destroying that parent.
        gameObject.transform.parent.gameObject.SetActive(b);
    }

    /// <summary>
    /// ラベルのテキスト
    /// </summary>
    /// <param name="text">表示文字</param>
    public void SetLabel(string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }

    /// <summary>
    /// キーボードの入力タイプを設定
    /// </summary>
    public void SetKeyboardType(UIInput.KeyboardType type)
    {
        if (idInput != null)
        {
            idInput.keyboardType = type;
        }
    }

    public void OnSubmitID()
    {
        if (idInput != null)
        {
            // int.Parse throws on empty or non-numeric text, so in that case callbackSubmit is not
            // reached.
            id = int.Parse(idInput.value);
        }

        if (callbackSubmit != null)
        {
            callbackSubmit(this);
        }
    }

    public void SetID(int _id)
    {
        if (idInput != null)
        {
            idInput.value = _id.ToString();
            // id changes only when the field exists, which keeps the stored value and the shown
            // text the same.
            id = _id;
        }
    }

    public int GetID()
    {
        return id;
    }

    public void SetAttachPosition(AvatarInfo.AttachPosition _pos)
    {
        attachPos = _pos;
        if (positionLabel != null)
        {
            // The indexer throws KeyNotFoundException for a position missing from the table.
            positionLabel.text = positionNameTable[_pos];
        }
    }

    public AvatarInfo.AttachPosition GetAttachPositon()
    {
        return attachPos;
    }
    /// <summary>
    /// IDを一つ減らすハンドラ
    /// </summary>
    public void OnValueLeft()
    {
        if (idInput != null)
        {
            id--;
            // The ID is clamped at 0, so pressing left at 0 leaves it at 0.
            if (id < 0)
            {
                id = 0;
            }
            idInput.value = id.ToString();
        }
    }

    /// <summary>
    /// IDを一つ増やすハンドラ
    /// </summary>
    public void OnValueRight()
    {
        if (idInput != null)
        {
            // There is no upper bound on the ID when stepping right.
            id++;
            idInput.value = id.ToString();
        }
    }

    /// <summary>
    /// 読み込みボタンのハンドラ
    /// </summary>
    public void OnLoad()
    {
        if (callbackLoad != null)
        {
            callbackLoad(this);
        }
    }

    /// <summary>
    /// 消去ボタンのハンドラ
    /// </summary>
    public void OnRemove()
    {
        if (callbackRemove != null)
        {
            callbackRemove(this);
        }
    }

    /// <summary>
    /// ポジションメニューを開くハンドラ
    /// </summary>
    public void OnOpenPositionMenu()
    {
        // The menu is a shared instance; if none exists, the press is ignored.
        EaAvatarDebugPartsPositionMenu menu = EaAvatarDebugPartsPositionMenu.GetInstance();

        if (menu != null)
        {
            menu.Open(OnSelectedPosition);
        }
    }

    /// <summary>
    /// ポジション選択のハンドラ
    /// </summary>
    private void OnSelectedPosition(AvatarInfo.AttachPosition position)
    {
        // The position is stored and labelled before the owner is notified, so the callback reads
        // the new value through GetAttachPositon.
        SetAttachPosition(position);

        if (callbackChangePosition != null)
        {
            callbackChangePosition(this);
        }
    }
}

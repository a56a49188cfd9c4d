/*
 * Debug equip menu that creates its debug windows at startup and sends each parts-list selection
 * to one of them. On Start it runs the base setup, then creates the parts-load, hair and
 * multiple-parts windows and the position menu under this object. OnOpenEquipList toggles the
 * parts list and points its selection callback here. OnOpenPartsLoadWindow chooses a window from
 * the first selected category, opens it with the avatarInfo this class inherits, and closes the
 * other two, so one window shows at a time.
 */
using UnityEngine;

public class EaAvatarDebugEquipMenu : EaAvatarBaseEquipMenu {

    // =========================================================================
    // メンバ変数
    // =========================================================================

	public EaAvatarDebugPartsList				partsList;					// パーツリスト
	
    private EaAvatarDebugPartsWindow            partsLoadWindow;            // パーツロードウィンドウ
    private EaAvatarDebugHairWindow             hairWindow;                 // 毛根表示ウィンドウ
    private EaAvatarDebugMultipleiPartsWindow   multiplePartsWindow;        // 複数パーツ表示ウィンドウ
    private EaAvatarDebugPartsPositionMenu      positonMenu;                // パーツ装着位置指定メニュー

	// =========================================================================
	// メンバ関数
	// =========================================================================

    /// <summary>
    /// 開始時アクション
    /// </summary>
    void Start()
    {
        Initilize();
        // Each window prefab is loaded from Resources, parented under this menu, and reset to zero
        // local position and unit scale, so it lines up with the menu whatever transform the
        // prefab was saved with.
        var obj = Object.Instantiate (Resources.Load ("prefabs/avatar/debug/AvatarDebugPartsWindow")) as GameObject;
        partsLoadWindow = obj.GetComponent<EaAvatarDebugPartsWindow> ();
        obj.transform.parent = gameObject.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;

        var hairObj = Object.Instantiate (Resources.Load ("prefabs/avatar/debug/AvatarDebugHairWindow")) as GameObject;
        hairWindow = hairObj.GetComponent<EaAvatarDebugHairWindow> ();
        hairObj.transform.parent = gameObject.transform;
        hairObj.transform.localPosition = Vector3.zero;
        hairObj.transform.localScale = Vector3.one;

        var multipleObj = Object.Instantiate (Resources.Load ("prefabs/avatar/debug/AvatarDebugMultipleWindow")) as GameObject;
        multiplePartsWindow = multipleObj.GetComponent<EaAvatarDebugMultipleiPartsWindow>();
        multipleObj.transform.parent = gameObject.transform;
        multipleObj.transform.localPosition = Vector3.zero;
        multipleObj.transform.localScale = Vector3.one;

		// The position menu goes through PrefabTools, with this transform as parent, rather than
		// the manual Resources.Load steps used for the three windows above.
		GameObject positionMenuObj = PrefabTools.Instantiate("avatar/debug/AvatarDebugPartsPositionMenu", transform, true);
        positonMenu = positionMenuObj.GetComponent<EaAvatarDebugPartsPositionMenu>();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    void Update()
    {
    }

    /// <summary>
    /// 装備リストのハンドラ
    /// </summary>
    void OnOpenEquipList()
    {
        if (partsList != null)
        {
            // A press while the list is open closes it, so the same handler toggles the list.
            if (partsList.IsOpened())
            {
                partsList.Close();
            }
            else
            {
                partsList.Open();
            }

            // The callback is set after every press, whether the list was just opened or closed,
            // so a later selection reaches OnOpenPartsLoadWindow.
            partsList.callbackOnSelected = OnOpenPartsLoadWindow;
        }
    }

    /// <summary>
    /// パーツロードウィンドウを開く
    /// </summary>
    /// <param name="_categorys">カテゴリ</param>
    /// <param name="_positions">アタッチポジション</param>
    void OnOpenPartsLoadWindow(AvatarInfo.PartsCategory[] _categorys, AvatarInfo.AttachPosition[] _positions)
    {
        // Only the first category picks the window, so the array must hold at least one entry. For
        // example, [HairType] opens the hair window, [BodyUpper] or [Set] opens the multiple-parts
        // window, and any other category opens the plain parts window.
        switch (_categorys[0])
        {
            case AvatarInfo.PartsCategory.HairType:
                // The hair window gets just the first category plus the positions, and the other
                // two windows are closed.
                hairWindow.Open(_categorys[0], _positions, avatarInfo);
                partsLoadWindow.Close();
                multiplePartsWindow.Close();
                break;
            case AvatarInfo.PartsCategory.BodyUpper:
            case AvatarInfo.PartsCategory.BodyLower:
            case AvatarInfo.PartsCategory.Set:
            case AvatarInfo.PartsCategory.Accessories:
                // The multiple-parts window takes no attach positions, because each of its rows
                // carries its own.
                multiplePartsWindow.Open(_categorys[0], avatarInfo);
                hairWindow.Close();
                partsLoadWindow.Close();
                break;
            default:
                // Only the plain parts window receives the whole category and position arrays.
                partsLoadWindow.Open(_categorys, _positions, avatarInfo);
                hairWindow.Close();
                multiplePartsWindow.Close();
                break;
        }
    }
}

using UnityEngine;

/** 拠点構築シーンベースパネル */
public class BootCampBasePanelMenu : BaseHomeFlickMenuPanel {
}

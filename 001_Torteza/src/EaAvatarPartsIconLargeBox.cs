/*
 * Large part icon for the parts box, built on EaAvatarPartsIconLarge, showing the equipped banner,
 * the selection number, the sale flag and one parameter value. When a texture finishes loading,
 * the shown parameter resets to attack and the view refreshes if a part is set. The mode decides
 * which overlays show and whether the remove mark's collider takes clicks. AvatarPartsBoxData
 * supplies the equipped state, the selection index and the sex count. A click passes the part to
 * the selection callback only if the part is not equipped and the parts info window is closed.
 */
using UnityEngine;

public class EaAvatarPartsIconLargeBox : EaAvatarPartsIconLarge {

    // =========================================================================
    // メンバ定数
    // =========================================================================

    private const string PARAM_SPRITE_SALE_OK = "icon_ok";          // スプライトパラメーター(販売OK)
    /// <summary>
    /// The OK and NG sprite names are written into slot 1 of paramSpriteLayout when the Sale
    /// parameter is shown.
    /// </summary>
    private const string PARAM_SPRITE_SALE_BAN = "icon_ng";         // スプライトパラメーター(販売NG)

    // =========================================================================
    // メンバ変数
    // =========================================================================

    public GameObject   selectedGameObj;                            // 選択済みオブジェクト
    public UISprite     selectedFrameSprite;                        // 選択済みスプライト(外枠)
    public UISprite     selectedNumberSprite;                       // 選択済みスプライト(数字)
    public GameObject   saleGameObj;                                // 販売品オブジェクト
    public EaNGUISpriteLayout paramSpriteLayout;                    // アイテムレイアウトマネージャー

    // =========================================================================
    // メンバ関数
    // =========================================================================

    /// <summary>
    /// 開始時アクション
    /// </summary>
    void Start()
    {
        Initialize();
        loadingPrefabPath = "avatar/box/AvatarPartsBoxLoadingIcon";

        if (markSprite != null)
        {
            markCollider = markSprite.GetComponent<BoxCollider>();

            if (markCollider != null) {
                // The collider starts disabled; SetVisibleInfo enables it again only in Remove
                // mode with the info visible.
                markCollider.enabled = false;  // 取消ボタンが押せなくなったのでコライダーを無効
            }
        }
    }

    /// <summary>
    /// 選択時のコールバック
    /// </summary>
    private System.Action<AvatarInfo.PartsInfo> callbackSelected;

    /// <summary>
    /// コールバック設定
    /// </summary>
    public void SetCallbackSelected(System.Action<AvatarInfo.PartsInfo> callback)
    {
        // Only one callback is held, so a later call replaces the earlier one.
        callbackSelected = callback;
    }

    /*
     * <summary>
     * セットイラストの性別の表示数を返します。
     * EaSetIllustButton用
     * </summary>
     */
    protected override int GetSexsNumber() {
        // The count comes from the parts box data rather than from the base class.
        return AvatarPartsBoxData.GetSexsNumber();
    }

    /// <summary>
    /// テクスチャのロードを開始した時のコールバックイベント
    /// </summary>
    protected override void OnStartLoadTexture() {
        // The mark and parameter groups stay hidden while loading; OnFinishedLoadTexture shows
        // them again through SetVisibleInfo when partsInfo is set.
        markGameObj.SetActive(false);
        paramGameObj.SetActive(false);
    }

    /// <summary>
    /// テクスチャのロードが終了した時のコールバックイベント
    /// </summary>
    protected override void OnFinishedLoadTexture() {
        base.OnFinishedLoadTexture();
        // Each finished load resets the shown parameter to attack before UpdateView, so a reused
        // icon does not keep showing defense or sale.
        currentParam = AvatarInfo.Param.Atk;

        if (partsInfo != null)
        {
            SetVisibleInfo(true);
            UpdateView();
        } else {
            SetVisibleInfo(false);
        }
    }

    /// <summary>
    /// Clear this instance.
    /// </summary>
    public override void Clear() {
        base.Clear();
        SetVisibleInfo(false);
        // Clear also hides the selection and sale overlays, which only UpdateViewMark turns back
        // on.
        selectedGameObj.SetActive(false);
        saleGameObj.SetActive(false);
        isPlayingRemove = false;
    }

    /// <summary>
    /// パーツ情報（マークやパラメータ、アイコンの枠の表示）を表示/非表示にします。
    /// </summary>
    /// <param name="visible">If set to <c>true</c> enable view.</param>
    protected override void SetVisibleInfo(bool visible) {
        // Modes other than Default, Select and Remove leave every overlay as it is.
        switch (mode) {
            // マーク
            case EaAvatarPartsIconLarge.Mode.Default:
            case EaAvatarPartsIconLarge.Mode.Select: {
                markGameObj.SetActive(visible);
                paramGameObj.SetActive(visible);
                break;
            }
            case EaAvatarPartsIconLarge.Mode.Remove: {
                if (visible) {
                    emptySprite.gameObject.SetActive(false);
                    markGameObj.SetActive(true);
                    paramGameObj.SetActive(false);
                    // markCollider is used without a null check, so it must have been found in
                    // Start for this mode to work.
                    markCollider.enabled = true;  // 取消ボタンを押せるようにする
                } else {
                    emptySprite.gameObject.SetActive(true);
                    markGameObj.SetActive(false);
                    paramGameObj.SetActive(false);
                    markCollider.enabled = false;  // 取消ボタンを押せなくする
                }
                // In Remove mode the ban sprite is hidden, the name sprite shown and the drop
                // effect disabled, whether or not the info is visible.
                markBanSprite.gameObject.SetActive(false);
                paramNameSprite.gameObject.SetActive(true);
                dropItem.enabled = false;
                break;
            }
        }
    }

    /// <summary>
    /// Sets the type name.
    /// </summary>
    /// <param name="spriteName">Sprite name.</param>
    public override void SetTypeNameSprite(string spriteName) {
    }

    /// <summary>
    /// モードデフォルトの表示を更新します。
    /// </summary>
    /// <remarks>
    /// DEFAULT or BANNER
    /// </remarks>
    protected override void UpdateViewModeDefault() {
        UpdateViewMark();
        UpdateViewParams();
    }

    /// <summary>
    /// モード取消の表示を更新します。
    /// </summary>
    /// <remarks>
    /// REMOVE
    /// </remarks>
    protected override void UpdateViewModeRemove() {
        markGameObj.SetActive(false);
        markBanSprite.gameObject.SetActive(false);
        // The mark sprite is reused as the cancel mark, moved to the right and resized to its
        // atlas sprite's own width and height.
        markSprite.transform.localPosition = MARK_RIGHT_POSITION;
        markSprite.spriteName = MARK_NAME_REMOVE;
        markSprite.SetDimensions (markSprite.GetAtlasSprite ().width, markSprite.GetAtlasSprite ().height);
        markGameObj.SetActive(true);
        paramGameObj.SetActive(false);
    }

    /// <summary>
    /// モード選択の表示を更新します。
    /// </summary>
    /// <remarks>
    /// PREVIEW or SELECT
    /// </remarks>
    protected override void UpdateViewModeSelect() {
        UpdateViewMark();
        UpdateViewParams();
    }

    /// <summary>
    /// マークの表示を更新します。
    /// </summary>
    protected override void UpdateViewMark() {
        // 表示設定の初期化
        markGameObj.SetActive(false);
        // These are reset before the null check, so an icon with no part shows no mark and no
        // warning.
        warningType = WarningType.None;

        if (partsInfo == null) {
            return;
        }

        // エフェクト部分を制御
        bool isEquip = AvatarPartsBoxData.IsEquipmentParts (partsInfo);
        if( dropItem != null ) {
            dropItem.enabled = true;
        }
        
        // Equipped parts get the equip banner, and their drop effect is turned off again below.
        if( isEquip )	// 装備アイコンの場合
        {
            // 装備中の表記になるよう、バナーを変更
            markSprite.transform.localPosition = MARK_RIGHT_POSITION;
            markSprite.spriteName = MARK_NAME_EQUIP;
            markSprite.SetDimensions (markSprite.GetAtlasSprite ().width, markSprite.GetAtlasSprite ().height);
            markGameObj.SetActive(true);
            
            // エフェクトは表示しない
            if( dropItem != null ) {
                dropItem.enabled = false;
            }
        }

        // 選択番号を設定する
        int selectIndex = AvatarPartsBoxData.GetSelectedPartsIndex (partsInfo);
        // A negative index means the part is not selected. Index 0 shows sprite "select_num1", so
        // the shown numbers start at one.
        if (selectIndex >= 0) {
            selectedGameObj.SetActive(true);

            // The sale overlay shows only on selected parts whose SaleType is nonzero.
            if (partsInfo.SaleType == 0) {
                saleGameObj.SetActive (false);
            } else {
                saleGameObj.SetActive (true);
            }

            selectedNumberSprite.spriteName = "select_num" + (selectIndex + 1);

        } else {
            selectedGameObj.SetActive(false);
            saleGameObj.SetActive(false);
        }
    }


    /// <summary>
    /// パラメータの表示を更新します。
    /// </summary>
    protected override void UpdateViewParams() {

        // Parameters are hidden when there is no part, the icon is still loading, or the part has
        // no parameters.
        if (partsInfo == null || IsLoadDone() == false || partsInfo.HasParameter() == false) {
            paramGameObj.SetActive(false);
            paramSpriteLayout.gameObject.SetActive(false);
            return;
        }

        // 有効化して初期化
        paramGameObj.SetActive(true);
        paramSpriteLayout.gameObject.SetActive(false);
        Color paramColor = Color.white;

        switch (currentParam) {

            case AvatarInfo.Param.Atk: {
                paramMarkSprite.spriteName = PARAM_NAME_ATK;
                paramMarkLabel.gameObject.SetActive(true);
                // Zero or negative values show "-%"; for example, Atk 15 shows "15%".
                paramMarkLabel.text = (partsInfo.Atk > 0) ? (partsInfo.Atk + "%") : "-%";
                paramMarkLabel.color = paramColor;
                break;
            }

            case AvatarInfo.Param.Def: {
                paramMarkSprite.spriteName = PARAM_NAME_DEF;
                paramMarkLabel.gameObject.SetActive(true);
                paramMarkLabel.text = (partsInfo.Def > 0) ? (partsInfo.Def + "%") : "-%";
                paramMarkLabel.color = paramColor;
                break;
            }

            case AvatarInfo.Param.Sale: {
                // Sale hides the normal parameter group and shows the sprite layout instead:
                // SaleType above 0 shows the NG sprite, and 0 shows the OK sprite.
                paramGameObj.SetActive(false);
                paramSpriteLayout.gameObject.SetActive(true);

                if (partsInfo.SaleType > 0) {
                    paramSpriteLayout.SetSpriteNameAt(1 ,PARAM_SPRITE_SALE_BAN);

                } else {
                    paramSpriteLayout.SetSpriteNameAt(1 ,PARAM_SPRITE_SALE_OK);
                }
                break;
            }
            default:
                // Other parameters return here and skip the resize below.
                return;
        }

        // After Atk, Def or Sale, the parameter mark sprite is resized to its atlas sprite's size.
        paramMarkSprite.SetDimensions (paramMarkSprite.GetAtlasSprite ().width, paramMarkSprite.GetAtlasSprite ().height);
    }

    /// <summary>
    /// クリックイベント
    /// </summary>
    public void OnClick() {
        // 詳細ウィンドウが開いておらず、編成パーツならクリック反応
        var windowInfo = EaAvatarPartsInfoWindow.GetInstance();
        // Equipped parts never trigger the selection callback, and neither does any part while the
        // info window is open.
        bool isEquip = AvatarPartsBoxData.IsEquipmentParts (partsInfo);
        if (isEquip == false && 
            windowInfo != null && 
            windowInfo.IsOpened() == false && 
            callbackSelected != null) {
            callbackSelected (partsInfo);
        }
    }

}

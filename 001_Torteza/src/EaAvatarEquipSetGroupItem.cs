/*
 * One slot in the coordinate group window. It shows the captured face icon for its item number,
 * read from the resource cache, and an edit sprite and a use sprite, and it reports button presses
 * by passing its item number to the registered callbacks. Awake creates a dedicated material, and
 * UpdateIcon gives both that material and the UITexture the decoded texture.
 */
using UnityEngine;

public class EaAvatarEquipSetGroupItem : MonoBehaviour
{
    public UITexture faceTexture;
    public UISprite editSprite;
    public UISprite usedSprite;
    /// <summary>
    /// Defaults to 1 until SetItemNumber assigns the slot's number.
    /// </summary>
    private int itemNumber = 1;
    // 編集出来るグループを押下.
    private System.Action<int> callbackEditSetGroup;
    // セットグループを使用する.
    private System.Action<int> callbackUsedSetGroup;
    private Material material;

    private void Awake()
    {
        // マテリアル生成.
        if (this.material == null) {
            // Created in Awake so UpdateIcon can assign a texture to the material.
            this.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        }
    }

    // セットグループの番号を変更する.
    public void SetItemNumber(int number)
    {
        this.itemNumber = number;
        this.UpdateIcon();
    }

    // 編集アイコンの更新.
    public void UpdateIcon()
    {
        if(this.faceTexture != null) {
            if(this.faceTexture.mainTexture != null) {
                // Cleared before loading, so a slot with no cached icon shows blank instead of a
                // previous icon.
                this.faceTexture.mainTexture = null;
                this.material.mainTexture = null;
            }

            // アイコン読み込み.
            string path = EaAvatarIconCaptureView.GetCaptureIconPath(this.itemNumber);
            if(Torteza.Resource.ResourceManager.ExitsCache(path) == false) {
                // No cached capture for this number, so the slot stays blank.
                return;
            }

            byte[] iconData = Torteza.Resource.ResourceManager.LoadCache(path);
            // LoadImage resizes the texture to the decoded image, so the 160×160 RGB24 size only
            // sets the initial size.
            Texture2D texture2d = new Texture2D(160, 160, TextureFormat.RGB24, false);
            texture2d.LoadImage(iconData);

            this.material.mainTexture = texture2d;
            this.faceTexture.mainTexture = texture2d;
            this.faceTexture.material = this.material;
        }
    }

    public int GetItemNumber()
    {
        return this.itemNumber;
    }

    // コールバックを設定する.
    public void SetCallbackEdit(System.Action<int> callback)
    {
        this.callbackEditSetGroup = callback;
    }
    
    public void SetCallbackUsedGroup(System.Action<int> callback)
    {
        this.callbackUsedSetGroup = callback;
    }

    // グループを編集するボタンを押下.
    public void OnEditAvatar()
    {
        // SE再生.
        CntlAudio.GetInstance().PlaySeBasicOn();

        // コールバック.
        if(this.callbackEditSetGroup != null) {
            // The callback receives this slot's number, not an index into any list.
            this.callbackEditSetGroup(this.itemNumber);
        }
    }
    
    // グループを変更する.
    public void OnChangeUse()
    {
        // SE再生.
        CntlAudio.GetInstance().PlaySeBasicOn();

        // 見た目を変更.
        this.SetUsed(true);

        // コールバック.
        if(this.callbackUsedSetGroup != null) {
            this.callbackUsedSetGroup(this.itemNumber);
        }
    }

    // 使用中のステータス変更.
    public void SetUsed(bool used)
    {
        if(this.usedSprite != null) {
            if(used) {
                this.usedSprite.spriteName = "coordinate_use_on";
            }
            else {
                this.usedSprite.spriteName = "coordinate_use_off";
            }
        }
    }

    // 編集中かどうか.
    public void SetEditing(bool editing)
    {
        if (this.editSprite != null) {
            if (editing) {
                this.editSprite.spriteName = "coordinate_select_btn_on";
            }
            else {
                this.editSprite.spriteName = "coordinate_select_btn_off";
            }
        }
    }
}

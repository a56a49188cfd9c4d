/*
 * Debug menu whose button handlers each map a body area to one or more parts categories and attach
 * positions, then pass both arrays to callbackOnSelected for the listener to open a parts
 * selection. The GameObject hides itself in Start, and Open and Close switch both its visibility
 * and the isOpened flag that IsOpened reports.
 */
using UnityEngine;

public class EaAvatarDebugPartsList : MonoBehaviour
{
    /// <summary>
    /// Receives parallel arrays, where index i of the positions array belongs to index i of the
    /// categories array; the positions array may be null.
    /// </summary>
    public System.Action<AvatarInfo.PartsCategory[], AvatarInfo.AttachPosition[]> callbackOnSelected;
    public AvatarInfo AvatarInfo;

    /// <summary>
    /// Kept separately from activeSelf and changed only by Open and Close, so deactivating the
    /// object by any other means leaves it unchanged.
    /// </summary>
    bool isOpened = false;

    void Awake()
    {
    }

    void Start()
    {
        this.gameObject.SetActive( false );
    }

    public void Open()
    {
        this.gameObject.SetActive(true);
        isOpened = true;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
        isOpened = false;
    }

    public bool IsOpened()
    {
        return isOpened;
    }

    public void OnSelectedWeaponLeft()
    {
        OpenPartsSelectWindow(AvatarInfo.PartsCategory.WeaponMain, AvatarInfo.AttachPosition.WeaponLeft);
    }

    public void OnSelectedWeaponRight()
    {
        OpenPartsSelectWindow(AvatarInfo.PartsCategory.WeaponSub, AvatarInfo.AttachPosition.WeaponRight);
    }

    public void OnSelectedFace()
    {
        // The face gives two category and position pairs, FaceUp and FaceDown, kept at the same
        // indexes in both arrays.
        OpenPartsSelectWindow(new[] { AvatarInfo.PartsCategory.FaceUp, AvatarInfo.PartsCategory.FaceDown }, new[] { AvatarInfo.AttachPosition.FaceUp, AvatarInfo.AttachPosition.FaceDown });
    }

    public void OnSelectedHair()
    {
        OpenPartsSelectWindow(AvatarInfo.PartsCategory.HairType, AvatarInfo.AttachPosition.Hair);
    }

    public void OnSelectedHead()
    {
        OpenPartsSelectWindow(AvatarInfo.PartsCategory.Head, AvatarInfo.AttachPosition.Head);
    }

    public void OnSelectedBodyUpper()
    {
        // The body upper, body lower, accessories and set handlers send no attach position, so the
        // listener gets null for positions.
        OpenPartsSelectWindow(new[] { AvatarInfo.PartsCategory.BodyUpper }, null);
    }

    public void OnSelectedBodyLower()
    {
        OpenPartsSelectWindow(new[] { AvatarInfo.PartsCategory.BodyLower }, null);
    }

    public void OnSelectedAccessories()
    {
        OpenPartsSelectWindow(new[] { AvatarInfo.PartsCategory.Accessories }, null);
    }

    public void OnSelectedSet()
    {
        OpenPartsSelectWindow(new[] { AvatarInfo.PartsCategory.Set }, null);
    }

    /// <summary>
    /// Wraps a single category and position into one-element arrays so every handler goes through
    /// the same callback path.
    /// </summary>
    private void OpenPartsSelectWindow(AvatarInfo.PartsCategory _category, AvatarInfo.AttachPosition _position)
    {
        OpenPartsSelectWindow(new[] { _category }, new[] { _position });
    }

    private void OpenPartsSelectWindow(AvatarInfo.PartsCategory[] _categorys, AvatarInfo.AttachPosition[] _positions)
    {
        // If no listener is assigned, a selection does nothing.
        if (callbackOnSelected != null)
        {
            callbackOnSelected(_categorys, _positions);
        }
    }
}

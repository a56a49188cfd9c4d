/*
 * Fills the parts panel from one part: its sex-specific name, attack and defence numbers, and
 * attach name. It is called by the main gacha UI on each selection change.
 */
using UnityEngine;
using Torteza.ea;

public class EaAvatarGachaPartsInfoUI : MonoBehaviour
{
    public UILabel nameLabel = null;
    public EaAvatarGachaParamNumber atkNumber = null;
    public EaAvatarGachaParamNumber defNumber = null;
    public UILabel descLabel = null;

    private AvatarInfo.PartsInfo partsInfo = null;

    public void SetVisible(bool _visible)
    {
        this.gameObject.SetActive(_visible);
    }

    public void SetAvatarPartsInfo(CharInfo.Sexs _sex, AvatarInfo.PartsInfo _partsInfo)
    {
        // Kept in a field, but it is read only within this method.
        partsInfo = _partsInfo;

        nameLabel.text = partsInfo.GetPartsName(_sex);
        atkNumber.SetNumber(partsInfo.Atk);
        defNumber.SetNumber(partsInfo.Def);
        descLabel.text = partsInfo.GetAttachName();
    }
}

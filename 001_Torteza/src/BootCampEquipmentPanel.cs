/*
 * Shows a weapon and an ability item from the home info, and tears both down along with the panel.
 */
using UnityEngine;

public class BootCampEquipmentPanel : BootCampBaseInfoPanel
{
    public BootCampEquipmentItem weaponItem;
    public BootCampEquipmentItem abilityItem;



    public override void SetInfo(BootCampHomeInfo info)
    {
        // Needs at least two entries: index 0 goes to the weapon slot and index 1 to the ability
        // slot.
        weaponItem.SetItemInfo(info.equipmentInfoList[0]);
        abilityItem.SetItemInfo(info.equipmentInfoList[1]);
    }

    public override void Destroy()
    {
        base.Destroy();

        if(weaponItem != null)
        {
            weaponItem.Destroy();
            weaponItem = null;
        }

        if(abilityItem != null)
        {
            abilityItem.Destroy();
            abilityItem = null;
        }
    }
}

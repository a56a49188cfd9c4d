/*
 * Shows a ticket's icon, name and count (count 3 appears as "x 3"), and releases the icon on an
 * explicit Destroy or when Unity destroys the object.
 */
using UnityEngine;

public class BootCampTicketListItem : MonoBehaviour
{
    public EaCardIcon icon;
    public UILabel nameLabel;
    public UILabel countLabel;


    public void SetInfo(BootCampTicketInfo info)
    {
        icon.Load(info.iconPattern, info.iconFileName, string.Empty, 1);
        nameLabel.text = info.name;
        countLabel.text = "x " + info.count.ToString();
    }


    public void Destroy()
    {
        if(icon != null)
        {
            icon.Destroy();
            icon = null;
        }
    }

    void OnDestroy()
    {
        Destroy();
    }

}

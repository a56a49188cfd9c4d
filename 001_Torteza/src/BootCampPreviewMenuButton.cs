/*
 * A tab button whose selected state also shows or hides an extra GameObject, when one is assigned.
 */
using UnityEngine;

public class BootCampPreviewMenuButton : EaTabButton
{
    public GameObject selectedObj;
    
    public BootCampPreviewMenuButton ()
    {
    }

    public override void SetSelected (bool b)
    {
        this.selected = b;
        
        if (this.selectedObj != null)
        {
            this.selectedObj.SetActive (this.selected);
        }
    }
}

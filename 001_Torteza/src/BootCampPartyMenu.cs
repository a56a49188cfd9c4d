/*
 * Shows the party name plus at most one assisted entry and one comment entry. Each entry is
 * created from its prefab the first time data arrives and reused after that. When the data is
 * missing, the matching placeholder label is shown instead.
 */
using UnityEngine;

public class BootCampPartyMenu : BootCampBasePanelMenu
{
    private const string ASSISTED_LIST_PREFAB = "boot-camp/BootCampAssistedListItem";
    private const string COMMENT_LIST_PREFAB = "boot-camp/BootCampCommentListItem";
    public UILabel nameLabel;
    
    public UILabel assistedTextLabel;
    public Transform assistedParent;

    public UILabel commentTextLabel;
    public Transform commentParent;

    private BootCampAssistedListItem assistedItem;
    private BootCampPartyCommentListItem commentItem;

    public BootCampPartyMenu ()
    {
    }
    
    /// <summary>
    /// Destroys both entries and nulls the references, so the next SetPartyInfo creates fresh ones.
    /// </summary>
    public void Destroy ()
    {
        if (this.assistedItem != null)
        {
            this.assistedItem.Destroy ();
            this.assistedItem = null;
        }
        
        if (this.commentItem != null)
        {
            this.commentItem.Destroy ();
            this.commentItem = null;
        }
    }

    public void SetPartyInfo (BootCampPartyInfo info)
    {
        nameLabel.text = info.name;

        if (info.assistedInfo != null)
        {
            // The entry is instantiated under assistedParent only once; later calls just update
            // it.
            if (this.assistedItem == null)
            {
                GameObject assistedObj = PrefabTools.Instantiate (ASSISTED_LIST_PREFAB, this.assistedParent, true);

                this.assistedItem = assistedObj.GetComponent <BootCampAssistedListItem> ();
            }
            
            this.assistedItem.SetInfo (info.assistedInfo);
            // The placeholder text is hidden while real data is shown.
            this.assistedTextLabel.gameObject.SetActive (false);
        }
        else
        {
            this.assistedTextLabel.gameObject.SetActive (true);
        }
        
        if (info.commentInfo != null)
        {
            if (this.commentItem == null)
            {
                GameObject commentObj = PrefabTools.Instantiate (COMMENT_LIST_PREFAB, this.commentParent, true);

                this.commentItem = commentObj.GetComponent <BootCampPartyCommentListItem> ();
            }
            
            this.commentItem.SetInfo (info.commentInfo);
            
            this.commentTextLabel.gameObject.SetActive (false);
        }
        else
        {
            this.commentTextLabel.gameObject.SetActive (true);
        }
    }
}

/*
 * Popup menu that registers itself as the static instance in Start, turns a clicked menu object's
 * name into an attach position, passes it to the callback given to Open, and then closes.
 */
using UnityEngine;

public class EaAvatarDebugPartsPositionMenu : MonoBehaviour
{
    private System.Action callback;
    private AvatarInfo.AttachPosition pos;
    private System.Action<AvatarInfo.AttachPosition> callbackSelected;

    /// <summary>
    /// Set only in Start, so GetInstance returns null until this component has started.
    /// </summary>
    static EaAvatarDebugPartsPositionMenu instance = null;


    public static EaAvatarDebugPartsPositionMenu GetInstance()
    {
        return instance;
    }

    void Start()
    {
        instance = this;

        Close();
    }

    public void Open(System.Action<AvatarInfo.AttachPosition> _callbackSelected)
    {
        this.gameObject.SetActive(true);

        callbackSelected = _callbackSelected;
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    public void OnClose()
    {
        Close();
    }

    public void OnSelectedMenu(GameObject obj)
    {
        // A numeric object name turns into a position, for example "Menu3" becomes 3, which is
        // then cast to AttachPosition; a name with other text makes int.Parse throw.
        int posInt = int.Parse(obj.name.Replace("Menu", string.Empty).ToString());

        AvatarInfo.AttachPosition pos = (AvatarInfo.AttachPosition)posInt;

        if (callbackSelected != null)
        {
            callbackSelected(pos);
        }

        // Closes after the callback, so one click selects one position.
        Close();
    }
}

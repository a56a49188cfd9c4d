/*
 * Passes the panel alpha unchanged to the base flick menu panel.
 */
using UnityEngine;

public class NativeHomeAvatarLobbyMenu : BaseHomeFlickMenuPanel
{
    public override void SetPanelAlpha(float _alpha)
    {
        base.SetPanelAlpha(_alpha);
    }
}

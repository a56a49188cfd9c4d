/*
 * Shows a theme name on the label and plays the open animation, then Update clears the playing
 * flag once that animation stops.
 */
using UnityEngine;

public class EaAvatarCompleteUI : MonoBehaviour {
    private const string OPEN_NAME = "avatar_complete_open";

    public UILabel nameLabel;
    private bool isPlaying;

    public void Open(string themeName) {
        if ( nameLabel != null ) nameLabel.text = themeName;
        isPlaying = animation.Play(OPEN_NAME);
    }

    void Update() {
        if( isPlaying && !animation.IsPlaying(OPEN_NAME) ) isPlaying = false;
    }
}

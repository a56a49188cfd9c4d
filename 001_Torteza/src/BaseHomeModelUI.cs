/*
 * Name tag shown above a home-scene avatar. It has a label whose background sprite is resized to
 * fit the name, optional left and right pieces placed at its edges, a mark object and an arrow
 * animation. ChangeViewMode only records the mode here. SetActiveUI applies it again through the
 * virtual method each time the tag is shown or hidden. The protected helpers are not called within
 * this class.
 */
using System;
using UnityEngine;

public class BaseHomeModelUI : MonoBehaviour {
    private const string ARROW_ANIME_NAME = "bootcamp_name_arrow";

    public GameObject markObj;
    public GameObject nameObject;
    public UISprite nameBgSprite;
    public UILabel labelName;
    public GameObject nameLeftRootObj;
    public GameObject nameRightRootObj;

    public enum ViewMode
    {
        Default,
        Focus
    }

    public ViewMode viewMode = ViewMode.Default;

    /// <summary>
    /// Only stored here.
    /// </summary>
    protected bool isEnabledMark = false;

    public virtual void ChangeViewMode(ViewMode _viewMode)
    {
        viewMode = _viewMode;
    }

    protected void UpdateViewMode()
    {
        ChangeViewMode(viewMode);
    }

    /// <summary>
    /// Applies the current view mode again after toggling, so an override can refresh its layout.
    /// </summary>
    public void SetActiveUI(bool _active)
    {
        this.gameObject.SetActive(_active);
        UpdateViewMode();
    }

    protected void SetActiveName(bool _active)
    {
        if ((this.nameObject != null))
        {
            this.nameObject.SetActive(_active);
        }

        if ((this.nameLeftRootObj != null))
        {
            this.nameLeftRootObj.SetActive(_active);
        }

        if ((this.nameRightRootObj != null))
        {
            this.nameRightRootObj.SetActive(_active);
        }

        if (_active)
        {
            SetName(labelName.text);
        }
    }

    protected void SetActiveMark(bool _active)
    {
        if ((this.markObj != null))
        {
            this.markObj.SetActive(_active);
        }
    }

    public void SetEnabledMark(bool _enabled)
    {
        this.isEnabledMark = _enabled;
    }

    public virtual void SetName(string name)
    {
        // Layout is rebuilt only when the text actually changes.
        if (labelName != null && labelName.text.CompareTo(name) != 0)
        {
            labelName.text = name;

            if (this.nameBgSprite != null)
            {
                NGUIText.fontSize = this.labelName.fontSize;
                var size = NGUIText.CalculatePrintedSize(labelName.text);
                // Padding is two font sizes. A font size of 20, a printed width of 100 and an x
                // scale of 1 give a background width of 140.
                float padding = (float)this.labelName.fontSize * 2;
                float width = (size.x + padding) * labelName.transform.localScale.x;
                this.nameBgSprite.SetDimensions((int)width, (int)this.nameBgSprite.height);
            }

            if (this.nameLeftRootObj != null && this.nameRightRootObj != null)
            {
                Vector3 nameLeftPos = this.nameLeftRootObj.transform.localPosition;
                // Each side piece sits 6 units past half the background width; width 140 gives −76
                // and +76, and integer division drops any half unit.
                nameLeftPos.x = -(nameBgSprite.width / 2) - 6;
                this.nameLeftRootObj.transform.localPosition = nameLeftPos;

                Vector3 nameRightPos = this.nameRightRootObj.transform.localPosition;
                nameRightPos.x = (nameBgSprite.width / 2) + 6;
                this.nameRightRootObj.transform.localPosition = nameRightPos;
            }
        }
    }

    protected void PlayArrowAnimation()
    {
        this.animation.Play(ARROW_ANIME_NAME);
    }

    protected bool HasLeftAndRightRootObj()
    {
        return ((this.nameLeftRootObj != null) && (this.nameRightRootObj != null));
    }
}

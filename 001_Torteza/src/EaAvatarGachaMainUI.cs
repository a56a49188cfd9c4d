/*
 * Drives the avatar gacha screen around one selected index into the parts list. SetSelectedIndex
 * is the entry point: on a change it calls UpdateInfo, which fills the parts panel, the sex button
 * sprite, the page points and the arrows, and then it reports the index through
 * callbackChangeAvatarModel. The parts list and animation controller should be set before any
 * selection. Swipe press, drag and release are routed from the swipe script into manual rotation
 * of the avatar, but only after the controller reports that all animations have ended. The end
 * button runs the URL stored by SetInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza.ea;

public class EaAvatarGachaMainUI : MonoBehaviour
{
    public GameObject startGameObj = null;
    public GameObject selectUIObj = null;
    public EaAvatarGachaPartsInfoUI partsInfoUI = null;
    public GameObject resetButtonGameObj = null;
    public GachaSwipeScript swipeScript = null;
    public GameObject pointRootGameObj = null;
    public GameObject arrowLeftGameObj = null;
    public GameObject arrowRightGameObj = null;
    public UISprite changeSexSprite = null;
    public UISprite circleSprite = null;
    public System.Action callbackResetAnimation = null;
    public System.Action<int> callbackChangeAvatarModel = null;
    public System.Action<int> callbackChangeSex = null;

    private EaAvatarGachaAnimationController animCtrl = null;
    /// <summary>
    /// Horizontal spacing, in local units, between neighbouring page point sprites.
    /// </summary>
    private const float UI_POINT_LENGTH = 36.0f;
    private UISprite[] pointSprites = null;
    /// <summary>
    /// -1 means nothing is selected yet; UpdateInfo returns early while the index is out of range,
    /// and a first SetSelectedIndex(0) counts as a change.
    /// </summary>
    private int currentIndex = -1;

    private void Start()
    {
        if (swipeScript != null)
        {
            swipeScript.callbackOnDrag = this.OnSwipeTouchView;
            swipeScript.callbackOnPress = this.OnPressTouchView;
            swipeScript.callbackOnRelease = this.OnReleaseTouchView;
        }

        if (selectUIObj != null)
        {
            selectUIObj.SetActive(false);
        }

        if (circleSprite != null)
        {
            circleSprite.gameObject.SetActive(false);
        }

        // Hides this whole object after wiring; a later SetVisible(true) shows it again.
        this.SetVisible(false);
    }

    public void SetVisible(bool _visible)
    {
        this.gameObject.SetActive(_visible);
    }

    public void SetVisibleSelectUI(bool _visible)
    {
        selectUIObj.SetActive(_visible);
    }

    private string endUrl = null;

    public void SetInfo(JSONObjectWrapper jsonWrap)
    {
        // Empty when the key is absent, which makes OnClickEndButton do nothing.
        endUrl = jsonWrap.GetUrlEncodeString("endUrl", string.Empty);
    }

    private List<AvatarInfo.PartsInfo> partsInfoList = new List<AvatarInfo.PartsInfo>();
    public void SetPartsInfoList(List<AvatarInfo.PartsInfo> list)
    {
        // Stored by reference; the point sprites are built from its count only once, so a list
        // with a new count later is not reflected in the points.
        partsInfoList = list;
    }

    public void SetAnimationController(EaAvatarGachaAnimationController _controller)
    {
        animCtrl = _controller;
    }

    public void Destroy()
    {
        GameObject.Destroy(this.gameObject);
    }

    private void Update()
    {
        this.UpdateSelectedObject();
    }

    private void UpdateSelectedObject()
    {
        if (animCtrl == null || !animCtrl.IsEndAnimationAll())
        {
            return;
        }
    }

    public void SetVisibleStartUI(bool _visible)
    {
        if (startGameObj != null)
        {
            startGameObj.SetActive(_visible);
        }
    }

    public void OnPressStartButton()
    {
        if (animCtrl != null)
        {
            animCtrl.PlayOutAnimation();
        }

        this.SetVisibleStartUI(false);
        CntlAudio.GetInstance().PlaySeBasicOn();
    }

    public void OnClickChangeSex()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        if (this.callbackChangeSex != null)
        {
            // Passes the current index so the receiver can reload the same part for the other sex.
            this.callbackChangeSex(currentIndex);
        }
    }

    public void OnClickEndButton()
    {
        if (!string.IsNullOrEmpty(endUrl))
        {
            CntlAudio.GetInstance().PlaySeBasicOn();

            Gui.AppCommand chokkanEvent = new Gui.AppCommand(endUrl);
            chokkanEvent.Execute();
        }
    }

    public void OnPressMoveLeftWeapon()
    {
        // Moves only while a lower index exists; the right-hand method mirrors this at the last
        // index, so selection stays inside the list.
        if (currentIndex > 0)
        {
            CntlAudio.GetInstance().PlaySeBasicOn();
            SetSelectedIndex(currentIndex - 1);
        }
    }

    public void OnPressMoveRightWeapon()
    {
        if (currentIndex < partsInfoList.Count - 1)
        {
            CntlAudio.GetInstance().PlaySeBasicOn();
            SetSelectedIndex(currentIndex + 1);
        }
    }

    private void PlayPopAnimation()
    {
    }

    private void OnClickRestartButton()
    {
        this.PlayPopAnimation();
    }

    private void OnClickResetAnimation()
    {
        // Requires animCtrl to have been set; the reset is ignored while any animation is still
        // running.
        if ( ! animCtrl.IsEndAnimationAll()) { return; }

        if (this.callbackResetAnimation != null)
        {
            callbackResetAnimation();
        }
    }

    private void OnSwipeTouchView(Vector2 delta)
    {
        if (animCtrl != null && animCtrl.IsEndAnimationAll())
        {
            float rotateValue = delta.x;
            // Halves the drag and clamps it to ±50, then inverts the sign: delta.x 30 gives 15 and
            // a rotation of -15; delta.x 150 gives 75, clamped to 50, so the rotation is -50.
            rotateValue = rotateValue / 2f;
            rotateValue = Mathf.Min(rotateValue, 50f);
            rotateValue = Mathf.Max(rotateValue, -50f);

            animCtrl.RotateAvatarModel(-rotateValue);
        }
    }
    private void OnPressTouchView()
    {
        if (animCtrl != null && animCtrl.IsEndAnimationAll())
        {
            animCtrl.StartMoveManual();
        }
    }
    private void OnReleaseTouchView(Vector2 delta)
    {
        if (animCtrl != null && animCtrl.IsEndAnimationAll())
        {
            animCtrl.EndMoveManual();
        }
    }

    /// <summary>
    /// Builds one point sprite per part under pointRootGameObj, centred on its origin, all starting
    /// in the off state.
    /// </summary>
    private void CreateWeaponPointUIObjects()
    {
        if (pointRootGameObj == null) { return; }

        int weaponNum = partsInfoList.Count;
        if (weaponNum <= 1) { return; }

        pointSprites = new UISprite[weaponNum];
        float pointFirstPositionX = 0.0f;
        int weaponnNumCenter = weaponNum / 2;
        // Even count 4: center 2, first x = -72 + 18 = -54, giving -54, -18, 18, 54. Odd count 3:
        // center 1, first x = -36, giving -36, 0, 36.
        if ((weaponNum % 2) == 0)
        {
            pointFirstPositionX = (UI_POINT_LENGTH * weaponnNumCenter) * -1.0f + UI_POINT_LENGTH / 2;
        }
        else
        {
            pointFirstPositionX = (UI_POINT_LENGTH * weaponnNumCenter) * -1.0f;
        }

        UnityEngine.Object spritePrefab = Resources.Load("prefabs/avatar/gacha/AvatarGachaSwipePoint");
        for (int cnt = 0; cnt < weaponNum; cnt++)
        {
            float pointPositionX = pointFirstPositionX + UI_POINT_LENGTH * cnt;
            GameObject pointObj = Instantiate(spritePrefab) as GameObject;
            // The parent is set before scale and position so both are applied relative to the
            // root.
            pointObj.transform.parent = pointRootGameObj.transform;
            pointObj.transform.localScale = Vector3.one;
            pointObj.transform.localPosition = new Vector3(pointPositionX, 0.0f, 0.0f);
            pointSprites[cnt] = pointObj.GetComponent<UISprite>();
            pointSprites[cnt].spriteName = "flick_icon_off";
        }
    }

    public void UpdateInfo()
    {
        int infoNum = partsInfoList.Count;
        if (currentIndex < 0 || currentIndex >= infoNum) { return; }
        if (partsInfoList.Count <= 0) { return; }

        // Built lazily on the first valid update; it stays null with one part or no root, so the
        // build is retried on each call.
        if (pointSprites == null)
        {
            this.CreateWeaponPointUIObjects();
        }

        AvatarInfo.PartsInfo partsInfo = partsInfoList[currentIndex];
        partsInfoUI.SetAvatarPartsInfo(SceneAvatarGachaAnimation.ViewSex, partsInfo);

        // The button shows the opposite sex, the one a click switches to.
        switch (SceneAvatarGachaAnimation.ViewSex)
        {
            case CharInfo.Sexs.Male: changeSexSprite.spriteName = SEX_SPRITE_NAME_FEMALE; break;
            case CharInfo.Sexs.Female: changeSexSprite.spriteName = SEX_SPRITE_NAME_MALE; break;
            default: break;
        }
        
        if (pointSprites != null)
        {
            for (int cnt = 0; cnt < pointSprites.Length; cnt++)
            {
                UISprite ptSprite = pointSprites[cnt];
                if (cnt == currentIndex)
                {
                    ptSprite.spriteName = "flick_icon_on";
                }
                else
                {
                    ptSprite.spriteName = "flick_icon_off";
                }
            }
        }

        // Both arrows hide with one part; otherwise the left one hides at index 0 and the right
        // one at the last index.
        if (infoNum <= 1)
        {
            arrowLeftGameObj.SetActive(false);
            arrowRightGameObj.SetActive(false);
        }
        else
        {
            if (currentIndex == 0)
            {
                arrowLeftGameObj.SetActive(false);
            }
            else
            {
                arrowLeftGameObj.SetActive(true);
            }

            if (currentIndex < (infoNum - 1))
            {
                arrowRightGameObj.SetActive(true);
            }
            else
            {
                arrowRightGameObj.SetActive(false);
            }
        }
    }

    private const string SEX_SPRITE_NAME_MALE = "btn_male";
    private const string SEX_SPRITE_NAME_FEMALE = "btn_female";

    public void SetSelectedIndex(int index)
    {
        int oldIndex = currentIndex;
        currentIndex = index;
        // Setting the same index again neither refreshes the UI nor fires the callback.
        if (oldIndex != currentIndex)
        {
            UpdateInfo();

            if (this.callbackChangeAvatarModel != null)
            {
                this.callbackChangeAvatarModel(currentIndex);
            }
        }
    }

    //////////////////////////////
    // サークルのアニメーション //
    //////////////////////////////
    private const string CIRCLE_IN_ANIME_NAME = "avatar_gacha_circle_in";

    /// <summary>
    /// Shows the circle, which Start had hidden, then plays its entry clip on the sprite's legacy
    /// animation component.
    /// </summary>
    public void PlayInCircleAnimation()
    {
        if (circleSprite != null)
        {
            circleSprite.gameObject.SetActive(true);
            circleSprite.animation.Play(CIRCLE_IN_ANIME_NAME);
        }
    }
}

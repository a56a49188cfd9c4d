/*
 * Drives one home-scene avatar. It plays the avatar's motions and iTween moves, switches it
 * between a default and a preview mode, and keeps a name UI, created on first use, pinned above
 * its head. A manager wires it up before use by setting the avatar object, member info, cameras
 * and manager. The member info decides which UI prefab is loaded and whether a click toggles
 * preview mode or opens the member info window. Each frame, Update runs an optional action preset
 * and a small state machine for delayed or repeating wave motions, then moves the UI. iTween
 * completion messages sent to this GameObject end walk, dash and transform tweens and fire their
 * stored callbacks.
 */
using System;
using UnityEngine;

public class BaseHomeModelController : MonoBehaviour
{
    /// <summary>
    /// The manager sets this to true for every avatar it adds.
    /// </summary>
    public bool EnabledAvatarFocus = false;

    protected BaseHomeModelManager mgr = null;
    protected AvatarObject avatarObj = null;
    protected Camera avatarCamera = null;
    protected BaseHomeModelUI uiComponent = null;
    private BaseHomeModelCamera modelCamera = null;

    private HomeMemberInfo memberInfo = null;
    private UIEventListener eventListener = null;
    private Mode mode = Mode.Default;
    /// <summary>
    /// Advanced by UpdateState, where only Delay and ByBy do work each frame. PlayIdling, StopWalk
    /// and the walk and dash end handlers reset it to None.
    /// </summary>
    private State state = State.None;
    private Vector3 beforeFromPosition = Vector3.zero;
    private Vector3 beforeToPosition = Vector3.zero;
    private float seconds = 1f;
    /// <summary>
    /// Gap in seconds between repeated waves. It is kept apart from workDelaySeconds, which counts
    /// down, so the ByBy state can start the same gap again.
    /// </summary>
    private float delay = 0;
    private float workDelaySeconds = 0f;
    private DateTime startTime = DateTime.MinValue;
    /// <summary>
    /// While true, UpdateState returns at once, so preset actions and the delay and wave cycle stay
    /// frozen until RestartState.
    /// </summary>
    private bool isSleepState = false;
    /// <summary>
    /// Run once by UpdateState when the Delay countdown reaches zero.
    /// </summary>
    private System.Action delayAction = null;
    private System.Action callbackEndWalk = null;
    private System.Action callbackEndDash = null;
    private System.Action callbackTransform = null;
    private string attackMotion = string.Empty;
    /// <summary>
    /// Local transform captured on entering preview mode; subclasses read it through
    /// GetBeforeTransform.
    /// </summary>
    private LocalTransformInfo beforeLocalTf = null;
    private Vector3 sleepRotationEuler = Vector3.zero;
    private bool isEnabledUI = false;
    /// <summary>
    /// Set by ToPreviewMode and ToDefaultMode and cleared only by OnEndTransformAnimation or
    /// CancelChaningMode. OnClickModel ignores clicks on the player's own avatar while it is true.
    /// </summary>
    private bool isPlayingChangeMode = false;
    private BaseHomeModelActionPreset actionPreset = null;

    protected enum Mode
    {
        Default,
        Preview
    }

    protected enum State
    {
        None,
        Delay,
        Dash,
        Attack,
        ByBy,
        Walk
    }

    /// <summary>
    /// Snapshot of local position, Euler rotation and scale, in the same form ToLocalTransform
    /// takes.
    /// </summary>
    protected class LocalTransformInfo
    {
        public Vector3 pos = Vector3.zero;
        public Vector3 rot = Vector3.zero;
        public Vector3 scale = Vector3.zero;

        public LocalTransformInfo(Transform tf)
        {
            this.pos = tf.localPosition;
            this.rot = tf.localRotation.eulerAngles;
            this.scale = tf.localScale;
        }
    }

    /// <summary>
    /// IsMyself and IsGuest both answer false until member info has been set.
    /// </summary>
    public bool IsMyself()
    {
        if ((memberInfo != null))
        {
            return memberInfo.IsMyself();
        }

        return false;
    }

    public bool IsGuest()
    {
        if ((memberInfo != null))
        {
            return memberInfo.IsGuest();
        }

        return false;
    }

    public void SetModelManager(BaseHomeModelManager _mgr)
    {
        mgr = _mgr;
    }

    public void SetModelCamera(BaseHomeModelCamera _camera)
    {
        modelCamera = _camera;
    }

    public BaseHomeModelCamera GetModelCamera()
    {
        return modelCamera;
    }

    /// <summary>
    /// Removes the UI object and the avatar animation, then only this component; the avatar's own
    /// GameObject stays for the manager to reset.
    /// </summary>
    public void Destroy()
    {
        if (uiComponent != null)
        {
            GameObject.Destroy(uiComponent.gameObject);
            uiComponent = null;
        }

        if (avatarObj != null)
        {
            avatarObj.DestroyAvatarAnimation();
        }

        GameObject.Destroy(this);
    }

    public bool IsPlayingChangeMode()
    {
        return this.isPlayingChangeMode;
    }

    public void SetAvatarObject(AvatarObject obj)
    {
        avatarObj = obj;
    }

    public AvatarObject GetAvatarObject()
    {
        return avatarObj;
    }

    /// <summary>
    /// SaveCurrentTransform reads avatarObj, so the avatar object must be set first. The
    /// change-mode flag stays raised until a transform tween ends or CancelChaningMode runs.
    /// </summary>
    public virtual void ToPreviewMode()
    {
        SaveCurrentTransform();
        this.mode = Mode.Preview;
        this.isPlayingChangeMode = true;
    }

    public virtual void ToDefaultMode()
    {
        this.mode = Mode.Default;
        this.isPlayingChangeMode = true;
    }

    protected void CancelChaningMode()
    {
        this.isPlayingChangeMode = false;
    }

    protected void SaveCurrentTransform()
    {
        this.beforeLocalTf = new LocalTransformInfo(this.avatarObj.gameObj.transform);
    }

    protected LocalTransformInfo GetBeforeTransform()
    {
        return this.beforeLocalTf;
    }

    protected Mode GetMode()
    {
        return this.mode;
    }

    public void SetupCollider()
    {
        if ((avatarObj == null))
        {
            return;
        }

        avatarObj.AddDefaultBoxCollider();
    }

    public void SetAvatarCamera(Camera cam)
    {
        this.avatarCamera = cam;
    }

    /// <summary>
    /// GetUIComponent picks its prefab from IsMyself and copies the name only when it first creates
    /// the UI. Set member info before any UI call so both come out right.
    /// </summary>
    public void SetMemberInfo(HomeMemberInfo _memberInfo)
    {
        memberInfo = _memberInfo;

        if ((uiComponent != null))
        {
            uiComponent.SetName(memberInfo.userName);
        }
    }

    public HomeMemberInfo GetMemberInfo()
    {
        return this.memberInfo;
    }

    /// <summary>
    /// Showing restores the normal shader at full alpha, which undoes an earlier alpha fade. The UI
    /// is shown only when the avatar is visible and the UI was enabled through SetEnabledUI.
    /// </summary>
    public void SetVisible(bool _visible)
    {
        if ((avatarObj != null))
        {
            if (_visible)
            {
                avatarObj.GetBaseBodyObject().ChangeShaderNormal();
                avatarObj.GetBaseBodyObject().SetMaterialAlpha(1f);
            }

            avatarObj.SetVisible(_visible);
            avatarObj.SetEnabledCollider(_visible);
        }

        if ((uiComponent != null))
        {
            if (this.isEnabledUI && _visible)
            {
                uiComponent.SetActiveUI(true);
            }
            else
            {
                uiComponent.SetActiveUI(false);
            }
        }
    }

    /// <summary>
    /// Fades in over the given time, but hiding always uses a fade time of 0. The collider and the
    /// UI follow the same rules as SetVisible.
    /// </summary>
    public void SetVisibleToAlpha(bool _visible, float time)
    {
        if ((avatarObj != null))
        {
            if (_visible)
            {
                avatarObj.SetVisibleToAlpha(true, time, null);
            }
            else
            {
                avatarObj.SetVisibleToAlpha(false, 0f, null);
            }
            avatarObj.SetEnabledCollider(_visible);
        }
        
        if ((uiComponent != null))
        {
            if (this.isEnabledUI && _visible)
            {
                uiComponent.SetActiveUI(true);
            }
            else
            {
                uiComponent.SetActiveUI(false);
            }
        }
    }

    /// <summary>
    /// Creates the UI on first use, shows or hides it, and remembers the choice so later SetVisible
    /// calls respect it.
    /// </summary>
    public void SetEnabledUI(bool _enabled)
    {
        this.uiComponent = GetUIComponent();
        this.uiComponent.SetActiveUI(_enabled);
        this.isEnabledUI = _enabled;
    }

    public void ChangeViewModeUI(BaseHomeModelUI.ViewMode viewMode)
    {
        this.uiComponent = GetUIComponent();
        this.uiComponent.ChangeViewMode(viewMode);
    }

    public void SetEnabledMark(bool _enabled)
    {
        this.uiComponent = GetUIComponent();
        this.uiComponent.SetEnabledMark(_enabled);
    }

    public void SetActionPreset(BaseHomeModelActionPreset _actionPreset)
    {
        actionPreset = _actionPreset;
        if ((actionPreset != null))
        {
            actionPreset.SetHomeModelController(this);
        }
    }

    /// <summary>
    /// Resetting state to None also cancels a pending delay or a repeating wave.
    /// </summary>
    public void PlayIdling(float fadeTime = 0.0f)
    {
        if (avatarObj != null)
        {
            avatarObj.PlayIdling(fadeTime, false, 1f, false);
        }
        state = State.None;
    }

    public void PlayByby()
    {
        PlayBybyDelay(0);
    }

    /// <summary>
    /// With _delay 0 the wave plays once, idling follows, and state ends as None. With _delay 3 the
    /// avatar idles while Delay counts down 3 seconds. delayAction then plays the wave through
    /// PlayByby, which zeroes delay, puts delay back to 3 and enters ByBy. When the wave motion
    /// ends, UpdateState calls back here with 3, so wave and idle repeat until the state changes.
    /// </summary>
    public void PlayBybyDelay(float _delay = 0)
    {
        delay = _delay;
        workDelaySeconds = _delay;
        if ( workDelaySeconds > 0 )
        {
            PlayIdling(0);
            delayAction = () =>
            {
                PlayByby();
                delay = _delay;
                if (avatarObj != null)
                {
                    state = State.ByBy;
                }
            };
            state = State.Delay;
        }
        else
        {
            if ( avatarObj != null )
            {
                avatarObj.PlayMotion(Torteza.ea.CharObject.Motions.Byby, 0f, false, 1f, false);
                avatarObj.PlayIdling(0f, true, 1f, false);
            }
            state = State.None;
        }
    }

    public void PlayJump()
    {
        if (avatarObj != null)
        {
            avatarObj.PlayMotion(Torteza.ea.CharObject.Motions.Jump, 0f, false, 1f, false);
            avatarObj.PlayIdling(0f, true, 1f, false);
        }
    }

    public void PlayRotateLocalTo(Vector3 angle, float time)
    {
        if (avatarObj != null)
        {
            iTween.RotateTo(avatarObj.GetRootGameObject(), iTween.Hash(
                "islocal", true,
                "x", angle.x,
                "y", angle.y,
                "z", angle.z,
                "time", time,
                "easetype", iTween.EaseType.easeOutQuad));
        }
    }

    /// <summary>
    /// Moves the root in local space to toPosition over _seconds, starting after 0.1 s, with
    /// OnEndWalk on completion. At the same time a separate tween turns the avatar to face the
    /// target.
    /// </summary>
    public void PlayWalkTo(Vector3 toPosition, float _seconds = 1f, System.Action callback = null)
    {
        if (avatarObj != null)
        {
            Transform tf = avatarObj.gameObj.transform;
            Vector3 beforePos = tf.position;
            Quaternion beforeQ = tf.rotation;

            this.startTime = DateTime.Now;
            this.beforeToPosition = toPosition;
            this.seconds = _seconds;
            this.callbackEndWalk = callback;

            avatarObj.PlayMotion(Torteza.ea.CharObject.Motions.Walk, 0f, false, 1f, true);

            iTween.MoveTo(avatarObj.GetRootGameObject(), iTween.Hash(
                "islocal", true,
                "x", toPosition.x,
                "y", toPosition.y,
                "z", toPosition.z,
                "time", _seconds,
                "delay", 0.1f,
                "easetype", iTween.EaseType.linear,
                "oncomplete", "OnEndWalk",
                "oncompletetarget", gameObject));

            // Puts the transform at the target only long enough to read its world position, then
            // moves it back and uses LookAt to get the facing rotation for the turn tween.
            tf.localPosition = toPosition;
            Vector3 toPos = tf.position;
            tf.position = beforePos;
            tf.LookAt( toPos );
            Quaternion q = tf.rotation;
            // Turn time is 0.5 s per 20 degrees of the angle between the start and target world
            // position vectors; for example, 40 degrees gives 1 s.
            float angle = Vector3.Angle(beforePos, toPos);
            float time = 0.5f * ( angle / 20f);
            iTween.RotateTo(avatarObj.GetRootGameObject(), iTween.Hash(
               "x", q.eulerAngles.x,
               "y", q.eulerAngles.y,
               "z", q.eulerAngles.z,
               "time", time,
               "easetype", iTween.EaseType.linear));
            // Restores the original position and rotation so both tweens start from where the
            // avatar actually stood.
            tf.position = beforePos;
            tf.rotation = beforeQ;

            state = State.Walk;
        }
    }

    /// <summary>
    /// Stops every iTween on the root, including the turn, and never fires callbackEndWalk.
    /// </summary>
    public void StopWalk()
    {
        if (avatarObj != null)
        {
            avatarObj.StopMotion(Torteza.ea.CharObject.Motions.Walk);

            iTween.Stop(avatarObj.GetRootGameObject());

            state = State.None;
        }
    }

    /// <summary>
    /// Works like PlayWalkTo without the start delay or the turn; the dash motion gets 1.2 where
    /// walking passes 1.
    /// </summary>
    public void PlayDashTo(Vector3 toPosition, float _seconds = 1f, System.Action callback = null)
    {
        if (avatarObj != null)
        {
            this.startTime = DateTime.Now;
            this.beforeToPosition = toPosition;
            this.seconds = _seconds;
            this.callbackEndDash = callback;

            avatarObj.PlayMotion(Torteza.ea.CharObject.Motions.Dash, 0f, false, 1.2f, true);

            iTween.MoveTo(avatarObj.GetRootGameObject(), iTween.Hash(
                "islocal", true,
                "x", toPosition.x,
                "y", toPosition.y,
                "z", toPosition.z,
                "time", _seconds,
                "easetype", iTween.EaseType.linear,
                "oncomplete", "OnEndDash",
                "oncompletetarget", gameObject));

            state = State.Dash;
        }
    }

    /// <summary>
    /// Returns the motion name from the avatar, or the previous attack name (empty at first) when
    /// there is no avatar.
    /// </summary>
    public string PlayAttack()
    {
        if (avatarObj != null)
        {
            this.attackMotion = avatarObj.PlayAttack(true);

            state = State.Attack;
        }

        return this.attackMotion;
    }

    /// <summary>
    /// Undoes SleepState. It restarts the preset and, only if the avatar was asleep, restores the
    /// local rotation saved then.
    /// </summary>
    public void RestartState()
    {
        if ((actionPreset != null))
        {
            actionPreset.Restart();
        }

        if (isSleepState)
        {
            avatarObj.gameObj.transform.localRotation = Quaternion.Euler(sleepRotationEuler);
        }

        isSleepState = false;
    }

    /// <summary>
    /// Needs avatarObj. It stops tweens on the root and records the local rotation so RestartState
    /// can put it back.
    /// </summary>
    public void SleepState()
    {
        if ((actionPreset != null))
        {
            actionPreset.Sleep();
        }

        iTween.Stop(avatarObj.GetRootGameObject());

        sleepRotationEuler = avatarObj.gameObj.transform.localRotation.eulerAngles;

        isSleepState = true;
    }

    public void CancelAction()
    {
        if ((actionPreset != null))
        {
            actionPreset.Cancel();
        }
    }

    /// <summary>
    /// Turns the root to y 180 over 0.2 s.
    /// </summary>
    public void ToFrontAngle()
    {
        iTween.RotateTo(GetAvatarObject().GetRootGameObject(),
                            iTween.Hash(
                                "x", 0,
                                "y", 180,
                                "z", 0,
                                "isLocal", true,
                                "time", 0.2f,
                               "easetype", iTween.EaseType.easeOutQuad));
    }

    /// <summary>
    /// Tweens avatarObj.gameObj rather than the root. Only the scale tween reports completion; all
    /// three share one duration, so OnEndTransformAnimation fires once after they all finish.
    /// </summary>
    protected void ToLocalTransform(Vector3 pos, Vector3 rot, Vector3 scale, float seconds, System.Action callback = null)
    {
        iTween.MoveTo(avatarObj.gameObj, iTween.Hash(
            "islocal", true,
            "x", pos.x,
            "y", pos.y,
            "z", pos.z,
            "time", seconds,
            "easetype", iTween.EaseType.easeOutQuad));

        iTween.RotateTo(avatarObj.gameObj, iTween.Hash(
            "islocal", true,
            "x", rot.x,
            "y", rot.y,
            "z", rot.z,
            "time", seconds,
            "easetype", iTween.EaseType.easeOutQuad));

        iTween.ScaleTo(avatarObj.gameObj, iTween.Hash(
            "islocal", true,
            "x", scale.x,
            "y", scale.y,
            "z", scale.z,
            "time", seconds,
            "easetype", iTween.EaseType.easeOutQuad,
            "oncomplete", "OnEndTransformAnimation",
            "oncompletetarget", gameObject));

        // A later call replaces a callback that has not fired yet.
        this.callbackTransform = callback;
    }

    /// <summary>
    /// Instantiates the UI under this transform on the first call, choosing the prefab by IsMyself.
    /// Later calls return the cached instance even if member info changes.
    /// </summary>
    protected virtual BaseHomeModelUI GetUIComponent()
    {
        if ((uiComponent == null))
        {
            string uiPrefabName;
            if (IsMyself())
            {
                uiPrefabName = "boot-camp/BootCampMyselfModelUI";
            }
            else
            {
                uiPrefabName = "boot-camp/BootCampMemberModelUI";
            }
            
            GameObject uiObj = PrefabTools.Instantiate(uiPrefabName, transform, true);
            uiObj.name = "UI";
            uiComponent = uiObj.GetComponent<BaseHomeModelUI>();

            if ((memberInfo != null))
            {
                uiComponent.SetName(memberInfo.userName);
            }
        }

        return uiComponent;
    }

    /// <summary>
    /// Runs the transform callback once, then ends the mode change so clicks on the own avatar work
    /// again.
    /// </summary>
    public void OnEndTransformAnimation()
    {
        if (this.callbackTransform != null)
        {
            this.callbackTransform();
            this.callbackTransform = null;
        }

        this.isPlayingChangeMode = false;
    }

    /// <summary>
    /// Clicks are ignored while the model camera animates. On the own avatar a click toggles
    /// preview and default mode, but only with a manager set and no mode change running. On any
    /// other avatar it opens or closes the member info window.
    /// </summary>
    public virtual void OnClickModel()
    {
        if ((modelCamera != null))
        {
            if ((modelCamera.IsPlayingAnimation()))
            {
                return;
            }
        }

        if (IsMyself())
        {
            if ((IsPlayingChangeMode()))
            {
                return;
            }

            if ((mgr != null))
            {
                if (mode == Mode.Preview)
                {
                    ToDefaultMode();
                }
                else
                {
                    ToPreviewMode();
                }
            }
        }
        else
        {
            BootCampMemberInfoWindow infoWindow = BootCampMemberInfoWindow.GetInstance();
            if ((infoWindow != null))
            {
                if (infoWindow.IsOpened())
                {
                    infoWindow.Close();
                }
                else
                {
                    infoWindow.Open(this);
                }
            }
        }
    }

    /// <summary>
    /// Called by iTween on completion. The callback is not cleared and stays until the next dash
    /// replaces it.
    /// </summary>
    public void OnEndDash()
    {
        state = State.None;

        if (callbackEndDash != null)
        {
            callbackEndDash();
        }
    }

    public void OnEndWalk()
    {
        state = State.None;

        if (callbackEndWalk != null)
        {
            callbackEndWalk();
        }
    }

    /// <summary>
    /// Both modes do the same work each frame.
    /// </summary>
    void Update()
    {
        switch (mode)
        {
            case Mode.Default:
                UpdateState();
                UpdateUI();
                break;
            case Mode.Preview:
                UpdateState();
                UpdateUI();
                break;
            default:
                break;
        }
    }

    void UpdateState()
    {
        if ((isSleepState))
        {
            return;
        }

        if ((actionPreset != null))
        {
            actionPreset.Executre();
        }

        // Dash and Attack only mark the state; their end comes from tween callbacks or from other
        // calls.
        switch (state)
        {
            case State.Dash:
                break;
            case State.Attack:
                break;
            case State.Delay:
                workDelaySeconds -= Time.deltaTime;
                // delayAction runs once when the countdown crosses zero, and the counter is then
                // pinned at 0.
                if (workDelaySeconds <= 0)
                {
                    delayAction();
                    workDelaySeconds = 0;
                }
                break;
            case State.ByBy:
                // Needs avatarObj. When the wave motion ends, this starts the next gap with the
                // stored delay.
                if (!avatarObj.IsPlayingByMotion(Torteza.ea.CharObject.Motions.Byby))
                {
                    PlayBybyDelay(delay);
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing until the UI exists and a camera is set, and then reads the avatar's head bone.
    /// </summary>
    void UpdateUI()
    {
        if (uiComponent != null)
        {
            if (avatarCamera != null)
            {
                Transform headTf = avatarObj.GetBoneHeadObject().transform;
                Vector3 beforePos = headTf.position;

                Vector3 modelPos = headTf.localPosition;
                // Lifts the head 10 local units so the tag sits above the head.
                modelPos.y += 10f;
                headTf.localPosition = modelPos;

                Vector3 pos = headTf.position;
                // Projects the raised head to screen coordinates with the avatar camera, then back
                // into NGUI world space with the UI camera.
                Vector3 uiWorldSpacePos = avatarCamera.WorldToScreenPoint(pos);
                Camera uiCamera = WLNGUITools.GetDefaultCamera();
                Vector3 uiNguiPos = uiCamera.ScreenToWorldPoint(uiWorldSpacePos);
                uiComponent.transform.position = uiNguiPos;
                uiComponent.transform.rotation = Quaternion.Euler(Vector3.zero);

                Vector3 uiLocalPos = this.uiComponent.transform.localPosition;
                // Shifts the tag 20 local units to the right of the head point.
                uiLocalPos.x += 20;
                uiComponent.transform.localPosition = uiLocalPos;

                // Puts the head bone back so the lift never shows on the model.
                headTf.position = beforePos;
            }
        }
    }
}

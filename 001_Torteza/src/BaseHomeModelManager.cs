/*
 * Holds the home scene's avatars. Each added AvatarObject gets a BaseHomeModelController and, by
 * its index, one of the action presets loaded from a JSON resource. objectList and ctrlList grow
 * together, so index i in one matches index i in the other, and the Myself getters treat index 0
 * as the player's own avatar. Visibility helpers walk these lists, the preview handlers turn input
 * deltas into turning of the own avatar or camera zoom and height, and Destroy resets the avatars
 * instead of destroying them. Initilize loads the presets, so it must run before avatars are added
 * if they are to get one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class BaseHomeModelManager : MonoBehaviour
{
    public BaseHomeModelCamera modelCamera = null;
    public GameObject frontGameObj = null;
    public GameObject backGameObj = null;
    public GameObject mapModelRootObj = null;

    public enum Mode
    {
        Slide
    }

    /// <summary>
    /// Slide is the only mode, so AddAvatarObject always takes the slide path.
    /// </summary>
    protected Mode mode = Mode.Slide;
    protected bool isInitilized = false;
    protected List<AvatarObject> objectList = new List<AvatarObject>();
    protected List<BaseHomeModelController> ctrlList = new List<BaseHomeModelController>();
    protected List<Vector3> positionList = new List<Vector3>();
    protected List<Vector3> beforePositionList = new List<Vector3>();
    protected List<BaseHomeModelActionPreset> actionPresetList = new List<BaseHomeModelActionPreset>();
    /// <summary>
    /// Prefix of the preset resource path; LoadActionPreset appends a two-digit number.
    /// </summary>
    protected string actionPresetPath = "text/boot-camp/action-set-";
    protected int actionPresetNumber = 1;

    private void Start()
    {
    }

    public virtual void Initilize(int presetNumber)
    {
        for (int i = 0; i < 10; i++)
        {
            // Collects the world positions of children AllGroup/Position0 to Position9 and skips
            // missing ones. If only Position0 and Position2 exist, they land at indexes 0 and 1.
            Transform tf = this.transform.FindChild("AllGroup/Position" + i);
            if (tf != null)
            {
                positionList.Add(tf.position);
            }
        }

        this.actionPresetNumber = presetNumber;
        LoadActionPreset(this.actionPresetNumber);
        this.isInitilized = true;
    }

    public virtual void Destroy()
    {
        if (this.modelCamera != null)
        {
            this.modelCamera.Destroy();
            this.modelCamera = null;
        }

        // Returns each shared AvatarObject to its default state (weapon shown, no parent, hidden)
        // rather than destroying it. ctrlList is cleared along with objectList.
        foreach (AvatarObject obj in objectList)
        {
            BaseHomeModelController ctrl = obj.gameObj.GetComponent<BaseHomeModelController>();

            if (ctrl != null)
            {
                ctrl.Destroy();
            }

            obj.SetVisibleShadow(false);
            obj.RemoveBoxCollider();
            obj.SetParentTransform(null);
            obj.SetVisibleWeapon(true);
            obj.SetVisible(false);
        }

        objectList.Clear();
        ctrlList.Clear();
    }

    public void SetMode(Mode _mode)
    {
        this.mode = _mode;
    }

    public virtual void SetEnabledPreview(bool _enabled)
    {
    }

    public virtual void SetPreviewTarget(AvatarObject _obj, Camera _camera)
    {
    }

    public virtual bool IsEnabledPreview()
    {
        return false;
    }

    public bool HasAvatarObject(AvatarObject _obj)
    {
        foreach (AvatarObject obj in this.objectList)
        {
            if (obj == _obj)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Index 0 is the first avatar added.
    /// </summary>
    public AvatarObject GetMyselfAvatarObject()
    {
        if ((objectList.Count > 0))
        {
            AvatarObject obj = objectList[0];
            return obj;
        }

        return null;
    }

    public BaseHomeModelController GetMyselfController()
    {
        if (ctrlList.Count > 0)
        {
            return ctrlList[0];
        }

        return null;
    }
    
    /// <summary>
    /// Returns null for an index past the end.
    /// </summary>
    public BaseHomeModelController GetControllerAt(int index)
    {
        if (index < ctrlList.Count)
        {
            return ctrlList[index];
        }

        return null;
    }

    public void SetVisibleMyself(bool visible)
    {
        if (objectList.Count > 0)
        {
            BaseHomeModelController ctrl = ctrlList[0];
            ctrl.SetEnabledUI(visible);
            ctrl.SetVisible(visible);
        }
    }

    /// <summary>
    /// Starts at 1 so the own avatar is skipped; a positive time fades instead of switching.
    /// SetEnabledUI runs last, so it alone decides whether each UI ends up shown.
    /// </summary>
    public void SetVisiblePartyMember(bool visible, float time = 0f)
    {
        for (int i = 1; i < objectList.Count; ++i)
        {
            BaseHomeModelController ctrl = ctrlList[i];
            if (time > 0f)
            {
                ctrl.SetVisibleToAlpha(visible, time);
            }
            else
            {
                ctrl.SetVisible(visible);
            }
            ctrl.SetEnabledUI(visible);
        }
    }

    /// <summary>
    /// Compares by reference and relies on both lists sharing indexes.
    /// </summary>
    public void SetVisibleOtherThan(bool visible, AvatarObject _obj)
    {
        for (int i = 0; i < objectList.Count; i++)
        {
            AvatarObject obj = objectList[i];
            if (obj != _obj)
            {
                BaseHomeModelController ctrl = ctrlList[i];
                ctrl.SetVisible(visible);
                ctrl.SetEnabledUI(visible);
            }
        }
    }

    public void SetEnabledCollider(bool _enabled)
    {
        foreach (AvatarObject obj in objectList)
        {
            obj.SetEnabledCollider(_enabled);
        }
    }

    public void AddAvatarObject(AvatarObject obj, HomeMemberInfo info = null)
    {
        switch (this.mode)
        {
            case Mode.Slide:
                AddAvatarObjectBySlide(obj, info);
                break;
        }
    }

    /// <summary>
    /// The first avatar added becomes index 0 and is named Avatar0; the next is Avatar1, and so on.
    /// </summary>
    private void AddAvatarObjectBySlide(AvatarObject obj, HomeMemberInfo info)
    {
        int objCount = objectList.Count;
        bool isMyself = objCount == 0;

        obj.gameObj.name = "Avatar" + objCount;
        obj.SetVisibleShadow(true);
        obj.SetVisibleWeapon(false);

        BaseHomeModelController ctrl = AddController(obj);
        // Member info must be set before SetEnabledUI first creates the UI, so the right prefab
        // and name are used.
        ctrl.SetMemberInfo(info);
        ctrl.SetModelManager(this);
        ctrl.SetModelCamera(modelCamera);
        ctrl.SetAvatarObject(obj);
        // Needs modelCamera to be assigned.
        ctrl.SetAvatarCamera(modelCamera.gameObject.camera);
        ctrl.SetupCollider();
        ctrl.EnabledAvatarFocus = true;
        ctrl.SetEnabledUI(false);
        ctrl.ChangeViewModeUI( BaseHomeModelUI.ViewMode.Default );

        Transform tf = this.transform.FindChild("PlayerGroup");
        obj.SetParentTransform(tf);

        // Presets go out by order of addition; with 3 presets, a fourth avatar gets none.
        if (objCount < this.actionPresetList.Count)
        {
            ctrl.SetActionPreset(this.actionPresetList[objCount]);
        }

        // Every avatar starts hidden with its UI off until a caller shows it.
        ctrl.SetEnabledUI(false);
        obj.SetVisible(false);

        objectList.Add(obj);
        ctrlList.Add(ctrl);
    }

    /// <summary>
    /// The controller just added is always the last one in ctrlList.
    /// </summary>
    public virtual BaseHomeModelController AddAvatarObjectWithMemberInfo(AvatarObject obj, HomeMemberInfo memberInfo)
    {
        AddAvatarObject(obj, memberInfo);
        int index = ctrlList.Count - 1;
        BaseHomeModelController ctrl = ctrlList[index];
        return ctrl;
    }

    /// <summary>
    /// Subclasses can override this to attach a different controller type.
    /// </summary>
    protected virtual BaseHomeModelController AddController(AvatarObject obj)
    {
        BaseHomeModelController ctrl = obj.gameObj.AddComponent<BaseHomeModelController>();
        return ctrl;
    }

    /// <summary>
    /// The input is negated and y is wrapped into the range −180 to 180. Example: eulerAngles.y 170
    /// and rotateY −20 give 190, which wraps to −170.
    /// </summary>
    public void OnRotateOfPreview(float rotateY)
    {
        AvatarObject myObj = GetMyselfAvatarObject();
        if (myObj != null)
        {
            rotateY *= -1;

            Transform tf = myObj.gameObj.transform;
            Vector3 euler = tf.localRotation.eulerAngles;
            euler.y += rotateY;
            if (euler.y >= 180)
            {
                euler.y -= 360;
            }
            else if (euler.y <= -180)
            {
                euler.y += 360;
            }
            tf.localRotation = Quaternion.Euler(euler);
        }
    }

    /// <summary>
    /// Scales the input by 1/40 and inverts it; for example, z 80 adds −2 zoom.
    /// </summary>
    public void OnZoomOfPreview(float z)
    {
        if ((modelCamera != null))
        {
            float zoom = z / 40f;
            zoom *= -1f;
            modelCamera.AddZoom(zoom); 
        }
    }

    /// <summary>
    /// Vertical drag is inverted before moving the camera.
    /// </summary>
    public void OnMoveYOfPreview(float y)
    {
        if ((modelCamera != null))
        {
            modelCamera.MoveY(-y);
        }
    }

    /// <summary>
    /// Clicking a previewed model sends it back to default mode.
    /// </summary>
    public void OnClickModelOfPreview(AvatarObject obj)
    {
        if ((obj != null))
        {
            BaseHomeModelController ctrl = obj.gameObj.GetComponent<BaseHomeModelController>();
            if ((ctrl != null))
            {
                ctrl.ToDefaultMode();
            }
        }
    }

    /// <summary>
    /// Returns true when parsing succeeds. Presets are appended, so each call adds to the list
    /// rather than replacing it.
    /// </summary>
    private bool LoadActionPreset(int number = 1)
    {
        bool ret = false;

        // Number 1 gives "text/boot-camp/action-set-01".
        string path = string.Format("{0}{1:D2}",this.actionPresetPath, number);
        TextAsset file = Resources.Load(path) as TextAsset;
        string jsonString = file.text;
        // Strips line breaks and every run of spaces before parsing, including spaces inside JSON
        // string values.
        jsonString = jsonString.Replace("\n", string.Empty);
        jsonString = jsonString.Replace("\r", string.Empty);
        jsonString = Regex.Replace(jsonString, "[ ]+", string.Empty);

        try
        {
            JSONObject rootObj = new JSONObject(jsonString);
            JSONObjectWrapper jsonObji = new JSONObjectWrapper(rootObj);
            ICollection keys = jsonObji.GetKeys();
            // Each top-level key whose value is an object becomes one preset, in key order.
            foreach (string key in keys)
            {
                JSONObject actionPresetObj = jsonObji.GetJsonObject(key);
                if ((actionPresetObj != null))
                {
                    BaseHomeModelActionPreset preset = new BaseHomeModelActionPreset(actionPresetObj);
                    this.actionPresetList.Add(preset);
                }
            }

            this.actionPresetNumber = number;

            ret = true;
        }
        catch
        {
            // A parse failure returns false; presets added before the failure stay in the list.
            return ret;
        }

        return ret;
    }
}

/*
 * Member info window for the native home screen. Start hides its root object and registers the
 * instance that GetInstance returns, so GetInstance gives null until Start has run. Opening hides
 * the main menu and closing shows it again, and the animations only toggle rootGameObj. The
 * assisted, profile and comment buttons forward the shown member's ids to NativeHomeMainUI.
 */
using UnityEngine;

public class NativeHomeMemberInfoWindow : BootCampMemberInfoWindow
{
    private static NativeHomeMemberInfoWindow instance = null;
    public static NativeHomeMemberInfoWindow GetInstance()
    {
        return instance;
    }
    
    // Use this for initialization
    void Start ()
    {
        this.rootGameObj.SetActive(false);

        instance = this;
    }
    
    // Update is called once per frame
    void Update ()
    {
    }

    public override void Open(BaseHomeModelController ctrl)
    {
        base.Open(ctrl);
        
        NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
        mainUI.SetVisibleMainMenu(false);
    }

    protected override void OpenAnimation()
    {
        this.rootGameObj.SetActive(true);
    }

    public override void Close()
    {
        base.Close();
        
        NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
        mainUI.SetVisibleMainMenu(true);
    }
    
    protected override void CloseAnimation()
    {
        this.rootGameObj.SetActive(false);
    }

    public override void OnSelectedAssisted()
    {
        NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
        if (mainUI != null)
        {
            HomeMemberInfo info = this.modelCtrl.GetMemberInfo();
            // The jump to the assisted entry happens only when the member has assisted info;
            // otherwise the tap does nothing.
            if (info.HasAssistedInfo() == true)
            {
                mainUI.OnClickToAssistedOfSerial(info.assistedSerialId);
            }
        }
    }

    public override void OnSelectedProfile()
    {
        NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
        if (mainUI != null)
        {
            HomeMemberInfo info = this.modelCtrl.GetMemberInfo();
            mainUI.OnClickToProfile(info.userId);
        }
    }

    // 「ひとこと」ボタン押下時.
    public virtual void OnSelectedComment()
    {
        NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
        if (mainUI != null)
        {
            HomeMemberInfo info = this.modelCtrl.GetMemberInfo();
            mainUI.OnClickToComment(info.userId);
        }
    }
}

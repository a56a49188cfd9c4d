/*
 * A camera that renders an avatar attached as its child. On every frame where isSyncViewport is
 * set, it fits its own viewport rect to a box of viewSize around its position, measured through
 * the background camera. SetAvatarObject places the avatar and sizes the viewport at once. Update
 * shows the avatar again on the next frame and keeps the viewport in sync.
 */
using UnityEngine;

public class BootCampPlayerCamera : MonoBehaviour
{
    private AvatarObject avatarObj;
    private bool isLogingAvatar;
    
    private Camera currentCamera;

    public Vector3 viewSize;

    public bool isSyncViewport = true;

    private bool isUpdateVisibleAvatar;

    void Awake ()
    {
        this.currentCamera = GetComponent <Camera> ();
    }

    void Start ()
    {
        // Adds a BoxCollider if none exists, so the camera object always has one.
        BoxCollider collider = GetComponent <BoxCollider> ();
        
        if (collider == null)
        {
            collider = gameObject.AddComponent <BoxCollider> ();
        }
            
        // アスペクト比対応拡大率
        Gui.LayoutManager helper = Gui.LayoutManager.GetInstance ();
        float layoutScale = helper.GetViewAspectScale ();
        // The field of view is scaled once, at Start, by the layout's aspect factor.
        this.currentCamera.fieldOfView = this.currentCamera.fieldOfView * layoutScale;
    }
    
    void Update ()
    {
        // Visibility is applied again once, on the frame after SetAvatarObject.
        if (this.isUpdateVisibleAvatar)
        {
            if (this.avatarObj != null)
            {
                this.avatarObj.SetVisible (true);
            }
            this.isUpdateVisibleAvatar = false;
        }
        
        if (this.isSyncViewport)
        {
            this.UpdateCameraViewPort ();
        }
    }

    public void SetAvatarObject (AvatarObject obj)
    {
        this.avatarObj = obj;
        this.avatarObj.SetParentTransform (this.transform);
        // The avatar sits 60 units in front and 20 below the camera, turned 180 degrees to face
        // it.
        this.avatarObj.SetLocalPosition (new Vector3 (0.0f, -20.0f, 60.0f));
        this.avatarObj.SetLocalRotationEuler (new Vector3 (0.0f, 180.0f, 0.0f));
        this.avatarObj.PlayIdlingDefault ();
        this.avatarObj.SetVisible (true);
        
        this.isUpdateVisibleAvatar = true;
        
        UpdateCameraViewPort ();
    }

    private void UpdateCameraViewPort ()
    {
        if (this.avatarObj == null)
        {
            return;
        }
        
        this.currentCamera = GetComponent <Camera> ();
        Camera bgCamera = WLNGUITools.GetBackgroundCamera ();
        Vector3 tempPos = transform.localPosition;
        
        // The two opposite corners of the box are computed in local space. With viewSize (200,
        // 100), they lie at x ±100 and y ±50 from the centre.
        Vector3 topLeftPos = tempPos;
        topLeftPos.x -= (this.viewSize.x / 2.0f);
        topLeftPos.y -= (this.viewSize.y / 2.0f);
        
        Vector3 bottomRightPos = tempPos;
        bottomRightPos.x += (this.viewSize.x / 2.0f);
        bottomRightPos.y += (this.viewSize.y / 2.0f);
        
        // The transform is moved to each corner to read its world position through the background
        // camera, then restored to its original spot.
        transform.localPosition = topLeftPos;
        Vector3 vpTopLeft = bgCamera.WorldToViewportPoint (transform.position);
        
        transform.localPosition = bottomRightPos;
        Vector3 vpBottomRight = bgCamera.WorldToViewportPoint (transform.position);
        
        transform.localPosition = tempPos;
        // The rect starts at the first corner's viewport point, and its width and height are the
        // differences between the two points.
        this.currentCamera.rect = new Rect (vpTopLeft.x, vpTopLeft.y, vpBottomRight.x - vpTopLeft.x, vpBottomRight.y - vpTopLeft.y);
    }
}

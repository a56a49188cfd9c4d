/*
 * Spinner overlay for a loading avatar-part icon. CreateObject instantiates the prefab under a
 * parent, using a default path when none is given. Open raises both sprite depths above the values
 * saved in Awake and starts the spin, and Close hides it.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

public class EaAvatarPartsIconLoading : MonoBehaviour
{
	public UISprite bgSprite = null;
	public UISprite markSprite = null;

	private bool isVisible;
	private int bgDefaultDepth;
	private int markDefaultDepth;
	private float rotZ;

	public static EaAvatarPartsIconLoading CreateObject( Transform parentTf )
	{
		return CreateObject( null, parentTf );
	}

	public static EaAvatarPartsIconLoading CreateObject( string prefabPath, Transform parentTf )
	{
		if( string.IsNullOrEmpty( prefabPath ) ) {
			prefabPath = "avatar/AvatarPartsLoadingIcon";
		}

		GameObject obj = PrefabTools.Instantiate( prefabPath, parentTf, true );
		return obj.GetComponent<EaAvatarPartsIconLoading>();
	}

	private void Awake()
	{
		if( bgSprite != null ) {
			bgDefaultDepth = bgSprite.depth;
		}
		if( markSprite != null ) {
			markDefaultDepth = markSprite.depth;
		}
	}

	public void Open( int depth = 0 )
	{
		if( bgSprite != null ) {
			// Depths are always offset from the Awake values, so repeated Open calls do not add
			// up; for example, Open(5) on a default depth of 10 gives 15.
			bgSprite.depth = bgDefaultDepth + depth;
		}
		if( markSprite != null ) {
			markSprite.depth = markDefaultDepth + depth;
		}

		gameObject.SetActive( true );
		isVisible = true;
		rotZ = 0.0f;
	}

	public void Close()
	{
		gameObject.SetActive( false );
		isVisible = false;
	}

	void Update()
	{
		if( isVisible ) {
			// Turns 10 degrees clockwise per frame, so the spin speed follows the frame rate.
			rotZ -= 10.0f;
			markSprite.transform.localRotation = Quaternion.Euler( new Vector3( 0.0f, 0.0f, rotZ ) );
		}
	}

}

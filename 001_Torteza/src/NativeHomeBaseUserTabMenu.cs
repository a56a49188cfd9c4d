/*
 * Base home tab: SetActive toggles the GameObject; SetInfo and Destroy are empty overridable
 * hooks.
 */
using UnityEngine;

public class NativeHomeBaseUserTabMenu : MonoBehaviour
{
	public UILabel titleLabel;

	public virtual void SetActive( bool _active )
	{
		gameObject.SetActive( _active );
	}

	public virtual void SetInfo( NativeHomeMainInfo homeInfo )
	{

	}

	public virtual void Destroy()
	{
		
	}
}

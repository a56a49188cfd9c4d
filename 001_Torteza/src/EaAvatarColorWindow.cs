/*
 * Lets the player recolour the preview avatar's hair. Open seeds the colour bar from the first
 * material colour at the given attach position, or white when there is none, and keeps the preview
 * avatar. While that avatar is held and loaded, every Update applies the bar's colour as its hair
 * colour, until OnClose drops the reference.
 */
using UnityEngine;

/// <summary>
/// アバター色変更ウインドウ
/// </summary>
public class EaAvatarColorWindow : MonoBehaviour {

	public EaAvatarColorBar colorBar;
	private AvatarObject avatarObj;
	private AvatarInfo.AttachPosition attachPosition;
	
	private void Start()
	{
	}

	public void Open(AvatarInfo.AttachPosition _position)
	{
		this.attachPosition = _position;
		this.gameObject.SetActive(true);
		avatarObj = AvatarEquipPreview.GetInstance().GetAvatarObject();

		if (colorBar != null)
		{
			Color[] cols = this.avatarObj.GetMaterialColors(_position);
			if (cols != null)
			{
				colorBar.SetColor(cols[0]);
			}
			else
			{
				colorBar.SetColor(Color.white);
			}
		}
	}

	public Color GetColor()
	{
		return this.colorBar.GetColor();
	}

	private void OnClose()
	{
		gameObject.SetActive(false);
		avatarObj = null;
	}

	public bool IsOpened()
	{
		if (gameObject.activeInHierarchy)
		{
			return true;
		}
		return false;
	}

	private void Update()
	{
		if (avatarObj != null && avatarObj.IsLoadDone())
		{
			avatarObj.SetHairColor(GetColor());
		}
	}

}

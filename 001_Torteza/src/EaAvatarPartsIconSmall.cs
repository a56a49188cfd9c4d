/*
 * Small avatar-part icon that uses the base icon's setup and per-frame update, and shows a
 * type-name sprite in place of the texture when the loaded part has no icon or after Clear.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

public class EaAvatarPartsIconSmall : EaAvatarPartsIconBase
{
	public UISprite typeNameSprite = null;

	private void Start()
	{
		Initialize();
	}

	private void Update()
	{
		UpdateIcon();
	}

	private void OnDestroy()
	{
	}

	public override void Clear()
	{
		base.Clear();
		typeNameSprite.gameObject.SetActive( true );
	}

	protected override int GetSexsNumber()
	{
		AvatarInfo editAvatarInfo = AvatarEquipData.GetEditAvatarInfo();
		return editAvatarInfo.GetSexsNumber();
	}

	protected override void OnFinishedLoadTexture()
	{
		if( HasIcon() ) {
			typeNameSprite.gameObject.SetActive( false );
		}
		else {
			typeNameSprite.gameObject.SetActive( true );
		}
	}

	public override void SetTypeNameSprite( string spriteName )
	{
		typeNameSprite.spriteName = spriteName;
	}
}

/*
 * Tints the character yellow, plays a cure effect and a sound, and starts a 0-to-1 value tween
 * lasting 1.2 seconds after a 0.2-second delay. UpdateValueTween interpolates each channel from
 * white toward effectColor. For example, value 0.5 gives r 1, g about 0.95 and b 0.5. Value 0
 * therefore shows white, and the color returns to yellow as the tween finishes. CompleteTween then
 * ends the action.
 */
using UnityEngine;
using Torteza.ea;
using AppDebug;

public class MatchActionPlayerAttackEffect : MatchActionBase
{
	private readonly Color startColor = Color.white;
	private readonly Color effectColor = new Color( 255/255f, 229/255f, 0/255f, 255/255f );
	
	private readonly Vector3[] pos = new Vector3[] { new Vector3( 0f, 0f, 0f ), new Vector3( -20f, 0f, 0f ), new Vector3( 20f, 0f, 0f ) };
	
	public MatchActionPlayerAttackEffect()
	{

	}

	public override void Start()
	{
		charObj.SetVisible( true );
		charObj.ChangeShaderAlpha();
		charObj.SetMaterialColor( this.effectColor );

		charObj.PlayIdling( 0f, false, true );
		this.AddEffectByName( charObj.obj, "effect_cure_0001_02", 0.1f );
		this.ValueToTween( this, iTween.Hash( "from", 0f, "to", 1f, "time", 1.2f, "delay", 0.2f, "easetype", iTween.EaseType.easeOutQuad ), true );
		
		CntlAudio.GetInstance().playSe( CntlAudio.SE_ID.GACHA_WEAPON_POP, 1.5f );
	}
	
	public override void Update()
	{
	
	}
	
	public override void UpdateValueTween( float value )
	{
		Color tempColor;
		
		tempColor = new Color();
		tempColor.r = startColor.r + ( effectColor.r - startColor.r )* value;
		tempColor.g = startColor.g + ( effectColor.g - startColor.g )* value;
		tempColor.b = startColor.b + ( effectColor.b - startColor.b )* value;
		tempColor.a = startColor.a + ( effectColor.a - startColor.a )* value;
		
		charObj.SetMaterialColor( tempColor );
		
		base.UpdateValueTween( value );
	}
	
	public override void CompleteTween()
	{
		this.EndAction();
		base.CompleteTween();
	}
}

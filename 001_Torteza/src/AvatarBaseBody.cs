/*
 * Builds the player avatar's body from a loaded asset bundle and manages its skin textures and
 * drop shadow. CreateFromAssetBundle binds animations, assigns motion layers and records the
 * default textures of the body and leg materials. The InitializeSkin methods later restore those
 * recorded textures. SetVisibleShadow creates the shadow through CreateShadow the first time it is
 * shown, then toggles it.
 */
using UnityEngine;
using Torteza.ea;

public class AvatarBaseBody : CharObject {

	Material skinUpMat;
	Texture skinUpDefaultTex;
	Material skinLowMat;
	Texture skinLowDefaultTex;

	/// <summary>
	/// Passed to BindAnimation during loading, so SetEnabledUnloadOnLoadEnd only has an effect if
	/// called before CreateFromAssetBundle runs.
	/// </summary>
	bool withUnloadAssets = true;
	
	public AvatarBaseBody()
		: base()
	{
		this.Info = new CharInfo();
	}
	
	public AvatarBaseBody(Torteza.Resource.AssetLoader.IAssetLoader loader)
		: base(loader)
	{
	}

	public void SetEnabledUnloadOnLoadEnd(bool withUnload) {
		this.withUnloadAssets = withUnload;
	}

	protected override GameObject CreateFromAssetBundle()
		{
		this.obj.name = "player";
		AssetBundle assetBundle = this.assetBundle as AssetBundle;
		// If the bundle is not an AssetBundle, the object is returned with only its name set and
		// no materials recorded.
		if (assetBundle != null) {
			CharObject.LoadAnimation();
			this.BindAnimation(this.withUnloadAssets);
			// The textures captured here are the ones the InitializeSkin methods put back.
			this.skinUpMat = FindMaterialByName("body_");
			this.skinUpDefaultTex = this.skinUpMat.mainTexture;
			this.skinLowMat = FindMaterialByName("leg_");
			skinLowDefaultTex = this.skinLowMat.mainTexture;
			
			// Dash and damage use layer 2, jump layer 3, and every attack layer 4.
			setAnimationLayer (Motions.Dashout,2);
			setAnimationLayer (Motions.Dashout2,2);
			setAnimationLayer (Motions.Damage,2);
			setAnimationLayer (Motions.Jump,3);
			
			setAnimationLayer(Motions.AttackSlash01,4);
			setAnimationLayer(Motions.AttackSlash02,4);
			setAnimationLayer(Motions.AttackSlash03,4);
			setAnimationLayer(Motions.AttackBlow01,4);
			setAnimationLayer(Motions.AttackBlow02,4);
			setAnimationLayer(Motions.AttackBlow03,4);
			setAnimationLayer(Motions.AttackGun01,4);
			setAnimationLayer(Motions.AttackGun02,4);
			setAnimationLayer(Motions.AttackGun03,4);
			setAnimationLayer(Motions.AttackPunch01,4);
			setAnimationLayer(Motions.AttackPunch02,4);
			setAnimationLayer(Motions.AttackPunch03,4);
			setAnimationLayer(Motions.AttackSpear01,4);
			setAnimationLayer(Motions.AttackSpear02,4);
			setAnimationLayer(Motions.AttackSpear03,4);
			setAnimationLayer(Motions.AttackSkill01, 4);
			setAnimationLayer(Motions.AttackSkill02, 4);

			this.AddDisableMaterialName("hair_");
		}
		return this.obj;
	}
	
	public override void SetVisibleShadow(bool _visible)
		{
		if (_visible)
		{
			// The shadow is built only on the first request to show it; hiding before then does
			// nothing.
			if (this.shadowObj == null )
			{
				this.shadowObj = CreateShadow();
			}
			this.shadowObj.SetActive( _visible );
		}
		else if( this.shadowObj != null )
		{
			this.shadowObj.SetActive( _visible );
		}
	}
	
	public override void Clear()
		{
		base.Clear();
	}
	/// <summary>
	/// Neither material is null-checked here, so this needs CreateFromAssetBundle to have found
	/// both; the Up and Low variants skip a missing material.
	/// </summary>
	public void InitializeSkin () {
		this.skinUpMat.mainTexture = this.skinUpDefaultTex;
		this.skinLowMat.mainTexture = this.skinLowDefaultTex;
	}
	public void InitializeSkinUp () {
		if(this.skinUpMat != null) {
			this.skinUpMat.mainTexture = this.skinUpDefaultTex;
		}
	}
	public void InitializeSkinLow () {
		if(this.skinLowMat != null) {
			this.skinLowMat.mainTexture = this.skinLowDefaultTex;
		}
	}

	
	private GameObject CreateShadow () {
		
		if(this.shadowObj != null){
			return shadowObj;
		}
		
		// The body is activated for the shadow setup, and its earlier state is restored once the
		// shadow is stored.
		bool flg = this.obj.activeSelf;
		this.obj.SetActive(true);
		
		GameObject prefabDummy = Resources.Load("prefabs/shadow/simpleShadow") as GameObject;
		GameObject shadow = GameObject.Instantiate(prefabDummy) as GameObject;
		shadow.transform.parent = obj.transform;
		shadow.name = "shadow";
		
		simpleShadow simple = shadow.GetComponent<simpleShadow>();
		simple.targetTransform = this.obj.transform.Find("ch1:bone/ch1:root");
		simple.baseSize = Vector3.one*15;
		// The base height is the root bone's world height at creation time.
		simple.baseHeight = simple.targetTransform.transform.position.y;
		simple.offsetPositionX = 0.0048f;
		
		simple.selectFadeType( simpleShadow.FadeType.alphaShort );
		simple.SetEnabledParentPosition(true);
		simple.SetEnabledOverrideRotate(true);
		simple.UpdateImmediate();
		
		// スタート時レイヤー設定
		shadow.layer = LayerMask.NameToLayer(AvatarObject.LAYER_NAME);
		// Created inactive; SetVisibleShadow activates it right after.
		shadow.SetActive(false);
		this.shadowObj = shadow;
		
		this.obj.SetActive(flg);
		
		return this.shadowObj;
	}
	
	
}

/*
 * Builds and drives a player character model. It creates the body from an asset bundle, hangs
 * hair, helmet, weapons and shield on named bone nodes, and plays sex-specific animation clips
 * named through a Motions-to-clip-name table. A static clip list is loaded once from Resources.
 * Create picks the motion table from Info.Sex and then runs CreateFromAssetBundle, which attaches
 * parts, adds a shadow, swaps the face texture, binds clips and assigns animation layers. The
 * current weaponType and bShield, set by the attach and detach methods, decide which idle, dash
 * and attack variant each Play call uses. Every clip speed is scaled by baseAnimeSpeed. Clear
 * tears all of this down.
 */
using System;
using System.Collections.Generic;

namespace Torteza.ea
{
	public class CharObject : Torteza.ea.ModelObject
	{
		/// <summary>
		/// Values run contiguously from AttackSlash01 = 0, and PlayAttack and PlaySkill add offsets
		/// to a first member, so reordering entries changes which clip they pick. None and End have
		/// no entry in MotionList, so looking them up in motionTable throws KeyNotFoundException.
		/// </summary>
		public enum Motions
		{
			None = -1,
			AttackSlash01,
			AttackSlash02,
			AttackSlash03,
			AttackBlow01,
			AttackBlow02,
			AttackBlow03,
			AttackGun01,
			AttackGun02,
			AttackGun03,
			AttackPunch01,
			AttackPunch02,
			AttackPunch03,
			AttackSpear01,
			AttackSpear02,
			AttackSpear03,
			AttackSkill01,
			AttackSkill02,
			Byby,
			Damage,
			Dash,
			Dashin,
			Dashout,
			Dash2,
			Dashin2,
			Dashout2,
			Idling,
			IdlingS,
			IdlingSG,
			IdlingB,
			IdlingBG,
			Jump,
			Death,
			DeathAi,
			ArmorGet,
			ArmorGetIdle,
			Walk,
			IdlingIcon, // icon
			End,
		};


		/// <summary>
		/// Static and shared by every CharObject. LoadAnimation fills it on the first call only,
		/// and Clear leaves it alone.
		/// </summary>
		static protected List<UnityEngine.AnimationClip> animClipList = null;

		/// <summary>
		/// Attachment slots. AttachNodeNameTable maps each slot to a bone name, which Attach
		/// prefixes with "ch1:bone/ch1:", so Head resolves to "ch1:bone/ch1:head".
		/// </summary>
		private enum JobEquipmentPos
		{
			Head = 0,
			LeftHand ,
			RightHand,
			FOREARM_L,
			FOREARM_R,
		}
		static Dictionary<JobEquipmentPos, string> AttachNodeNameTable = new Dictionary<JobEquipmentPos, string>()
		{
			{JobEquipmentPos.Head,			"head"},
			{JobEquipmentPos.LeftHand,		"item_Hand_0_L"},
			{JobEquipmentPos.RightHand,		"item_Hand_0_R"},
			{JobEquipmentPos.FOREARM_L,		"forearm_L"},
			{JobEquipmentPos.FOREARM_R,		"forearm_R"},

		};

		public CharInfo			Info;
		/// <summary>
		/// Holds a reference to one of MotionList's inner dictionaries, not a copy. Every Play,
		/// Stop and speed call goes through it, so it must be set by Create or SetGameObject first.
		/// </summary>
		private Dictionary<Motions, string>	motionTable;

		/// <summary>
		/// Holds one object per attach name ("hair", "helmet", "weapon", "subweapon", "shield").
		/// Attaching under a name that is already present destroys the old object. The dictionary
		/// is created in init and set to null in Clear.
		/// </summary>
		private Dictionary<string, UnityEngine.GameObject>	AttachObject;

		private WeaponObject			weaponObj = null;
		private WeaponObject.Types		weaponType = WeaponObject.Types.UnArmed;
		/// <summary>
		/// A clone of a Punch weapon, mounted mirrored on the right forearm while the original sits
		/// on the left.
		/// </summary>
		private UnityEngine.GameObject	subweapon;

		private bool					bShield = false;

		private UnityEngine.GameObject									nameNguiObj;
		private EaNGUIPlayerNameAttach									nameAttach;
		/// <summary>
		/// Remembers that the name label should be shown. SetVisible only touches the label while
		/// this is true, and the hide and pop animations reset it to false.
		/// </summary>
		private bool													isVisibleName = false;
		private bool													attachName = false;
		
		/// <summary>
		/// Multiplier applied in SetAnimationSpeed. With a base of 0.5, a requested speed of 2
		/// becomes an actual clip speed of 1.0.
		/// </summary>
		private float													baseAnimeSpeed = 1.0f;

		/// <summary>
		/// Clip names per sex. BindAnimation registers only clips whose names start with "pc01_"
		/// plus the sex string, so these names must match the clips loaded from chr/anim exactly,
		/// or Play finds no state.
		/// </summary>
		static private Dictionary<CharInfo.Sexs, Dictionary<Motions, string>>	MotionList = new
			Dictionary<CharInfo.Sexs, Dictionary<Motions, string>>()
		{
			{
				CharInfo.Sexs.Female,
				new Dictionary<Motions, string>()
				{
					{Motions.AttackSlash01,			"pc01_f_attack01_01"},
					{Motions.AttackSlash02,			"pc01_f_attack01_02"},
					{Motions.AttackSlash03,			"pc01_f_attack01_03"},
					{Motions.AttackBlow01,			"pc01_f_attack02_01"},
					{Motions.AttackBlow02,			"pc01_f_attack02_02"},
					{Motions.AttackBlow03,			"pc01_f_attack02_03"},
					{Motions.AttackGun01,			"pc01_f_attack03_01"},
					{Motions.AttackGun02,			"pc01_f_attack03_02"},
					{Motions.AttackGun03,			"pc01_f_attack03_03"},
					{Motions.AttackPunch01,			"pc01_f_attack04_01"},
					{Motions.AttackPunch02,			"pc01_f_attack04_02"},
					{Motions.AttackPunch03,			"pc01_f_attack04_03"},
					{Motions.AttackSpear01,			"pc01_f_attack05_01"},
					{Motions.AttackSpear02,			"pc01_f_attack05_02"},
					{Motions.AttackSpear03,			"pc01_f_attack05_03"},
					{Motions.AttackSkill01,			"pc01_f_attack1skill_01"},
					{Motions.AttackSkill02,			"pc01_f_attack1skill_02"},
					{Motions.Byby,					"pc01_f_byby1"},
					{Motions.Damage,				"pc01_f_damage1"},
					{Motions.Dash,					"pc01_f_dash1"},
					{Motions.Dashin,				"pc01_f_dashin"},
					{Motions.Dashout,				"pc01_f_dashout"},
					{Motions.Dash2,					"pc01_f_dash2"},
					{Motions.Dashin2,				"pc01_f_dashin2"},
					{Motions.Dashout2,				"pc01_f_dashout2"},
					{Motions.Idling,				"pc01_f_idling2"},
					{Motions.IdlingS,				"pc01_f_idling3"},
					{Motions.IdlingSG,				"pc01_f_idling4"},
					{Motions.IdlingB,				"pc01_f_idling1swsh"},
					{Motions.IdlingBG,				"pc01_f_idling1gun"},			
					{Motions.Jump,					"pc01_f_jump"},
					{Motions.Death,					"pc01_f_death1"},
					{Motions.DeathAi,				"pc01_f_death1_ai"},
					{Motions.ArmorGet,				"pc01_f_armorget"},
					{Motions.ArmorGetIdle,			"pc01_f_armorget_idle"},
					{Motions.Walk,					"pc01_f_walk"},
					{Motions.IdlingIcon,			"pc01_f_iconidling"},
				}
			},
			{
				CharInfo.Sexs.Male,
				new Dictionary<Motions, string>()
				{
					{Motions.AttackSlash01,			"pc01_m_attack01_01"},
					{Motions.AttackSlash02,			"pc01_m_attack01_02"},
					{Motions.AttackSlash03,			"pc01_m_attack01_03"},
					{Motions.AttackBlow01,			"pc01_m_attack02_01"},
					{Motions.AttackBlow02,			"pc01_m_attack02_02"},
					{Motions.AttackBlow03,			"pc01_m_attack02_03"},
					{Motions.AttackGun01,			"pc01_m_attack03_01"},
					{Motions.AttackGun02,			"pc01_m_attack03_02"},
					{Motions.AttackGun03,			"pc01_m_attack03_03"},
					{Motions.AttackPunch01,			"pc01_m_attack04_01"},
					{Motions.AttackPunch02,			"pc01_m_attack04_02"},
					{Motions.AttackPunch03,			"pc01_m_attack04_03"},
					{Motions.AttackSpear01,			"pc01_m_attack05_01"},
					{Motions.AttackSpear02,			"pc01_m_attack05_02"},
					{Motions.AttackSpear03,			"pc01_m_attack05_03"},
					{Motions.AttackSkill01,			"pc01_m_attack1skill_01"},
					{Motions.AttackSkill02,			"pc01_m_attack1skill_02"},
					{Motions.Byby,					"pc01_m_byby1"},
					{Motions.Damage,				"pc01_m_damage1"},
					{Motions.Dash,					"pc01_m_dash1"},
					{Motions.Dashin,				"pc01_m_dashin"},
					{Motions.Dashout,				"pc01_m_dashout"},
					{Motions.Dash2,					"pc01_m_dash2"},
					{Motions.Dashin2,				"pc01_m_dashin2"},
					{Motions.Dashout2,				"pc01_m_dashout2"},
					{Motions.Idling,				"pc01_m_idling2"},
					{Motions.IdlingS,				"pc01_m_idling3"},
					{Motions.IdlingSG,				"pc01_m_idling4"},
					{Motions.IdlingB,				"pc01_m_idling1swsh"},
					{Motions.IdlingBG,				"pc01_m_idling1gun"},			
					{Motions.Jump,					"pc01_m_jump"},
					{Motions.Death,					"pc01_m_death1"},
					{Motions.DeathAi,				"pc01_m_death1_ai"},
					{Motions.ArmorGet,				"pc01_m_armorget"},
					{Motions.ArmorGetIdle,			"pc01_m_armorget_idle"},
					{Motions.Walk,					"pc01_m_walk"},
					{Motions.IdlingIcon,			"pc01_m_iconidling"},
				}
			}
		};

		public CharObject() : base() {}
		public CharObject(Torteza.Resource.AssetLoader.IAssetLoader loader) : base(loader) {}

		/// <summary>
		/// Preloads the shared clip list so the first Create does not pay for it. Calling it again
		/// does nothing.
		/// </summary>
		public static void Initialize()
		{
			LoadAnimation();
		}

		/// <summary>
		/// Resets the weapon and shield state and starts an empty attachment dictionary, which
		/// Attach and Clear depend on.
		/// </summary>
		protected override void init()
		{
			base.init();
			weaponType = WeaponObject.Types.UnArmed;

			bShield = false;

			AttachObject = new Dictionary<string, UnityEngine.GameObject>();

		}
		/// <summary>
		/// The label is switched with withFlag false, so isVisibleName keeps its value and showing
		/// the model again brings the label back. A label that was already hidden on purpose is
		/// left alone.
		/// </summary>
		public override ModelObject SetVisible(bool isVisible)
		{
			if(isVisibleName){
				SetVisiblePlayerName(isVisible, false);
			}
			if(obj != null){
				if(obj.activeSelf){
					obj.SetActive(true);
				}
			}
			ModelObject modelObj = base.SetVisible(isVisible);
			isVisibleObj = isVisible;
			return modelObj;
		}

		/// <summary>
		/// The motion table is filled only if it is still empty and Info is set. Without it, every
		/// Play method throws.
		/// </summary>
		public override void SetGameObject(UnityEngine.GameObject _obj)
		{
			base.SetGameObject(_obj);
			if(motionTable == null && Info != null){
				motionTable = MotionList[Info.Sex];
			}
		}

		public override UnityEngine.GameObject Create()
		{
			return Create(Info.colorId);
		}
		/// <summary>
		/// The motion table is chosen before base.Create, so Info must be non-null and Info.Sex
		/// must be Female or Male. Any other value throws on the dictionary lookup.
		/// </summary>
		public UnityEngine.GameObject Create(int colId)
		{
			motionTable = MotionList[Info.Sex];

			base.Create();
			// If the base class produced no model, nothing else is built and null is returned.
			if (obj == null){
				return null;
			}
			obj = CreateFromAssetBundle();
			return obj;
		}

		/// <summary>
		/// Model extracting from assetbundle and attach parts
		/// </summary>
		protected virtual UnityEngine.GameObject CreateFromAssetBundle()
		{
			obj.name = "player";

			// When assetBundle is not an AssetBundle, the model is returned with no parts, shadow,
			// face change or animations bound.
			UnityEngine.AssetBundle aBundlePrefab = assetBundle as UnityEngine.AssetBundle;
			
			if (aBundlePrefab != null)
			{
				// Builds the part prefix from the job number (two digits), the cloth id (four
				// digits) and the sex string. For example, job number 1 and clothId 12 give
				// "01_0012" followed by the sex string.
				string name = CharInfo.JobToNo(Info.Job).ToString("00") + "_" + Info.clothId.ToString("0000") + CharInfo.GetSexString(Info.Sex);
				//pc 01_0001_f_hair_00
				string hairPrefabName = name+"_hair_00_prefab";
				string headPrefabName = name+"_head_00_prefab";

				UnityEngine.GameObject hairObj =  UnityEngine.GameObject.Instantiate(aBundlePrefab.Load(hairPrefabName, typeof(UnityEngine.GameObject))) as UnityEngine.GameObject;
				UnityEngine.GameObject headObj = UnityEngine.GameObject.Instantiate(aBundlePrefab.Load(headPrefabName, typeof(UnityEngine.GameObject))) as UnityEngine.GameObject;

				// Hair and helmet both hang under the head bone but use different AttachObject
				// keys, so neither replaces the other.
				NullObject._(hairObj, h => Attach(JobEquipmentPos.Head, "hair", h) ) ;

				NullObject._(headObj, o =>Attach(JobEquipmentPos.Head, "helmet", o));

				//Shadow
				UnityEngine.GameObject shadowObject = UnityEngine.Resources.Load("prefabs/shadow/simpleShadow") as UnityEngine.GameObject;	
				// Parented to the model so the shadow follows it and goes away when the model is
				// destroyed.
				this.shadowObj = UnityEngine.GameObject.Instantiate(shadowObject) as UnityEngine.GameObject;
				this.shadowObj.transform.parent = this.obj.transform;
				this.shadowObj.name = "shadow";
				simpleShadow shadowComponent = this.shadowObj.GetComponent<simpleShadow>();
				shadowComponent.targetTransform = this.obj.transform.Find("ch1:bone/ch1:root");
				shadowComponent.baseSize = UnityEngine.Vector3.one * 15;				// or any value
				// The shadow's reference height is the root bone's world y at creation time.
				shadowComponent.baseHeight = shadowComponent.targetTransform.transform.position.y;	
				shadowComponent.offsetPositionX = 0.007f;			// or any value
				shadowComponent.selectFadeType(simpleShadow.FadeType.alphaShort);
				shadowComponent.ChangeViewMode(simpleShadow.ViewMode.PlayerArmor);
				// A FaceId of 0 or less keeps the face texture that came with the bundle.
				if(Info.FaceId > 0){
					ChangeFace(Info.FaceId);
				}
				// After the first load this call is a no-op. It makes the clips available even if
				// Initialize was never called.
				LoadAnimation();
				BindAnimation();

				// Layers can only be set after BindAnimation, because obj.animation[name] has no
				// state before the clip is added. In Unity's Animation component higher layers
				// take precedence: attacks (4) sit over jump (3), which sits over dash-out and
				// damage (2), and idle and dash stay on the default layer 0 underneath.
				setAnimationLayer(Motions.Dashout, 2);
				setAnimationLayer(Motions.Dashout2, 2);
				setAnimationLayer(Motions.Damage , 2);
				setAnimationLayer(Motions.Jump , 3);

				setAnimationLayer(Motions.AttackSlash01, 4);
				setAnimationLayer(Motions.AttackSlash02, 4);
				setAnimationLayer(Motions.AttackSlash03, 4);
				setAnimationLayer(Motions.AttackBlow01, 4);
				setAnimationLayer(Motions.AttackBlow02, 4);
				setAnimationLayer(Motions.AttackBlow03, 4);
				setAnimationLayer(Motions.AttackGun01, 4);
				setAnimationLayer(Motions.AttackGun02, 4);
				setAnimationLayer(Motions.AttackGun03, 4);
				setAnimationLayer(Motions.AttackPunch01, 4);
				setAnimationLayer(Motions.AttackPunch02, 4);
				setAnimationLayer(Motions.AttackPunch03, 4);
				setAnimationLayer(Motions.AttackSpear01, 4);
				setAnimationLayer(Motions.AttackSpear02, 4);
				setAnimationLayer(Motions.AttackSpear03, 4);

				setAnimationLayer(Motions.AttackSkill01, 4);
				setAnimationLayer(Motions.AttackSkill02, 4);
				setAnimationLayer(Motions.AttackSkill02, 4);
			}
			return obj;
		}

		/// <summary>
		/// Loads every AnimationClip under the Resources folder chr/anim into the shared list. The
		/// null check limits this to the first call. An empty folder leaves the list empty, and
		/// later clip lookups then fail.
		/// </summary>
		protected static void LoadAnimation()
		{
			if (animClipList == null)
			{
				animClipList = new List<UnityEngine.AnimationClip>();

				UnityEngine.Object[] loadArray = UnityEngine.Resources.LoadAll("chr/anim", typeof(UnityEngine.AnimationClip));
				foreach (UnityEngine.AnimationClip clip in loadArray)
				{
					animClipList.Add(clip);
				}
			}
		}
		/// <summary>
		/// Registers each clip of this character's sex under its own name. The clip whose name
		/// contains "idling1swsh" (IdlingB) becomes the default clip. AlwaysAnimate keeps the clips
		/// running while the model is off screen. withUnload triggers UnloadUnusedAssets, which can
		/// be slow.
		/// </summary>
		protected void BindAnimation( bool withUnload = true )
		{
			string sexString = CharInfo.GetSexString(Info.Sex);
			foreach (UnityEngine.AnimationClip clip in animClipList)
			{
				if ( clip.name.StartsWith("pc01_"+sexString) )
				{
					obj.animation.AddClip(clip, clip.name);
					if ( clip.name.Contains("idling1swsh") )
					{
						obj.animation.clip = clip;
					}
				}
			}
			obj.animation.cullingType = UnityEngine.AnimationCullingType.AlwaysAnimate;
			if ( withUnload ) {
				UnityEngine.Resources.UnloadUnusedAssets();
			}
		}

		/// <summary>
		/// Looks for the first body material whose name contains "face" and replaces everything
		/// from the last "face" onward with "face_" and two digits. For example, "pc01_f_face_00"
		/// with faceId 3 loads texture "pc01_f_face_03". A missing texture leaves the material as
		/// it was, and the loop stops at the first face material either way.
		/// </summary>
		private void ChangeFace(int faceId)
		{
			UnityEngine.AssetBundle aBundlePrefab = assetBundle as UnityEngine.AssetBundle;
			if (aBundlePrefab == null){
				return;
			}
			UnityEngine.GameObject body = obj.transform.FindChild("ch1:mesh/ch1:body").gameObject;
			if(body != null){
				UnityEngine.Material[] materials = body.renderer.materials;
				if(materials != null){
					for(int i = 0; i < materials.Length; i++){
						int index = materials[i].name.LastIndexOf("face");
						if(index != -1){
							
							string sexString = CharInfo.GetSexString(Info.Sex);
							string textureName = materials[i].name.Substring(0,index) + "face_" + faceId.ToString("00");
							UnityEngine.Texture2D faceTexture = aBundlePrefab.Load(textureName) as UnityEngine.Texture2D;
							if(faceTexture != null){
								materials[i].mainTexture = faceTexture;
							}
							break;
						}
					}
				}
			}
			
		}

		/// <summary>
		/// Replaces whatever is stored under attachName. The old object is unparented, destroyed
		/// and removed even when the new one is null or the slot is unknown. The position and
		/// rotation are copied before parenting, so the new object starts at zero local offset from
		/// the bone.
		/// </summary>
		private void Attach(JobEquipmentPos attachPos,string attachName, UnityEngine.GameObject attachObj)
		{
			UnityEngine.GameObject objPrev = null;
			if (AttachObject.TryGetValue(attachName, out objPrev))
			{
				if (objPrev != null) {
					objPrev.transform.parent = null;

					UnityEngine.Object.DestroyImmediate(objPrev);
				}
				AttachObject.Remove(attachName);
			}
			string tagName;
			if (AttachNodeNameTable.TryGetValue(attachPos, out tagName) == false){
				return;
			}
			UnityEngine.Transform attachNode = obj.transform.Find("ch1:bone/ch1:" + tagName);

			if (attachObj != null)
			{
				attachObj.transform.position = attachNode.position;
				attachObj.transform.rotation = attachNode.rotation;
				attachObj.transform.parent = attachNode.transform;
				attachObj.name = attachName;
				AttachObject[attachName] = attachObj;
			}
		}

		/// <summary>
		/// Records the weapon without parenting it to any bone. weaponObject must be non-null.
		/// </summary>
		public void SetWeaponObject(WeaponObject weaponObject){
			weaponObj = weaponObject;
			weaponType = weaponObject.Type;
		}
		public void SetWeaponType(WeaponObject.Types _type){
			weaponType = _type;
		}
		public void RemoveWeaponObject(){
			weaponObj = null;
			weaponType = WeaponObject.Types.UnArmed;
		}

		/// <summary>
		/// Placement depends on the weapon type. A gun goes to the right hand. A Punch weapon goes
		/// to the left forearm, with a clone on the right forearm. Any other type goes to the left
		/// hand. The weapon state is updated afterwards so the motion choices follow the new type.
		/// </summary>
		public void AttachWeapon(WeaponObject weaponObject)
		{
			if(weaponObject.Type == WeaponObject.Types.Gun){
				Attach(JobEquipmentPos.RightHand, "weapon", weaponObject.obj);
			}else if(weaponObject.Type == WeaponObject.Types.Punch){
				// The clone is made before the original is reparented. A clone from an earlier
				// Punch attach is destroyed when Attach replaces the "subweapon" entry.
				subweapon = UnityEngine.GameObject.Instantiate( weaponObject.obj ) as UnityEngine.GameObject;
				Attach(JobEquipmentPos.FOREARM_L, "weapon", weaponObject.obj);
				// Offsets are applied after Attach because Attach leaves the object at zero local
				// offset. The z scale is negated to mirror the piece.
				weaponObject.obj.transform.localPosition = new UnityEngine.Vector3(4.379145f, -0.205155f, 0.8161061f);
				weaponObject.obj.transform.localRotation = UnityEngine.Quaternion.Euler( 0f, 180f, 0f );
				weaponObject.obj.transform.localScale = UnityEngine.Vector3.Scale( weaponObject.obj.transform.localScale, new UnityEngine.Vector3(1f, 1f, -1f) );



				if(subweapon){
					Attach(JobEquipmentPos.FOREARM_R, "subweapon", subweapon);
					// Same offset as the left piece with x negated, so the pair sits symmetrically
					// on both forearms.
					subweapon.transform.localPosition = new UnityEngine.Vector3(-4.379145f, -0.205155f, 0.8161061f);
				}

			}else{
				Attach(JobEquipmentPos.LeftHand, "weapon", weaponObject.obj);
			}
			weaponObj = weaponObject;
			weaponType = weaponObject.Type;
		}

		/// <summary>
		/// The forearm is chosen from the current weaponType, so attach the weapon first. With a
		/// gun in the right hand the shield goes to the left forearm; otherwise it goes to the
		/// right forearm.
		/// </summary>
		public void AttachShield(WeaponObject item)
		{
			if(weaponType == WeaponObject.Types.Gun){
				Attach(JobEquipmentPos.FOREARM_L, "shield", item.obj);
			}else{
				Attach(JobEquipmentPos.FOREARM_R, "shield", item.obj);
			}	
			bShield = true;
		}



		/// <summary>
		/// Unparents and forgets the object stored under pos but does not destroy it, so the object
		/// stays in the scene for the caller to dispose of. Returns false when nothing is stored
		/// under pos or when an exception is logged.
		/// </summary>
		private bool Detach( string pos )
		{
			try{
				UnityEngine.GameObject prevObj;
				if ( AttachObject.TryGetValue(pos, out prevObj) )
				{
					if (prevObj != null) {
						prevObj.transform.parent = null;
					}
					AttachObject.Remove(pos);
					return true;
				}
			}
			catch ( Exception e )
			{
				AppDebug.Log.LocalError( "Deatch: e=" + e.ToString() );
			}
			return false;
		}

		/// <summary>
		/// An unarmed character only logs a warning. The weapon state is cleared only when a
		/// "weapon" entry really existed, and the Punch clone is released along with it.
		/// </summary>
		public bool DetachWeapon()
		{
			if(weaponType == WeaponObject.Types.UnArmed){
				AppDebug.Log.Warning("DeatchWeapon: weapon is null");
				return false;
			}else{
				if(Detach("weapon")){
					if(weaponType == WeaponObject.Types.Punch){
						Detach("subweapon");
					}

					weaponObj = null;
					weaponType = WeaponObject.Types.UnArmed;
					return true;
				}
			}
			return false;
		}

		// weaponType:WeaponObject.Types
		public void AddAttachWeaponName(int _weaponType, string _name)
		{
			WeaponObject.Types type = (WeaponObject.Types)System.Enum.ToObject(typeof(WeaponObject.Types), _weaponType);
			attachWeaponTable.Add(type, _name);
		}
		public Dictionary<WeaponObject.Types, string>	attachWeaponTable = new  Dictionary<WeaponObject.Types, string>();

		/// <summary>
		/// Resets the weapon record to UnArmed without touching AttachObject or bShield.
		/// </summary>
		public void DetachWeaponGameObjectAll()
		{

			UnityEngine.Transform transforms =  obj.transform.FindChild("ch1:bone");
			foreach(UnityEngine.Transform child in transforms)
			{
			}
			weaponObj = null;
			weaponType = WeaponObject.Types.UnArmed;
		}

		/// <summary>
		/// bShield is cleared only when a "shield" entry was present, which changes the idle choice
		/// in PlayIdling afterwards.
		/// </summary>
		public bool DetachShield()
		{
			if(Detach("shield")){
				bShield = false;
				return true;
			}
			return false;
		}

		public WeaponObject GetWeaponObject()
		{
			return weaponObj;
		}

		public UnityEngine.GameObject GetWeaponGameObject()
		{
			if(weaponObj != null)
			{
				return weaponObj.obj;
			}
			return null;
		}

		/// <summary>
		/// The model is made active first, because GetComponentsInChildren(false) skips inactive
		/// children. Clips are removed, then material instances are destroyed, then the Punch clone
		/// and every attached object are destroyed. The original active state is restored before
		/// the model itself is destroyed. Info is cleared before base.Clear runs, so the object
		/// must be created again before reuse.
		/// </summary>
		public override void Clear()
		{
			if(obj)
			{
				bool visible = obj.active;
				
				if(!visible){
					obj.SetActive(true);
				}
				if(nameNguiObj != null){
					UnityEngine.Object.Destroy(nameNguiObj);
					nameNguiObj = null;
				}
				nameAttach = null;

				if(obj.animation){
					foreach (UnityEngine.AnimationState clip in obj.animation)
					{
						if(clip.clip){
							obj.animation.RemoveClip(clip.clip);
						}
					}
				}

				UnityEngine.Renderer[] rendererArray = obj.GetComponentsInChildren<UnityEngine.Renderer>(false);
				foreach (UnityEngine.Renderer renderer in rendererArray)
				{
					foreach (UnityEngine.Material material in renderer.materials)
					{
						UnityEngine.Object.DestroyImmediate(material);
					}
				}
				NullObject._(subweapon, o => UnityEngine.Object.Destroy(o));
				subweapon = null;
				weaponType = WeaponObject.Types.UnArmed;
				bShield = false;

				foreach( KeyValuePair<string, UnityEngine.GameObject> _object in AttachObject )
				{
					UnityEngine.GameObject g = _object.Value;
					g.transform.parent = null;
					UnityEngine.Object.DestroyImmediate(g);
				}
				AttachObject.Clear();
				AttachObject = null;

				obj.SetActive(visible);
				UnityEngine.Object.Destroy(obj);
				obj = null;
				
			}
			Info = null;

			base.Clear();
		}

		/// <summary>
		/// Any existing label is destroyed and replaced. Info must be set, since its Name is shown,
		/// and the label starts as visible.
		/// </summary>
		public UnityEngine.GameObject CreatePlayerName(UnityEngine.Transform attachTransform = null, int priority = 1)
		{
			if(nameNguiObj != null)
			{
				UnityEngine.Object.Destroy(nameNguiObj);
				nameNguiObj = null;
			}
			nameAttach = null;

			nameNguiObj = EaNGUIManager.Create("NGUIPlayerName", attachTransform);
			nameAttach = nameNguiObj.GetComponent<EaNGUIPlayerNameAttach>();
			nameAttach.SetName(Info.Name);
			nameAttach.SetPriority(priority);

			isVisibleName = true;

			return nameNguiObj;
		}

		/// <summary>
		/// The label tracks the head bone as seen from _camera. It does nothing until
		/// CreatePlayerName has run.
		/// </summary>
		public void SetPlayerNameTargetCamera(UnityEngine.Camera _camera)
		{
			if(nameAttach == null){
				return;
			}
			nameAttach.SetPlayerObjectWithCamera( GetBoneHeadObject(), _camera);
			nameAttach.SetRelativeHeight(10);
		}

		public void SetPlayerNameText(string name)
		{
			if(nameAttach == null){
				return;
			}
			nameAttach.SetName(name);
		}

		public void SetPlayerNameColor(UnityEngine.Color color)
		{
			if(nameAttach == null){
				return;
			}
			nameAttach.SetColor(color);
		}

		/// <summary>
		/// Any running pop or hide animation is stopped first so it cannot override the alpha set
		/// here.
		/// </summary>
		public void SetPlayerNameAlpha(float alpha)
		{
			if(nameAttach == null){
				return;
			}
			nameAttach.StopAnimation();
			nameAttach.SetAlpha(alpha);
		}

		/// <summary>
		/// Pass withFlag false to show or hide the label temporarily without changing the
		/// remembered visibility, as SetVisible does.
		/// </summary>
		public void SetVisiblePlayerName(bool _visible, bool withFlag = true)
		{
			if(nameAttach == null){
				return;
			}
			if(withFlag)
			{
				isVisibleName = _visible;
			}
			if(_visible){
				SetPlayerNameAlpha(1);
				nameNguiObj.SetActive(true);
			}else{
				SetPlayerNameAlpha(0);
				nameNguiObj.SetActive(false);
			}
		}

		/// <summary>
		/// Runs only while the label counts as visible, then marks it hidden, so repeated calls do
		/// not replay the fade.
		/// </summary>
		public void PlayHiddenNameAniamtion(float second)
		{
			if(nameAttach == null){
				return;
			}
			if(isVisibleName){
				nameAttach.PlayHidden(second);
				isVisibleName = false;
			}
		}

		/// <summary>
		/// Uses the same guard as the hide animation and also marks the label as not visible
		/// afterwards.
		/// </summary>
		public void PlayPopNameAniamtion(float second, float delay)
		{
			if(nameAttach == null){
				return;
			}
			if(isVisibleName){
				nameAttach.PlayPop(second, delay, true);
				isVisibleName = false;
			}
		}

		/// <summary>
		/// speed is multiplied by baseAnimeSpeed. A fadeTime of exactly 0 switches clips instantly;
		/// any other value cross-fades. With isQueueing true the clip waits until the current ones
		/// finish.
		/// </summary>
		public void Play(Motions motion, float fadeTime, bool isQueueing = false, float speed = 1.0f)
		{
			SetAnimationSpeed(motion, speed);
			if (isQueueing){
				if (fadeTime == 0.0f){
					obj.animation.PlayQueued(motionTable[motion]);
				}else{
					obj.animation.CrossFadeQueued(motionTable[motion], fadeTime);
				}
			}else{
				if (fadeTime == 0.0f){
					obj.animation.Play(motionTable[motion]);
				}else{
					obj.animation.CrossFade(motionTable[motion], fadeTime);
				}
			}
		}

		public void Stop(Motions motion)
		{
			SetAnimationSpeed(motion, 1.0f);
			obj.animation.Stop(motionTable[motion]);
		}

		/// <summary>
		/// Gun users get the Dash2 set. The chosen motion is returned so the caller can test or
		/// stop it later.
		/// </summary>
		public Motions PlayDash(float fadeTime = 0.1f, bool usedBaseAnimeSpeed = false)
		{
			Motions motion = Motions.Dash;
			if(weaponType == WeaponObject.Types.Gun)
			{
				motion = Motions.Dash2;
			}
			
			SetAnimationSpeed(motion, 1.2f);
			
			Play(motion, 0.13f, false, 1.0f);
			return motion;
		}

		/// <summary>
		/// Dash-out lives on layer 2, so the battle idle cross-faded in right away plays beneath it
		/// on layer 0 and takes over when the dash-out ends.
		/// </summary>
		public void PlayDashOut(float fadeTime = 0.1f)
		{
			Play( (weaponType == WeaponObject.Types.Gun)? Motions.Dashout2 : Motions.Dashout, fadeTime, false);
			PlayIdling(0.1f, false);
		}

		/// <summary>
		/// Starts from the weapon's first attack and adds no. For example, a Gun with no 1 gives
		/// AttackGun01 + 1 = AttackGun02. Keep no within 0–2, because larger values run into the
		/// next weapon's motions (a Sword with no 3 gives AttackBlow01). Weapon types not listed
		/// here always use AttackSlash01 and ignore no. Returns the clip name that was played.
		/// </summary>
		public string PlayAttack(float fadeTime, int no = 0, float s = 1.0f, bool isBattle = true)
		{
			Motions motion = Motions.AttackSlash01;
			switch(weaponType){
			case WeaponObject.Types.Sword:
			case WeaponObject.Types.Dagger:
				motion =  Motions.AttackSlash01 + no;
				break;
			case WeaponObject.Types.Mace:
			case WeaponObject.Types.Wand:
				motion =  Motions.AttackBlow01 + no;
				break;
			case WeaponObject.Types.Gun:
				motion =  Motions.AttackGun01 + no;
				break;
			case WeaponObject.Types.Punch:
				motion =  Motions.AttackPunch01 + no;
				break;
			case WeaponObject.Types.Spear:
				motion =  Motions.AttackSpear01 + no;
				break;
			}
			
			SetAnimationSpeed(motion, s);
			
			Play(motion, fadeTime, false,s);
			// Attacks sit on layer 4, so the idle started right away stays underneath until the
			// attack ends.
			PlayIdling(0.1f, false, isBattle);
			return motionTable[motion];
		}

		/// <summary>
		/// A skillNumber of 0 or less is treated as 1. Only 1 (AttackSkill01) and 2 (AttackSkill02)
		/// land on skill motions, because 3 would land on Byby. The idle is queued to follow the
		/// skill with a 0.5 s fade.
		/// </summary>
		public void PlaySkill(int skillNumber, float fadeTime = 0.0f, bool bBattle = true, float speed = 1)
		{
			if(skillNumber <= 0){
				skillNumber = 1;
			}
			int num = (int)Motions.AttackSkill01 + (skillNumber - 1);
			Motions motion = (Motions)System.Enum.ToObject(typeof(Motions), (int)num);
			
			SetAnimationSpeed(motion, speed);
			
			Play(motion, fadeTime, false, 1.0f);
			PlayIdling(0.5f, true, bBattle);
			
		}

		public void PlaySkill01(float fadeTime, bool bBattle = true, float speed = 1)
		{
			SetAnimationSpeed(Motions.AttackSkill01, speed);
			
			Play(Motions.AttackSkill01, fadeTime, false, 1.0f);
			PlayIdling(0.5f, true, bBattle);
		}

		/// <summary>
		/// bBattle: attack true / new skill, job change false
		/// </summary>
		public void PlayIdling(float fadeTime, bool isQueueing = false, bool bBattle = true)
		{
			Motions motion = Motions.Idling;
			if(!bBattle){
				motion =  bShield ? ( weaponType == WeaponObject.Types.Gun ? Motions.IdlingSG : Motions.IdlingS ) : Motions.Idling; 
			}else{
				motion =  ( weaponType == WeaponObject.Types.Gun ? Motions.IdlingBG : Motions.IdlingB );
			}
			Play(motion, fadeTime, isQueueing);
			SetAnimationLoop(motion, true);
		}

		public void PlayJump(float fadeTime, bool bBattle = true, float speed = 1.0f)
		{
			Play(Motions.Jump, fadeTime, false, speed);
			PlayIdling(0.5f, true, bBattle);
		}		

		/// <summary>
		/// In looping mode the wave plays at once with no fade and no idle follows. The Loop wrap
		/// mode stays on that clip afterwards.
		/// </summary>
		public void PlayByby(float fadeTime, bool bBattle = true, bool bLoop = false)
		{
			if(bLoop){
				string bybay  = motionTable[Motions.Byby];
				obj.animation[bybay].wrapMode = UnityEngine.WrapMode.Loop;
				obj.animation.Play(bybay);
			}else{
				Play(Motions.Byby, fadeTime, false, 1.0f);
				PlayIdling(0.5f, true, bBattle);
			}
		}

		/// <summary>
		/// Plays DeathAi and queues nothing after it, so the pose stays where the clip ends.
		/// </summary>
		public void PlayDeath(float fadeTime,float speed = 1.0f)
		{
			SetAnimationSpeed(Motions.DeathAi, speed);
			Play(Motions.DeathAi, fadeTime, false, 1.0f);
		}

		/// <summary>
		/// A point 25 units above the character's transform position, for a camera to aim at.
		/// </summary>
		public UnityEngine.Vector3 CameraLookAt
		{
			get
			{
				UnityEngine.Vector3 v = transform.position;
				v.y += 25.0f;
				return v;
			}
		}

		/// <summary>
		/// The motion's clip must already be bound to obj.animation, or the state lookup returns
		/// nothing.
		/// </summary>
		public void setAnimationLayer(Motions motion, int n)
		{
			obj.animation[motionTable[motion].ToString()].layer = n;
		}

		public bool IsPlaying(Motions motion)
		{
			return obj.animation.IsPlaying(motionTable[motion].ToString());
		}
		public bool IsPlayingByMotionName(string name)
		{
			return obj.animation.IsPlaying(name);
		}

		/// <summary>
		/// Chooses the idle the same way PlayIdling does, so pass the same bBattle value that was
		/// used to start it.
		/// </summary>
		public bool IsPlayingIdling(bool bBattle = true)
		{
			Motions motion = Motions.IdlingSG;
			if(bBattle){
				motion =  ( weaponType == WeaponObject.Types.Gun ? Motions.IdlingBG : Motions.IdlingB );
			}else{
				if(bShield){
					motion =  weaponType == WeaponObject.Types.Gun ? Motions.IdlingSG : Motions.IdlingS;
				}else{
					motion =  Motions.Idling;
				}
			}
			return obj.animation.IsPlaying(motionTable[motion].ToString());
		}

		/// <summary>
		/// The actual clip speed is s times baseAnimeSpeed, and it stays on the clip until it is
		/// set again.
		/// </summary>
		public void SetAnimationSpeed(Motions motion, float s)
		{
			if(motionTable == null){
				AppDebug.Log.Warning("None MotionTable");
			}
			obj.animation[motionTable[motion].ToString()].speed = s * baseAnimeSpeed;
		}

		public void SetAnimationLoop(Motions motion, bool isLoop)
		{
			if(motionTable == null){
				AppDebug.Log.Warning("None MotionTable");
			}
			string _motionName = motionTable[motion].ToString();
			if (isLoop){
				obj.animation[_motionName].wrapMode = UnityEngine.WrapMode.Loop;
			}else{
				obj.animation[_motionName].wrapMode = UnityEngine.WrapMode.Once;
			}
		}

		/// <summary>
		/// With immediately true, each state's speed is divided by the old base and multiplied by
		/// the new one. For example, a state at 1.2 under base 1 becomes 0.6 under base 0.5.
		/// Otherwise only later SetAnimationSpeed calls use the new base.
		/// </summary>
		public void SetBaseAnimationSpeed(float speed, bool immediately = false)
		{
			if(obj != null && obj.animation != null)
			{
				if(immediately){
					foreach (UnityEngine.AnimationState clip in obj.animation)
					{
						float conv = (clip.speed / baseAnimeSpeed);
						clip.speed = conv * speed;
					}
				}
				baseAnimeSpeed = speed;

			}
		}
		/// <summary>
		/// Every state goes back to speed 1, which also drops the per-motion speeds set earlier.
		/// </summary>
		public void ResetBaseAnimationSpeed()
		{
			if(obj != null && obj.animation != null)
			{
				baseAnimeSpeed = 1.0f;
				foreach (UnityEngine.AnimationState clip in obj.animation)
				{
					clip.speed = baseAnimeSpeed;
				}
			}
		}

		/// <summary>
		/// Returns the root bone's local position, or Vector3.zero when the model or the bone is
		/// missing.
		/// </summary>
		public UnityEngine.Vector3 GetBoneRootPosition()
		{
			if(obj != null){
				UnityEngine.Transform t = obj.transform.FindChild("ch1:bone/ch1:root");
				if(t != null){
					return t.localPosition;
				}
			}
			return UnityEngine.Vector3.zero;

		}

		public UnityEngine.GameObject GetBoneRootObject()
		{
			if(obj != null){
				UnityEngine.Transform t =  obj.transform.FindChild("ch1:bone/ch1:root");
				if(t != null){
					return t.gameObject;
				}
			}
			return null;
		}

		public UnityEngine.GameObject GetBoneHeadObject()
		{
			if(obj != null){
				UnityEngine.Transform t = obj.transform.FindChild("ch1:bone/ch1:head");
				if(t != null){
					return t.gameObject;
				}
			}
			return null;
		}

		public UnityEngine.Transform GetBoneTransformByName(string name)
		{
			if(obj != null){
				return obj.transform.FindChild(name);
			}
			return null;
		}

		/// <summary>
		/// The model is activated briefly so inactive renderers are included. Returns the first
		/// material whose name contains name as a substring, and restores the active state on every
		/// return path.
		/// </summary>
		public UnityEngine.Material FindMaterialByName(string name)		
		{
			bool visible = obj.activeSelf;
			if (!visible){
				obj.SetActive(true);
			}
			UnityEngine.Renderer[] rendererArray = obj.gameObject.GetComponentsInChildren<UnityEngine.Renderer>(false);
			foreach (UnityEngine.Renderer renderer in rendererArray)
			{
				foreach (UnityEngine.Material material in renderer.materials)
				{
					if ( material.name.IndexOf(name) != -1 ){
						obj.SetActive(visible);
						return material;
					}
				}
			}
			obj.SetActive(visible);
			return null;

		}

		/// <summary>
		/// Works like FindMaterialByName, but searches only skinned mesh renderers.
		/// </summary>
		public UnityEngine.Material FindMaterialByNameInSkinMesh(string name)		
		{
			bool visible = obj.activeSelf;
			if (!visible){
				obj.SetActive(true);
			}
			
			UnityEngine.SkinnedMeshRenderer[] rendererArray = obj.gameObject.GetComponentsInChildren<UnityEngine.SkinnedMeshRenderer>(false);
			foreach (UnityEngine.SkinnedMeshRenderer renderer in rendererArray)
			{
				foreach (UnityEngine.Material material in renderer.materials)
				{
					if ( material.name.IndexOf(name) != -1 ){
						obj.SetActive(visible);
						return material;
					}
				}
			}
			
			obj.SetActive(visible);
			return null;
			
		}
	}
}

/*
 * Manages one avatar parts entry: a PartsInfo plus one PartsModelData per ModelInfo, each loading
 * an asset bundle, building a GameObject and parenting it under transforms of the shared base
 * AvatarModel. Calls run in order: the constructor builds the list, Load starts skin texture and
 * model bundle loads, IsDone is polled until it returns true, then Attach creates and attaches
 * every part. Detach, AttachAgain and Destroy later release skins, reparent or destroy those
 * objects. The outer object and every PartsModelData hold the same base model reference, and extra
 * mirrored copies are tracked in two parallel lists per part.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using AppDebug;
using Torteza.ea;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;

/// <summary>
/// <para>アバターパーツクラス</para>
/// </summary>
public class AvatarParts
{
	/// <summary>
	/// <para>パーツモデルデータクラス</para>
	/// </summary>
	public class PartsModelData : ModelObject
	{
		/// <summary>
		/// Avatar whose transforms receive the objects; SetBaseModel on the outer class replaces it
		/// for every part.
		/// </summary>
		public AvatarModel BaseModel;
		public AvatarInfo.ModelInfo ModelInfo;
		private AvatarInfo.PartsCategory category;
		/// <summary>
		/// Mirrored or cloned copies and the attach position of each, kept index-aligned: entry i
		/// of one list belongs with entry i of the other, which AttachAgain and CopyData rely on.
		/// </summary>
		private List<GameObject> subGameObjList = new List<GameObject>();
		private List<AvatarInfo.AttachPosition> subAttachPosList = new List<AvatarInfo.AttachPosition>();
		/// <summary>
		/// Starts true so a part that was never loaded reports finished; Load sets it false unless
		/// the file path is empty.
		/// </summary>
		private bool isLoadFinish = true;
		/// <summary>
		/// Chooses the object name and the bundle path variant.
		/// </summary>
		private CharInfo.Sexs sex = CharInfo.Sexs.Male;
		
		public PartsModelData() { }
		/// <summary>
		/// When a base model is given, its sex overrides the _sex argument.
		/// </summary>
		public PartsModelData(AvatarModel _baseModel, AvatarInfo.ModelInfo _modelInfo, AvatarInfo.PartsCategory _category, CharInfo.Sexs _sex)
		{
			BaseModel = _baseModel;
			ModelInfo = _modelInfo;
			category = _category;
			sex = _sex;
			if (BaseModel != null) {
				sex = BaseModel.Info.GetSex();
			}
		}
		/// <summary>
		/// Calls the inherited Clear first, then destroys the copies this part instantiated; the
		/// copy list is set to null afterwards.
		/// </summary>
		public void Destroy()
		{
			Clear();
			foreach (GameObject subObj in subGameObjList) {
				UnityEngine.Object.Destroy(subObj);
			}
			subGameObjList.Clear();
			subGameObjList = null;
			subAttachPosList.Clear();
		}
		/// <summary>
		/// Fills a part for a clone without loading: it shares _baseData's asset bundle and looks
		/// up objects by name under the first transform of this part's position. A copy is kept
		/// only if found there, and its position is added at the same time so both lists stay
		/// aligned.
		/// </summary>
		public void CopyData (AvatarParts _parts, AvatarInfo.ModelInfo _modelInfo, PartsModelData _baseData)
		{
			BaseModel = _parts.baseModel;
			ModelInfo = _modelInfo;
			category = _parts.info.Category;
			sex = _baseData.sex;
			
			SetData(_baseData.assetBundle);
			
			// May return null, in which case no object is linked; only the first transform is
			// searched.
			Transform[] trans = BaseModel.GetPositionTransform(ModelInfo.Position);
			if (trans != null) {
				Transform objTrans = trans[0].Find(ModelInfo.GetObjectName(sex));
				if (objTrans!=null) {
					SetGameObject(objTrans.gameObject);
				}
				for (int i = 0; i < _baseData.subGameObjList.Count; i++) {
					Transform subObjTrans = trans[0].Find(_baseData.subGameObjList[i].name);
					if (subObjTrans!=null) {
						subGameObjList.Add(subObjTrans.gameObject);
						subAttachPosList.Add(_baseData.subAttachPosList[i]);
					}
				}
			}
		}

		/// <summary>
		/// An empty path marks the part finished with no bundle. A cached bundle is applied at once
		/// and registered with UseAssetBundle; otherwise a loader is started. Either way
		/// isLoadFinish becomes false so IsLoadFinish runs its post-load step once.
		/// </summary>
		public void Load()
		{
			string filePath = GetFilePath();
			if (string.IsNullOrEmpty(filePath)) {
				isLoadFinish = true;
				return;
			}
			AssetBundle cacheAssetBundle = ResourceManager.FindAssetBundle(filePath);
			if (cacheAssetBundle) {
				SetData(cacheAssetBundle);
				ResourceManager.UseAssetBundle(filePath, cacheAssetBundle);
			} else {
				IAssetLoader loader = ResourceManager.LoadAssetCacheOrDownload(filePath);
				LoadStart(loader);
			}
			isLoadFinish = false;
		}
		/// <summary>
		/// Polled until the inherited IsLoadDone turns true. For Head parts it instantiates the
		/// model briefly to see whether any material name contains "hair_", records that in
		/// ModelInfo.WithHair, then destroys the instance and clears obj so Create later builds a
		/// fresh one. WithHair is only ever set to true here, never reset.
		/// </summary>
		public bool IsLoadFinish()
		{
			if (!isLoadFinish) {
				if (IsLoadDone) {
					// hair check
					if (assetBundle != null && category == AvatarInfo.PartsCategory.Head) {
						GameObject createObj = base.Create();
						if (HasMaterialByName("hair_")) {
							ModelInfo.WithHair = true;
						}
						UnityEngine.Object.Destroy(createObj);
						obj = null;
					}

					isLoadFinish = true;
				}
			}
			return isLoadFinish;
		}
		public void OnLoadFinish()
		{
			
		}
		/// <summary>
		/// Applies the layer to the copies too, not only the main object.
		/// </summary>
		public override void SetLayer (int layer)
		{
			base.SetLayer (layer);
			foreach (GameObject subObj in subGameObjList) {
				ModelObject.ChangeLayer(subObj, layer);
			}
		}
		/// <summary>
		/// Needs obj already created. The texture name comes from the bundle's main asset name
		/// without "_prefab": a weapon "x_12_prefab" with texId 3 gives "x_12_03"; a hair type
		/// gives "hair_12"; other parts use "x_12". If the name has no underscore, LastIndexOf
		/// returns -1 and the whole stripped name follows "hair_".
		/// </summary>
		public void SetTexture(int texId)
		{
			bool setSuccess = false;
			bool hasMaterial = false;
			AssetBundle cacheAssetBundle = assetBundle as AssetBundle;
			string texName = string.Empty;
			if (cacheAssetBundle) {
				if (IsWeaponCategory()) {
					texName = cacheAssetBundle.mainAsset.name.Replace("_prefab", string.Empty);
					texName = texName + "_" + string.Format("{0:D2}", texId);
				} else if (category == AvatarInfo.PartsCategory.HairType) {
					texName = cacheAssetBundle.mainAsset.name.Replace("_prefab", string.Empty);
					texName = "hair_" + texName.Substring(texName.LastIndexOf("_") + 1);
				} else {
					texName = cacheAssetBundle.mainAsset.name.Replace("_prefab", string.Empty);
				}
				Texture tex = cacheAssetBundle.Load(texName, typeof(Texture)) as Texture;
				if (tex) {
					MeshRenderer[] meshRenderers = obj.GetComponentsInChildren<MeshRenderer>(false);
					// Every material with a main texture in active mesh renderers gets the loaded
					// texture; the warning below fires only when no such material existed or the
					// texture was not found.
					foreach (MeshRenderer meshRenderer in meshRenderers) {
						foreach (Material material in meshRenderer.materials) {
							if (material.mainTexture != null) {
								if (material.mainTexture.name != tex.name) {
									hasMaterial = true;
								} else {
									setSuccess = true;
								}
								material.mainTexture = tex;
							}
						}
					}
				}
			}

			if (!hasMaterial && !setSuccess) {
				Log.Warning("[PartsModelData] Failed SetTexture - " + texName);
			}
		}
		/// <summary>
		/// Routed through the named variant with null so the colour is also stored in
		/// ModelInfo.Color.
		/// </summary>
		public override void SetMaterialColor (Color color)
		{
			SetMaterialColorInName(null, color);
		}
		/// <summary>
		/// A null or empty name colours all materials, otherwise only matching ones; the stored
		/// colour is what Create applies later.
		/// </summary>
		public override void SetMaterialColorInName (string name, Color color)
		{
			if (string.IsNullOrEmpty(name)) {
				base.SetMaterialColor(color);
			} else {
				base.SetMaterialColorInName(name, color);
			}
			ModelInfo.Color = color;
		}

		/// <summary>
		/// Both the position and the option value must match.
		/// </summary>
		public bool IsSameAttachPosition(AvatarInfo.AttachPosition position, int option)
		{
			if (ModelInfo.Position == position && ModelInfo.Option == option) {
				return true;
			} else {
				return false;
			}
		}
		
		/// <summary>
		/// Returns null with a warning when no bundle is loaded. Face positions create no object
		/// because their texture is applied in AttachFace, so obj is returned as it stands. Other
		/// positions are instantiated, named, layered, textured and coloured (Head colours only
		/// "hair_" materials), then left inactive until Attach turns them on.
		/// </summary>
		public override GameObject Create()
		{
			if (assetBundle == null) {
				Log.Warning("None Asset Bundle - " + ModelInfo.Position.ToString() + "," + ModelInfo.ModelId);
				return null;
			}
			switch (ModelInfo.Position) {
			case AvatarInfo.AttachPosition.FaceUp:
			case AvatarInfo.AttachPosition.FaceDown:
				break;
			default:
				base.Create();
				obj.name = ModelInfo.GetObjectName(sex);
				base.SetLayer(LayerMask.NameToLayer(AvatarObject.LAYER_NAME));
				SetTexture(ModelInfo.TextureId);
				if (category == AvatarInfo.PartsCategory.Head) {
					this.SetMaterialColorInName("hair_", ModelInfo.Color);
				} else {
					SetMaterialColor(ModelInfo.Color);
				}
				obj.SetActive(false);
				break;
			}
			return obj;
		}

		/// <summary>
		/// Needs a loaded bundle and a base model. Weapons take their own path whatever the
		/// position; left calf or forearm parts with ModelFlip 1 are mirrored, and armor is handed
		/// to the base model.
		/// </summary>
		public void Attach()
		{
			if (assetBundle == null) {
				return;
			}
			if (BaseModel == null) {
				return;
			}
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			if (IsWeaponCategory()) {
				AttachWeapon();
				return;
			}
			switch(position) {
			case AvatarInfo.AttachPosition.FaceUp:
			case AvatarInfo.AttachPosition.FaceDown:
				AttachFace();
				break;
			case AvatarInfo.AttachPosition.CalfLeft:
			case AvatarInfo.AttachPosition.ForearmLeft:
				if (ModelInfo.ModelFlip == 1) {
					AttachPositionLeft();
				} else {
					AttachDefault();
				}
				break;
			case AvatarInfo.AttachPosition.Armor:
				AttachArmor();
				break;
			default:
				AttachDefault();
				break;
			}
		}
		/// <summary>
		/// Reparents the existing object and its copies under the current base model's transforms.
		/// Setting Transform.parent keeps the world pose, so the local position, rotation and scale
		/// are saved and restored to keep the same offset on the new parent.
		/// </summary>
		public void AttachAgain()
		{
			if (obj == null) {
				Log.Warning("Not Attach Again - " + ModelInfo.Position);
				return;
			}
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			Transform[] trans = BaseModel.GetPositionTransform(position);
			Vector3 localPos = obj.transform.localPosition;
			Quaternion localRot = obj.transform.localRotation;
			Vector3 localScale = obj.transform.localScale;
			obj.transform.parent = trans[0];
			obj.transform.localPosition = localPos;
			obj.transform.localRotation = localRot;
			obj.transform.localScale = localScale;
			
			for (int i = 0; i < subGameObjList.Count; i++) {
				GameObject subObj = subGameObjList[i];
				AvatarInfo.AttachPosition subPosition = subAttachPosList[i];
				localPos = subObj.transform.localPosition;
				localRot = subObj.transform.localRotation;
				localScale = subObj.transform.localScale;
				subObj.transform.parent = BaseModel.GetPositionTransform(subPosition)[0];
				subObj.transform.localPosition = localPos;
				subObj.transform.localRotation = localRot;
				subObj.transform.localScale = localScale;
			}
		}
		/// <summary>
		/// Parents under the position's first transform at zero offset and 0.75 of the current
		/// local scale. On the right forearm a Punch weapon gets a fixed offset, and a clone weapon
		/// adds a copy on the left forearm, turned 180 degrees in yaw with z scale negated and the
		/// Punch x offset negated.
		/// </summary>
		private void AttachWeapon()
		{
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			WeaponObject.Types weaponType = ModelInfo.GetWeaponType();
			Vector3 localScale = obj.transform.localScale;
			Transform[] trans = BaseModel.GetPositionTransform(position);
			obj.name = ModelInfo.GetObjectName(sex);
			
			switch (position) {
			case AvatarInfo.AttachPosition.ForearmRight:
				obj.transform.parent = trans[0];
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
				obj.transform.localScale = localScale * 0.75f;
				obj.SetActive(true);
				if (weaponType == WeaponObject.Types.Punch) {
					obj.transform.localPosition = new Vector3(-4.379145f, -0.205155f, 0.8161061f);
				}
				if (ModelInfo.IsCloneWeapon() == true) {
					Transform[] leftTrans = BaseModel.GetPositionTransform(AvatarInfo.AttachPosition.ForearmLeft);
					GameObject other = UnityEngine.Object.Instantiate(obj) as GameObject;
					// The suffix uses the copy count before adding, so the first copy ends in
					// "_sub_0".
					other.name = ModelInfo.GetObjectName(sex) + "_sub_" + subGameObjList.Count;
					// Read from the copy, which already carries the 0.75 scaling.
					localScale = other.transform.localScale;
					other.transform.parent = leftTrans[0];
					other.transform.localPosition = Vector3.zero;
					other.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
					other.transform.localScale = Vector3.Scale(localScale,new Vector3(1.0f,1.0f,-1.0f));
					other.SetActive(true);
					subGameObjList.Add(other);
					subAttachPosList.Add(AvatarInfo.AttachPosition.ForearmLeft);
					if (weaponType == WeaponObject.Types.Punch) {
						other.transform.localPosition = new Vector3(4.379145f, -0.205155f, 0.8161061f);
					}
				}
				break;
			default:
				obj.transform.parent = trans[0];
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
				obj.transform.localScale = localScale * 0.75f;
				obj.SetActive(true);
				break;
			}
		}
		/// <summary>
		/// Face parts only hand the bundle's main asset, cast to Texture, to the base model; no
		/// GameObject is attached.
		/// </summary>
		private void AttachFace()
		{
			AssetBundle cacheAssetBundle = assetBundle as AssetBundle;
			if (cacheAssetBundle != null) {
				BaseModel.AttachFaceTexture(ModelInfo.Position, (Texture)cacheAssetBundle.mainAsset);
			}
		}
		/// <summary>
		/// Mirrors the part with a 180 degree yaw and a negated z scale. If an opposite position
		/// exists and the base model has no part of this category there, a copy is added on that
		/// side; it reads the already negated scale, so z scale s becomes -s on the original and s
		/// again on the copy.
		/// </summary>
		private void AttachPositionLeft()
		{
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			Vector3 localScale = obj.transform.localScale;
			Transform[] trans = BaseModel.GetPositionTransform(position);
			obj.transform.parent = trans[0];
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.Euler(new Vector3(obj.transform.localRotation.x, 180.0f, obj.transform.localRotation.z));
			obj.transform.localScale = Vector3.Scale(localScale,new Vector3(1.0f,1.0f,-1.0f));
			obj.SetActive(true);
			
			AvatarInfo.AttachPosition reversePosition = GetReversePosition();
			if (reversePosition != AvatarInfo.AttachPosition.None) {
				if (!BaseModel.Info.HasSamePartsCategoryWithPosition(category, reversePosition)) {
					GameObject subObj = UnityEngine.Object.Instantiate(obj) as GameObject;
					localScale = subObj.transform.localScale;
					subObj.transform.parent = BaseModel.GetPositionTransform(reversePosition)[0];
					subObj.transform.localPosition = Vector3.zero;
					subObj.transform.localRotation = Quaternion.Euler(new Vector3(subObj.transform.localPosition.x, 0.0f, subObj.transform.localPosition.z));
					subObj.transform.localScale = Vector3.Scale(localScale,new Vector3(1.0f,1.0f,-1.0f));
					subObj.SetActive(true);
					subGameObjList.Add(subObj);
					subAttachPosList.Add(reversePosition);
				}
			}
		}
		/// <summary>
		/// Armor is passed to the base model with its path, bundle, model id and texture id.
		/// </summary>
		private void AttachArmor()
		{
			string cacheFilePath = GetFilePath();
			AssetBundle cacheAssetBundle = (AssetBundle)assetBundle;
			BaseModel.AttachArmor(cacheFilePath, cacheAssetBundle, ModelInfo.ModelId, ModelInfo.TextureId);
		}
		/// <summary>
		/// The main object goes on the first transform; each further transform gets a copy turned
		/// 180 degrees with z scale negated. With three transforms, two copies are made, both
		/// recorded under the same position.
		/// </summary>
		private void AttachDefault()
		{
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			Vector3 localScale = obj.transform.localScale;
			Transform[] trans = BaseModel.GetPositionTransform(position);
			obj.transform.parent = trans[0];
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
			obj.transform.localScale = localScale;
			obj.SetActive(true);
			if (trans.Length > 1) {
				for (int i = 1; i < trans.Length; i++) {
					GameObject subObj = UnityEngine.Object.Instantiate(obj) as GameObject;
					localScale = subObj.transform.localScale;
					subObj.transform.parent = trans[i];
					subObj.transform.localPosition = Vector3.zero;
					subObj.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
					subObj.transform.localScale = Vector3.Scale(localScale,new Vector3(1.0f,1.0f,-1.0f));
					subObj.SetActive(true);
					subGameObjList.Add(subObj);
					subAttachPosList.Add(position);
				}
			}
		}
		/// <summary>
		/// Unparents the main object and keeps it, using the saved values so its local transform
		/// stays the same; every copy is destroyed and both lists are emptied.
		/// </summary>
		public void Detach()
		{
			if (obj != null) {
				Vector3 localPos = obj.transform.localPosition;
				Quaternion localRot = obj.transform.localRotation;
				Vector3 localScale = obj.transform.localScale;
				obj.transform.parent = null;
				obj.transform.localPosition = localPos;
				obj.transform.localRotation = localRot;
				obj.transform.localScale = localScale;
			}
			foreach (GameObject subObj in subGameObjList) {
				if (subObj!= null) {
					UnityEngine.Object.Destroy(subObj);
				}
			}
			subGameObjList.Clear();
			subAttachPosList.Clear();
		}

		/// <summary>
		/// Only BodyUpper forearms and BodyLower calves have an opposite side; every other case
		/// gives None.
		/// </summary>
		private AvatarInfo.AttachPosition GetReversePosition()
		{
			if (ModelInfo == null) {
				return AvatarInfo.AttachPosition.None;
			}
			if (category == AvatarInfo.PartsCategory.BodyUpper) {
				switch (ModelInfo.Position) {
				case AvatarInfo.AttachPosition.ForearmLeft:
					return AvatarInfo.AttachPosition.ForearmRight;
				case AvatarInfo.AttachPosition.ForearmRight:
					return AvatarInfo.AttachPosition.ForearmLeft;
				default:
					return AvatarInfo.AttachPosition.None;
				}
			}
			if (category == AvatarInfo.PartsCategory.BodyLower) {
				switch (ModelInfo.Position) {
				case AvatarInfo.AttachPosition.CalfLeft:
					return AvatarInfo.AttachPosition.CalfRight;
				case AvatarInfo.AttachPosition.CalfRight:
					return AvatarInfo.AttachPosition.CalfLeft;
				default:
					return AvatarInfo.AttachPosition.None;
				}
			}
			return AvatarInfo.AttachPosition.None;
		}
		
		private bool IsWeaponCategory()
		{
			switch (category) {
			case AvatarInfo.PartsCategory.WeaponMain:
			case AvatarInfo.PartsCategory.WeaponSub:
				return true;
			default:
				return false;
			}
		}
		private string GetFilePath()
		{
			string sexString = GetSexString();
			return ModelInfo.GetFilePath(sexString, category);
		}
		private string GetSexString()
		{
			string sexString = CharInfo.GetSexString(sex);
			return sexString;
		}

		/// <summary>
		/// Builds "chr/avatar/acce/&lt;folder&gt;/&lt;folder&gt;_&lt;sex&gt;_&lt;id&gt;" with the
		/// id padded to five digits: Head with id 42 gives ".../head/head_&lt;sex&gt;_00042".
		/// Shoulder and Root share the root folder; other positions return just the prefix.
		/// </summary>
		private string GetAccessoriesFilePath ()
		{
			string filePath = string.Empty;
			AvatarInfo.AttachPosition position = ModelInfo.Position;
			int num = ModelInfo.ModelId;
			filePath = "chr/avatar/acce/";
			switch(position) {
			case AvatarInfo.AttachPosition.Head:
				filePath += "head/head_" + BaseModel.Info.GetSexsString() + "_" + string.Format("{0:D5}", num);
				break;
			case AvatarInfo.AttachPosition.Waist:
				filePath += "waist/waist_" + BaseModel.Info.GetSexsString() + "_" + string.Format("{0:D5}", num);
				break;
			case AvatarInfo.AttachPosition.Shoulder:
			case AvatarInfo.AttachPosition.Root:
				filePath += "root/root_" + BaseModel.Info.GetSexsString() + "_" + string.Format("{0:D5}", num);
				break;
			case AvatarInfo.AttachPosition.CalfLeft:
			case AvatarInfo.AttachPosition.CalfRight:
				filePath += "calf/calf_" + BaseModel.Info.GetSexsString() + "_" + string.Format("{0:D5}", num);
				break;
			case AvatarInfo.AttachPosition.ForearmLeft:
			case AvatarInfo.AttachPosition.ForearmRight:
				filePath += "forearm/forearm_" + BaseModel.Info.GetSexsString() + "_" + string.Format("{0:D5}", num);
				break;
			default:
				break;
			}
			return filePath;
		}
		private void ChangeLayer(GameObject obj, int layer)
		{
		}
	}

	public bool IsReferenceOnly = false;
	/// <summary>
	/// One entry per ModelInfo, in the order of info.ModelInfoList; CloneObject pairs them by
	/// index.
	/// </summary>
	public List<PartsModelData> PartsDataList = new List<PartsModelData>();
	private AvatarInfo.PartsInfo info;
	private AvatarModel baseModel;
	/// <summary>
	/// isDone stays true until Load; isError is set only by a failed skin texture loader.
	/// </summary>
	private bool isDone = true;
	private bool isError = false;
	
	/// <summary>
	/// A loader is non-null while a download is pending; the asset is set from the cache in Load or
	/// from the loader in IsDone.
	/// </summary>
	private IAssetLoader skinUpLoader;
	private AssetBundle skinUpAsset;
	private IAssetLoader skinLowLoader;
	private AssetBundle skinLowAsset;
	
	private CharInfo.Sexs partsSex = CharInfo.Sexs.Male;
	
	public AvatarParts() { }
	public AvatarParts (AvatarModel _model, AvatarInfo.PartsInfo _partsInfo, CharInfo.Sexs _sex = CharInfo.Sexs.Male)
	{
		baseModel = _model;
		partsSex = _sex;
		if (baseModel != null) {
			partsSex = baseModel.Info.GetSex();
		}
		Create(_partsInfo);
	}

	/// <summary>
	/// The clone shares this object's loaded bundles instead of loading, has no skin loaders or
	/// assets, and keeps isDone true. _partsInfo.ModelInfoList needs at least as many entries as
	/// PartsDataList, since entry i is paired with model i.
	/// </summary>
	public AvatarParts CloneObject(AvatarModel _model, AvatarInfo.PartsInfo _partsInfo)
	{
		AvatarParts cloneData = new AvatarParts();
		cloneData.baseModel = _model;
		cloneData.info = _partsInfo;
		for (int i = 0; i < PartsDataList.Count; i++) {
			PartsModelData originData = PartsDataList[i];
			PartsModelData modelData = new PartsModelData();
			modelData.CopyData(cloneData, cloneData.info.ModelInfoList[i], originData);
			cloneData.PartsDataList.Add(modelData);
		}
		return cloneData;
	}
	
	/// <summary>
	/// Updates every part as well, so AttachAgain reparents onto the new model.
	/// </summary>
	public void SetBaseModel(AvatarModel model)
	{
		baseModel = model;
		
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.BaseModel = model;
		}
	}
	
	/// <summary>
	///   <para>初期化</para>
	/// </summary>
	private void Create(AvatarInfo.PartsInfo partsInfo)
	{
		// info is set first because the loop below reads info.Category.
		SetInfo(partsInfo);
		
		PartsDataList.Clear();
		foreach(AvatarInfo.ModelInfo modelInfo in partsInfo.ModelInfoList) {
			PartsModelData modelData = new PartsModelData(baseModel, modelInfo, info.Category, partsSex);
			PartsDataList.Add(modelData);
		}
	}
	
	/// <summary>
	/// Releases skin bindings on the base model before destroying the part objects.
	/// </summary>
	public void Destroy()
	{
		RemoveSkin();

		foreach (PartsModelData modelData in PartsDataList) {
			modelData.Destroy();
		}
		PartsDataList.Clear();
		info = null;
	}
	
	/// <summary>
	/// Only releases the bindings; the skin asset fields stay set, so AttachAgainParts can bind
	/// them again.
	/// </summary>
	public void RemoveSkin()
	{
		if (skinUpAsset != null && baseModel != null) {
			baseModel.ReleaseBodySkinUpper();
		}
		if (skinLowAsset != null && baseModel != null) {
			baseModel.ReleaseBodySkinLower();
		}
	}
	
	public void SetLayer (int layer)
	{
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.SetLayer(layer);
		}
	}
	
	public void SetInfo (AvatarInfo.PartsInfo _info)
	{
		info = _info;
	}
	public AvatarInfo.PartsInfo GetInfo ()
	{
		return info;
	}
	
	public bool IsTwoHandedWeapon ()
	{
		if (info != null && info.IsTwoHandedWeapon()) {
			return true;
		} else {
			return false;
		}
	}
	/// <summary>
	/// Returns true when partsInfo would clash with this entry. An armor set clashes with body
	/// parts; another set clashes with the body half whose skin number is zero or more. BodyUpper
	/// and BodyLower clash when both have skin numbers above zero, a hair type clashes with a head
	/// that has hair. Otherwise any shared position and option counts. info must be non-null here.
	/// </summary>
	public bool HasSameAttachPosition(AvatarInfo.PartsInfo partsInfo)
	{
		if (partsInfo == null) {
			return false;
		}
		switch (partsInfo.Category) {
		case AvatarInfo.PartsCategory.Set:
			if (partsInfo.IsArmorParts()) {
				if (info.IsAvatarBodyParts()) {
					return true;
				}
			} else {
				if (partsInfo.SkinUpTextureNumber >= 0 && info.Category == AvatarInfo.PartsCategory.BodyUpper) {
					return true;
				}
				if (partsInfo.SkinLowTextureNumber >= 0  && info.Category == AvatarInfo.PartsCategory.BodyLower) {
					return true;
				}
			}
			break;
		case AvatarInfo.PartsCategory.BodyUpper:
			if (partsInfo.SkinUpTextureNumber > 0 && info.Category == AvatarInfo.PartsCategory.BodyUpper && info.SkinUpTextureNumber > 0) {
				return true;
			}
			break;
		case AvatarInfo.PartsCategory.BodyLower:
			if (partsInfo.SkinLowTextureNumber > 0 && info.Category == AvatarInfo.PartsCategory.BodyLower && info.SkinLowTextureNumber > 0) {
				return true;
			}
			break;
		case AvatarInfo.PartsCategory.HairType:
			if (info.HasHeadWithHair()) {
				return true;
			}
			break;
		case AvatarInfo.PartsCategory.HairColor:
			if (info.Category == AvatarInfo.PartsCategory.HairColor) {
				return true;
			}
			break;
		default :
			break;
		}
		foreach (AvatarInfo.ModelInfo modelInfo in partsInfo.ModelInfoList) {
			if (HasSameAttachPosition(modelInfo.Position, modelInfo.Option)) {
				return true;
			}
		}
		return false;
	}
	public bool HasSameAttachPosition (AvatarInfo.AttachPosition position, int option)
	{
		// Stops scanning at the first null entry.
		foreach (PartsModelData modelData in PartsDataList) {
			if (modelData == null) {
				break;
			}
			if (modelData.IsSameAttachPosition(position, option)) {
				return true;
			}
		}
		return false;
	}
	public bool HasSameCategory (AvatarInfo.PartsCategory _category)
	{
		if (info == null) {
			return false;
		}
		if (info.Category == _category) {
			return true;
		}
		return false;
	}
	public bool HasSamePartsID (AvatarInfo.PartsCategory _category, int _id)
	{
		if (info.Category == _category && info.PartsId == _id) {
			return true;
		}
		return false;
	}
	public bool HasSameInfo (AvatarInfo.PartsInfo partsInfo)
	{
		return info.Equals(partsInfo);
	}
	
	/// <summary>
	/// Only the first part's object; null when the list is empty or nothing was created.
	/// </summary>
	public GameObject GetGameObject ()
	{
		if (PartsDataList.Count > 0) {
			return PartsDataList[0].obj;
		}
		return null;
	}
	
	public void SetActive (bool _active)
	{
		foreach (PartsModelData modelData in PartsDataList) {
			if (modelData.obj != null) {
				modelData.obj.SetActive(_active);
			}
		}
	}
	
	public void SetVisible(bool b)
	{
		foreach(PartsModelData modelData in PartsDataList) {
			modelData.SetVisible(b);
		}
	}
	public void SetMaterialColor(Color col)
	{
		SetMaterialColorInName(null, col);
	}
	public void SetMaterialColorInName(string name, Color col)
	{
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.SetMaterialColorInName(name, col);
		}
	}
	/// <summary>
	/// Flattens all parts' colours into one array; returns null when there are none.
	/// </summary>
	public Color[] GetMaterialColors()
	{
		ArrayList colors = new ArrayList();
		foreach (PartsModelData modelData in PartsDataList) {
			Color[] addColors = modelData.GetMaterialColors();
			if (addColors != null) {
				for (int i = 0; i < addColors.Length; i++) {
					colors.Add(addColors[i]);
				}
			}
		}
		if (colors.Count > 0) {
			return colors.ToArray(typeof(Color)) as Color[];
		}
		return null;
	}

	/// <summary>
	/// Skin textures load first for body and set categories, then every part starts loading; both
	/// flags are reset for the next IsDone polling.
	/// </summary>
	public void Load ()
	{
		switch (info.Category) {
		case AvatarInfo.PartsCategory.BodyUpper:
		case AvatarInfo.PartsCategory.BodyLower:
		case AvatarInfo.PartsCategory.Set:
			LoadSkinTexture();
			break;
		default:
			break;
		}

		foreach (PartsModelData modelData in PartsDataList) {
			modelData.Load();
		}
		isDone = false;
		isError = false;
	}
	private void LoadSkinTexture()
	{
		switch (info.Category) {
		case AvatarInfo.PartsCategory.BodyUpper:
			LoadSkinUpperTexture();
			break;
		case AvatarInfo.PartsCategory.BodyLower:
			LoadSkinLowerTexture();
			break;
		case AvatarInfo.PartsCategory.Set:
			LoadSkinUpperTexture();
			LoadSkinLowerTexture();
			break;
		default:
			break;
		}
	}
	/// <summary>
	/// A skin number of zero or less means no skin texture; a cached bundle is used at once,
	/// otherwise a loader is kept for IsDone.
	/// </summary>
	private void LoadSkinUpperTexture()
	{
		if (info.SkinUpTextureNumber <= 0) {
			return;
		}
		string filePath = GetSkinTexturePath(AvatarInfo.PartsCategory.BodyUpper);
		if (!string.IsNullOrEmpty(filePath)) {
			AssetBundle cacheAssetBundle = ResourceManager.FindAssetBundle(filePath);
			if (cacheAssetBundle == null) {
				skinUpLoader = ResourceManager.LoadAssetCacheOrDownload(filePath);
			} else {
				ResourceManager.UseAssetBundle(filePath, cacheAssetBundle);
				skinUpAsset = cacheAssetBundle;
			}
		}
	}
	private void LoadSkinLowerTexture()
	{
		if (info.SkinLowTextureNumber <= 0) {
			return;
		}
		string filePath = GetSkinTexturePath(AvatarInfo.PartsCategory.BodyLower);
		if (!string.IsNullOrEmpty(filePath)) {
			AssetBundle cacheAssetBundle = ResourceManager.FindAssetBundle(filePath);
			if (cacheAssetBundle == null) {
				skinLowLoader = ResourceManager.LoadAssetCacheOrDownload(filePath);
			} else {
				ResourceManager.UseAssetBundle(filePath, cacheAssetBundle);
				skinLowAsset = cacheAssetBundle;
			}
		}
	}
	
	/// <summary>
	/// Upper skin number 7 gives "chr/avatar/skin/body_&lt;sex&gt;_00007"; lower gives "leg_"
	/// instead; other categories give an empty path.
	/// </summary>
	private string GetSkinTexturePath (AvatarInfo.PartsCategory category)
	{
		string filePath = "chr/avatar/skin/";
		string sex = CharInfo.GetSexString(partsSex);
		switch(category) {
		case AvatarInfo.PartsCategory.BodyUpper:
			filePath += "body_" + sex + "_" + string.Format("{0:D5}", info.SkinUpTextureNumber);
			break;
		case AvatarInfo.PartsCategory.BodyLower:
			filePath += "leg_" + sex + "_" + string.Format("{0:D5}", info.SkinLowTextureNumber);
			break;
		default :
			filePath = string.Empty;
			break;
		}
		return filePath;
	}
	
	/// <summary>
	/// Polled after Load. Each finished skin loader is handled once, then removed and nulled so
	/// later polls skip it; any pending loader returns false. A loader error sets isError but still
	/// counts as finished. After the skins, every part must report finished before isDone latches
	/// true.
	/// </summary>
	public bool IsDone ()
	{
		if (!isDone) {
			if (skinUpLoader != null) {
				if (skinUpLoader.IsDone) {
					if (skinUpLoader.IsError) {
						isError = true;
					} else {
						// A null asset is not registered with the resource manager.
						skinUpAsset = skinUpLoader.GetAsset as AssetBundle;
						if (skinUpAsset != null) {
							ResourceManager.UseAssetBundle(skinUpLoader.Name, skinUpAsset);
						}
					}
		            ResourceManager.RemoveActiveAssetLoader(skinUpLoader, false);
					skinUpLoader = null;
				} else {
					return false;
				}
			}
			if (skinLowLoader != null) {
				if (skinLowLoader.IsDone) {
					if (skinLowLoader.IsError) {
						isError = true;
					} else {
						skinLowAsset = skinLowLoader.GetAsset as AssetBundle;
						if (skinLowAsset != null) {
							ResourceManager.UseAssetBundle(skinLowLoader.Name, skinLowAsset);
						}
					}
		            ResourceManager.RemoveActiveAssetLoader(skinLowLoader, false);
					skinLowLoader = null;
				} else {
					return false;
				}
			}
			foreach (PartsModelData modelData in PartsDataList) {
				if (modelData.IsLoadFinish() == false) {
					return false;
				}
			}
			isDone = true;
		}
		return isDone;
	}
	
	public bool IsError()
	{
		return isError;
	}
	/// <summary>
	/// Forwards to each part; the part handler does nothing.
	/// </summary>
	public void OnLoadFinish()
	{
		foreach (PartsModelData partsData in PartsDataList) {
			partsData.OnLoadFinish();
		}
	}

	/// <summary>
	/// Call only after IsDone returns true: objects are created first, then attached.
	/// </summary>
	public void Attach ()
	{
		CreateModel();
		AttachModel();
	}
	public void Detach ()
	{
		DetachParts();
	}
	public void AttachAgain()
	{
		AttachAgainParts();
	}

	public void CreateModel()
	{
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.Create();
		}
	}
	/// <summary>
	/// Skin textures are bound to the base model before the part objects are attached.
	/// </summary>
	public void AttachModel ()
	{
		if (skinUpAsset != null) {
			baseModel.BindBodySkinAsset(AvatarInfo.PartsCategory.BodyUpper, skinUpAsset);
		}
		if (skinLowAsset != null) {
			baseModel.BindBodySkinAsset(AvatarInfo.PartsCategory.BodyLower, skinLowAsset);
		}
		foreach (PartsModelData partsData in PartsDataList) {
			partsData.Attach();
		}
	}
	private void DetachParts ()
	{
		RemoveSkin();
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.Detach();
		}
	}
	/// <summary>
	/// Binds the kept skin assets again, then reparents each part onto the current base model.
	/// </summary>
	private void AttachAgainParts()
	{
		if (skinUpAsset != null) {
			baseModel.BindBodySkinAsset(AvatarInfo.PartsCategory.BodyUpper, skinUpAsset);
		}
		if (skinLowAsset != null) {
			baseModel.BindBodySkinAsset(AvatarInfo.PartsCategory.BodyLower, skinLowAsset);
		}
		
		foreach (PartsModelData modelData in PartsDataList) {
			modelData.AttachAgain();
		}
	}
}

/*
 * Builds and manages a player avatar made of a base body, an optional armor body and a list of
 * attached parts such as weapons, hair and head gear. LoadModel finds or starts loading the base
 * body bundle, creates every part, starts its load and registers ProcessAvatarLoad with Main; that
 * method returns false until the body object exists and every part is done, then attaches the
 * parts. After loading, Attach, AttachParts, RemoveParts and AttachArmor keep Info's parts list
 * and partsList in step. Attach, AttachParts and AttachArmor end in UpdateBodyModel, which picks
 * armorBody or avatarBody as currentBody and moves the weapons onto it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AvatarModel
{

    /// <summary>
    /// Child names given to the bodies in ProcessAvatarLoad and AttachArmor; CloneObject finds the
    /// bodies under the root by these names, so both uses must stay in step.
    /// </summary>
    private const string BODY_NAME_AVATAR = "AvatarBody";
    private const string BODY_NAME_ARMOR = "ArmorBody";

    /// <summary>
    /// Parent of both body objects; LoadModel creates one named "Avatar" when none was given, and
    /// Destroy keeps it.
    /// </summary>
    private GameObject rootGameObj;

    /// <summary>
    /// Whichever of avatarBody or armorBody is in use; UpdateBodyModel compares its old and new
    /// value to decide whether to restart idling and reattach weapons.
    /// </summary>
    private Torteza.ea.CharObject currentBody;
    private AvatarBaseBody avatarBody;
    private Torteza.ea.CharObject armorBody;

    /// <summary>
    /// Textures of the body_ and leg_ materials, captured in ProcessAvatarLoad right after the base
    /// body object is created.
    /// </summary>
    private Texture avatarUpperTex;
    private Texture avatarLowerTex;

	/// <summary>
	/// Set by ProcessAvatarLoad once all parts have finished, even when one failed; isLoadError
	/// tells the two cases apart.
	/// </summary>
	private bool isLoadDone=false;
	private bool isLoadError=false;
	/// <summary>
	/// Latches IsLoadDoneParts so OnLoadFinish runs on each part once per load.
	/// </summary>
	private bool isLoadEndParts=false;

	/// <summary>
	/// Attach inserts at the front and FindPartsOneByPosition returns the first match, so after
	/// Attach the newest part at a position is the one found.
	/// </summary>
	private List<AvatarParts> partsList = new List<AvatarParts>();
    private AvatarColorTable colorTable;
	
    /// <summary>
    /// Bone paths per attach position for GetPositionTransform; the face positions map to null, and
    /// positions not listed here, such as Armor, also give null there.
    /// </summary>
    private static Dictionary<AvatarInfo.AttachPosition, string[]> attachNameTable = new Dictionary<AvatarInfo.AttachPosition, string[]>(){
																{AvatarInfo.AttachPosition.WeaponLeft,			new string[] {"ch1:bone/ch1:item_Hand_0_L"}},
																{AvatarInfo.AttachPosition.WeaponRight,			new string[] {"ch1:bone/ch1:item_Hand_0_R"}},
																{AvatarInfo.AttachPosition.FaceUp,				null },
																{AvatarInfo.AttachPosition.FaceDown,			null },	
																{AvatarInfo.AttachPosition.Hair,				new string[] {"ch1:bone/ch1:head"}},
																{AvatarInfo.AttachPosition.Head,				new string[] {"ch1:bone/ch1:head"}},
																{AvatarInfo.AttachPosition.Shoulder,			new string[] {"ch1:bone/ch1:root"}},
																{AvatarInfo.AttachPosition.Waist,				new string[] {"ch1:bone/ch1:waist"}},
																{AvatarInfo.AttachPosition.Root,				new string[] {"ch1:bone/ch1:root"}},
																{AvatarInfo.AttachPosition.CalfLeft,			new string[] {"ch1:bone/ch1:calf_L"}},
																{AvatarInfo.AttachPosition.CalfRight,			new string[] {"ch1:bone/ch1:calf_R"}},
																{AvatarInfo.AttachPosition.ForearmLeft,			new string[] {"ch1:bone/ch1:forearm_L"}},
																{AvatarInfo.AttachPosition.ForearmRight,		new string[] {"ch1:bone/ch1:forearm_R"}},					
															};
	
	/// <summary>
	/// Material name fragments for GetFaceMaterial; only FaceUp and FaceDown are keys, and the
	/// dictionary indexer throws KeyNotFoundException for any other position.
	/// </summary>
	private static Dictionary<AvatarInfo.AttachPosition, string> faceMaterialWordTable = new Dictionary<AvatarInfo.AttachPosition, string>(){
																{AvatarInfo.AttachPosition.FaceUp,"_a"},
																{AvatarInfo.AttachPosition.FaceDown,"_b"}																
															};

    //
    // コンストラクタ
    //
    public AvatarModel()
    {
        // Both constructors take the shared color table that turns hair color numbers into colors.
        colorTable = AvatarColorTable.GetInstance();
    }

    public AvatarModel(GameObject _rootGameObj)
    {
        // A root given here becomes the parent of the bodies created later, and LoadModel then
        // skips making its own.
        rootGameObj = _rootGameObj;
        colorTable = AvatarColorTable.GetInstance();
    }

    #region プロパティ
    /// <summary>
    /// Set by LoadModel or CloneObject; Attach, the Remove methods and UpdateBodyModel all read it,
    /// so it must be set before any of them runs.
    /// </summary>
    public AvatarInfo Info { get; private set; }
    #endregion プロパティ

    //
    // 自分自身のクローン作成
    //
    public AvatarModel CloneObject(GameObject rootGameObj, AvatarInfo _info)
    {
        AvatarModel model = new AvatarModel();

        model.rootGameObj = rootGameObj;
        model.Info = _info;

        // The clone wraps an existing body instead of loading one: an active armor child makes it
        // wrap the armor, otherwise it wraps the avatar body child, and that body becomes its
        // currentBody.
        Transform armorTransform = rootGameObj.transform.FindChild(BODY_NAME_ARMOR);
        Transform avatarTransform = rootGameObj.transform.FindChild(BODY_NAME_AVATAR);

        if (armorTransform != null && armorTransform.gameObject.activeSelf)
        {
            model.armorBody = new Torteza.ea.CharObject();
            model.armorBody.Info = _info.PlayerInfo;
            model.armorBody.SetGameObject(armorTransform.gameObject);
            model.currentBody = model.armorBody;
        }
        else
        {
            model.avatarBody = new AvatarBaseBody();
            model.avatarBody.Info = _info.PlayerInfo;
            model.avatarBody.SetGameObject(avatarTransform.gameObject);
            model.currentBody = model.avatarBody;
        }

        // Parts are paired by index, partsList[i] of this model with _info.PartsList[i], so the
        // info list must follow the same order and be at least as long.
        for (int i = 0; i < partsList.Count; i++)
        {
            AvatarParts parts = partsList[i];
            AvatarInfo.PartsInfo info = _info.PartsList[i];
            model.partsList.Add(parts.CloneObject(model, info));
        }

        return model;
    }

	//
	// 破棄
	//
	public void Destroy()
	{
		// Reference-only parts are not destroyed, only stripped of their skin; all other parts are
		// destroyed.
		foreach (AvatarParts parts in this.partsList)
		{
            if (!parts.IsReferenceOnly)
            {
			    parts.Destroy ();
            }
            else
            {
                parts.RemoveSkin();
            }
		}

        // Both bodies are cleared and dropped but Info and rootGameObj are kept, which is what
        // lets ReloadModel call LoadModel(Info) right afterwards.
        if (armorBody != null)
        {
            armorBody.Clear();
            armorBody = null;
        }

        if (avatarBody != null)
        {
            avatarBody.Clear();
            avatarBody = null;
        }

        currentBody = null;
        partsList.Clear();
	}
	
    //--------------------------------------
    //！ 基礎ボディ取得
    //--------------------------------------
    public Torteza.ea.CharObject GetBaseBody()
    {
        return currentBody;
    }

	//
	// 装着する.
	//
	public void Attach(AvatarParts parts, AvatarInfo.PartsInfo partsInfo)
	{
		// A weapon first removes every part of its own category, before the position check below.
		if (partsInfo.IsWeaponCategory())
		{
			RemoveCategoryParts(partsInfo.Category);
		}
		
		// 同じポジションに何かついていれば外す
		AvatarParts[] polyParts = this.FindPartsAllByPosition(partsInfo);
        // Null means nothing occupies the position; each hit goes through RemoveParts so Info and
        // partsList stay in step.
        if (polyParts != null)
        {
            foreach (AvatarParts tmpParts in polyParts)
            {
                this.RemoveParts(tmpParts.GetInfo());
            }
        }
		
		// もし装備していたら鎧を外す
		if (Info.HasArmorParts())
		{
			// Equipping a body or face part while armor is worn removes the armor, which switches
			// the model back to the avatar body through UpdateBodyModel.
			if (partsInfo.IsAvatarBodyParts() || partsInfo.IsAvatarFaceParts())
			{
				RemoveArmorParts();
			}
		}
        // A two-handed weapon clears both hands; otherwise a two-handed part found first at
        // WeaponLeft is removed, so it never stays next to the new part.
        if (partsInfo.IsTwoHandedWeapon())
        {
            RemoveWeaponParts();
        }
        else if (IsEquipTwoHandedWeapon())
        {
            AvatarParts targetTwoParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponLeft, 0);
            RemoveParts(targetTwoParts.GetInfo());
        }
        
        // 情報をリストにマージ（重複を解消しながら）
		Info.ReplacePartsInfoOne(partsInfo);
		
		// パーツリストへ追加
		this.partsList.Insert(0, parts);
		
		// 該当箇所に装着
		parts.Attach();
        
        // Order matters: UpdateHeadParts reads the current hair color for the head gear before
        // hair color is reapplied and the body is reselected.
        UpdateHeadParts();
        UpdateHairColor();
		UpdateBodyModel();
	}

    //
    // 頭防具に合わせて髪の表示を更新する
    //
    private void UpdateHeadParts()
    {
        // 頭防具を装備していたら"髪"を外す。なければ表示
        AvatarInfo.PartsInfo headPartsInfo = Info.GetHeadWithHairPartsInfo();

        // The hair color is read from the hair part before it is hidden and stored on the head
        // gear's info, so the head gear keeps the hair color.
        if (headPartsInfo != null)
        {
            headPartsInfo.SetModelColor(GetHairColor());
            SetVisibleHair(false);
        }
        else
        {
            SetVisibleHair(true);
        }
    }
    //
    // ロードなしに装着情報の色を反映させる処理
    //
    private void UpdateHairColor()
    {
        AvatarInfo.PartsInfo partsInfo = Info.FindPartsOneByCategory(AvatarInfo.PartsCategory.HairColor);
        // Without a HairColor entry nothing changes; otherwise its color number is looked up in
        // the shared table and applied to the hair and head parts.
        if (partsInfo != null)
        {
            Color color = colorTable.GetColor(partsInfo.PartsColorNumber);
            this.SetHairColor(color);
        }
    }

    public bool IsEquipTwoHandedWeapon()
    {
        // Only the first part at WeaponLeft with option 0 is checked for being two-handed.
        AvatarParts targetTwoParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponLeft, 0);
        if (targetTwoParts != null && targetTwoParts.IsTwoHandedWeapon())
        {
            return true;
        }

        return false;
    }

	//
	// パーツの取り外し.
	//
	public void RemoveParts(AvatarInfo.PartsInfo partsInfo)
	{
        // The part is matched by its info; an info with no matching part does nothing, so Info is
        // not changed either.
        AvatarParts parts = FindPartsByInfo(partsInfo);
		
		if (parts != null)
		{
			// Armor goes through RemoveArmorParts, which removes the part at the Armor position
			// rather than looking up this info again.
			if (partsInfo.IsArmorParts())
			{
				RemoveArmorParts();
			}
			else
			{
                // 情報リストから削除
				Info.RemovePartsInfo(parts.GetInfo());
                
                // Reference-only parts are only detached here, while Destroy strips their skin
                // instead.
                if (!parts.IsReferenceOnly)
                {
                    parts.Destroy();
                }
                else
                {
                    parts.Detach();
                }
                
                // パーツリストから削除

                partsList.Remove(parts);
                UpdateBodyModel();
            }
		}
	}

    //
    // パーツのカテゴリを指定して削除.
    //
	public void RemoveCategoryParts(AvatarInfo.PartsCategory category)
	{	
		// Matches are copied into an array first, so RemoveParts can change partsList while this
		// loop runs without breaking the enumeration.
		AvatarParts[] parts = FindPartsByCategoryAll(category);
        if (parts != null)
        {
            foreach (AvatarParts tmpParts in parts)
            {
                this.RemoveParts(tmpParts.GetInfo());
            }
        }
	}
	
    //
    // 武器を外す
    //
    public void RemoveWeaponParts()
    {
		// Only the first part found at each hand is removed.
		AvatarParts leftParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponLeft, 0);
        AvatarParts rightParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponRight, 0);

        if (leftParts != null) { RemoveParts(leftParts.GetInfo()); }
        if (rightParts != null) { RemoveParts(rightParts.GetInfo()); }
    }

    //
    // 武器の表示を切り替える
    //
    public void SetVisibleWeaponParts(bool _visible)
    {
        // Changes visibility only; the parts stay attached and in both lists.
        AvatarParts leftParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponLeft, 0);
        AvatarParts rightParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.WeaponRight, 0);

        if (leftParts != null) { leftParts.SetVisible(_visible); }
        if (rightParts != null) { rightParts.SetVisible(_visible); }
    }

	
	//
	// ロードを開始する.
	//
    public void LoadModel(AvatarInfo _info, bool withUnload = true)
	{
        this.Info = _info;
        // A root is made only when none was given or kept, so reloads reuse the same root.
        if (null == rootGameObj)
        {
            rootGameObj = new GameObject();
            rootGameObj.name = "Avatar";
        }
		// Body and part loads are started here; ProcessAvatarLoad attaches the parts later once
		// everything is ready.
		LoadBaseBodyModel(withUnload);
        LoadPartsModel();
		
		// The flags are reset before registering, so a caller polling IsLoadDone sees false until
		// ProcessAvatarLoad finishes.
		this.isLoadDone = false;
		this.isLoadError = false;

        // ProcessAvatarLoad returns true once loading has ended, with or without error.
        Main.RegistProceses(ProcessAvatarLoad);
    }

    //
    // 再読み込みする.
    //
    public void ReloadModel()
    {
        // Without Info there is nothing to rebuild; Destroy keeps Info and rootGameObj, so the
        // same description is loaded again under the same root.
        if (Info == null) return;
        Info.Refresh();
        Destroy();
        LoadModel(Info);
    }

    public bool IsLoadDone()
    {
        return this.isLoadDone;
    }

    public bool IsLoadError()
    {
        return this.isLoadError;
    }

    public GameObject GetBoneHeadObject()
    {
        // Null before a body exists and after Destroy.
        if (currentBody != null)
        {
            return currentBody.GetBoneHeadObject();
        }

        return null;
    }

    //
    // マテリアルのカラー番号を取得する.
    //
    public Color[] GetMaterialColors(AvatarInfo.AttachPosition _position)
    {
        Color[] materialColors = null;

        // Reads only the first part at the position; null when none is attached.
        AvatarParts parts = FindPartsOneByPosition(_position, 0);
        if (parts != null)
        {
            return parts.GetMaterialColors();
        }

        return materialColors;
    }

    //
    // 髪の色を設定する.
    //
    public void SetHairColor(Color col)
    {
        //髪
		AvatarParts hairParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.Hair, 0);
		// The hair part gets the color as a whole; the head part gets it only through the hair_
		// name filter.
		if (hairParts != null)
		{
			hairParts.SetMaterialColor(col);
		}
		
		//頭から生えている部分
		AvatarParts headParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.Head, 0);
		if (headParts != null)
		{
			headParts.SetMaterialColorInName("hair_",col);
		}
    }
	
	public Color GetHairColor()
	{
		// White when no hair part is attached; otherwise the first material color, e.g. a hair
		// part with colors {red, black} gives red.
		Color hairColor = Color.white;
		
		Color[] colors = GetMaterialColors(AvatarInfo.AttachPosition.Hair);
        if (colors != null)
        {
		    hairColor = colors[0];
        }
		return hairColor;
	}

	public void SetVisibleHair(bool b)
	{
		// Acts only while the avatar body is current; with armor the hair part is left as it is.
		if ( currentBody == avatarBody){
			// 表示・非表示を切り替える
			AvatarParts hairParts = FindPartsOneByPosition(AvatarInfo.AttachPosition.Hair, 0);
			if (hairParts != null)
			{
				hairParts.SetActive( b);
			}
		}
	}

    //
    // アバターボディのマテリアル取得.
    //
    private Material GetBodyUpperMaterial()
    {
        // Both body material lookups read avatarBody, so callers need it set; body_ selects the
        // upper half and leg_ the lower.
        Material material = avatarBody.FindMaterialByNameInSkinMesh("body_");
        return material;
    }

    private Material GetBodyLowerMaterial()
    {
        Material material = avatarBody.FindMaterialByNameInSkinMesh("leg_");
        return material;
    }

    //
    // 体スキンの付け替え
    //
    public void BindBodySkinAsset(AvatarInfo.PartsCategory _category, AssetBundle _skinAsset)
    {
        // Returns early without a current body, or when the bundle's main asset is not a Texture.
        if (currentBody == null)
        {
            return;
        }

        Texture assetTexture = _skinAsset.mainAsset as Texture;
        if (assetTexture == null)
        {
            return;
        }
        Material matuse = null;     

        // Only BodyUpper and BodyLower change anything, and the texture goes onto the avatar
        // body's material even while armor is current.
        switch (_category)
        {
            case AvatarInfo.PartsCategory.BodyUpper:
                matuse = GetBodyUpperMaterial();
                break;
            case AvatarInfo.PartsCategory.BodyLower:
                matuse = GetBodyLowerMaterial();
                break;
            default:
                break;
        }

        if (matuse != null)
        {
            matuse.mainTexture = assetTexture;
        }
    }

    //
    // 体のスキンを初期値に戻す
    //
    public void ReleaseBodySkinAsset(AvatarInfo.PartsCategory _category)
    {
        // Other categories are ignored; the avatar body does the reset itself.
        if (avatarBody == null)
        {
            return;
        }
        switch (_category)
        {
            case AvatarInfo.PartsCategory.BodyUpper:
                ReleaseBodySkinUpper();
                break;
            case AvatarInfo.PartsCategory.BodyLower:
                ReleaseBodySkinLower();
                break;
            default:
                break;
        }
    }

    public void ReleaseBodySkinUpper()
    {
        if (avatarBody == null)
        {
            return;
        }
        avatarBody.InitializeSkinUp();
    }

    public void ReleaseBodySkinLower()
    {
        if (avatarBody == null)
        {
            return;
        }
        avatarBody.InitializeSkinLow();
    }
	
	//
	// 装着ポジションからパーツを検索.
	//
	private AvatarParts FindPartsOneByPosition(AvatarInfo.AttachPosition position, int option)
	{
		// First match in list order wins; option is passed straight to each part's own position
		// check.
		foreach (AvatarParts parts in this.partsList)
		{
			if (parts.HasSameAttachPosition(position, option))
			{
				return parts;
			}
		}

		return null;
	}
    
    //
    // 装着ポジションからパーツを検索.
    //
    private AvatarParts[] FindPartsAllByPosition(AvatarInfo.PartsInfo partsInfo)
    {
        // Returns null rather than an empty array, both for a null info and when nothing matches;
        // callers test for null.
        if (partsInfo == null)
        {
            return null;
        }

        // リストで検索かける
        List<AvatarParts> list = new List<AvatarParts>();

        foreach (AvatarParts parts in this.partsList)
        {
            if (parts.HasSameAttachPosition(partsInfo))
            {
                list.Add(parts);
            }
        }

        if (list.Count > 0)
        {
            return list.ToArray();
        }
        return null;
    }


    private AvatarParts FindPartsByCategoryOne(AvatarInfo.PartsCategory _category)
    {
        // Returns the first part of the category, or null.
        ArrayList tmpList = new ArrayList();
        foreach (AvatarParts parts in this.partsList)
        {
            if (parts.HasSameCategory(_category))
            {
                return parts;
            }
        }
        return null;
    }

    private AvatarParts[] FindPartsByCategoryAll(AvatarInfo.PartsCategory _category)
    {
        // Same null-for-empty rule as FindPartsAllByPosition; the ArrayList is turned into a typed
        // array for the callers.
        ArrayList tmpList = new ArrayList();
        foreach (AvatarParts parts in this.partsList)
        {
            if (parts.HasSameCategory(_category))
            {
                tmpList.Add(parts);
            }
        }
        if (tmpList.Count > 0)
        {
            return (AvatarParts[])tmpList.ToArray(typeof(AvatarParts));
        }
        return null;
    }
	
	private AvatarParts FindPartsByID(AvatarInfo.PartsCategory _category, int _id)
	{
		// Category and id must both match; the first hit wins.
		foreach (AvatarParts parts in this.partsList)
		{
			if (parts.HasSamePartsID(_category, _id))
			{
				return parts;
			}
		}
		
		return null;
	}

	private AvatarParts FindPartsByInfo(AvatarInfo.PartsInfo partsInfo)
	{
		// Whether a part belongs to the info is decided by the part's HasSameInfo; the first hit
		// wins.
		foreach (AvatarParts parts in this.partsList)
		{
			if (parts.HasSameInfo(partsInfo))
			{
				return parts;
			}
		}
		
		return null;
	}
	
	//
	// ベースボディのロード
	//
	private void LoadBaseBodyModel(bool withUnload)
	{	
        string filePath = string.Empty;
        filePath += "chr/avatar/body/body_";
        filePath += this.Info.GetSexsString() + "_00000";


        // An already loaded bundle is handed to the body at once and marked in use; otherwise a
        // cached or downloaded loader is given to the body, which reports IsLoadDone later.
        AssetBundle tmpBundle = Torteza.Resource.ResourceManager.FindAssetBundle(filePath);

        if( tmpBundle)
        {
            this.avatarBody = new AvatarBaseBody();
			this.avatarBody.Info = Info.PlayerInfo;
            avatarBody.SetEnabledUnloadOnLoadEnd(withUnload);

            avatarBody.SetData(tmpBundle);
            Torteza.Resource.ResourceManager.UseAssetBundle(filePath, tmpBundle);
        }
        else
        {
            Torteza.Resource.AssetLoader.IAssetLoader objectData = Torteza.Resource.ResourceManager.LoadAssetCacheOrDownload(filePath);

            this.avatarBody = new AvatarBaseBody(objectData);
			this.avatarBody.Info = Info.PlayerInfo;
            avatarBody.SetEnabledUnloadOnLoadEnd(withUnload);
        }

        // currentBody is set only when empty, so after Destroy the new avatar body becomes
        // current.
        if (currentBody == null)
        {
            currentBody = avatarBody;
        }
	}
	
	private void LoadPartsModel()
	{
		// Parts are appended without clearing the list, so LoadModel needs a fresh model or a
		// prior Destroy to avoid duplicates.
		foreach (AvatarInfo.PartsInfo partsInfo in this.Info.PartsList)
		{
			AvatarParts parts = new AvatarParts(this, partsInfo, Torteza.ea.CharInfo.Sexs.None);
			this.partsList.Add(parts);
		}
		
		// ロードスタート
		foreach (AvatarParts p in this.partsList)
		{
			// Every part is created before any load starts.
			p.Load();
		}
		
		// ロードフラグ初期化
		this.isLoadDone = false;
		
		// パーツの終了フラグ初期化
		this.isLoadEndParts = false;
	}


	//
	// パーツのロードが全て完了しているか.
	//
	private bool IsLoadDoneParts()
	{
		// Returns false while any part is still loading; the first call that finds all done runs
		// OnLoadFinish on each part and latches true. With no parts it is true on the first call.
		if (!this.isLoadEndParts)
		{	
			foreach (AvatarParts p in this.partsList)
			{
				if (! p.IsDone())
				{
					return false;
				}
			}
		
			foreach (AvatarParts p in this.partsList)
			{
				p.OnLoadFinish();
			}
			this.isLoadEndParts = true;
		}
		
		return this.isLoadEndParts;
	}

	//
	// パーツのロードがエラーになっているか.
	//
	private bool IsLoadErrorParts()
	{
		// Checked only after all parts are done; a single failing part fails the whole load.
		foreach (AvatarParts p in this.partsList)
		{
			if (p.IsError())
			{
				return true;
			}
		}
		
		return false;
	}
	
	//
	// パーツを装着する.
	//
	public void AttachParts(AvatarParts parts)
	{
        // Unlike Attach, nothing at the same position or category is removed and the part goes to
        // the end of the list; its info replaces the entry in Info before it is bound to this
        // model and attached.
        Info.ReplacePartsInfoOne(parts.GetInfo());
		parts.SetBaseModel(this);
		parts.AttachModel();
		this.partsList.Add(parts);

        // アバター表示に合わせて、アタッチパーツも影響を受けている為に明示的に更新を仕掛ける
        UpdateHeadParts();
        UpdateHairColor();
		
		// ベースモデルを切り替え
		UpdateBodyModel();
	}

	//
	// ベースモデルにパーツを装着させる.
	//
	private void AttachPartsList()
	{
		// With armor, two passes attach every other part first and the armor last.
		if ( Info.HasArmorParts())
		{
			// 鎧以外のパーツを装着してから鎧を装着する
			foreach (AvatarParts p in partsList)
			{
				if (!p.GetInfo().IsArmorParts())
				{
					p.Attach();
				}
			}
			foreach (AvatarParts p in partsList)
			{
				if (p.GetInfo().IsArmorParts())
				{
					p.Attach();
				}
			}
		}
		else{
			foreach (AvatarParts p in partsList)
			{
				p.Attach();
			}
		}
		// Hair color is reapplied after attaching, then UpdateBodyModel chooses the body in use.
		UpdateHairColor();

		// ベースモデルを切り替え
		UpdateBodyModel();
	}
	
	//
	// 顔部分の塗りテクスチャ装着
	//
	public void AttachFaceTexture(AvatarInfo.AttachPosition position, Texture texture)
	{
		// Nothing changes if the current body has no material for the fragment; position must be
		// FaceUp or FaceDown.
		Material mat = GetFaceMaterial(position);
		if (mat != null)
		{
			mat.mainTexture = texture;
		}
	}
	
	//
	// 鎧を装着する
	//
	public void AttachArmor(string filePath, AssetBundle bundle, int modelId, int textureNo)
	{
		// An existing armor body is cleared, with the weapons detached from it first.
		if (armorBody != null)
		{
            // 武器を外す
            DetachWeapon();
			this.armorBody.Clear();
            this.armorBody = null;
		}
		
		// idを分解
		string idString = string.Format("{0:D6}", modelId);
			
		// 該当の鎧に書き換え
		Torteza.ea.CharInfo info = new Torteza.ea.CharInfo();
		info.Sex = this.Info.GetSex();
		// modelId is padded to six digits; the first two give the job number and the rest the
		// cloth id, e.g. 31234 becomes "031234", job number 3 and cloth id 1234.
		info.Job = Torteza.ea.CharInfo.NoToJob( int.Parse(idString.Substring(0,2)));
		info.clothId = int.Parse(idString.Substring(2, idString.Length - 2));
		
		// ゲームオブジェクト作成
        this.armorBody = new Torteza.ea.CharObject();
        this.armorBody.Info = info;
		this.armorBody.SetData(bundle);
		// Created with the given texture number and put on the avatar layer, then on the root's
		// layer when a root exists.
		this.armorBody.Create(textureNo);
		this.armorBody.SetLayer(LayerMask.NameToLayer(AvatarObject.LAYER_NAME));
		
		// 非表示
		this.armorBody.SetVisible(false);
		
		// 影を非表示
        this.armorBody.SetVisibleShadow(false);
	
		// Hidden and shadowless here; UpdateBodyModel shows it only if Info has armor parts and
		// clears it otherwise, so the armor info must already be in Info.
		armorBody.PlayIdling(0.0f, false);
		
		// This name lets CloneObject find the armor body later.
		this.armorBody.obj.name = BODY_NAME_ARMOR;

        Torteza.Resource.ResourceManager.UseAssetBundle(filePath, bundle);

        if (this.rootGameObj != null)
        {
            this.armorBody.obj.transform.parent = this.rootGameObj.transform;
            this.armorBody.obj.transform.localPosition = Vector3.zero;
            this.armorBody.obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
            this.armorBody.obj.transform.localScale = Vector3.one;
            this.armorBody.SetLayer(rootGameObj.layer);
        }
		
		// 装着状態更新
		UpdateBodyModel();
	}
	
	//
	// 鎧を脱がす
	//
	private void RemoveArmorParts()
	{
		// Weapons are detached before the armor body is cleared; UpdateBodyModel then switches to
		// the avatar body and reattaches them there.
		AvatarParts parts = FindPartsOneByPosition(AvatarInfo.AttachPosition.Armor, 0);
		if (parts != null)
		{
			DetachWeapon();
            // 情報リストから削除
			Info.RemovePartsInfo(parts.GetInfo());
            // Reference-only armor is not destroyed, only taken out of Info and partsList.
            if (!parts.IsReferenceOnly)
            {
                parts.Destroy();
            }

			// パーツリストから削除
			partsList.Remove(parts);
		
			if (this.armorBody != null)
			{
				this.armorBody.Clear();
				this.armorBody = null;
			}
			
			// 装着状態更新
			UpdateBodyModel();
		}
	}
	
	//
	// ベースモデルを更新する
	//
	private void UpdateBodyModel()
	{	
		// The previous body is kept to detect a switch below.
		Torteza.ea.CharObject oldObj = currentBody;
		
		// With armor info but no armor body yet, currentBody stays as it was while the avatar body
		// is hidden.
		if (Info.HasArmorParts())
		{
			if (this.armorBody != null)
			{
				this.armorBody.obj.SetActive(true);
				this.armorBody.SetVisible(true);
				currentBody = this.armorBody;
			}
			
			avatarBody.obj.SetActive(false);
			avatarBody.SetVisible(false);
		}
		else
		{
			// もし鎧を外したのであれば装備マネージャーのオブジェクトを消して本体側を有効化
			if (this.armorBody != null)
			{
                // 武器を外す
                DetachWeapon();
				this.armorBody.Clear();
                this.armorBody = null;
			}
			
			avatarBody.obj.SetActive(true);
			avatarBody.SetVisible(true);
			currentBody = avatarBody;
		}
		
		// Only on a switch does idling restart from time 0 on the new body and do the weapons get
		// reattached to it.
		if( oldObj != currentBody){
			currentBody.PlayIdling(0.0f, false);
			AttachAgainWeapon();
		}
	
		if (this.currentBody != null)
		{
			this.currentBody.Info = Info.PlayerInfo;
		}
		
		// Runs on every call, so the body's weapon object follows the main weapon part even when
		// the body didn't switch.
		UpdateWeaponInfo();
	}
	
	//
	// 武器の装着を仕切り直す
	//
	private void AttachAgainWeapon()
	{
		// Only the first main weapon and the first sub weapon are reattached.
		AvatarParts mainWeaponParts = FindPartsByCategoryOne(AvatarInfo.PartsCategory.WeaponMain);
		if (mainWeaponParts != null)
		{
			mainWeaponParts.AttachAgain();
		}
		AvatarParts subWeaponParts = FindPartsByCategoryOne(AvatarInfo.PartsCategory.WeaponSub);
		if (subWeaponParts != null)
		{
			subWeaponParts.AttachAgain();
		}
	}
	
	//
	// 武器の情報を書き換える
	//
	private void UpdateWeaponInfo()
	{
        AvatarParts mainWeaponParts = FindPartsByCategoryOne(AvatarInfo.PartsCategory.WeaponMain);
		if (mainWeaponParts != null)
        {
            GameObject gameObject = mainWeaponParts.GetGameObject();
            // The weapon object is rebuilt only when the body's weapon object differs from the
            // part's, so repeated calls don't recreate it; its type comes from the part's info.
            if (gameObject != this.currentBody.GetWeaponGameObject())
            {
                this.currentBody.RemoveWeaponObject();
                
                Torteza.ea.WeaponObject weaponObject = new Torteza.ea.WeaponObject();
                weaponObject.Type = mainWeaponParts.GetInfo().GetWeaponType();
                weaponObject.SetGameObject(mainWeaponParts.GetGameObject());
                
                this.currentBody.SetWeaponObject(weaponObject);
            }
		}
	}
	
    //
    // 武器を剥がす
    //
    private void DetachWeapon()
    {
        // メイン武器
        AvatarParts mainWeaponParts = FindPartsByCategoryOne(AvatarInfo.PartsCategory.WeaponMain);
        // Only the first main weapon and the first sub weapon are detached.
        if (mainWeaponParts != null)
        {
            mainWeaponParts.Detach();
        }
        // サブ武器
        AvatarParts subWeaponParts = FindPartsByCategoryOne(AvatarInfo.PartsCategory.WeaponSub);
        if (subWeaponParts != null)
        {
            subWeaponParts.Detach();
        }
    }


	//
	// 顔マテリアルを取得
	//
	private Material GetFaceMaterial(AvatarInfo.AttachPosition position)
	{
		// Searches the current body, so the result depends on whether armor is worn.
		string matWord = faceMaterialWordTable[position];
		return currentBody.FindMaterialByName(matWord);
	}

	//
	// アタッチポジション位置情報を取得
	//
	public Transform[] GetPositionTransform( AvatarInfo.AttachPosition attachPosition)
	{
		Transform[] transforms = null;
		// Null for positions not in the table or mapped to null; otherwise one transform per bone
		// path, e.g. Hair gives a one-element array holding the current body's head bone.
		if( attachNameTable.ContainsKey( attachPosition)){
			string[] boneNameList = attachNameTable[attachPosition];
			if( boneNameList == null){
				return null;
			}
			for(int i=0; i<boneNameList.Length; ++i){
				if( transforms == null){
					transforms = new Transform[boneNameList.Length];
				}
				transforms[i] = currentBody.GetBoneTransformByName( boneNameList[i]);
			}
		}	
		return transforms;
	}

    //--------------------------------------
    //！アバターロード
    //--------------------------------------
    public bool ProcessAvatarLoad()
    {
        // ベースボディがロードされていない
        if (this.avatarBody.obj == null && this.avatarBody.IsLoadDone)
        {
            // The body object is created once, on the first poll after its data is ready, and
            // stays hidden until UpdateBodyModel shows it.
            this.avatarBody.Create();
            this.avatarBody.SetLayer(LayerMask.NameToLayer(AvatarObject.LAYER_NAME));
            this.avatarBody.obj.name = BODY_NAME_AVATAR;
            this.avatarBody.SetVisible(false);

            // The original body_ and leg_ textures are saved right after creation, before any skin
            // is bound.
            Material matuse = GetBodyUpperMaterial();
            if (matuse != null)
            {
                avatarUpperTex = matuse.mainTexture;
            }
            matuse = GetBodyLowerMaterial();
            if (matuse != null)
            {
                avatarLowerTex = matuse.mainTexture;
            }

            if (this.rootGameObj != null)
            {
                this.avatarBody.obj.transform.parent = this.rootGameObj.transform;
                this.avatarBody.obj.transform.localPosition = Vector3.zero;
                this.avatarBody.obj.transform.localRotation = Quaternion.Euler(Vector3.zero);
                this.avatarBody.obj.transform.localScale = Vector3.one;
            }
        }
       
        // ベース装着はできるが全パーツがロード完了している
        if (avatarBody.obj != null && this.IsLoadDoneParts())
        {
            // パーツにエラーあり
            if (this.IsLoadErrorParts())
            {
                // A failed part skips attaching entirely, but loading still ends: isLoadDone is
                // set and true returned in both cases.
                this.isLoadError = true;
            }
            // アタッチ開始
            else
            {
                this.AttachPartsList();
                // アバター表示に合わせて、アタッチパーツも影響を受けている為に明示的に更新を仕掛ける
                this.UpdateHeadParts();
            }
            
            this.isLoadDone = true;
            return true;
        }
        // False while the body object is missing or any part is still loading.
        return false;
    }

    private void RemoveDuplicateParts()
    {
    }

    //
    // 両手武器と重複するサブ武器を外す
    //
    private void RemoveDuplicateWeapon()
    {
        // A two-handed main weapon removes the sub weapon; a sub weapon that is itself two-handed
        // is removed as well.
        AvatarInfo.PartsInfo mainWeaponInfo = Info.FindPartsOneByCategory(AvatarInfo.PartsCategory.WeaponMain);
        AvatarInfo.PartsInfo subWeaponInfo = Info.FindPartsOneByCategory(AvatarInfo.PartsCategory.WeaponSub);

        if (mainWeaponInfo != null && mainWeaponInfo.IsTwoHandedWeapon() && subWeaponInfo != null)
        {
            RemoveParts(subWeaponInfo);
            subWeaponInfo = null;
        }
        if (subWeaponInfo != null && subWeaponInfo.IsTwoHandedWeapon())
        {
            RemoveParts(subWeaponInfo);
            subWeaponInfo = null;
        }
    }

    private void RemoveDuplicateHead()
    {
        // Makes the same checks as RemoveDuplicateWeapon, removing the sub weapon when the main
        // weapon or the sub weapon itself is two-handed.
        AvatarInfo.PartsInfo mainWeaponInfo = Info.FindPartsOneByCategory(AvatarInfo.PartsCategory.WeaponMain);
        AvatarInfo.PartsInfo subWeaponInfo = Info.FindPartsOneByCategory(AvatarInfo.PartsCategory.WeaponSub);

        if (mainWeaponInfo != null && mainWeaponInfo.IsTwoHandedWeapon() && subWeaponInfo != null)
        {
            RemoveParts(subWeaponInfo);
            subWeaponInfo = null;
        }
        if (subWeaponInfo != null && subWeaponInfo.IsTwoHandedWeapon())
        {
            RemoveParts(subWeaponInfo);
            subWeaponInfo = null;
        }
    }
}

/*
 * Holds the party's shared runtime state in static arrays indexed by party slot and sized by
 * AppConfig.PartyMaxNum. It also keeps quest maps, the native home map, scene and flag values, and
 * a camera helper. Init must run before any accessor, because every array is null until then.
 * ClearObject releases every loaded model and rebuilds empty arrays, while ClearParams resets only
 * flags and tutorial data. Server dictionaries enter through updateSharedPlayer, which either
 * takes the avatar path or compares fields with PlayerInfo and reloads only the models that
 * changed, returning UpdateInfo flags. isDoneSharedPlayer is then polled until loading finishes,
 * and createSharedPlayer instantiates, attaches and places the character.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

namespace Torteza.ea
{
	/// <summary>
	/// ユーザ変数を保持するシングルトンクラス
	/// </summary>

	public static class GameVariables
	{
		/// <summary>
		/// Created in Init; the CameraManager constructor reads Camera.main and looks up a
		/// SkyCamera object, so Init needs a scene where both can be found.
		/// </summary>
		public static CameraManager cameraManager;
		
		public static bool IsFirstBootPage { get; set; }
		
		/// <summary>
		/// Per-slot character settings used when the slot has no avatar; after Init or ClearObject
		/// every element is a fresh CharInfo, and updateSharedPlayer compares incoming data against
		/// it.
		/// </summary>
		static CharInfo[] PlayerInfo { get; set; }
		
		// 所持しているキャラモデル (1-6)
		private static CharObject[] playerObj;
		
		/// <summary>
		/// When a slot holds an avatar object, the getters return its base body and weapon in
		/// preference to playerObj and weaponObj.
		/// </summary>
		private static AvatarObject[] playerAvatarObj;
		
		// 所持している武器
		public static WeaponObject[] weaponObj;
		
		// 所持している盾
		public static WeaponObject[] shield;

		public static MapObject[] mapQuest;
		public static MapObject[] mapQuest0;
		public static EffectAsset effectAsset = null;

		// クエストリジューム
		public static bool QuestResume = false;

		// ネイティブホームのデータ
		public static MapObject nativeHomeMap = null;
		/// <summary>
		/// Zero means no native home map; it is set together with nativeHomeMap in SetNativeMap and
		/// reset in ClearNativeMap.
		/// </summary>
		public static int nativeHomeMapModelId = 0;
		public static bool isReloadAreaMap = false;

		/// <summary>
		/// A non-null entry marks the slot as avatar-driven: GetPlayerInfoAt then returns its
		/// PlayerInfo, and updateSharedPlayer routes the slot to updateSharedAvatar.
		/// </summary>
		private static AvatarInfo[] playerAvatarInfo;
		public static SceneId NextScene;
		public static TutorialData tutorialData ;

        public enum SceneId
        {
            WEBMAIN,
            WEBHOME,
            QUEST,
            BOSSBATTLE,
	        GUILD,
            TYRANT_TOP,
	        ENCOUNTERED_LIST,
			RAID_BOSS_TOP,
	        DAILY_MATCH_BATTLE,
        }
		
		public static bool HasEnteredHome = false;
		
		public static bool IsUsedAvatar = true;

		public static bool IsUsedNativeHome = true;

		public static bool IsUpdateAvatarIconAll = true;
		
		/// <summary>
		/// Bit flags combined with |, for example a new weapon plus a new body gives WEAPON |
		/// PLAYER = 2 | 1 = 3.
		/// </summary>
		public enum UpdateInfo {
			NONE = 0,
			PLAYER	= 1 << 0,
			WEAPON	= 1 << 1,
			SHIELD	= 1 << 2,
			AVATAR	= 1 << 3,

		}
		
		public static void Init()
		{
			cameraManager = new CameraManager();

			PlayerInfo = new CharInfo[AppConfig.PartyMaxNum];
			for( int i = 0; i < PlayerInfo.Length; i++ ) {
				PlayerInfo[i] = new CharInfo();
			}

			playerAvatarInfo = new AvatarInfo[AppConfig.PartyMaxNum];
			NextScene = SceneId.WEBHOME;

			playerObj = new CharObject[AppConfig.PartyMaxNum];
			playerAvatarObj = new AvatarObject[AppConfig.PartyMaxNum];
			weaponObj = new WeaponObject[AppConfig.PartyMaxNum];
			shield  = new WeaponObject[AppConfig.PartyMaxNum];
			mapQuest = new MapObject[3];
			mapQuest0 = new MapObject[3];
			tutorialData = new TutorialData();
			tutorialData.Initialize();

			isReloadAreaMap = true;

			IsFirstBootPage = true;

			AvatarInfo.Initilize();
			CharObject.Initialize();
		}
		
		/// <summary>
		/// Requires Init to have run, because iterating a null array throws. Each loaded object is
		/// cleared before its array is replaced, and avatars are destroyed rather than cleared.
		/// QuestResume, IsUsedAvatar and the other flags are left as they are.
		/// </summary>
		public static void ClearObject()
		{
			foreach( CharObject temp in playerObj ) {
				if (temp != null) { temp.Clear(); }
			}

			foreach (var temp in playerAvatarObj) {
				if (temp != null) { temp.Destroy(); }
			}

			foreach( WeaponObject temp in weaponObj ) {
				if( temp != null ) { temp.Clear(); }
			}

			foreach( WeaponObject temp in shield ) {
				if( temp != null ) { temp.Clear(); }
			}

			foreach( MapObject temp in mapQuest ) {
				if( temp != null ) { temp.Clear(); }
			}

			foreach( MapObject temp in mapQuest0 ) {
				if( temp != null ) { temp.Clear(); }
			}

			if( effectAsset != null ) {
				effectAsset.Clear();
				effectAsset = null;
			}


			// Refilled with fresh CharInfo objects so the non-avatar path of GetPlayerInfoAt never
			// returns null.
			PlayerInfo = new CharInfo[AppConfig.PartyMaxNum];
			for( int i = 0; i < PlayerInfo.Length; i++ ) {
				PlayerInfo[i] = new CharInfo();
			}
			playerAvatarInfo = new AvatarInfo[AppConfig.PartyMaxNum];

			NextScene = SceneId.WEBHOME;

			playerObj = new CharObject[AppConfig.PartyMaxNum];
			playerAvatarObj = new AvatarObject[AppConfig.PartyMaxNum];
			weaponObj = new WeaponObject[AppConfig.PartyMaxNum];
			shield  = new WeaponObject[AppConfig.PartyMaxNum];
			mapQuest = new MapObject[3];
			mapQuest0 = new MapObject[3];
			
			// Audio assets and asset bundles are released only after all model objects above have
			// been cleared.
			CntlAudio snd = CntlAudio.GetInstance();
			if (snd != null)
			{
				snd.ClearAsset();
			}
			
			Torteza.Resource.ResourceManager.ClearAssetBundleAll();
			Torteza.Resource.ResourceManager.ClearActiveAssetLoader();
		}

		/// <summary>
		/// An avatar's base body takes priority over the plain body model; index must lie in
		/// 0..PartyMaxNum-1.
		/// </summary>
		public static CharObject GetPlayerObjectAt( int index ) {
			if (playerAvatarObj[index] != null) {
				return playerAvatarObj[index].GetBaseBodyObject();
			}
			return playerObj != null ? playerObj[index] : null;
		}

		/// <summary>
		/// Stores both the object and its info, so later calls treat the slot as avatar-driven;
		/// unlike LoadAvatarObject, it does not destroy an avatar already in the slot.
		/// </summary>
		public static void SetPlayerAvatarObjectAt(int index, AvatarObject obj) {
			if (playerAvatarObj != null 
			    ) {
				playerAvatarObj[index] = obj;
				playerAvatarInfo[index] = obj.GetInfo();
			}
		}

		/// <summary>
		/// Slot 0 is the player's own slot.
		/// </summary>
		public static AvatarObject GetMyselfAvatarObject() {
			return GetPlayerAvatarObjectAt(0);
		}

		public static AvatarObject GetPlayerAvatarObjectAt(int index) {
			return playerAvatarObj != null ? playerAvatarObj[index] : null;
		}

		public static AvatarInfo GetMyselfAvatarInfo() {
			return GetPlayerAvatarInfoAt(0);
		}

		/// <summary>
		/// Reads the info from the loaded avatar object rather than from the playerAvatarInfo
		/// array.
		/// </summary>
		public static AvatarInfo GetPlayerAvatarInfoAt(int index) {
			AvatarObject obj = GetPlayerAvatarObjectAt(index);
			return obj != null ? obj.GetInfo() : null;
		}

		/// <summary>
		/// プレイヤーオブジェクトの配列ポインタを取得
		/// </summary>
		/// <value>The player object list.</value>
		public static CharObject[] GetPlayerObjectList() {
			return playerObj;
		}

		public static CharInfo GetPlayerInfoAt (int index) {
			if( playerAvatarInfo[index] != null ) {
				return playerAvatarInfo[index].PlayerInfo;
			}
			return PlayerInfo[index];
		}

		public static WeaponObject GetWeaponObjectAt(int index) {
			if( playerAvatarObj[index] != null ){
				return playerAvatarObj[index].GetBaseBodyObject().GetWeaponObject();
			}
			return weaponObj != null ? weaponObj[index] : null;
		}

		/// <summary>
		/// Resets flags and tutorial data only; loaded models and slot arrays stay untouched.
		/// IsUsedAvatar becomes false here, although its initial value is true.
		/// </summary>
		public static void ClearParams() {
			tutorialData = new TutorialData();
			tutorialData.Initialize();
			effectAsset = null;
			QuestResume = false;
			isReloadAreaMap = true;
			IsFirstBootPage = true;
			IsUsedAvatar = false;
			IsUpdateAvatarIconAll = true;
		}

		/// <summary>
		/// Any avatar already in the slot is destroyed first. The new object is stored and returned
		/// immediately, and isDoneSharedPlayer reports when it has finished loading.
		/// </summary>
		public static AvatarObject LoadAvatarObject(int index, AvatarInfo info) {
			if( playerAvatarObj[index] != null ) {
				playerAvatarObj[index].Destroy();
			}
			AvatarObject obj = new AvatarObject();
			obj.LoadFromInfo(info, false, false, false);
			playerAvatarObj[index] = obj;
			playerAvatarInfo[index] = info;
			return obj;
		}

		/// <summary>
		/// A missing shieldModelId means the slot has no shield: the shield is detached and
		/// cleared, and NONE is returned. Absent fields fall back to model 80000, color 0, type
		/// Shield and rarity 1. SHIELD is returned only when a new shield object is loaded.
		/// </summary>
		static GameVariables.UpdateInfo updateSharedShield(IDictionary data,int idx) {
			GameVariables.UpdateInfo result = GameVariables.UpdateInfo.NONE;
			
			if (!data.Contains ("shieldModelId")) {
				NullObject._ (playerObj [idx], o => o.DetachShield ());
				ModelObject.safeClear (ref shield [idx]);
				return result;
			}
			
			int id					= JsonAccessor.TryGetValueJ (data, "shieldModelId",80000);
			int color				= JsonAccessor.TryGetValueJ (data, "shieldColor",0);
			WeaponObject.Types type = JsonAccessor.TryGetEnumJ<WeaponObject.Types> (data, "shieldType",WeaponObject.Types.Shield);
			int rarity				= JsonAccessor.TryGetValueJ (data, "shieldRarity",1);
			
			// A changed model id discards the old shield so it is reloaded below; a same-id color
			// change recolors the existing object in place. When no shield object exists, the
			// recolor is skipped and a fresh load follows below.
			if (PlayerInfo [idx].shield.weaponModelId != id) {
				NullObject._ (playerObj [idx], o => o.DetachShield ());
				ModelObject.safeClear (ref shield[idx]);
			} else if (PlayerInfo [idx].shield.weaponColor != color && shield [idx] != null) {
				shield [idx].SetColor(color);
				shield [idx].rarity = rarity;
			}
			// These fields are written before Load so the Load call below runs on the new values.
			PlayerInfo [idx].shield.weaponModelId			= id;
			PlayerInfo [idx].shield.weaponColor			= color;
			PlayerInfo [idx].shield.weaponType 			= type;
			PlayerInfo [idx].shield.weaponRarity			= rarity;
			if (shield [idx] == null) {
				shield [idx]	= PlayerInfo [idx].shield.Load ();
				result |= GameVariables.UpdateInfo.SHIELD;
			}
			
			return result;
		}
		
		/// <summary>
		/// Works like updateSharedShield, except that a weapon is always present. Absent keys fall
		/// back to model 10000, color 0, Sword and rarity 1. For example, an empty dictionary with
		/// a current model of 10000 and a loaded weapon causes no reload and returns NONE; an empty
		/// slot loads the weapon and returns WEAPON.
		/// </summary>
		static GameVariables.UpdateInfo updateSharedWeapon(IDictionary data,int idx) {
			GameVariables.UpdateInfo result = GameVariables.UpdateInfo.NONE;
			
			int id					= JsonAccessor.TryGetValueJ (data, "weaponModelId",10000);
			int color				= JsonAccessor.TryGetValueJ (data, "weaponColor",0);
			WeaponObject.Types type = JsonAccessor.TryGetEnumJ<WeaponObject.Types> (data, "weaponType",WeaponObject.Types.Sword);
			int rarity				= JsonAccessor.TryGetValueJ (data, "weaponRarity",1);
			
			if (PlayerInfo [idx].Weapon.weaponModelId != id) {
				NullObject._ (playerObj [idx], o => o.DetachWeapon ());
				ModelObject.safeClear (ref weaponObj[idx]);
			} else if (PlayerInfo [idx].Weapon.weaponColor != color && weaponObj [idx] != null) {
				weaponObj [idx].SetColor(color);
				weaponObj [idx].rarity = rarity;
			}
			
			PlayerInfo [idx].Weapon.weaponModelId			= id;
			PlayerInfo [idx].Weapon.weaponColor			= color;
			PlayerInfo [idx].Weapon.weaponType 			= type;
			PlayerInfo [idx].Weapon.weaponRarity			= rarity;
			
			if (weaponObj [idx] == null) {
				weaponObj [idx]	= PlayerInfo [idx].Weapon.Load ();
				result |= GameVariables.UpdateInfo.WEAPON;
			}
			return result;
		}

		/// <summary>
		/// The avatarInfo sub-dictionary is serialized back to a string so it can be parsed as a
		/// JSONObject for the AvatarInfo constructor. The extra parameters are applied afterwards,
		/// so after a reload they land on the newly stored info.
		/// </summary>
		static GameVariables.UpdateInfo updateSharedAvatar(IDictionary data, int index) {
			GameVariables.UpdateInfo updated = GameVariables.UpdateInfo.NONE;
			if (data.Contains ("avatarInfo")) {
				var ad = data ["avatarInfo"] as IDictionary;
				var json = Json.Serialize (ad);
				JSONObject jsonAvatarInfo = new JSONObject (json);
				AvatarInfo updateInfo = new AvatarInfo(jsonAvatarInfo, true);
				updated = updateSharedAvatarInfo(updateInfo, index);
			} 
			if (playerAvatarInfo [index] != null) {
				var json = Json.Serialize (data);
				JSONObject info = new JSONObject (json);
				playerAvatarInfo[index].ParseExtraParam(info);
			}
			return updated;
		}

		/// <summary>
		/// Reloads only when the slot has no info or IsSameInfo reports a difference; a change in
		/// slot 0 also sets IsUpdateAvatarIconAll so every avatar icon is refreshed.
		/// </summary>
		public static GameVariables.UpdateInfo updateSharedAvatarInfo(AvatarInfo updateInfo, int index) {
			GameVariables.UpdateInfo updated = GameVariables.UpdateInfo.NONE;
			if ( playerAvatarInfo [index] == null || playerAvatarInfo [index].IsSameInfo (updateInfo) == false) {
				LoadAvatarObject(index, updateInfo);
				updated = GameVariables.UpdateInfo.AVATAR;
				if( index == 0 ) {
					IsUpdateAvatarIconAll = true;
				}
			}
			return updated;
		}
		
		/// <summary>
		/// Once the slot uses the avatar path, none of the plain body, weapon or shield fields
		/// below are touched. Sex, job and cloth keep their current values unless gender is
		/// present, but face falls back to 0 whenever gender is missing. The weapon and shield are
		/// updated before the body check so their result flags show which ones were freshly loaded.
		/// </summary>
		public static GameVariables.UpdateInfo updateSharedPlayer(IDictionary data,int idx) {
			
			if (data.Contains ("avatarInfo") || playerAvatarInfo[idx] != null) {
				return updateSharedAvatar(data, idx);
			}
			
			GameVariables.UpdateInfo result = GameVariables.UpdateInfo.NONE;
			
			CharInfo.Sexs sex 					= PlayerInfo [idx].Sex;
			CharInfo.Jobs job 					= PlayerInfo [idx].Job;
			int cloth							= PlayerInfo [idx].clothId;
			int face							= 0;
			if (data.Contains ("gender")) {
				sex	= JsonAccessor.TryGetEnumJ<CharInfo.Sexs>(data,"gender",CharInfo.Sexs.Male);
				job	= JsonAccessor.TryGetEnumJ<CharInfo.Jobs>(data,"jobId",CharInfo.Jobs.Fighter);
				cloth= JsonAccessor.TryGetValueJ(data, "clothId", 1);
				face = JsonAccessor.TryGetValueJ(data, "faceId", 0);
			}
			
			result |= updateSharedWeapon (data, idx);
			result |= updateSharedShield (data, idx);
			
			// A reloaded weapon or shield was already detached in its own update, so detaching the
			// remaining equipment leaves nothing attached to the old body when it is cleared and
			// reloaded below.
			if (PlayerInfo [idx].Sex != sex || PlayerInfo [idx].Job != job || PlayerInfo [idx].clothId != cloth) {
				if ((result & GameVariables.UpdateInfo.SHIELD) != GameVariables.UpdateInfo.SHIELD) {
					NullObject._(playerObj[idx], o => o.DetachShield());
				}
				if ((result & GameVariables.UpdateInfo.WEAPON) != GameVariables.UpdateInfo.WEAPON) {
					NullObject._(playerObj[idx], o => o.DetachWeapon());
				}
				ModelObject.safeClear (ref playerObj[idx]);
			} else if ((result & GameVariables.UpdateInfo.WEAPON) == GameVariables.UpdateInfo.WEAPON
					   && (result & GameVariables.UpdateInfo.SHIELD) != GameVariables.UpdateInfo.SHIELD)
			{
				NullObject._(playerObj[idx], o => o.DetachShield());
			}
			
			
			PlayerInfo [idx].Sex			= sex;
			PlayerInfo [idx].Job			= job;
			PlayerInfo [idx].clothId		= cloth;
			PlayerInfo [idx].FaceId		= face;
			

			// Ability fields are always overwritten: missing keys reset them to 0, and rarity to
			// 1.
			PlayerInfo [idx].Ability.effectId 	= JsonAccessor.TryGetValueJ(data, "abilityEffectId", 0);
			PlayerInfo [idx].Ability.color		= JsonAccessor.TryGetValueJ(data, "abilityColor", 0);
			PlayerInfo [idx].Ability.type		= JsonAccessor.TryGetValueJ(data, "abilityType", 0);
			PlayerInfo [idx].Ability.rarity	= JsonAccessor.TryGetValueJ(data, "abilityRarity", 1);
			
			if( data.Contains( "hp" ) ) {
				PlayerInfo [idx].HP		= JsonAccessor.TryGetValueJ(data, "hp", 0);
				PlayerInfo [idx].MaxHP		= JsonAccessor.TryGetValueJ(data, "maxHp", 0);
				// Converts a percentage to a fraction, for example 75 becomes 0.75; maxHp and
				// hpPercent are read only when hp is present.
				PlayerInfo [idx].HpPercent	= JsonAccessor.TryGetValueJ(data, "hpPercent", 0f) / 100f;
			}
			
			if (data.Contains ("playerName")) {
				PlayerInfo [idx].Name	= JsonAccessor.TryGetValueJ(data, "playerName", string.Empty);
			}
			
			// Loads the body only when it was cleared above or never loaded, and reports PLAYER.
			if (playerObj [idx] == null) {
				playerObj [idx]	= PlayerInfo [idx].Load ();
				result |= GameVariables.UpdateInfo.PLAYER;
			}
			
			if (data.Contains ("userId")) {
				PlayerInfo[idx].UserId = JsonAccessor.TryGetValueJ(data, "userId", 0);
			}
			
			return result;
		}
		
		/// <summary>
		/// Empty slots count as done; returns false while any existing body, weapon, shield or
		/// avatar in the slot still reports that it is loading.
		/// </summary>
		public static bool isDoneSharedPlayer( int idx)
		{
			if (playerObj [idx] != null && ! playerObj [idx].IsLoadDone) {
				return false;
			}
			if (weaponObj [idx] != null && ! weaponObj [idx].IsLoadDone) {
				return false;
			}
			if (shield [idx] != null && ! shield [idx].IsLoadDone) {
				return false;
			}
			if (playerAvatarObj[idx] != null && ! playerAvatarObj[idx].IsLoadDone()) {
				return false;
			}
			return true;
		}
		
	    /// <summary>
	    /// An avatar slot shows its avatar's base body. Otherwise both a body and a weapon are
	    /// needed (the shield is optional), or null is returned. Only objects whose obj is null are
	    /// created, and equipment is attached again only when something was created. For example,
	    /// if only the weapon was recreated, the weapon is attached and an existing shield is
	    /// attached too. The result is then activated and placed at pos and rot.
	    /// </summary>
	    public static CharObject createSharedPlayer( int idx, Vector3 pos, Quaternion rot)
	    {
			CharObject playerer = null;
			if (playerAvatarObj[idx] != null) {
				playerAvatarObj[idx].SetVisible (true);
				playerer = playerAvatarObj [idx].GetBaseBodyObject ();
			} else if (playerObj [idx] != null && weaponObj [idx] != null) {
				
				GameVariables.UpdateInfo result = GameVariables.UpdateInfo.NONE;
				
				if (weaponObj [idx].obj == null) {
					result |= GameVariables.UpdateInfo.WEAPON;
					weaponObj [idx].Create ();
					
				}
				
				if( shield[idx] != null &&  shield [idx].obj == null ) {
					result |= GameVariables.UpdateInfo.SHIELD;
					shield [idx].Create ();
					
				}
				
				if (playerObj [idx].obj == null) {
					result |= GameVariables.UpdateInfo.PLAYER;
					playerObj [idx].Create ();
				}
				
				if (result != GameVariables.UpdateInfo.NONE) {
					if ((result & GameVariables.UpdateInfo.WEAPON) == GameVariables.UpdateInfo.WEAPON ||
					    (result & GameVariables.UpdateInfo.PLAYER) == GameVariables.UpdateInfo.PLAYER) {
						playerObj [idx].AttachWeapon (weaponObj [idx]);
					}
					if ((result & GameVariables.UpdateInfo.SHIELD) == GameVariables.UpdateInfo.SHIELD ||
					    (shield [idx] != null && 
					 ((result & GameVariables.UpdateInfo.PLAYER) == GameVariables.UpdateInfo.PLAYER ||
					 (result & GameVariables.UpdateInfo.WEAPON) == GameVariables.UpdateInfo.WEAPON))) {
						playerObj [idx].AttachShield (shield [idx]);
					}
				}
				playerer = playerObj [idx];
			}
	
			if (playerer != null) {
				playerer.obj.SetActive (true);
				playerer.transform.position = pos;
				playerer.transform.rotation = rot;
			}
			return playerer;
	    }
		
		/// <summary>
		/// For every slot, shield and weapon are detached and cleared before the body; avatars and
		/// info arrays are left untouched.
		/// </summary>
		public static void clearSharedObject() {
			for (int i = 0; i < playerObj.Length; i++) {
				NullObject._ (playerObj [i], o => o.DetachShield ());
				NullObject._ (playerObj [i], o => o.DetachWeapon ());
				ModelObject.safeClear (ref shield[i]);
				ModelObject.safeClear (ref weaponObj[i]);
				ModelObject.safeClear (ref playerObj[i]);
			}
		}

	    /// <summary>
	    /// Moves all of slot fromIndex into toIndex: the body, weapon and shield previously in
	    /// toIndex are cleared, and fromIndex is left empty with a fresh CharInfo. When fromIndex
	    /// equals toIndex, the slot's own objects are cleared and the slot ends up empty.
	    /// </summary>
	    public static void MoveReferencePlayerObject( int fromIndex, int toIndex ) {
			CharObject srcTmpObj = playerObj[toIndex];
			AvatarObject srcTmpAvatarObj = playerAvatarObj[toIndex];
			WeaponObject srcTmpWeaponObj = weaponObj[toIndex];
			WeaponObject srcTmpShiled = shield[toIndex];

			playerObj[toIndex] = playerObj[fromIndex];
			playerAvatarObj[toIndex] = playerAvatarObj[fromIndex];
			weaponObj[toIndex] = weaponObj[fromIndex];
			shield[toIndex] = shield[fromIndex];

			if( srcTmpObj != null ) {
				srcTmpObj.DetachWeapon();
				srcTmpObj.DetachShield();
				srcTmpObj.Clear();
			}

			if (srcTmpWeaponObj != null ) {
				srcTmpWeaponObj.Clear();
			}

			if (srcTmpShiled != null ) {
				srcTmpShiled.Clear();
			}

			playerObj[fromIndex] = null;
			playerAvatarObj[fromIndex] = null;
			weaponObj[fromIndex] = null;
			shield[fromIndex] = null;

			PlayerInfo[toIndex] = PlayerInfo[fromIndex];
			PlayerInfo[fromIndex] = new CharInfo();

			playerAvatarInfo[toIndex] = playerAvatarInfo[fromIndex];
			playerAvatarInfo[fromIndex] = null;
	    }

		/// <summary>
		/// Does nothing when no map is set.
		/// </summary>
		public static void ClearNativeMap() {
			if (GameVariables.nativeHomeMap != null) {
				ModelObject.safeClear(ref GameVariables.nativeHomeMap);
				GameVariables.nativeHomeMap = null;
				GameVariables.nativeHomeMapModelId = 0;
			}
		}

		/// <summary>
		/// Stores the map without releasing any map stored before.
		/// </summary>
		public static void SetNativeMap(MapObject obj, int modelId) {
			GameVariables.nativeHomeMap = obj;
			GameVariables.nativeHomeMapModelId = modelId;
		}
        

	}
	
	
	/// <summary>
	/// Keeps the main camera and the SkyCamera at the same field of view, and keeps a stack of
	/// saved values for later restore.
	/// </summary>
	public class CameraManager  {
		
		UnityEngine.Camera mainCamera;
		UnityEngine.Camera skyCamera;
		
		Stack<float> fov0;
		
		public CameraManager ()
		{
			mainCamera 	= UnityEngine.Camera.main;
			skyCamera	= GameObject.Find("SkyCamera").camera;
			
			fov0		= new Stack<float> ();
		}
		/// <summary>
		/// With backup true, the current main-camera value is pushed before it is overwritten, so
		/// revertFov can restore it.
		/// </summary>
		public void setFovDirect(float fov,bool backup=false) {
			if (backup) { backupFov (); }
			mainCamera.fieldOfView = skyCamera.fieldOfView = fov;
		}
		
		public void setFov(float fov,bool backup=false) {
			if (backup) { backupFov (); }
			mainCamera.fieldOfView = skyCamera.fieldOfView = fov;
		}
		
		public void backupFov() {
			fov0.Push (this.mainCamera.fieldOfView);
		}
		
		/// <summary>
		/// Does nothing on an empty stack. Saved values come back last-in first-out: set 60, back
		/// up and set 40, back up and set 30, then two reverts give 40 and then 60.
		/// </summary>
		public void revertFov() {
			if (this.fov0.Count > 0) {
				UnityEngine.Camera main = this.mainCamera;
				float f = fov0.Pop ();
				skyCamera.fieldOfView = f;
				main.fieldOfView = f;
			}
		}
		
		/// <summary>
		/// Converts a horizontal angle in radians to a vertical angle in degrees by way of the
		/// focal length f = (width/2)/tan(fov_x/2). For example, π/2 with 1000x500 gives f = 500,
		/// then 2·atan(250/500) ≈ 0.927 rad ≈ 53.13°.
		/// </summary>
		float ConvFov (float fov_x,int width, int height) {
			
			float f = width  * 0.5f / Mathf.Tan(fov_x * 0.5f);
			float rad = Mathf.Atan2 (height * 0.5f, f) * 2.0f;
			float deg = rad * Mathf.Rad2Deg;
			return deg;
		}
		
		
		/**
		中央縦の画角を変更したい場合
		1. 横画角を変更する
		2. Aspect比を求める(width/height)
		3. (1)の画角とAspect比から、縦画角をもとめる。(convFov)
		4. (3)の縦画角に戻す。
		ポートレート画面での垂直画角の固定化問題へのアラインメント
		
		
		3dsMax = 縦画角、unityの原則仕様　＝ (axis=Vertical,uniformには影響しない)
		iOS = 横画角、(width or height が縦)
		android = 横画角
		
		
		
		*/
	}


}

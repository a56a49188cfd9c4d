/*
 * Holds an avatar's equipment as a list of parts, where each part carries icons and positioned 3D
 * models, and moves that data between JSON and memory. Parse builds one PartsInfo for each key
 * containing "parts". Each PartsInfo builds its IconInfo and ModelInfo entries, and Parse then
 * fills any missing categories from the bundled default resource. Two parts overlap when their
 * attach positions and options collide, and that test drives replacement, deduplication and stat
 * comparison. ToJson and SaveLocal write the same shape back, wrapped under "avatar0", which is
 * the key ParseFromText and LoadLocal expect, while Initilize builds a static default avatar that
 * later default constructions copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Torteza;
using Torteza.ea;
using Torteza.Resource;

//アバター情報XMLパース用クラス
public class AvatarInfo {

	/// <summary>
	/// IsAccessoriesMax reports true once at least this many Accessories parts are in the list.
	/// </summary>
	public const int ACCESSORIES_MAX = 4;

	//装備の部位
	public enum PartsCategory {
		/// <summary>
		/// Numeric values follow declaration order, from None at 0 through HairColor at 11. They
		/// are written to JSON as ints and passed as the type argument in GetAttachName, so
		/// reordering them changes stored data.
		/// </summary>
		None,
		
		WeaponMain,
		WeaponSub,
		FaceUp,
		FaceDown,
		HairType,
		Head,
		BodyUpper,
		BodyLower,
		Set,
		Accessories,
		HairColor,
	}
	// 描画位置
	public enum AttachPosition {
		/// <summary>
		/// Values are serialized as ints and appear in cached object names, so the explicit numbers
		/// must stay fixed, and so must the implicit order after Hair (Head 6 through ForearmRight
		/// 13). Armor sits apart at 100.
		/// </summary>
		None = 0,

		// 武器：左
		WeaponLeft = 1,
		// 武器：右
		WeaponRight = 2,
		// 顔：目
		FaceUp = 3,
		// 顔：口
		FaceDown = 4,
		// 髪
		Hair = 5,
		// 頭
		Head,
		// 肩
		Shoulder,
		// 腰
		Waist,
		// 胴
		Root,
		// 足：左
		CalfLeft,
		
		// 足：右
		CalfRight,
		// 腕：左
		ForearmLeft,
		// 腕：右
		ForearmRight,

		// 防具
		Armor = 100,
	}
	
	/// <summary>
	/// Selects the stat CompareParam compares; any value other than Atk or Def makes it return 0.
	/// </summary>
	public enum Param {
		Atk = 0,
		Def,
		
		Sale,
		
		Max,
	}
	
	//カテゴリ別名テーブル.
	private static Dictionary<PartsCategory, string> categoryNameTable = new Dictionary<PartsCategory, string> {
		{ PartsCategory.WeaponMain, "武器：メイン" },
		{ PartsCategory.WeaponSub, "武器：サブ" },
		{ PartsCategory.FaceUp, "顔" },
		{ PartsCategory.FaceDown, "顔" },
		{ PartsCategory.HairType, "髪" },
		{ PartsCategory.Head, "頭" },
		{ PartsCategory.BodyUpper, "上半身" },
		{ PartsCategory.BodyLower, "下半身" },
		{ PartsCategory.Set, "セット装備" },
		{ PartsCategory.Accessories, "アクセサリー" },
	};
	
	//描画位置別名テーブル.
	private static Dictionary<AttachPosition, string> positionNameTable = new Dictionary<AttachPosition, string> {
		{ AttachPosition.WeaponLeft, "武器：左" },
		{ AttachPosition.WeaponRight, "武器：右" },
		{ AttachPosition.FaceUp, "顔：目" },
		{ AttachPosition.FaceDown, "顔：口" },
		{ AttachPosition.Hair, "髪" },
		{ AttachPosition.Head, "頭" },
		{ AttachPosition.Shoulder, "肩" },
		{ AttachPosition.Waist, "腰" },
		{ AttachPosition.Root, "胴" },
		{ AttachPosition.CalfLeft, "足：左" },
		{ AttachPosition.CalfRight, "足：右" },
		{ AttachPosition.ForearmLeft, "腕：左" },
		{ AttachPosition.ForearmRight, "腕：右" },
	};
	

	//パーツ情報クラス
	public class PartsInfo {

		/// <summary>
		/// Parse reads at most this many icon entries (index0 to index2) and this many model
		/// entries (index0 to index9), stopping early at the first missing index.
		/// </summary>
		const int ICON_MAX = 3;
		const int MODEL_MAX = 10;

		/// <summary>
		/// SerialId together with Category identifies a held item. HasSamePartsInfo and IsSameInfo
		/// match on that pair, while PartsId is what FindPartsInfo and RemovePartsCategoryAtPartsId
		/// match.
		/// </summary>
		public int SerialId { get; set; }
		public int PartsId { get; set; }
		public PartsCategory Category { get; set; }
		public int ThemeNumber { get; set; }
		public string NameMale { get; set; }
		public string NameFemale { get; set; }
		/// <summary>
		/// Atk and Def are summed across all parts as percentages by GetAtkPercent and
		/// GetDefPercent. A value of -1 in both marks a part without parameters for HasParameter.
		/// </summary>
		public long Atk { get; set; }
		public long Def { get; set; }
		public long PriceSale { get; set; }

		/// <summary>
		/// These are -1 until Parse runs. Parse defaults them to 0, then takes a body model's
		/// SkinNumber when it is positive, and FindPartsCategoryWithPosition treats any value above
		/// 0 as having a skin.
		/// </summary>
		public int SkinUpTextureNumber = -1;
		public int SkinLowTextureNumber = -1;

		public int PartsColorNumber;
		public bool IsNew;
		public int SaleType;
		/// <summary>
		/// Stays DateTime.MinValue when createdAt is missing or not in the yyyy-MM-dd HH:mm:ss
		/// form.
		/// </summary>
		public DateTime CreatedAtDateTime = DateTime.MinValue;

		/// <summary>
		/// Null until Parse finds at least one icon, so readers check for null before use.
		/// </summary>
		public List<IconInfo> IconList;
		public List<ModelInfo> ModelInfoList = new List<ModelInfo>();

		/// <summary>
		/// Position and option of the first model entry Parse reads, even one with ModelId -1 that
		/// never reaches ModelInfoList. HasSameModelPosition tests these before walking the model
		/// list.
		/// </summary>
		AttachPosition mainPosition;
		int mainOption;

		private bool isEndDownloadModel = true;

		//コンストラクタ
		public PartsInfo() {
			// With -1 for both, HasParameter reports no parameters until Parse or a copy sets real
			// values.
			Atk = -1;
			Def = -1;

			// DownloadModelFile sets it false while the model files are requested.
			isEndDownloadModel = true;
		}

		//コピーコンストラクタ
		public PartsInfo(PartsInfo _info) {
			// Scalar fields are assigned one by one. Icons and models below are rebuilt through
			// their own copy constructors, so adding, removing or editing entries on the copy
			// leaves the source's lists alone.
			SerialId = _info.SerialId;
			PartsId = _info.PartsId;
			Category = _info.Category;
			ThemeNumber = _info.ThemeNumber;
			NameMale = _info.NameMale;
			NameFemale = _info.NameFemale;
			Atk = _info.Atk;
			Def = _info.Def;
			PriceSale = _info.PriceSale;
			SkinUpTextureNumber = _info.SkinUpTextureNumber;
			SkinLowTextureNumber = _info.SkinLowTextureNumber;

			PartsColorNumber = _info.PartsColorNumber;
			IsNew = _info.IsNew;
			SaleType = _info.SaleType;
			CreatedAtDateTime = _info.CreatedAtDateTime;


			if (_info.IconList != null) {
				IconList = new List<IconInfo>();
				foreach (IconInfo iconInfo in _info.IconList) {
				    IconInfo cp = new IconInfo(iconInfo);
					IconList.Add(cp);
				}
			}

			// These are copied first and then replaced by the first copied model's values. The
			// copy's main position therefore follows ModelInfoList[0], and keeps the source value
			// only when that list is empty.
			mainPosition = _info.mainPosition;
			mainOption = _info.mainOption;

			foreach (ModelInfo modelInfo in _info.ModelInfoList) {
			    ModelInfo cp = new ModelInfo(modelInfo);
				ModelInfoList.Add(cp);

				//メインの描画位置を更新
				if (ModelInfoList.Count == 1) {
					mainPosition = cp.Position;
					mainOption = cp.Option;
				}
			}
		}

		//装備が持つパラメータが有効かチェック
		public bool HasParameter() {

			//パラメータのないカテゴリ
			switch (Category) {
			// Weapons and face or hair parts never report parameters, whatever Atk and Def hold.
			case PartsCategory.WeaponMain:
			case PartsCategory.WeaponSub:
			case PartsCategory.FaceUp:
			case PartsCategory.FaceDown:
			case PartsCategory.HairType:
			case PartsCategory.HairColor:
				return false;
			}

			if (Atk == -1 && Def == -1) {
				return false;
			}
			
			return true;
		}

		//装備名取得
		public string GetPartsName(CharInfo.Sexs sexs) {

			// Any sex value other than Male or Female gets an empty string.
			switch (sexs) {
			case CharInfo.Sexs.Male:
				return NameMale;

			case CharInfo.Sexs.Female:
				return NameFemale;
			}

			return string.Empty;
		}

		//アイコン情報取得
		public IconInfo GetIconInfoAt(int sexIndex) {
			if (IconList != null) {

				// An index past the end falls back to the first icon, so a part with a single icon
				// serves every sex index.
				if (sexIndex < IconList.Count) {
					return IconList[sexIndex];
				}

				return IconList[0];
			}
			return null;
		}

		public string GetAttachName() {
			// The display name comes from the shared equip-name table, keyed by the (type,
			// position, option) triple built below.
			AvatarEquipNameTable table = AvatarEquipNameTable.GetInstance();

			string result = string.Empty;
			int type = (int)Category;
			int position = 0;
			int option = 0;

			// Weapons always look up with type WeaponMain and position 0, with option 1 marking a
			// two-handed weapon. Set and HairColor use their own category with position and option
			// 0. Every other category takes position and option from the first model, e.g. a Head
			// part whose first model sits at Head option 0 asks for (6, 6, 0).
			switch (Category) {
			case PartsCategory.WeaponMain:
			case PartsCategory.WeaponSub:
				//霊導機の場合は、両手で持つ武器かどうか
				if (this.IsTwoHandedWeapon()) {
					type = (int)PartsCategory.WeaponMain;
					option = 1;
				} else {
					type = (int)PartsCategory.WeaponMain;
				}
				break;

			case PartsCategory.Set:
			case PartsCategory.HairColor:
				position = 0;
				option = 0;
				break;

			default:
				if (ModelInfoList.Count > 0) {
					position = (int)ModelInfoList[0].Position;
					option = ModelInfoList[0].Option;
				}
				break;
			}

			//文字列取得
			result = table.GetEquipName(type, position, option);
			return result;
		}

		//最初の描画位置取得
		public AttachPosition GetTopAttachPosition() {
			// Returns the first model's position, or None for a part with no models.
			foreach (ModelInfo info in this.ModelInfoList) {
				return info.Position;
			}
			return AttachPosition.None;
		}

		//描画場所設定
		public void ChangeAttachPosition(AttachPosition attachPosition) {
			// Moves every model of the part, not only the first; mainPosition is left as it was.
			foreach (ModelInfo info in this.ModelInfoList) {
				info.Position = attachPosition;
			}
		}

		//ローカルに保存するため、JSONに変換
		public JSONObject ToJson() {
			// Field names and formats mirror Parse so a saved part reads back. The long stats pass
			// through float here and are read back as ints.
			JSONObject jObj = new JSONObject();
			jObj.AddField("serialId", SerialId);
			jObj.AddField("partsId", PartsId);
			jObj.AddField("category", (int)Category);
			jObj.AddField("themeNumber", ThemeNumber);
			jObj.AddField("nameMale", NameMale);
			jObj.AddField("nameFemale", NameFemale);
			jObj.AddField("atk", (float)Atk);
			jObj.AddField("def", (float)Def);
			jObj.AddField("priceSale", (float)PriceSale);
			jObj.AddField("skinUp", SkinUpTextureNumber);
			jObj.AddField("skinLow", SkinLowTextureNumber);
			jObj.AddField("partsColorNumber", PartsColorNumber);
			jObj.AddField("isNew", IsNew ? 1 : 0);
			jObj.AddField("saleType", SaleType);

			// Uses the same pattern Parse passes to TryParseExact, so the timestamp survives a
			// save and reload.
			jObj.AddField("createdAt", CreatedAtDateTime.ToString("yyyy-MM-dd HH:mm:ss"));

			//アイコン
			if (IconList != null) {
				JSONObject iconObj = new JSONObject();
				for (int i = 0; i < IconList.Count; i++) {
				    IconInfo iInfo = IconList[i];
					// The keys index0, index1 and so on match the keys Parse walks, so list order
					// is kept across a save.
					iconObj.AddField("index" + i, iInfo.ToJson());
				}
				jObj.AddField("icon", iconObj);
			}

			//モデル
			if (ModelInfoList != null) {
				JSONObject modelObj = new JSONObject();
				for (int i = 0; i < ModelInfoList.Count; i++) {
				    ModelInfo mInfo = ModelInfoList[i];
					modelObj.AddField("index" + i, mInfo.ToJson());
				}
				jObj.AddField("model", modelObj);
			}

			return jObj;
		}

		//送信用JSONに変換
		public JSONObject ToSendJson() {
			// Only serial and category are sent; ToSubmitJson builds the same two fields.
			JSONObject jObj = new JSONObject();
			jObj.AddField("serialId", SerialId);
			jObj.AddField("category", (int)Category);
			
			return jObj;
		}

		//アバター登録用JSONに変換
		public JSONObject ToSubmitJson() {
			JSONObject jObj = new JSONObject();
			jObj.AddField("serialId", SerialId);
			jObj.AddField("category", (int)Category);

			return jObj;
		}


		//カラー設定
		public void SetModelColor(Color color) {
			// Applies the color to every model of the part.
			foreach (ModelInfo info in ModelInfoList) {
				info.Color = color;
			}
		}

		//持っているか確認
		public bool HasModelPosition(AttachPosition _position) {
			// None asks whether the part has no models at all. Any other position asks whether
			// some model sits there, whatever its option.
			if (_position == AttachPosition.None) {
				if(ModelInfoList.Count == 0) {
					return true;
				}
			}
			else {
				foreach (ModelInfo info in ModelInfoList) {
					if (info.Position == _position) {
						return true;
					}
				}
			}

			return false;
		}

		//メインの装着位置が同じか
		public bool HasSameModelPosition(PartsInfo targetPartsInfo) {

			// 霊導機カラー：常に変える
			if(targetPartsInfo.Category == PartsCategory.HairColor && Category == PartsCategory.HairColor)
			{
				// Two HairColor parts always collide, so adding one replaces the other.
				return true;
			}

			// 霊導衣の場合は、「上半身」「下半身」は登録されない。ので、「上半身」を「下半身」で上書きする場合はエラーになる。対処.
			if(targetPartsInfo.IsArmorParts() && IsAvatarBodyParts()) {
				// When the target is an armor Set, this part collides if it is a body part. The
				// test is one-way: with the roles reversed, armor is not checked.
				return true;
			}

			//基本となる部位のみの持つ装備は「武器」など、描画場所が別の場合は差し替える（例：「盾」「銃」）
			if(mainPosition != AttachPosition.None) {
				// Compares the two main positions and options directly, which catches parts whose
				// later models sit elsewhere. The step is skipped when this part's main position
				// is None.
				if(mainPosition == targetPartsInfo.mainPosition && mainOption == targetPartsInfo.mainOption) {
					return true;
				}
			}

			//モデル情報から探す
			foreach(ModelInfo modelInfo in targetPartsInfo.ModelInfoList) {
				// Finally, each of the target's models is checked against this part's main slot
				// and against every model it holds.
				if(HasSameModelPosition(modelInfo.Position, modelInfo.Option)) {
					return true;
				}
			}

			return false;
		}

		//アバターの身体のパーツかチェック
		public bool IsAvatarBodyParts() {
			//装備の部位
			switch (Category) {

			// 頭
			case PartsCategory.Head:
			// 上半身
			case PartsCategory.BodyUpper:
			// 下半身
			case PartsCategory.BodyLower:
			// セット装備
			case PartsCategory.Set:
			// アクセサリー
			case PartsCategory.Accessories:
				// Head, upper body, lower body, Set and Accessories count as body parts;
				// CanEquipmentSameParts refuses these while armor is worn.
				return true;
			}

			return false;
		}

		//アバターの顔のパーツかチェック
		public bool IsAvatarFaceParts() {
			//装備の部位
			switch (Category) {
			
				// 顔（上）
			case PartsCategory.FaceUp:
				// 顔（下）
			case PartsCategory.FaceDown:
				// 髪
			case PartsCategory.HairType:
				// 髪色
			case PartsCategory.HairColor:
				// The face halves, hair type and hair color count as face parts, which are also
				// refused while armor is worn.
				return true;
			}
			
			return false;
		}


		//描画位置で重なっているかチェック （ ※ true : 場所が重なっている）
		public bool HasSameModelPosition(AttachPosition _position, int _option) {
			
			// Both position and option must match. The same position with a different option is a
			// separate slot, e.g. Root option 0 and Root option 1 do not collide.
			if (mainPosition == _position && mainOption == _option) {
				return true;
			}
			
			foreach (ModelInfo info in ModelInfoList) {
				if (info.IsSameModelPosition(_position, _option)) {
					return true;
				}
			}
			
			return false;
		}

		public bool HasHeadWithHair() {

			// Only Head parts qualify, and only when some model has WithHair set;
			// GetHeadWithHairPartsInfo returns the first such part.
			if (Category != PartsCategory.Head) {
				return false;
			}

			foreach (var hModelInfo in ModelInfoList)
			{
				if (hModelInfo.WithHair)
				{
					return true;
				}
			}

			return false;
		}

		//霊導衣の場合は
		public bool IsArmorParts() {
			// Armor means a Set part with at least one model at AttachPosition.Armor; any other
			// Set part is an ordinary body part.
			if(Category != PartsCategory.Set) {
				return false;
			}

			foreach(ModelInfo info in ModelInfoList) {
				if(info.Position == AttachPosition.Armor) {
					return true;
				}
			}
			return false;
		}

		//アバターのアクセサリーかチェック
		public bool IsAccessoriesParts() {
			//装備の部位
			if (Category == PartsCategory.Accessories) {
				return true;
			}
			
			return false;
		}

		//JSONからアバター情報にパース
		public void Parse(JSONObject json) {

			JSONObjectWrapper wrapper = new JSONObjectWrapper(json);

			// Missing keys fall back to these defaults: serial 0, parts id -1, category
			// WeaponMain.
			SerialId = wrapper.GetInt("serialId", 0);
			PartsId = wrapper.GetInt("partsId", -1);

			Category = wrapper.GetEnum("category", PartsCategory.WeaponMain);
			ThemeNumber = wrapper.GetInt("themeNumber", 0);
			NameMale = wrapper.GetUnicodeString("nameMale", string.Empty);
			NameFemale = wrapper.GetUnicodeString("nameFemale", string.Empty);
			// Missing stats become 0 rather than the constructor's -1, so a parsed part with no
			// stat keys passes HasParameter unless its category is excluded.
			Atk = wrapper.GetInt("atk", 0);
			Def = wrapper.GetInt("def", 0);
			PriceSale = wrapper.GetInt("priceSale", 0);

			SkinUpTextureNumber = wrapper.GetInt("skinUp", 0);
			SkinLowTextureNumber = wrapper.GetInt("skinLow", 0);
			PartsColorNumber = wrapper.GetInt("partsColorNumber", 0);
			IsNew = wrapper.GetBoolFromInt("isNew", false);
			SaleType = wrapper.GetInt("saleType", 0);



			// A createdAt that is missing or in another format resets the time to
			// DateTime.MinValue.
			if(!DateTime.TryParseExact(wrapper.GetString("createdAt"), "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out CreatedAtDateTime)) {
				CreatedAtDateTime = DateTime.MinValue;
			}

			//アイコン
			JSONObjectWrapper iconWrapper = wrapper.GetJsonWrapper("icon");
			if (iconWrapper != null) {
				// Reads from index0 upward and stops at the first gap, so index0 and index2
				// without index1 yield a single icon.
				for (int i = 0; i < ICON_MAX; i++) {
					JSONObject iconJson = iconWrapper.GetJsonObject("index" + i);
					if(iconJson == null) {
						break;
					}
					IconInfo info = new IconInfo();
					info.Parse(iconJson);
					if(IconList == null) {
						IconList = new List<IconInfo>();
					}
					IconList.Add(info);
				}
			}

			//モデル
			JSONObjectWrapper modelWrapper = wrapper.GetJsonWrapper("model");
			if (modelWrapper != null) {
				for (int i = 0; i < MODEL_MAX; i++) {
					JSONObject modelJson = modelWrapper.GetJsonObject("index" + i);
					if(modelJson == null) {
						break;
					}
					ModelInfo info = new ModelInfo();
					info.Parse(modelJson);

					// The first entry defines the main slot even when its ModelId is -1 and it is
					// dropped below.
					if(i == 0) {
						mainPosition = info.Position;
						mainOption = info.Option;
					}

					//スキンの番号を決定
					if(info.IsBodyUpper() && info.SkinNumber > 0) {
						// A later model with a positive skin overwrites an earlier one. Values of
						// 0 or below leave the parsed skinUp and skinLow in place.
						SkinUpTextureNumber = info.SkinNumber;
					}
					if(info.IsBodyLower() && info.SkinNumber > 0) {
						SkinLowTextureNumber = info.SkinNumber;
					}

					// Entries left at ModelId -1, the default when modelId is absent, are not
					// added to ModelInfoList.
					if(info.ModelId != -1) {

						switch(Category) {
						case PartsCategory.BodyUpper:
							// 上半身の場合は、ひとまず左妖袖/右妖袖のみ
							if(info.Position == AttachPosition.Root && info.Option == 0) {
								// For upper-body parts, a model at Root option 0 is moved to
								// ForearmLeft before it is stored, while mainPosition still holds
								// Root.
								info.Position = AttachPosition.ForearmLeft;
							}
							break;
						}

						ModelInfoList.Add(info);
					}
				}
			}

			// Runs only after every model is stored, because the two-handed check looks across the
			// whole list.
			UpdatePartsPosition();
		}

		//描画位置で、モデル情報を探す
		public ModelInfo FindModelOne(AttachPosition _position, int _option = 0) {
			// Returns the first model matching both position and option (option defaults to 0), or
			// null when none matches.
			foreach (ModelInfo info in ModelInfoList) {
				if (info.Position == _position && info.Option == _option) {
					return info;
				}
			}
			return null;
		}

		//指定したモデルを削除
		public void RemoveModel(AttachPosition _position, int _option = 0) {
			// Removes only the first matching model.
			ModelInfo info = FindModelOne(_position, _option);
			if (info != null) {
				ModelInfoList.Remove(info);
			}
		}

		//武器カテゴリかチェック
		public bool IsWeaponCategory() {

			// WeaponMain and WeaponSub both count; a two-handed weapon parsed as WeaponSub has
			// already been turned into WeaponMain by UpdatePartsPosition.
			if (Category == PartsCategory.WeaponMain || Category == PartsCategory.WeaponSub) {
				return true;
			}

			return false;
		}

		// 両手に持つ武器かどうかチェック
		public bool IsTwoHandedWeapon() {

			//武器カテゴリかチェック
			if(IsWeaponCategory() == true) {

				//モデル情報をチェック
				foreach (ModelInfo info in ModelInfoList) {
					// True as soon as any model's ModelId decodes to a two-handed type.
					if(info.IsTwoHandedWeapon() == true) {
						return true;
					}
				}
			}

			return false;
		}


		// 武器タイプ
		public WeaponObject.Types GetWeaponType() {

			//武器カテゴリかチェック
			if(IsWeaponCategory() == true) {
				
				//モデル情報をチェック
				foreach (ModelInfo info in ModelInfoList) {
					// Only the first model decides the type. A non-weapon part, or a weapon
					// without models, reports Sword.
					return info.GetWeaponType();
				}
			}
			
			return WeaponObject.Types.Sword;
		}

		// モデルのポジションを正しい位置に修正
		private void UpdatePartsPosition() {
			//インスタンス化する際の、描画場所の都合上、両手武器の場合は、それ用の描画位置に変更。
			if(IsTwoHandedWeapon() == true)
			{
				// A two-handed weapon is stored as WeaponMain whatever category was parsed. The
				// model list cannot be empty here, because IsTwoHandedWeapon needed a model to
				// return true.
				this.Category = PartsCategory.WeaponMain;
				
				// Only the first model moves: Gun goes to WeaponRight, Punch to ForearmRight and
				// any other type to WeaponLeft. mainPosition is not updated, so overlap tests
				// still see the parsed first position.
				switch(ModelInfoList[0].GetWeaponType()) {
					//銃型の霊導機（銃）
				case WeaponObject.Types.Gun:
					ModelInfoList[0].Position = AttachPosition.WeaponRight;
					break;
					
					//グローブ型の霊導機（拳）
				case WeaponObject.Types.Punch:
					ModelInfoList[0].Position = AttachPosition.ForearmRight;
					break;
					
				default:
					ModelInfoList[0].Position = AttachPosition.WeaponLeft;
					break;
				}
			}
		}

		// モデルデータのDL
		public void DownloadModelFile(CharInfo.Sexs sex) {
			// 性別
			string sexStr = CharInfo.GetSexString(sex);

			// The loop runs synchronously and the flag is set back to true before returning, so
			// IsEndDownloadModelFile reads true once this call is done.
			this.isEndDownloadModel = false;
			//モデル情報を読み込んでAvatarObjectの生成と装着
			foreach (ModelInfo modelInfo in ModelInfoList) {
				modelInfo.DownloadFile(sexStr, this.Category);
			}
			this.isEndDownloadModel = true;
		}

		public bool IsEndDownloadModelFile() {
			return this.isEndDownloadModel;
		}


		// DEBUG
		public void Print() {
		}
	}
	
	//アイコン情報
	public class IconInfo {
		public int PatternNumber;
		/// <summary>
		/// string.Copy in the copy constructor throws on null, so this starts as an empty string.
		/// </summary>
		public string FileName = string.Empty;
		
		//コンストラクタ
		public IconInfo() {
			
		}
		
		//コピーコンストラクタ
		public IconInfo(IconInfo _iconInfo) {
			PatternNumber = _iconInfo.PatternNumber;
			FileName = string.Copy(_iconInfo.FileName);
		}
		
		//JSONからアバター情報にパース
		public void Parse(JSONObject json) {

			JSONObjectWrapper wrapper = new JSONObjectWrapper(json);

			// A missing pattern defaults to 1 and a missing file name to an empty string.
			PatternNumber = wrapper.GetInt("pattern", 1);
			FileName = wrapper.GetUnicodeString("fileName", string.Empty);
		}

		//JSONに変換
		public JSONObject ToJson() {
			JSONObject jObj = new JSONObject();
			jObj.AddField("pattern", PatternNumber);
			jObj.AddField("fileName", FileName);
			return jObj;
		}
	}
	
	//モデル情報
	public class ModelInfo {
		/// <summary>
		/// Position and Option together name the slot a model occupies; overlap tests and
		/// FindModelOne compare both.
		/// </summary>
		public AttachPosition Position;
		public Color Color = Color.white;
		public int ModelId;
		public int Option;

		public int TextureId;

		/// <summary>
		/// Read from modelFlip, defaulting to 1 for the left calf and left forearm and to 0
		/// elsewhere.
		/// </summary>
		public int ModelFlip;
		
		/// <summary>
		/// PartsInfo.Parse turns positive values on body models into the owning part's skin texture
		/// numbers.
		/// </summary>
		public int SkinNumber;
		
		// 貫通表示しないマスク付き装備
		public bool WithHair = false;

		//追加パラメータ
		public Dictionary<string, object> ExtraParam = new Dictionary<string, object>();
		
		
		//コンストラクタ
		public ModelInfo() {
			
		}
		
		//コピーコンストラクタ
		public ModelInfo(ModelInfo _modelInfo) {
			// ExtraParam is rebuilt as a new dictionary whose entries point to the same value
			// objects as the source's.
			Position = _modelInfo.Position;
			ModelId = _modelInfo.ModelId;
			Option = _modelInfo.Option;
			Color = _modelInfo.Color;
			TextureId = _modelInfo.TextureId;
			ModelFlip = _modelInfo.ModelFlip;

			ExtraParam.Clear();
			foreach (KeyValuePair<string, object> pair in _modelInfo.ExtraParam) {
				ExtraParam.Add(pair.Key, pair.Value);
			}
		}
		
		//JSONからアバター情報にパース
		public void Parse(JSONObject json) {

			JSONObjectWrapper wrapper = new JSONObjectWrapper(json);

			// Position defaults to WeaponLeft and ModelId to -1 when absent; PartsInfo.Parse drops
			// models left at -1.
			Position = wrapper.GetEnum("position", AttachPosition.WeaponLeft);
			Option = wrapper.GetInt("option", 0);
			ModelId = wrapper.GetInt("modelId", -1);

			TextureId = wrapper.GetInt("textureId", 0);

			//モデルの反転フラグ
			int defflipValue = 0;
			// This must come after Position is read, because the default flip depends on the
			// parsed position.
			if(Position == AttachPosition.CalfLeft || Position == AttachPosition.ForearmLeft) {
				defflipValue = 1;
			}
			ModelFlip = wrapper.GetInt("modelFlip", defflipValue);
			
			//色
			string colorStr = wrapper.GetString("color");
			// Color is read as "r,g,b" with channels from 0 to 255, e.g. "255,128,0" gives (1.0,
			// 0.502, 0.0). Without a color key the model stays white.
			if (!string.IsNullOrEmpty(colorStr)) {
				string[] array = colorStr.Split(',');
				Color = new Color(int.Parse(array[0]) / 255.0f, int.Parse(array[1]) / 255.0f, int.Parse(array[2]) / 255.0f);
			}

			//スキン
			SkinNumber = wrapper.GetInt("skin", 0);

			//拡張パラメータ
			JSONObjectWrapper extraParamJson = wrapper.GetJsonWrapper("extraParam");
			if (extraParamJson != null) {
				ICollection extraKeyCollection = extraParamJson.GetKeys();

				foreach (string key in extraKeyCollection) {
					var jObj = extraParamJson.GetJsonObject(key);
					if (jObj != null) {
						ExtraParam.Add(key, jObj);
						break;
					}
				}
			}
		}
		
		//JSONに変換
		public JSONObject ToJson() {
			JSONObject jObj = new JSONObject();
			jObj.AddField("position", (int)Position);
			jObj.AddField("option", Option);
			jObj.AddField("modelId", ModelId);
			jObj.AddField("textureId", TextureId);

			jObj.AddField("modelFlip", ModelFlip);

			if (ExtraParam.Count > 0) {
				JSONObject extraJ = new JSONObject();
				foreach (KeyValuePair<string, object> pair in ExtraParam) {

					// Each extra value is written from its text. Text that parses as an int is
					// stored as a number, e.g. "3" becomes 3, and anything else is stored as a
					// string.
					string valueStr = pair.Value.ToString();

					int iValue = 0;
					if (int.TryParse(valueStr, out iValue) == true) {
						extraJ.AddField(pair.Key, iValue);
					} else {
						extraJ.AddField(pair.Key, valueStr);
					}
				}
				jObj.AddField("extraParam", extraJ);
			}

			return jObj;
		}
		
		//モデル描画場所が同じか
		public bool IsSameModelPosition(ModelInfo info) {
			return IsSameModelPosition(info.Position, info.Option);
		}

		//モデル描画場所が同じか
		public bool IsSameModelPosition(AttachPosition _position, int _option) {
			// Both position and option must match for two models to share a slot.
			if (Position == _position && Option == _option) {
				return true;
			}
			return false;
		}
		
		//アバターの上半身モデルかチェック
		public bool IsBodyUpper() {
			//左妖袖/右妖袖のみ対応
			switch(Position) {
			// The Root position and both forearms count as upper-body models only at option 0.
			case AttachPosition.Root:
			case AttachPosition.ForearmLeft:
			case AttachPosition.ForearmRight:
				if(Option == 0) {
					return true;
				}
				break;
			}
			return false;
		}
		
		//アバターの下半身モデルかチェック
		public bool IsBodyLower() {
			// 左足/右足
			switch(Position) {
			// Both calves count as lower-body models only at option 0.
			case AttachPosition.CalfLeft:
			case AttachPosition.CalfRight:
				if(Option == 0) {
					return true;
				}
				break;
			}
			return false;
		}
		
		
		// 両手に持つ武器かどうか
		public bool IsTwoHandedWeapon() {
			
			// Gun and Punch are two-handed; IsCloneWeapon below narrows this to Punch alone.
			WeaponObject.Types weaponType = this.GetWeaponType();
			switch(weaponType) {
				//銃型の燎導機（銃）
			case WeaponObject.Types.Gun:
				//ガントレット型の燎導機（拳）
			case WeaponObject.Types.Punch:
				return true;
			}
			return false;
		}

		//複製武器のタイプチェック
		public bool IsCloneWeapon() {
			WeaponObject.Types weaponType = this.GetWeaponType();
			switch(weaponType) {
				//ガントレット型の燎導機（拳）
			case WeaponObject.Types.Punch:
				return true;
			}
			return false;
		}


		// 武器タイプ
		public WeaponObject.Types GetWeaponType() {
			
			//モデルIDる
			string modelIdStr = string.Format("{0:D6}", ModelId);
			
			// The type is the first two digits of the id padded to six places, e.g. ModelId 12345
			// gives "012345", then "01" and type value 1. Enum.ToObject does not reject values the
			// enum leaves undefined.
			string modelTypeStr = modelIdStr.Substring(0, 2);

			int modelTypeInt = int.Parse(modelTypeStr);

			WeaponObject.Types type = (WeaponObject.Types)System.Enum.ToObject(typeof(WeaponObject.Types), modelTypeInt);
			return type;
		}
		
		// 霊導衣かチェック
		public bool IsArmor() {
			return Position == AttachPosition.Armor;
		}
		
		// モデルデータのDL
		public void DownloadFile(string sexStr, PartsCategory category) {
		}
		
		// モデルデータのファイル取得
		public string GetFilePath(string sexStr, PartsCategory category) {

			// Weapon and armor ids are padded to six digits and the other body ids to five. For
			// example, a Hair model with ModelId 42 maps to "chr/avatar/hair/hair_" + sex +
			// "_00042", and positions with no case below return an empty string.
			string result = string.Empty;

			AttachPosition position = this.Position;
			int modelId = this.ModelId;
			string modelIdStr = string.Format("{0:D5}", modelId);

			switch(category) {
			// The weapon categories take the weapon path whatever position their model has.
			case PartsCategory.WeaponMain:
			case PartsCategory.WeaponSub:
				result = "weapons/weapon_" + string.Format("{0:D6}", modelId);
				break;

			case PartsCategory.Accessories:
				result = GetAccessoriesFilePath(sexStr);
				break;

			default:
				switch(position) {
				case AttachPosition.WeaponLeft:
				case AttachPosition.WeaponRight:
					result = "weapons/weapon_" + string.Format("{0:D6}", modelId);
					break;
					
				case AttachPosition.FaceUp:
					result = "chr/avatar/face/face_" + sexStr + "_a_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.FaceDown:
					result = "chr/avatar/face/face_" + sexStr + "_b_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.Hair:
					result = "chr/avatar/hair/hair_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.Head:
					result = "chr/avatar/head/head_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.Waist:
					result = "chr/avatar/waist/waist_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.Shoulder:
				case AttachPosition.Root:
					result = "chr/avatar/root/root_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.CalfLeft:
				case AttachPosition.CalfRight:
					result = "chr/avatar/calf/calf_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.ForearmLeft:
				case AttachPosition.ForearmRight:
					result = "chr/avatar/forearm/forearm_" + sexStr + "_" + string.Format("{0:D5}", modelId);
					break;

				case AttachPosition.Armor:
					// Armor puts the six-digit id first and appends the sex string with no
					// separator.
					result = "chr/avatar/armor/" + string.Format("{0:D6}", modelId) + sexStr;
					break;

				default:
					break;
				}
				break;
			}

			return result;
		}

		// アクセサリーモデルデータのファイル取得
		private string GetAccessoriesFilePath(string sexStr) {
			string result = string.Empty;
			
			AttachPosition position = this.Position;
			int modelId = this.ModelId;

			string modelIdStr = string.Format("{0:D5}", modelId);

			// Every accessory path starts with this prefix; a position with no case below returns
			// the prefix alone.
			result = "chr/avatar/acce/acce_";

			switch(position) {
				
			case AttachPosition.Head:
				result += "head_" + sexStr + "_" + string.Format("{0:D5}", modelId);
				break;
				
			case AttachPosition.Waist:
				result += "waist_" + sexStr + "_" + string.Format("{0:D5}", modelId);
				break;
				
			case AttachPosition.Shoulder:
			case AttachPosition.Root:
				result += "root_" + sexStr + "_" + string.Format("{0:D5}", modelId);
				break;
				
			case AttachPosition.CalfLeft:
			case AttachPosition.CalfRight:
				result += "calf_" + sexStr + "_" + string.Format("{0:D5}", modelId);
				break;
				
			case AttachPosition.ForearmLeft:
			case AttachPosition.ForearmRight:
				result += "forearm_" + sexStr + "_" + string.Format("{0:D5}", modelId);
				break;
				
			default:
				break;
			}

			return result;
		}

		//キャッシュに保存しているパス
		public string GetObjectName(CharInfo.Sexs sex) {

			string sexStr = CharInfo.GetSexString(sex);
			// The name encodes sex, id, numeric position and option, e.g. ModelId 42 at Head
			// option 0 gives "parts_" + sex + "_42_6_0".
			string name = "parts_" + sexStr + "_" + ModelId + "_" + (int)this.Position + "_" + this.Option;
			
			return name;
		}

		/// <summary>
		/// Returns null for a missing key instead of throwing.
		/// </summary>
		private object GetExtraParam(string key) {
			if (ExtraParam.ContainsKey(key)) {
				return ExtraParam[key];
			}

			return null;
		}

	}
	
	//アビリティ情報
	public class AbilityInfo
	{
		public int EffectId;
		public int Color;
		public int Type;
		public int Rarity;


		public AbilityInfo()
		{
		
		}

		//JSONからアバター情報にパース
		public void Parse(JSONObject jObj)
		{
			// AvatarInfo.Parse passes the whole avatar object here, so these keys sit beside jobId
			// and the parts entries. Any missing key becomes 0.
			JSONObjectWrapper jWrapper = new JSONObjectWrapper(jObj);

			EffectId = jWrapper.GetInt("abilityEffectId", 0);
			Color = jWrapper.GetInt("abilityColor", 0);
			Type = jWrapper.GetInt("abilityType", 0);
			Rarity = jWrapper.GetInt("abilityRarity", 0);
		}


		/// <summary>
		/// Copies values into this existing instance, so anything holding the Ability reference
		/// sees the change.
		/// </summary>
		public void SetInfo(AbilityInfo info)
		{
			EffectId = info.EffectId;
			Color = info.Color;
			Type = info.Type;
			Rarity = info.Rarity;
		}
	}


	public class CommonInfo
	{
		/// <summary>
		/// Holds only job and sex, defaulting to Fighter and Female until a copy replaces them.
		/// </summary>
		public CharInfo.Jobs Job = CharInfo.Jobs.Fighter;
		public CharInfo.Sexs Sex = CharInfo.Sexs.Female;


		//コンストラクタ
		public CommonInfo() {
			
		}
		
		//コピーコンストラクタ
		public CommonInfo(CommonInfo _info) {
			
			Job = _info.Job;
			Sex = _info.Sex;
		}


	}
	
	//**********************************.
	//パーツ情報一覧.
	//**********************************.
	public List<PartsInfo> PartsList = new List<PartsInfo>();

	/// <summary>
	/// Defaults to 1, and keeps its current value when setGroupId is missing from parsed JSON.
	/// </summary>
	public int SetGroupId = 1;
	/// <summary>
	/// Base totals read from atkTotal and defTotal; GetAtkTotal and GetDefTotal raise them by the
	/// summed part percentages.
	/// </summary>
	public int AtkWeaponTotal;
	public int DefWeaponTotal;
	/// <summary>
	/// Ability and PlayerInfo are created once per instance and filled in place by Parse and
	/// SetInfo.
	/// </summary>
	public AbilityInfo Ability = new AbilityInfo();
	public CharInfo PlayerInfo = new CharInfo();
	public int WeaponRarity = 0;


	
	
	//**********************************.
	// デフォルト情報
	//**********************************.
	private static AvatarInfo defaultInfo = null;
	
	//コンストラクタ.
	public AvatarInfo() {
		// Copies the static default once Initilize has run; before that, each call parses the
		// bundled text/avatar-default resource.
		SetDefaultAvatar();
	}
	
	//コンストラクタ .
	public AvatarInfo(JSONObject jsonObj, bool useDefaultParts = true) {
		// With useDefaultParts, categories missing from the JSON are filled from the default
		// resource.
		Parse(jsonObj, useDefaultParts, true);
	}
	
	//コピーコンストラクタ
	public AvatarInfo(AvatarInfo _info) {
		SetInfo(_info);
	}
	
	public static void Initilize() {
		// The default constructor runs while defaultInfo is still null, so this instance is built
		// from the resource and later default constructions copy it.
		defaultInfo = new AvatarInfo();
	}
	
	//パーツのカテゴリ名取得
	public static string GetPartsCategoryName(PartsCategory _category) {
		// The dictionary indexer throws KeyNotFoundException for categories without a name, namely
		// None and HairColor.
		return categoryNameTable[_category];		
	}
	
	//描画位置名取得
	public static string GetAttachPositionName(AttachPosition _position) {
		// The indexer throws for positions without a name, namely None and Armor.
		return positionNameTable[_position];		
	}

	public void SetInfo(AvatarInfo _info) {
		// Copies the stats, deep copies each part through the PartsInfo copy constructor, and
		// copies ability, job and sex into this instance's own objects.
		SetGroupId = _info.SetGroupId;
		AtkWeaponTotal = _info.AtkWeaponTotal;
		DefWeaponTotal = _info.DefWeaponTotal;
		
		// Clearing first makes the result hold exactly the source's parts rather than a merge.
		PartsList.Clear();
		foreach (PartsInfo partsInfo in _info.PartsList) {
		    PartsInfo cp = new PartsInfo(partsInfo);
			PartsList.Add(cp);
		}

		WeaponRarity = _info.WeaponRarity;
		
		
		Ability.SetInfo(_info.Ability);

		this.PlayerInfo.Job = _info.GetJob();
		this.PlayerInfo.Sex = _info.GetSex();
	}


	public void SetJob(CharInfo.Jobs job) {
		PlayerInfo.Job = job;
	}

	public CharInfo.Jobs GetJob() {
		return PlayerInfo.Job;
	}

	public void SetSex(CharInfo.Sexs sex) {
		PlayerInfo.Sex = sex;
	}

	public CharInfo.Sexs GetSex() {
		return PlayerInfo.Sex;
	}

	
	// 保持している武器のタイプを取得する
	public WeaponObject.Types GetWeaponType() {

		//メイン武器は先
		PartsInfo partsInfo = FindPartsOneByCategory(PartsCategory.WeaponMain);
		// WeaponMain is checked before WeaponSub; with neither held, the avatar reports UnArmed.
		if(partsInfo != null) {
			return partsInfo.GetWeaponType();
		}

		//サブ武器
		partsInfo = FindPartsOneByCategory(PartsCategory.WeaponSub);
		if(partsInfo != null) {
			return partsInfo.GetWeaponType();
		}

		return WeaponObject.Types.UnArmed;
	}

	public void Refresh() {
		// Keeps the first part of every overlapping group, in list order: a part is dropped when a
		// part already kept collides with it, e.g. of two HairColor parts only the earlier
		// survives. Order matters because the overlap test is one-way.
		List<PartsInfo> filteredList = new List<PartsInfo>();
		
		foreach(PartsInfo info in PartsList) {
			bool isSame = false;
			foreach(PartsInfo findInfo in filteredList) {
				if(findInfo.HasSameModelPosition(info)) {
					isSame = true;
					break;
				}
			}
			
			if(isSame == false) {
				filteredList.Add(info);
			}
		}
		
		// Replaces the list object, so any reference held to the old PartsList still sees the
		// unfiltered parts.
		PartsList = filteredList;
	}
	
	//JSON出力
	public JSONObject ToJson() {
		JSONObject jObj = new JSONObject();
		jObj.AddField("jobId", (int)PlayerInfo.Job);
		jObj.AddField("gender", (int)PlayerInfo.Sex);
		jObj.AddField("setGroupId", SetGroupId);
		jObj.AddField("atkTotal", AtkWeaponTotal);
		jObj.AddField("defTotal", DefWeaponTotal);

		// Parts are written as parts0, parts1 and so on, and Parse reads back every key containing
		// "parts".
		int partsIndex = 0;
		foreach (PartsInfo partsInfo in PartsList) {
			jObj.AddField("parts" + partsIndex, partsInfo.ToJson());
			partsIndex++;
		}
		
		return jObj;
	}
	
	//アバター情報登録用JSONに出力
	public string ToSubmitJsonString() {
		JSONObject jObj = new JSONObject();
		
		int partsIndex = 0;
		foreach (PartsInfo partsInfo in PartsList) {
			jObj.AddField("parts" + partsIndex, partsInfo.ToSubmitJson());
			partsIndex++;
		}

		JSONObjectWrapper wrapper = new JSONObjectWrapper(jObj);
		// The wrapper's ToJsonString wraps the submit form of each part under the key avatar.
		string urlStr = wrapper.ToJsonString("avatar");

		return urlStr;
	}

	//テキストパース
	public void Parse(JSONObject jsonObj, bool useDefaultParts = true, bool printLog = false) {

		JSONObjectWrapper wrapper = new JSONObjectWrapper(jsonObj);

		ICollection keyCollection = wrapper.GetKeys();
		// With no keys, the method returns before clearing anything, leaving the current avatar
		// unchanged.
		if (keyCollection == null) {
			return;
		}

		// Each header value falls back to the current one, so a missing key keeps what the
		// instance already had.
		PlayerInfo.Job = wrapper.GetEnum("jobId", PlayerInfo.Job);
		PlayerInfo.Sex = wrapper.GetEnum("gender", PlayerInfo.Sex);

		SetGroupId = wrapper.GetInt("setGroupId", SetGroupId);
		AtkWeaponTotal = wrapper.GetInt("atkTotal", AtkWeaponTotal);
		DefWeaponTotal = wrapper.GetInt("defTotal", DefWeaponTotal);
		
		JSONObject pJson = null;
		
		// From here the list is rebuilt: any key containing "parts" anywhere is treated as a part
		// entry, taken in the collection's key order.
		PartsList.Clear();
		foreach (string key in keyCollection) {
			if(key.IndexOf("parts") != -1) {
				pJson = wrapper.GetJsonObject(key);
				ParseParts(pJson);
			}
		}

		//ひとまず、デフォルト装備で怪しい部分をリプレース
		if(useDefaultParts) { 
			// Adds a resource default for each category the parsed parts do not cover.
			SetDefaultParts();
		}


		// 装備解析
		WeaponRarity = wrapper.GetInt("weaponRarity", WeaponRarity);
		
		// 状態異常解析
		Ability.Parse(jsonObj);
	}


	//テキストパース
	public void ParseFromText(string text) {
		// Newlines, carriage returns and every run of space characters are stripped before
		// parsing, including spaces inside string values such as names; tabs are kept.
		string jsonStr = text.Replace("\n", string.Empty);
		jsonStr = jsonStr.Replace("\r", string.Empty);

		//空白を取り除く
		jsonStr = Regex.Replace(jsonStr, "[ ]+", string.Empty);

		JSONObject json = new JSONObject(jsonStr, -5, false, false);

		// Only the avatar0 entry is read, matching what SaveLocal writes. If avatar0 is missing,
		// the avatar stays unchanged.
		JSONObject avatarJson = json.GetField("avatar0");
		if (avatarJson != null) {
			Parse(avatarJson, true);
		}
	}

	public void ParseExtraParam(JSONObject extraJson) {
		JSONObjectWrapper extraWrapper = new JSONObjectWrapper(extraJson);

		// Each field is set only when its key is present, so a partial update leaves the other
		// player values alone.
		if (extraWrapper.ContainsKey("hp")) {
			PlayerInfo.HP = extraWrapper.GetInt("hp", 0);
		}

		if (extraWrapper.ContainsKey("maxHp")) {
			PlayerInfo.MaxHP = extraWrapper.GetInt("maxHp", 0);
		}

		if (extraWrapper.ContainsKey("hpPercent")) {
			PlayerInfo.HpPercent = extraWrapper.GetFloat("hpPercent", 0.0f);
		}

		if (extraWrapper.ContainsKey("playerName")) {
			PlayerInfo.Name = extraWrapper.GetUnicodeString("playerName", string.Empty);
		}

		if (extraWrapper.ContainsKey("userId")) {
			PlayerInfo.UserId = extraWrapper.GetInt("userId", 0);
		}
	}

	//パーツ情報パース
	void ParseParts(JSONObject partsJson) {
		// A null entry is skipped rather than added.
		if(partsJson != null) {
			PartsInfo info = new PartsInfo();
			info.Parse(partsJson);
			PartsList.Add(info);
		}
	}
	
	//パーツ情報リストからパーツ情報一覧を取得
	private List<PartsInfo> GetPartsInfoList(JSONObject jObj) {
		// Parses every key containing "parts" into a new list without touching PartsList;
		// OverridePartsFromJsonFile passes the result to ReplacePartsInfoList.
		List<PartsInfo> result = new List<PartsInfo>();
	
		JSONObjectWrapper wrapper = new JSONObjectWrapper(jObj);
		
		JSONObject pJson = null;
		JSONObjectWrapper pWrapper = null;

		ICollection keyCollection = wrapper.GetKeys();
		foreach (string key in keyCollection) {
			if (key.IndexOf("parts") != -1) {
				pJson = wrapper.GetJsonObject(key);
				pWrapper = new JSONObjectWrapper(pJson);
				PartsInfo info = new PartsInfo();
				info.Parse(pJson);
				result.Add(info);
			}
		}

		return result;
	}

	//デフォルト装備をセットアップ	（※ 構造体静的コンストラクタだと、初回パース時に、わからないクラスなどで想定外の時にハマっていまうので）
	private void SetDefaultAvatar() {
		// With no cached default, the resource is parsed into this instance through ParseFromText,
		// which also fills in the default parts.
		if (defaultInfo == null) {
			TextAsset textAsset = Resources.Load("text/avatar-default") as TextAsset;
			ParseFromText(textAsset.text);
		}
		else {
		SetInfo(defaultInfo);
		}
	}
	
	//デフォルト装備から不足分のみ追加
	private void SetDefaultParts() {
		TextAsset textAsset = Resources.Load("text/avatar-default") as TextAsset;

		// Unlike ParseFromText, spaces are kept here; only newlines and carriage returns are
		// removed.
		string jsonStr = textAsset.text.Replace("\n", string.Empty);
		jsonStr = jsonStr.Replace("\r", string.Empty);

		JSONObject json = new JSONObject(jsonStr, -5, false, false);

		JSONObject avatarJson = json.GetField("avatar0");


		if (avatarJson != null) {
			JSONObjectWrapper wrapper = new JSONObjectWrapper(avatarJson);

			JSONObject pJson = null;
			JSONObjectWrapper pWrapper = null;

			ICollection keyCollection = wrapper.GetKeys();
			foreach (string key in keyCollection) {
				if(key.IndexOf("parts") != -1) {
					pJson = wrapper.GetJsonObject(key);
					pWrapper = new JSONObjectWrapper(pJson);
				
					PartsCategory category = pWrapper.GetEnum("category", PartsCategory.WeaponMain);

					//もし取得情報になければセット
					if(HasSamePartsCategory(category) == false) {
						// The check runs against the growing PartsList, so a category is added at
						// most once even when the resource lists it twice.
						ParseParts(pJson);
					}
				}
			}
		}

	}

	public void OverrideDefaultJobParts(CharInfo.Jobs job) {

		// Clears every part that is not face or hair, then any remaining part colliding with Head,
		// Shoulder or Waist at option 0. If the job's file is not in the cache, the avatar is left
		// without those parts.
		RemovePartsOtherThanFaceAndHair();
		RemovePartsByPosition(AttachPosition.Head, 0);
		RemovePartsByPosition(AttachPosition.Shoulder, 0);
		RemovePartsByPosition(AttachPosition.Waist, 0);

		SetJob(job);

		int jobInt = (int)job;
		// For example, job value 2 maps to json/avatar/default/job-2.json.
		string jsonFilePath = "json/avatar/default/job-" + jobInt + ".json";
		OverridePartsFromJsonFile(jsonFilePath);
	}

	//同じ装備か判断
	public bool IsSameInfo(AvatarInfo _avatarInfo, bool _logPrint = false) {

		// Sex, job and part count must match, then every part of the other avatar must find the
		// same category and serial here. Matching is not one-to-one, so equal counts with
		// different duplicates still pass.
		if (this.PlayerInfo.Sex != _avatarInfo.GetSex()) {
			return false;
		}

		if (this.PlayerInfo.Job != _avatarInfo.GetJob()) {
			return false;
		}

		if (PartsList.Count != _avatarInfo.PartsList.Count) {
			return false;
		}

		foreach(PartsInfo partsInfo in _avatarInfo.PartsList) {
			if(this.HasSamePartsInfo(partsInfo) == false) {
				return false;
			}
		}

		return true;
	}

	//指定した部位で、同じ装着場所を持つ装備を探す
	public int CompareParam(PartsInfo partsInfo, Param param) {

		// Compares against the first held part that collides with the candidate. The result is 1
		// when the candidate is higher and -1 when lower, e.g. Atk 20 against a held 15 gives 1.
		// Equal values, or a param other than Atk and Def, give 0, and no colliding part gives 1.
		PartsInfo foundInfo = GetPartsSameAttachInfo(partsInfo);
		if (foundInfo != null) {
			switch(param) {
			case Param.Atk:
				if (partsInfo.Atk > foundInfo.Atk) {
					return 1;
				}
				else if (partsInfo.Atk < foundInfo.Atk) {
					return -1;
				}
				return 0;

			case Param.Def:
				if (partsInfo.Def > foundInfo.Def) {
					return 1;
				}
				else if (partsInfo.Def < foundInfo.Def) {
					return -1;
				}
				return 0;

			default:
				return 0;
			}
		}

		return 1;
	}

	// 両手で持つ武器を装備しているかチェック
	public bool IsEquipmentTwoHandedWeapon() {

		// Only WeaponMain is inspected, which is where UpdatePartsPosition places two-handed
		// weapons.
		foreach (PartsInfo aPartsInfo in PartsList) {
			if (aPartsInfo.Category == PartsCategory.WeaponMain) {
				if (aPartsInfo.IsTwoHandedWeapon() == true) {

					// 両手装備の場合
					return true;
				}
			}
		}
		return false;
	}

	//同一の武器を装備しているかチェック(※ 片手剣など両方同じチェックを行う場合に必要)
	public bool IsEquipmentSameWeapon(PartsInfo _partsInfo) {

		// 武器のカテゴリかチェック
		if(_partsInfo.IsWeaponCategory() == false) {
			// Non-weapon parts return false; for a weapon, a held weapon with the same serial in
			// either weapon slot counts.
			return false;
		}

		foreach (PartsInfo aPartsInfo in PartsList) {
			switch (aPartsInfo.Category) {
			case PartsCategory.WeaponMain:
			case PartsCategory.WeaponSub:

				// チェック対象と同じ装備が、装備済みかチェック
				if(aPartsInfo.SerialId == _partsInfo.SerialId) {
					return true;
				}

				break;
			}
		}

		return false;
	}


	// 指定した装備が同時装備可能かチェック（ ※ 主に霊導衣に対してバリデーションを行っています )
	public bool CanEquipmentSameParts(PartsInfo _partsInfo) {

		// 霊導衣装備時は、「上半身」「下半身」に装着できない
		if(HasArmorParts()) {
			
			// 霊導衣装備時でも、「霊導衣」は装備できる
			if(_partsInfo.IsArmorParts()) {
				// While armor is worn, another armor Set may still be equipped.
				return true;
			}
			
			// 霊導衣装備時はアバターの体パーツを装備アイテムで変更することはできない
			if(_partsInfo.IsAvatarBodyParts() || _partsInfo.IsAvatarFaceParts()) {
				// Body and face parts are refused under armor, while every other category, such as
				// weapons, passes.
				return false;
			}

			//上記以外は、騎士などが装備する 霊導衣+鎧 を再現傾向しているので、その他は装備可能
			return true;
		}
		
		// Without armor, every part is allowed.
		return true;
	}
	
	
	//同じシリアルを持っているか確認
	public bool HasSamePartsInfo(PartsInfo _partsInfo) {
		foreach (PartsInfo info in PartsList) {
			// Category and serial must both match.
			if (info.Category == _partsInfo.Category && info.SerialId == _partsInfo.SerialId) {
				return true;
			}
		}
		return false;
	}
	
	//同じパーツカテゴリか調べる
	public bool HasSamePartsCategory(PartsCategory category) {
		foreach (PartsInfo info in PartsList) {
			if (info.Category == category) {
				return true;
			}
		}
		return false;
	}
	
	//同じパーツカテゴリで、指定した描画場所を持っているか調べる
	public bool HasSamePartsCategoryWithPosition(PartsCategory category, AttachPosition position) {
		foreach (PartsInfo info in PartsList) {
			if (info.Category == category) {
				// Uses HasModelPosition, so None matches a part of this category with no models.
				if (info.HasModelPosition(position)) {
					return true;
				}
			}
		}
		return false;
	}
	
	//指定したパーツカテゴリを持つ情報
	public PartsInfo[] FindPartsInfo(PartsCategory _category, int _partsId = 0) {
		ArrayList findList = new ArrayList();
		foreach (PartsInfo info in PartsList) {
			// partsId defaults to 0, and the method returns null rather than an empty array when
			// nothing matches.
			if (info.Category == _category && info.PartsId == _partsId) {
				findList.Add(info);
			}
		}
		
		if (findList.Count > 0) {
			return (PartsInfo[])findList.ToArray(typeof(PartsInfo));
		}
		return null;
	}

	//指定したパーツを削除
	public void RemovePartsInfo(PartsInfo info, bool isPrint = true) {
		// A part not in the list is ignored.
		if (PartsList.Contains(info)) {
			PartsList.Remove(info);
		}

		if(isPrint) {
			PrintCurrntParts();
		}
	}
	
	//指定した描画位置のパーツを削除
	public void RemovePartsByPosition(AttachPosition _position, int _option) {
		// Matches are gathered first and removed afterwards, because removing inside the foreach
		// would invalidate the enumerator.
		List<PartsInfo> removedInfoList = new List<PartsInfo>();
		
		foreach(PartsInfo partsInfo in PartsList) {
			if(partsInfo.HasSameModelPosition(_position, _option)) {
				removedInfoList.Add(partsInfo);
			}
		}
		
		if(removedInfoList.Count > 0) {
			foreach(PartsInfo rinfo in removedInfoList) {
				RemovePartsInfo(rinfo);
			}
		}
	}

	//指定したパーツカテゴリのパーツを削除 (装備IDの指定)
	public void RemovePartsCategoryAtPartsId(PartsCategory _category, int partsId) {
		foreach (PartsInfo info in PartsList) {
			if (info.Category == _category && info.PartsId == partsId) {
				// Only the first match is removed. The break also leaves the loop before the
				// changed list is enumerated again, which would throw.
				PartsList.Remove(info);
				break;
			}
		}
	}
	
	//指定したパーツカテゴリのパーツを削除
	public void RemovePartsCategorys(PartsCategory[] categorys) {
		// The array is turned into a list for its Contains test, and matching parts are removed
		// only after the scan.
		List<PartsCategory> categoryList = new List<PartsCategory>(categorys);
		
		List<PartsInfo> removedInfoList = new List<PartsInfo>();
		
		foreach (PartsInfo info in PartsList) {
			if (categoryList.Contains(info.Category)) {
				removedInfoList.Add(info);
			}
		}
		
		if (removedInfoList.Count > 0) {
			foreach (PartsInfo rinfo in removedInfoList) {
				RemovePartsInfo(rinfo, false);
			}
		}

		PrintCurrntParts();
	}
	
	//指定したパーツカテゴリ（顔、髪）、パーツ情報を削除
	public void RemovePartsFaceAndHair() {
		RemovePartsCategorys(new PartsCategory[] { PartsCategory.FaceUp, PartsCategory.FaceDown, 
			PartsCategory.HairType, PartsCategory.HairColor });
	}

	//顔と髪以外の削除
	public void RemovePartsOtherThanFaceAndHair() {
		// Removes every category except the four face and hair ones.
		RemovePartsCategorys(new PartsCategory[] { PartsCategory.WeaponMain, PartsCategory.WeaponSub,
			PartsCategory.Head, PartsCategory.BodyUpper,
			PartsCategory.BodyLower, PartsCategory.Set, PartsCategory.Accessories });
	}

	//武器の削除
	public void RemovePartsWeapon() {
		RemovePartsCategorys(new PartsCategory[] { PartsCategory.WeaponMain, PartsCategory.WeaponSub, });
	}
	
	//同じ装備を削除
	public void RemovePartsSamePosition(PartsInfo _partsInfo) {
		
		if (_partsInfo == null) {
			return;
		}
		
		//リストから同じパーツを削除
		List<PartsInfo> removedInfoList = new List<PartsInfo>();
		foreach (PartsInfo info in PartsList) {
			// The held part is the receiver and the new part the target. An armor Set passed in
			// therefore clears held body parts, but a body part passed in does not clear held
			// armor.
			if (info.HasSameModelPosition(_partsInfo)) {
				removedInfoList.Add(info);
			}
		}
		foreach (PartsInfo rinfo in removedInfoList) {
			PartsList.Remove(rinfo);
		}

		removedInfoList.Clear();
	}
	
	//パーツの登録
	public void ReplacePartsInfoOne(PartsInfo partsInfo, bool isPrint = false) {

		if(partsInfo == null) {
			return;
		}

		
		//同じ部位をもつパーツを先に削除する（総入れ替えでない場合のため）
		RemovePartsSamePosition(partsInfo);
		
		// The new part goes to the end of the list once the colliding parts are gone, so it
		// replaces the slot rather than adding to it.
		PartsList.Add(partsInfo);

		if(isPrint) {
			PrintCurrntParts();
		}
	}
	
	//パーツの登録
	public void ReplacePartsInfoList(List<PartsInfo> partsInfoList, bool isPrint = false) {

		foreach(PartsInfo pInfo in partsInfoList) {
			// Parts are placed one at a time, so a later entry evicts an earlier entry from the
			// same list when they collide.
			ReplacePartsInfoOne(pInfo);
		}

		if(isPrint) {
			PrintCurrntParts();
		}
	}
	
	//デバッグ用.
	public void PrintCurrntParts() {
		string logString = string.Empty;

		logString += "Sex - " + PlayerInfo.Sex + "\n";
		logString += "Job - " + PlayerInfo.Job + "\n";
		
		foreach (PartsInfo info in PartsList) {
			if (info == null)
				continue;
			
			logString += info.Category.ToString() + " - " + info.SerialId + "\n";
		}
	}
	
	//指定したパーツカテゴリを持つ情報
	public PartsInfo FindPartsOneByCategory(PartsCategory _category) {
		// Returns the first part of the category in list order, or null.
		PartsInfo[] findInfo = FindPartsAllByCategory(_category);
		if (findInfo != null) {
			return findInfo[0];
		}
		return null;
	}

	//指定したパーツカテゴリを持つ情報
	public PartsInfo[] FindPartsAllByCategory(PartsCategory _category) {
		ArrayList findList = new ArrayList();
		foreach (PartsInfo info in PartsList) {
			if (info.Category == _category) {
				findList.Add(info);
			}
		}
		
		if (findList.Count > 0) {
			return (PartsInfo[])findList.ToArray(typeof(PartsInfo));
		}
		return null;
	}
	
	public PartsInfo[] FindPartsCategoryWithPosition(PartsCategory _category, AttachPosition _position) {
		ArrayList findList = new ArrayList();
		foreach (PartsInfo info in PartsList) {
			if (info.Category == _category) {
				switch(_category) {
				case PartsCategory.BodyUpper:
					if(_position == AttachPosition.None) {
						// With None, upper-body parts are chosen by a skin texture above 0 rather
						// than by their models; BodyLower below does the same with the lower skin.
						if(info.SkinUpTextureNumber > 0) {
							findList.Add(info);
						}
					}
					else {
						if(info.HasModelPosition(_position)) {
							findList.Add(info);
						}
					}
					break;

				case PartsCategory.BodyLower:
					if(_position == AttachPosition.None) {
						if(info.SkinLowTextureNumber > 0) {
							findList.Add(info);
						}
					}
					else {
						if(info.HasModelPosition(_position)) {
							findList.Add(info);
						}
					}
					break;

				default:
					// For other categories, None matches parts with no models.
					if(info.HasModelPosition(_position)) {
							findList.Add(info);
						}
					break;
				}
			}
		}
		
		if (findList.Count > 0) {
			return (PartsInfo[])findList.ToArray(typeof(PartsInfo));
		}
		return null;
	}
	
	//描画場所で同じ装備の情報を取得
	public PartsInfo GetPartsSameAttachInfo(PartsInfo targetInfo) {
		
		foreach (PartsInfo info in PartsList) {
			if (info.HasSameModelPosition(targetInfo)) {
				return info;
			}
		}
		
		return null;
	}
	
	public bool HasArmorParts() {
		foreach (PartsInfo info in PartsList) {
			// A Set part counts as armor when its main slot or any of its models is at Armor with
			// option 0.
			if(info.Category == PartsCategory.Set &&  info.HasSameModelPosition(AttachPosition.Armor, 0) == true) {
				return true;
			}
		}
		return false;
	}
	
	
	public string GetSexsString() {
		return CharInfo.GetSexString(PlayerInfo.Sex);
	}
	
	public int GetSexsNumber() {
		return (int)PlayerInfo.Sex;
	}
	
	public long GetAtkTotal() {
		// The summed part Atk values act as a percentage bonus rounded up. E.g. a total of 201
		// with parts summing to 25 gives 201 * 0.25 = 50.25, rounded up to 51, for a result of
		// 252.
		float percent = GetAtkPercent() / 100.0f;
		double parcentTotal = Math.Ceiling(AtkWeaponTotal * percent);
		return AtkWeaponTotal + (long)parcentTotal;
	}
	
	public long GetDefTotal() {
		float percent = GetDefPercent() / 100.0f;
		// Uses the same rounding as GetAtkTotal with Def, e.g. a total of 200 at 50 percent gives
		// 300.
		double parcentTotal = Math.Ceiling(DefWeaponTotal * percent);
		return DefWeaponTotal + (long)parcentTotal;
	}
	
	public long GetAtkPercent() {
		long percent = 0;
		
		foreach (PartsInfo info in PartsList) {
			// Adds every part's Atk, including the -1 left on parts built by the constructor and
			// never parsed.
			percent += info.Atk;
		}
		
		return percent;
	}
	
	public long GetDefPercent() {
		long percent = 0;
		
		foreach (PartsInfo info in PartsList) {
			percent += info.Def;
		}
		
		return percent;
	}

	public bool IsAccessoriesMax() {
		PartsInfo[] findList = FindPartsAllByCategory(PartsCategory.Accessories);
		
		if(findList == null) {
			return false;
		}
		
		// True once four or more Accessories parts are held.
		if(findList.Length >= ACCESSORIES_MAX) {
			return true;
		}
		
		return false;
	}

	//ローカル保存
	public void SaveLocal() {
		JSONObject rootJson = new JSONObject();
		
		JSONObject avatarJson = ToJson();
		// Wrapped under avatar0 because ParseFromText only reads that key.
		rootJson.AddField("avatar0", avatarJson);

		string avatarJsonStr = rootJson.Print();
		
		string dirPath = GetLocalDirectory();
		if (!Directory.Exists(dirPath)) {
			Directory.CreateDirectory(dirPath);
		}
		
		string filePath = GetLocalFullPath();
		// An existing file is deleted before the new text is written.
		if (System.IO.File.Exists(filePath)) {
			Torteza.Resource.File.Delete(filePath);
		}
		
		System.IO.File.WriteAllText(filePath, avatarJsonStr, Encoding.UTF8);
	}
	
	//ローカル読み込み (return : true = ローカルで自前アバター保持時)
	public bool LoadLocal() {
		string filePath = GetLocalFullPath();
		// Returns true whenever the file exists, even if its content has no avatar0 entry.
		if (System.IO.File.Exists(filePath)) {
			//テキストをパース
			string text = System.IO.File.ReadAllText(filePath);
			ParseFromText(text);
			return true;
		}
		
		return false;
	}

	//リソースロード(デバッグ用途)
	public bool LoadFromResources(string path, bool useDefaultParts) {
		TextAsset textAsset = Resources.Load(path) as TextAsset;
		if (textAsset != null) {

			// The resource is parsed as the avatar object itself, with no avatar0 wrapper and no
			// whitespace stripping.
			JSONObject json = new JSONObject(textAsset.text);
			this.Parse(json, useDefaultParts);

			return true;
		}

		return false;
	}

	//ローカルにあるパスろパス取得
	public string GetLocalDirectory() {
		string path = EaUtility.GetCachePath() + "avatar/local";
		return path;
	}
	
	public string GetLocalFullPath() {
		// SaveLocal and LoadLocal both read and write avatar.txt in this directory.
		string path = GetLocalDirectory() + "/avatar.txt";
		return path;
	}

	private void OverridePartsFromJsonFile(string jsonFilePath) {
		
		// Does nothing when the file is not in the resource cache; otherwise it reads avatar0 and
		// places each part through ReplacePartsInfoList.
		if (ResourceManager.ExitsCache(jsonFilePath) == true) {
			
			byte[] bytes = ResourceManager.LoadCache(jsonFilePath);
			string jsonStrTmp = Encoding.UTF8.GetString(bytes);

			JSONObject json = new JSONObject(jsonStrTmp, -5, false, false);
			JSONObject avatarJson = json.GetField("avatar0");

			List<PartsInfo> partsInfoList = GetPartsInfoList(avatarJson);
			ReplacePartsInfoList(partsInfoList);
		}
	}


	// 頭かつ髪パーツを取得
	public PartsInfo GetHeadWithHairPartsInfo() {
		// Returns the first Head part with a WithHair model, or null.
		foreach (PartsInfo info in PartsList) {
			if (info.HasHeadWithHair()) {
				return info;
			}
		}
		return null;
	}
}

// Stands in for the game's server: the JSON shapes its answers share (parts, avatars, player records, items, members, missions).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public static class Json
	{
		public const int IconParts = 1;
		public const int IconWeapon = 2;
		public const int IconAbility = 3;
		public const int IconItem = 4;
		public const int IconBoss = 5;

		public static JsonObject Error(int code)
		{
			return new JsonObject { ["resultCode"] = 0, ["errorCode"] = code };
		}

		// The client's lists: an object keyed prefix0, prefix1, ... (reading stops at the first gap).
		public static JsonObject Indexed(string prefix, IEnumerable<JsonNode> items, int first = 0)
		{
			JsonObject list = new JsonObject();
			int index = first;
			foreach (JsonNode item in items)
			{
				list[prefix + index] = item;
				index++;
			}
			return list;
		}

		public static JsonArray Array(IEnumerable<JsonNode> items)
		{
			return new JsonArray(items.ToArray());
		}

		// Values the client reads with UnEscapeURL (URLs, app commands).
		public static string Escape(string text)
		{
			return Uri.EscapeDataString(text ?? string.Empty);
		}

		// Values the client sent through EscapeURL ('+' for a space).
		public static string Unescape(string text)
		{
			return System.Net.WebUtility.UrlDecode(text ?? string.Empty);
		}

		public static string Date(DateTime time)
		{
			return time.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public static string Hms(TimeSpan span)
		{
			if (span < TimeSpan.Zero)
			{
				span = TimeSpan.Zero;
			}
			return ((int)span.TotalHours).ToString("D2") + span.Minutes.ToString("D2") + span.Seconds.ToString("D2");
		}

		public static JsonObject Icon(int pattern, string fileName)
		{
			return new JsonObject { ["index0"] = new JsonObject { ["pattern"] = pattern, ["fileName"] = fileName } };
		}

		public static JsonObject Part(OwnedPart part, Catalog catalog)
		{
			PartDef def = part.Def;
			JsonObject model = new JsonObject
			{
				["position"] = def.Position,
				["option"] = 0,
				["modelId"] = 20000 + def.PartsId,
				["textureId"] = 0,
				["color"] = catalog.Colors[part.ColorNumber % catalog.Colors.Length],
				["skin"] = 0
			};
			return new JsonObject
			{
				["serialId"] = part.SerialId,
				["partsId"] = def.PartsId,
				["category"] = def.Category,
				["themeNumber"] = def.Theme,
				["nameMale"] = def.NameMale,
				["nameFemale"] = def.NameFemale,
				["atk"] = def.Atk,
				["def"] = def.Def,
				["priceSale"] = def.PriceSale,
				["skinUp"] = 0,
				["skinLow"] = 0,
				["partsColorNumber"] = part.ColorNumber,
				["isNew"] = part.IsNew ? 1 : 0,
				["saleType"] = def.SaleType,
				["createdAt"] = Date(part.CreatedAt),
				["icon"] = Icon(IconParts, "parts_" + def.PartsId + ".png"),
				["model"] = new JsonObject { ["index0"] = model }
			};
		}

		public static JsonObject PartsList(IEnumerable<OwnedPart> parts, Catalog catalog)
		{
			return Indexed("parts", parts.Select(p => (JsonNode)Part(p, catalog)));
		}

		public static JsonObject AvatarInfo(Player player, int groupId, Catalog catalog)
		{
			SetGroup group = player.SetGroups[groupId - 1];
			Item weapon = player.Equipped(1);
			Item ability = player.Equipped(2);
			JsonObject info = new JsonObject
			{
				["jobId"] = group.Job,
				["gender"] = group.Gender,
				["setGroupId"] = groupId,
				["atkTotal"] = player.AtkTotal,
				["defTotal"] = player.DefTotal,
				["weaponRarity"] = weapon != null ? weapon.Def.Rarity : 1,
				["abilityEffectId"] = ability != null ? ability.Def.ModelId : 0,
				["abilityColor"] = ability != null ? 1 + ability.EvolutionCount : 0,
				["abilityType"] = ability != null ? ability.Def.Attribute : 0,
				["abilityRarity"] = ability != null ? ability.Def.Rarity : 1
			};
			int index = 0;
			foreach (int serial in group.Serials)
			{
				OwnedPart part = player.FindPart(serial);
				if (part != null)
				{
					info["parts" + index++] = Part(part, catalog);
				}
			}
			return info;
		}

		// What GameVariables.updateSharedPlayer reads: the avatar (once made) or the old body fields, weapon, ability, HP, name, id.
		public static JsonObject PlayerRecord(Player player, GameState state, JsonObject into = null)
		{
			JsonObject record = into ?? new JsonObject();
			SetGroup group = player.CurrentGroup;
			Item weapon = player.Equipped(1);
			Item ability = player.Equipped(2);
			if (state.IsUsedAvatar && player.AvatarMade)
			{
				record["avatarInfo"] = AvatarInfo(player, player.SelectGroupId, state.Catalog);
			}
			record["gender"] = group.Gender;
			record["jobId"] = group.Job;
			record["clothId"] = 1;
			record["faceId"] = 0;
			record["weaponModelId"] = weapon != null ? weapon.Def.ModelId : 10000;
			record["weaponColor"] = weapon != null ? weapon.EvolutionCount : 0;
			record["weaponType"] = weapon != null ? weapon.Def.WeaponType : 1;
			record["weaponRarity"] = weapon != null ? weapon.Def.Rarity : 1;
			record["abilityEffectId"] = ability != null ? ability.Def.ModelId : 0;
			record["abilityColor"] = ability != null ? 1 + ability.EvolutionCount : 0;
			record["abilityType"] = ability != null ? ability.Def.Attribute : 0;
			record["abilityRarity"] = ability != null ? ability.Def.Rarity : 1;
			record["hp"] = player.Hp;
			record["maxHp"] = player.HpMax;
			record["hpPercent"] = player.HpMax > 0 ? (int)(player.Hp * 100 / player.HpMax) : 0;
			record["playerName"] = player.Name;
			record["userId"] = player.UserId.ToString();
			return record;
		}

		// A party member or an opponent: the same record, their avatar made of the starter parts.
		public static JsonObject MemberRecord(Member member, GameState state)
		{
			JsonObject record = new JsonObject();
			if (state.IsUsedAvatar)
			{
				JsonObject avatar = new JsonObject
				{
					["jobId"] = member.Job,
					["gender"] = member.Gender,
					["setGroupId"] = 1,
					["atkTotal"] = member.Atk,
					["defTotal"] = member.Def,
					["weaponRarity"] = 2
				};
				int index = 0;
				foreach (PartDef def in state.Catalog.Parts.Where(p => p.Starter && p.Category >= 3 && p.Category != 11).GroupBy(p => p.Category).Select(g => g.First()))
				{
					avatar["parts" + index] = Part(new OwnedPart { SerialId = member.UserId * 100 + index, Def = def, CreatedAt = DateTime.Today }, state.Catalog);
					index++;
				}
				record["avatarInfo"] = avatar;
			}
			record["gender"] = member.Gender;
			record["jobId"] = member.Job;
			record["clothId"] = 1;
			record["faceId"] = 0;
			record["weaponModelId"] = member.WeaponModelId;
			record["weaponColor"] = 0;
			record["weaponType"] = member.WeaponType;
			record["weaponRarity"] = 2;
			record["abilityEffectId"] = 0;
			record["abilityColor"] = 0;
			record["abilityType"] = 0;
			record["abilityRarity"] = 1;
			record["hp"] = member.Def * 3;
			record["maxHp"] = member.Def * 3;
			record["hpPercent"] = 100;
			record["playerName"] = member.Name;
			record["userId"] = member.UserId.ToString();
			return record;
		}

		public static JsonObject BoostItem(Item item)
		{
			ItemDef def = item.Def;
			return new JsonObject
			{
				["itemType"] = def.ItemType,
				["uniqueId"] = item.UniqueId,
				["itemId"] = def.ItemId.ToString(),
				["iconPattern"] = def.ItemType == 1 ? IconWeapon : IconAbility,
				["fileName"] = (def.ItemType == 1 ? "w_" : "a_") + def.ItemId + ".png",
				["bonusPercent"] = item.BonusPercent,
				["atkCurrent"] = item.Atk,
				["atkMin"] = def.AtkMin,
				["atkMax"] = def.AtkMax,
				["defCurrent"] = item.DefValue,
				["defMin"] = def.DefMin,
				["defMax"] = def.DefMax,
				["cost"] = 5 * def.Rarity,
				["expCurrent"] = item.Exp,
				["expMax"] = item.ExpMax,
				["skillLevel"] = item.SkillLevel,
				["skillName"] = def.SkillName,
				["boostExp"] = item.BoostExp,
				["basePrice"] = item.BoostPrice,
				["boostPrice"] = item.BoostPrice,
				["evolutionPrice"] = item.EvolutionPrice,
				["salePrice"] = item.SalePrice,
				["wizard"] = 0,
				["rarity"] = def.Rarity,
				["attribute"] = def.Attribute,
				["evolutionCount"] = item.EvolutionCount,
				["equipmentStatus"] = item.EquipmentStatus,
				["createdAt"] = Date(item.CreatedAt)
			};
		}

		public static JsonObject SpecialItem(SpecialItem item)
		{
			return new JsonObject
			{
				["itemId"] = item.ItemId,
				["itemType"] = item.ItemType.ToString(),
				["itemName"] = item.Name,
				["iconPattern"] = IconItem,
				["fileName"] = "s_" + item.ItemId + ".png",
				["count"] = item.Count,
				["exp"] = item.Exp,
				["gold"] = item.Gold,
				["rarity"] = item.Rarity
			};
		}

		// A home or boot camp member (HomeMemberInfo).
		public static JsonObject HomeMember(Player player, GameState state)
		{
			SetGroup group = player.CurrentGroup;
			JsonObject info = new JsonObject
			{
				["userId"] = player.UserId.ToString(),
				["userCode"] = "U" + player.UserId,
				["userName"] = player.Name,
				["userLevel"] = player.Level,
				["jobId"] = group.Job,
				["jobLevel"] = 1 + player.Stat("quest_clear") / 3,
				["atkTotal"] = player.AtkTotal,
				["defTotal"] = player.DefTotal,
				["paramsTotal"] = player.AtkTotal + player.DefTotal,
				["attribute"] = player.Equipped(1) != null ? player.Equipped(1).Def.Attribute : 0,
				["fairyStatus"] = 0,
				["fairyRemainingSeconds"] = 0,
				["friendPoint"] = 10 * player.Stat("raid_win"),
				["profileComment"] = "Hello",
				["tapLinkUrl"] = Escape("profile/" + player.UserId),
				["isOnline"] = 1
			};
			if (state.IsUsedAvatar && player.AvatarMade)
			{
				info["avatarInfo"] = AvatarInfo(player, player.SelectGroupId, state.Catalog);
			}
			return info;
		}

		public static JsonObject HomeMember(Member member, GameState state)
		{
			JsonObject record = MemberRecord(member, state);
			JsonObject info = new JsonObject
			{
				["userId"] = member.UserId.ToString(),
				["userCode"] = "U" + member.UserId,
				["userName"] = member.Name,
				["userLevel"] = member.Level,
				["jobId"] = member.Job,
				["jobLevel"] = 1 + member.Level / 5,
				["atkTotal"] = member.Atk,
				["defTotal"] = member.Def,
				["paramsTotal"] = member.Atk + member.Def,
				["attribute"] = 1,
				["fairyStatus"] = 0,
				["fairyRemainingSeconds"] = 0,
				["friendPoint"] = 0,
				["profileComment"] = member.Comment,
				["tapLinkUrl"] = Escape("profile/" + member.UserId),
				["isOnline"] = member.Online ? 1 : 0
			};
			if (record.ContainsKey("avatarInfo"))
			{
				info["avatarInfo"] = record["avatarInfo"].DeepClone();
			}
			return info;
		}

		public static JsonObject Mission(Mission mission, Player player)
		{
			int progress = Math.Min(player.Stat(mission.Stat), mission.Max);
			return new JsonObject
			{
				["missionId"] = mission.MissionId,
				["missionType"] = mission.MissionType,
				["title"] = mission.Title,
				["progressCurrent"] = progress,
				["progressMax"] = mission.Max,
				["isCleared"] = progress >= mission.Max ? 1 : 0,
				["isAcquiredBonus"] = player.AcquiredMissions.Contains(mission.MissionId) ? 1 : 0,
				["bonusItems"] = new JsonObject { ["index0"] = new JsonObject { ["iconPattern"] = mission.BonusPattern, ["iconFileName"] = mission.BonusFile, ["count"] = mission.BonusCount } },
				["npcCharactor"] = 1,
				["npcFace"] = 1 + mission.MissionId % 3,
				["npcImageSizeType"] = 1
			};
		}

		public static JsonObject Comment(Comment comment)
		{
			return new JsonObject
			{
				["userId"] = comment.UserId.ToString(),
				["userName"] = comment.UserName,
				["text"] = comment.Text,
				["time"] = Date(comment.Time)
			};
		}

		public static JsonObject Boss(Boss boss, JsonObject into = null)
		{
			JsonObject json = into ?? new JsonObject();
			json["serialId"] = boss.SerialId.ToString();
			json["monsterModelId"] = boss.ModelId;
			json["monsterScale"] = 1.0;
			json["monsterColor"] = boss.Rare ? 1 : 0;
			json["raidBossElement"] = boss.Element;
			json["raidBossMaxHp"] = boss.MaxHp;
			json["raidBossHp"] = boss.Hp;
			json["raidBossHpPercent"] = boss.MaxHp > 0 ? (int)(boss.Hp * 100 / boss.MaxHp) : 0;
			return json;
		}
	}
}

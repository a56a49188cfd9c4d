// Stands in for the game's server: the boost paths (owned weapons and abilities, build-up, evolution, sale) and the weapon gachas.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	// Request shapes (the client's BoostPlayerItemData writes them):
	//   itemInfo  = {"itemInfo":{"baseItem":{"uniqueId":"w1","itemType":1},"materialItems":{"index0":{"uniqueId":"w3"},...},"specialItems":{"index0":{"itemId":"100","count":1},...}}}
	//   saleItems = {"saleItems":{"index0":{"uniqueId":"w3"},...}}
	// Special items fit by type: build-up takes boosters (5 weapon, 6 ability), evolution takes evolution items (12, 13).
	// (lists may also be JSON arrays, an entry a bare unique id, the base a "baseUniqueId" string).
	public class BoostHandlers
	{
		const int MaterialMax = 10;
		const int SpecialMax = 4;
		const int EvolutionMax = 4;
		const int SkillLevelMax = 20;
		readonly GameState state;

		public BoostHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			server.Api("native-buildup_api/init", Init);
			server.Api("native-buildup_api/have-items", request => new JsonObject { ["haveItems"] = HaveItems(request.Player, request.Int("itemType", 1)) });
			server.Api("native-buildup_api/buildup-weapon", request => BuildUp(request, 1));
			server.Api("native-buildup_api/buildup-ability", request => BuildUp(request, 2));
			server.Api("native-buildup_api/evolution-weapon", request => Evolution(request, 1));
			server.Api("native-buildup_api/evolution-ability", request => Evolution(request, 2));
			server.Api("native-buildup_api/sale", Sale);
			server.Api("gacha-api/start", request => WeaponGacha(request, null));
			server.Api("event_box-gacha-api/start", request => WeaponGacha(request, request.Get("eId")));
		}

		JsonObject HaveItems(Player player, int itemType)
		{
			return Json.Indexed("index", player.Items.Where(i => i.Def.ItemType == itemType).Select(i => (JsonNode)Json.BoostItem(i)));
		}

		JsonObject Init(ApiRequest request)
		{
			Player player = request.Player;
			int itemType = request.Int("itemType", 1);
			if (itemType != 1 && itemType != 2)
			{
				return Json.Error(400);
			}
			return new JsonObject
			{
				["gold"] = player.Gold,
				["itemType"] = itemType,
				["haveItems"] = HaveItems(player, itemType),
				["specialItems"] = Json.Indexed("index", player.Specials.Where(s => s.Count > 0).Select(s => (JsonNode)Json.SpecialItem(s)))
			};
		}

		// The entries of a list that is a JSON array or an object of indexN keys.
		static IEnumerable<JsonNode> Entries(JsonNode list)
		{
			if (list is JsonArray)
			{
				return ((JsonArray)list).ToList();
			}
			if (list is JsonObject)
			{
				return ((JsonObject)list).Select(p => p.Value).ToList();
			}
			return new JsonNode[0];
		}

		static string UniqueId(JsonNode entry)
		{
			if (entry is JsonObject)
			{
				JsonNode id = entry["uniqueId"];
				return id != null ? id.ToString() : null;
			}
			return entry != null ? entry.ToString() : null;
		}

		// The owned items a list names, or null when one is unknown, repeated, equipped, excluded or of another type.
		static List<Item> Items(Player player, JsonNode list, int itemType, Item exclude)
		{
			List<Item> items = new List<Item>();
			foreach (JsonNode entry in Entries(list))
			{
				Item item = player.FindItem(UniqueId(entry));
				if (item == null || item == exclude || items.Contains(item) || item.EquipmentStatus != 0 || item.Def.ItemType != itemType)
				{
					return null;
				}
				items.Add(item);
			}
			return items;
		}

		class Selection
		{
			public Item Base;
			public List<Item> Materials;
			public List<Tuple<SpecialItem, int>> Specials = new List<Tuple<SpecialItem, int>>();
		}

		// The special item type that build-up (boosters) or evolution takes for a weapon (1) or ability (2).
		static int SpecialType(int itemType, bool evolution)
		{
			return evolution ? (itemType == 1 ? 12 : 13) : (itemType == 1 ? 5 : 6);
		}

		// A wizard stone raises the skill level by one.
		static bool IsWizardStone(SpecialItem special)
		{
			return special.ItemType == 5 && special.ItemId == "100";
		}

		static Selection Select(ApiRequest request, int itemType, bool evolution)
		{
			Player player = request.Player;
			JsonObject info = request.JsonParam("itemInfo") as JsonObject;
			if (info == null)
			{
				return null;
			}
			Selection selection = new Selection();
			selection.Base = player.FindItem(info.ContainsKey("baseItem") ? UniqueId(info["baseItem"]) : UniqueId(info["baseUniqueId"]));
			if (selection.Base == null || selection.Base.Def.ItemType != itemType)
			{
				return null;
			}
			selection.Materials = Items(player, info["materialItems"], itemType, selection.Base);
			if (selection.Materials == null || selection.Materials.Count > MaterialMax)
			{
				return null;
			}
			foreach (JsonNode entry in Entries(info["specialItems"]))
			{
				string itemId = entry is JsonObject ? (entry["itemId"] != null ? entry["itemId"].ToString() : null) : entry.ToString();
				int count = entry is JsonObject && entry["count"] != null ? (int)AvatarHandlers.Number(entry["count"]) : 1;
				SpecialItem special = player.Specials.FirstOrDefault(s => s.ItemId == itemId);
				if (special == null || special.ItemType != SpecialType(itemType, evolution) || count < 1 || special.Count < count || selection.Specials.Any(s => s.Item1 == special))
				{
					return null;
				}
				selection.Specials.Add(Tuple.Create(special, count));
			}
			return selection.Specials.Count <= SpecialMax ? selection : null;
		}

		static void Spend(Player player, Selection selection)
		{
			foreach (Item material in selection.Materials)
			{
				player.Items.Remove(material);
			}
			foreach (Tuple<SpecialItem, int> special in selection.Specials)
			{
				special.Item1.Count -= special.Item2;
			}
		}

		// The materials' and boosters' experience goes into the base (up to its maximum), each wizard stone raises the skill
		// level; the materials are used up, the gold paid.
		JsonObject BuildUp(ApiRequest request, int itemType)
		{
			Player player = request.Player;
			Selection selection = Select(request, itemType, false);
			if (selection == null || selection.Materials.Count == 0)
			{
				return Json.Error(400);
			}
			long cost = selection.Materials.Sum(m => m.BoostPrice) + selection.Specials.Sum(s => s.Item1.Gold * s.Item2);
			if (player.Gold < cost)
			{
				return Json.Error(400);
			}
			Item item = selection.Base;
			long exp = selection.Materials.Sum(m => m.BoostExp) + selection.Specials.Sum(s => (long)s.Item1.Exp * s.Item2);
			item.Exp = Math.Min(item.ExpMax, item.Exp + exp);
			item.BonusPercent = Math.Min(100, item.BonusPercent + selection.Materials.Count(m => m.Def.ItemId == item.Def.ItemId));
			item.SkillLevel = Math.Min(SkillLevelMax, item.SkillLevel + selection.Specials.Where(s => IsWizardStone(s.Item1)).Sum(s => s.Item2));
			player.Gold -= cost;
			Spend(player, selection);
			player.Count("buildup");
			return new JsonObject { ["gold"] = player.Gold, ["resultItem"] = Json.BoostItem(item) };
		}

		// Copies of the same item, and evolution items, raise the base one evolution step each; its experience starts again.
		JsonObject Evolution(ApiRequest request, int itemType)
		{
			Player player = request.Player;
			Selection selection = Select(request, itemType, true);
			if (selection == null || selection.Materials.Count == 0 || selection.Materials.Any(m => m.Def.ItemId != selection.Base.Def.ItemId) || selection.Base.EvolutionCount >= EvolutionMax)
			{
				return Json.Error(400);
			}
			Item item = selection.Base;
			long cost = item.EvolutionPrice + selection.Specials.Sum(s => s.Item1.Gold * s.Item2);
			if (player.Gold < cost)
			{
				return Json.Error(400);
			}
			player.Gold -= cost;
			item.EvolutionCount = Math.Min(EvolutionMax, item.EvolutionCount + selection.Materials.Count + selection.Specials.Sum(s => s.Item2));
			item.Exp = 0;
			Spend(player, selection);
			player.Count("evolution");
			return new JsonObject { ["gold"] = player.Gold, ["resultItem"] = Json.BoostItem(item) };
		}

		// Selling adds the items' prices to the gold and takes them away.
		JsonObject Sale(ApiRequest request)
		{
			Player player = request.Player;
			JsonNode list = request.JsonParam("saleItems");
			List<Item> items = Items(player, list, 1, null) ?? Items(player, list, 2, null);
			if (items == null)
			{
				// Weapons and abilities may be sold together.
				items = new List<Item>();
				foreach (JsonNode entry in Entries(list))
				{
					Item item = player.FindItem(UniqueId(entry));
					if (item == null || item.EquipmentStatus != 0 || items.Contains(item))
					{
						return Json.Error(400);
					}
					items.Add(item);
				}
			}
			if (items.Count == 0)
			{
				return Json.Error(400);
			}
			foreach (Item item in items)
			{
				player.Gold += item.SalePrice;
				player.Items.Remove(item);
			}
			player.Count("sale", items.Count);
			return new JsonObject { ["gold"] = player.Gold, ["saleCount"] = items.Count };
		}

		// gachaId 1: one weapon for 1000 gold; 10: ten for 9000. The event box (eId) holds ten weapons, drawn one at a time for 500.
		JsonObject WeaponGacha(ApiRequest request, string eventId)
		{
			Player player = request.Player;
			string gachaId = request.Get("gachaId");
			int count;
			long price;
			if (eventId != null)
			{
				count = eventId == "1" && player.Stat("box:" + eventId) < 10 ? 1 : 0;
				price = 500;
			}
			else
			{
				count = gachaId == "1" ? 1 : gachaId == "10" ? 10 : 0;
				price = count == 10 ? 9000 : 1000;
			}
			if (count == 0 || player.Gold < price)
			{
				return Json.Error(1000);
			}
			player.Gold -= price;
			if (eventId != null)
			{
				player.Count("box:" + eventId);
			}
			List<ItemDef> pool = state.Catalog.Items.Where(i => i.ItemType == 1).ToList();
			List<JsonNode> weapons = new List<JsonNode>();
			int best = 1;
			for (int i = 0; i < count; i++)
			{
				ItemDef def = pool[state.Random.Next(pool.Count)];
				bool isNew = !player.Items.Any(it => it.Def == def);
				Item item = player.AddItem(def);
				best = Math.Max(best, def.Rarity);
				weapons.Add(new JsonObject
				{
					["weaponModelId"] = def.ModelId,
					["weaponColor"] = 0,
					["weaponType"] = def.WeaponType,
					["weaponRarity"] = def.Rarity,
					["weaponName"] = def.Name,
					["baseAtk"] = item.Atk,
					["baseDef"] = item.DefValue,
					["bonusPercent"] = item.BonusPercent,
					["skill"] = def.SkillName,
					["weaponAttribute"] = def.Attribute,
					["isNew"] = isNew
				});
			}
			player.Count("gacha");
			return new JsonObject
			{
				["weaponInfos"] = Json.Indexed("index", weapons),
				["doorType"] = Math.Min(3, best),
				["particleType"] = best >= 3 ? 2 : 1,
				["endUrl"] = Json.Escape("appcommand://page=gacha"),
				["gold"] = player.Gold
			};
		}
	}
}

/*
 * Tests of BoostPlayerItemData, a shared singleton fed an init reply built as JSON by Item,
 * Special and Init. The tests pick a base, materials and sale items, then assert on the Can...
 * checks, the remaining gold, sort orders and the sale price. Init clears the singleton before
 * each parse, and Dispose clears it after each test. Sends tells whether a BoostApi call sent a
 * request by comparing the cached reply object before and after. It then cancels pending Http
 * requests so none outlives the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// The rules the boost screens rest on (build-up, evolution, sale), on owned items in the shape the init reply gives.
	public class BoostTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "boost-tests-" + Guid.NewGuid().ToString("N"));

		public BoostTests()
		{
			// The constructor does not clear the item data; Init does that before each parse.
			EngineLoop.Reset();
			EngineLoop.DataFolder = dataFolder;
		}

		public void Dispose()
		{
			BoostPlayerItemData.GetInstance().Clear();
			if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
		}

		static string Item(string uniqueId, string itemId, string fields)
		{
			// Every item gets itemType 1 and expMax 1000, and the fields text is spliced in as raw
			// JSON members.
			return "{\"itemType\":1,\"uniqueId\":\"" + uniqueId + "\",\"itemId\":\"" + itemId + "\",\"expMax\":1000," + fields + "}";
		}

		static string Special(string itemId, int itemType, int count, int gold)
		{
			// itemType is written as a JSON string, while count and gold are numbers.
			return "{\"itemId\":\"" + itemId + "\",\"itemType\":\"" + itemType + "\",\"count\":" + count + ",\"exp\":100,\"gold\":" + gold + "}";
		}

		// The init reply: gold, haveItems {indexN: item}, specialItems {indexN: special item}.
		static BoostPlayerItemData Init(int gold, IEnumerable<string> items, params string[] specials)
		{
			// Keys follow list position (index0, index1, ...), and no specials gives
			// "specialItems":{}.
			string json = "{\"gold\":" + gold + ",\"itemType\":1,\"haveItems\":{" + string.Join(",", items.Select((item, i) => "\"index" + i + "\":" + item)) + "}"
				+ ",\"specialItems\":{" + string.Join(",", specials.Select((item, i) => "\"index" + i + "\":" + item)) + "}}";
			BoostPlayerItemData data = BoostPlayerItemData.GetInstance();
			// The clear drops items from any earlier Init call in the same test.
			data.Clear();
			data.Parse(new JSONObject(json));
			return data;
		}

		static EaMaterialItemInfo Owned(BoostPlayerItemData data, string uniqueId)
		{
			return data.GetHaveItemInfo(EaItemInfo.ITEM_WEAPON, uniqueId);
		}

		// Whether the call sent a request: a request that goes out drops the reply cached from the last one.
		static bool Sends(Action request)
		{
			JSONObject cached = BoostApi.GetInstance().GetJsonObject();
			request();
			// This is a reference comparison: an unchanged object means no request went out.
			bool sent = !ReferenceEquals(cached, BoostApi.GetInstance().GetJsonObject());
			Torteza.Net.Http.CancelAllRequest();
			return sent;
		}

		[Fact]
		public void BuildUpAndEvolutionNeedABaseMaterialsAndTheGoldTheyCost()
		{
			var items = new List<string> {
				Item("base", "70026", "\"evolutionPrice\":2500,\"evolutionCount\":0"),
				Item("copy", "70026", "\"boostPrice\":3500"),
				Item("other", "70027", "\"boostPrice\":2500"),
				Item("base3", "70054", "\"evolutionPrice\":100,\"evolutionCount\":3"),
				Item("base4", "70082", "\"evolutionPrice\":100,\"evolutionCount\":4"),
				Item("copy4", "70082", "\"boostPrice\":10"),
			};
			for (int i = 0; i < 11; i++) items.Add(Item("cheap" + i, "70054", "\"boostPrice\":0"));
			BoostPlayerItemData data = Init(3000, items, Special("100", 5, 3, 500), Special("300", 12, 1, 600));

			// The check fails with no base, and still fails with a base but no materials.
			Assert.False(data.CanExecuteBuildUp());
			data.SetSelectedBaseItem(Owned(data, "base"));
			Assert.False(data.CanExecuteBuildUp());
			data.AddSelectedMaterialItem(Owned(data, "other"));
			// Gold is 3000 and "other" costs 2500.
			Assert.True(data.CanExecuteBuildUp());
			// a wizard stone (type 5) costs its gold too: 2500 + 500 is all the gold, two stones are more
			EaSpecialItemInfo stone = data.GetSelectedSpecialItems().Single();
			Assert.Equal(3, stone.tempCountMax);
			stone.count = 1;
			// 3000 - 2500 - 500 leaves 0. Two stones need 2500 + 1000 = 3500, more than 3000.
			Assert.Equal(0, data.GetResultBoostGold());
			Assert.True(data.CanExecuteBuildUp());
			stone.count = 2;
			Assert.False(data.CanExecuteBuildUp());
			stone.count = 0;
			data.AddSelectedMaterialItem(Owned(data, "copy"));
			// Adding "copy" makes 2500 + 3500 = 6000, far beyond 3000.
			Assert.False(data.CanExecuteBuildUp());

			// evolution pays the base's evolution price, not the materials' build-up prices
			data.SetViewMode(BoostMainUI.ViewMode.Evolution);
			data.ClearSelectedMaterialItems();
			Assert.False(data.CanExecuteEvolution());
			data.AddSelectedMaterialItem(Owned(data, "copy"));
			// "copy" shares itemId 70026 with the base. In evolution mode the same choice fails
			// the build-up check.
			Assert.True(data.CanExecuteEvolution());
			Assert.False(data.CanExecuteBuildUp());
			Assert.True(Sends(BoostApi.GetInstance().RequesExecuteEvolution));
			EaSpecialItemInfo evolutionItem = data.GetSelectedSpecialItems().Single();
			// Evolution mode picks the item of type 12 in place of the stone.
			Assert.Equal("300", evolutionItem.itemId);
			evolutionItem.count = 1;
			// Counting it raises the cost from 2500 to 2500 + 600 = 3100, against 3000 gold.
			Assert.False(data.CanExecuteEvolution());

			// one evolution short of the last: one material fills it; at the last, none is taken
			data.ClearSelectedMaterialItems();
			data.SetSelectedBaseItem(Owned(data, "base3"));
			// cheap0 shares itemId 70054 with base3 (evolutionCount 3).
			data.AddSelectedMaterialItem(Owned(data, "cheap0"));
			Assert.False(data.CanAddSelectedMaterialItem());
			Assert.True(data.CanExecuteEvolution());
			data.ClearSelectedMaterialItems();
			data.SetSelectedBaseItem(Owned(data, "base4"));
			data.AddSelectedMaterialItem(Owned(data, "copy4"));
			Assert.False(data.CanExecuteEvolution());
			Assert.False(Sends(BoostApi.GetInstance().RequesExecuteEvolution));

			// build-up takes ten materials at most
			data.SetViewMode(BoostMainUI.ViewMode.BuildUp);
			data.ClearSelectedMaterialItems();
			for (int i = 0; i < 10; i++)
			{
				Assert.True(data.CanAddSelectedMaterialItem());
				data.AddSelectedMaterialItem(Owned(data, "cheap" + i));
			}
			// Eleven cheap items exist, so the eleventh is refused while the ten others go in.
			Assert.False(data.CanAddSelectedMaterialItem());
		}

		[Fact]
		public void EachSortOrdersTheMaterialListByItsRule()
		{
			// equipmentStatus bits: 1 weapon, 2 party, 4 deck
			BoostPlayerItemData data = Init(0, new[] {
				Item("a", "70026", "\"createdAt\":\"2015-01-01 10:00:00\",\"rarity\":3,\"expCurrent\":500,\"attribute\":2,\"equipmentStatus\":0,\"evolutionCount\":1"),
				Item("b", "70027", "\"createdAt\":\"2015-01-03 10:00:00\",\"rarity\":5,\"expCurrent\":100,\"attribute\":1,\"equipmentStatus\":6"),
				Item("c", "70026", "\"createdAt\":\"2015-01-02 10:00:00\",\"rarity\":3,\"expCurrent\":900,\"attribute\":1,\"equipmentStatus\":1"),
				Item("d", "70054", "\"createdAt\":\"2015-01-05 10:00:00\",\"rarity\":1,\"expCurrent\":0,\"attribute\":3,\"equipmentStatus\":4"),
				Item("f", "70026", "\"createdAt\":\"2015-01-04 10:00:00\",\"rarity\":4,\"expCurrent\":0,\"attribute\":2,\"equipmentStatus\":0"),
				Item("base", "70026", "\"createdAt\":\"2014-12-31 10:00:00\",\"rarity\":2,\"attribute\":1,\"equipmentStatus\":1"),
			});
			// g has itemType 2. The weapon filter leaves it out, and the Ability filter returns it
			// alone.
			data.ParseHaveEquipmentItems(new JSONObject("{\"haveItems\":{\"index0\":{\"itemType\":2,\"uniqueId\":\"g\",\"itemId\":\"10\"}}}"));
			data.SetSelectedBaseItem(Owned(data, "base"));
			// The false argument leaves the selected base out of the list, as the true call below
			// shows by adding it.
			Func<EaBoostUtility.Sort, string> order = sort => string.Concat(data.GetHaveEquipmentByFilterAndSort(EaBoostUtility.Filter.Weapon, sort, false).Select(i => i.uniqueId));

			// Newest first: d (Jan 5), f, b, c, a. Rarity upper: b 5, f 4, c and a 3, d 1. Rarity
			// lower reverses that. Attribute: b and c 1, f and a 2, d 3.
			Assert.Equal("dfbca", order(EaBoostUtility.Sort.New));
			Assert.Equal("bfcad", order(EaBoostUtility.Sort.RarityUpper));
			Assert.Equal("dcafb", order(EaBoostUtility.Sort.RarityLower));
			Assert.Equal("bcfad", order(EaBoostUtility.Sort.Attribute));
			// a and f are both unequipped; c, b and d sort by weapon, then party, then deck
			Assert.StartsWith("cbd", order(EaBoostUtility.Sort.Equipment));
			// unequipped copies of the base first, fewer evolutions first
			Assert.StartsWith("fa", order(EaBoostUtility.Sort.CanEvolution));

			// With true the base is included and comes last, since its createdAt is the oldest.
			Assert.Equal("dfbcabase", string.Concat(data.GetHaveEquipmentByFilterAndSort(EaBoostUtility.Filter.Weapon, EaBoostUtility.Sort.New, true).Select(i => i.uniqueId)));
			Assert.Equal("g", data.GetHaveEquipmentByFilterAndSort(EaBoostUtility.Filter.Ability, EaBoostUtility.Sort.New, false).Single().uniqueId);
		}

		[Fact]
		public void TheSaleTakesTenItemsAtMostAndPaysTheirPrices()
		{
			var items = new List<string>();
			// Items w0 to w10 have salePrice 100 + i.
			for (int i = 0; i < 11; i++) items.Add(Item("w" + i, "70026", "\"salePrice\":" + (100 + i)));
			BoostPlayerItemData data = Init(1000, items);
			data.SetSelectedBaseItem(Owned(data, "w0"));
			// w0 and w1 are also the base and a material, and are added for sale below.
			data.AddSelectedMaterialItem(Owned(data, "w1"));

			for (int i = 0; i < 10; i++)
			{
				Assert.True(data.CanAddSelectedSaleItem());
				data.AddSelectedSaleItem(Owned(data, "w" + i));
			}
			Assert.False(data.CanAddSelectedSaleItem());
			data.RemoveSelectedSaleItem(Owned(data, "w9"));
			// w0 to w8 sum to 936.
			Assert.Equal(100UL + 101 + 102 + 103 + 104 + 105 + 106 + 107 + 108, data.GetSelectedSaleResultPrice());
			// Sale JSON entries follow the order the items were added.
			Assert.StartsWith("{\"saleItems\":{\"index0\":{\"uniqueId\":\"w0\"},\"index1\":{\"uniqueId\":\"w1\"}", data.GetSelectedSaleInfoJsonString());

			// sold items leave the owned list, and stop being the base or a material
			data.RemoveHaveSelectedSaleItems();
			Assert.Null(data.baseItemInfo);
			Assert.False(data.HasSelectedMaterialItems());
			// Sorting by id keeps the check from depending on the New sort's order for items
			// without createdAt.
			Assert.Equal(new[] { "w10", "w9" }, data.GetHaveEquipmentByFilterAndSort(EaBoostUtility.Filter.Weapon, EaBoostUtility.Sort.New, true).Select(i => i.uniqueId).OrderBy(id => id));
		}
	}
}

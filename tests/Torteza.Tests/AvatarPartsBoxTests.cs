/*
 * Tests of the avatar parts box data. Each test builds closet and box JSON with Part and Box,
 * feeds it to AvatarPartsBoxData's parse methods, and asserts on sort orders, selection limits,
 * sale prices and the menu's labels and buttons. AvatarPartsBoxData is static and shared across
 * tests. The constructor, which xUnit runs before each test, and Dispose both reset the engine
 * loop and that state. Each instance also gets a temporary data folder of its own, which is
 * deleted afterwards.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// The rules of the avatar parts box (sort, select, sell, move), on the closet and boxes in the shape the server sends.
	public class AvatarPartsBoxTests : IDisposable
	{
		/// <summary>
		/// The GUID in "N" form gives each test instance a folder name no other run uses.
		/// </summary>
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "parts-box-tests-" + Guid.NewGuid().ToString("N"));

		public AvatarPartsBoxTests()
		{
			EngineLoop.Reset();
			EngineLoop.DataFolder = dataFolder;
			// Resources are read from the Resources folder beside the test binary, not from the
			// temporary data folder.
			EngineLoop.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
			// The constructor clears as well, so state left by a test in another class cannot leak
			// into this one.
			Clear();
		}

		public void Dispose()
		{
			Clear();
			// The folder is deleted recursively, and only if something created it.
			if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
		}

		static void Clear()
		{
			AvatarPartsBoxData.Initialize();
			AvatarPartsBoxData.ClearSelectedParts();
			// Order changes the sort type as a side effect, so it is put back to New here.
			AvatarPartsBoxData.CurrentSortCategoryType = EaAvatarBaseUtility.SortCategoryType.New;
		}

		static string Part(int serialId, int category, string fields, int modelId = 10001)
		{
			// Part(1, 6, "\"atk\":30") gives
			// {"serialId":1,"partsId":101,"category":6,"atk":30,"model":{...}}. The fields text is
			// spliced in as raw JSON members, so it must not begin or end with a comma.
			return "{\"serialId\":" + serialId + ",\"partsId\":" + (100 + serialId) + ",\"category\":" + category + "," + fields
				+ ",\"model\":{\"index0\":{\"position\":1,\"option\":0,\"modelId\":" + modelId + "}}}";
		}

		// {"max": n, "partsList": {"partsN": part}}
		static string Box(int max, params string[] parts)
		{
			// Keys follow argument position: Box(3, a) gives {"max":3,"partsList":{"parts0":a}},
			// and Box(5) gives an empty partsList.
			return "{\"max\":" + max + ",\"partsList\":{" + string.Join(",", parts.Select((p, i) => "\"parts" + i + "\":" + p)) + "}}";
		}

		static string Order(EaAvatarBaseUtility.SortCategoryType sort, EaAvatarBaseUtility.MainTabCategory tab, int tabIndex)
		{
			AvatarPartsBoxData.CurrentSortCategoryType = sort;
			// The serial ids are concatenated with no separator, which is readable only because
			// the tests use one-digit ids: "231" means parts 2, 3, 1.
			return string.Concat(AvatarPartsBoxData.GetSortPartsInfoList(EaAvatarBaseUtility.GetTabInfo(tab, tabIndex)).Select(p => p.SerialId));
		}

		[Fact]
		public void EachSortOrdersTheTabsPartsByItsRule()
		{
			// head parts (category 6) 1-3, an upper body part (7), main and sub weapons (1, 2): model type 1 sword, 2 dagger, 5 gun (two-handed)
			AvatarPartsBoxData.ParseClosetInfo(new JSONObject(Box(20,
				Part(1, 6, "\"createdAt\":\"2015-01-01 10:00:00\",\"atk\":30,\"def\":15,\"themeNumber\":2,\"saleType\":0"),
				Part(2, 6, "\"createdAt\":\"2015-01-03 10:00:00\",\"atk\":10,\"def\":5,\"themeNumber\":5,\"saleType\":1"),
				Part(3, 6, "\"createdAt\":\"2015-01-02 10:00:00\",\"atk\":20,\"def\":25,\"themeNumber\":1,\"saleType\":2"),
				Part(4, 7, "\"createdAt\":\"2015-01-09 10:00:00\",\"atk\":90"),
				Part(5, 1, "\"atk\":0", 10001),
				Part(6, 2, "\"atk\":0", 50001),
				Part(7, 2, "\"atk\":0", 20001))));
			// set group 1 wears head part 3
			AvatarPartsBoxData.ParseAvatarInfos(new JSONObject("{\"selectGroupId\":1,\"coin\":0,\"avatar0\":{\"setGroupId\":1,\"parts0\":" + Part(3, 6, "\"atk\":20") + "}}"));

			// Tab 0 of Clothes lists only the head parts, so part 4 (category 7) never appears in
			// these orders.
			var head = EaAvatarBaseUtility.MainTabCategory.Clothes;
			// New puts the latest createdAt first: part 2 (Jan 3), part 3 (Jan 2), part 1 (Jan 1).
			// Atk and Def go highest first: 30, 20, 10 gives 132, and 25, 15, 5 gives 312. Theme
			// 5, 2, 1 gives 213, and saleType 0, 1, 2 gives 123.
			Assert.Equal("231", Order(EaAvatarBaseUtility.SortCategoryType.New, head, 0));
			Assert.Equal("132", Order(EaAvatarBaseUtility.SortCategoryType.Atk, head, 0));
			Assert.Equal("312", Order(EaAvatarBaseUtility.SortCategoryType.Def, head, 0));
			Assert.Equal("213", Order(EaAvatarBaseUtility.SortCategoryType.Theme, head, 0));
			Assert.Equal("123", Order(EaAvatarBaseUtility.SortCategoryType.AvailableForSale, head, 0));
			// Equip puts part 3 first, because set group 1 wears it, and the rest follow in serial
			// order. None keeps serial order.
			Assert.Equal("312", Order(EaAvatarBaseUtility.SortCategoryType.Equip, head, 0));
			Assert.Equal("123", Order(EaAvatarBaseUtility.SortCategoryType.None, head, 0));

			// weapon type, highest first; the sub weapon tab leaves out two-handed weapons
			var weapon = EaAvatarBaseUtility.MainTabCategory.Weapon;
			// Highest type first: part 6 (gun), part 7 (dagger), part 5 (sword). Tab 1 drops only
			// part 6, the two-handed gun.
			Assert.Equal("675", Order(EaAvatarBaseUtility.SortCategoryType.Category, weapon, 0));
			Assert.Equal("75", Order(EaAvatarBaseUtility.SortCategoryType.Category, weapon, 1));
		}

		static T Widget<T>(string name) where T : Component
		{
			var go = new GameObject(name);
			// The collider lets the enabled check in the menu test read whether a button is
			// switched on.
			go.AddComponent<BoxCollider>();
			return go.AddComponent<T>();
		}

		[Fact]
		public void TheSaleWindowOpensOnTwoPartsOfOneIcon()
		{
			// two of one head part: both slots wait for the one icon, still loading when the window opens
			string icon = "\"priceSale\":10,\"icon\":{\"index0\":{\"pattern\":0,\"fileName\":\"head.png\"}}";
			AvatarPartsBoxData.ParseAvatarInfos(new JSONObject("{\"selectGroupId\":1,\"coin\":100}"));
			AvatarPartsBoxData.ParseClosetInfo(new JSONObject(Box(12, Part(1, 6, icon), Part(2, 6, icon))));
			foreach (AvatarInfo.PartsInfo part in AvatarPartsBoxData.GetClosetInfo().PartsList)
			{
				AvatarPartsBoxData.AddSelectedParts(part);
			}

			var go = new GameObject("sale");
			// The object stays inactive while every label, texture and button is wired, and is
			// activated only once they are all set.
			go.SetActive(false);
			go.AddComponent<Animation>();
			var window = go.AddComponent<EaAvatarPartsBoxSaleWindow>();
			Func<int, UILabel[]> labels = n => Enumerable.Range(0, n).Select(i => new GameObject("label").AddComponent<UILabel>()).ToArray();
			window.labelMessages = labels(3);
			window.saleLabels = labels(2);
			window.iconTextures = Enumerable.Range(0, 2).Select(i => new GameObject("icon").AddComponent<UITexture>()).ToArray();
			window.buttonGameObjs = new[] { new GameObject("ok"), new GameObject("cancel") };
			window.buttonSprites = window.buttonGameObjs.Select(button => button.AddComponent<UISprite>()).ToArray();
			foreach (GameObject button in window.buttonGameObjs)
			{
				// A fresh label is made for each button and becomes its child.
				labels(1)[0].transform.parent = button.transform;
			}
			go.SetActive(true);

			window.Open();
			Assert.True(go.activeSelf);
			// Two parts at priceSale 10 each on 100 coin gives 100 + 10 + 10 = 120.
			Assert.Equal("120", window.saleLabels[1].text);
		}

		[Fact]
		public void TenPartsAtMostAreChosenAndTheBoxesShowTheirFreeSpaceAndTheSalePrice()
		{
			// closet: 11 of 12 places, part 11 not for sale (saleType 1); box 1: 1 of 3, box 2: empty, 5 places
			var closet = Enumerable.Range(1, 11).Select(i => Part(i, 6, "\"priceSale\":" + (10 * i) + ",\"saleType\":" + (i == 11 ? 1 : 0))).ToArray();
			AvatarPartsBoxData.ParseAvatarInfos(new JSONObject("{\"selectGroupId\":1,\"coin\":100}"));
			AvatarPartsBoxData.ParseClosetInfo(new JSONObject(Box(12, closet)));
			AvatarPartsBoxData.ParseRepositoryInfo(new JSONObject("{\"repository1\":" + Box(3, Part(20, 6, "\"priceSale\":5")) + ",\"repository2\":" + Box(5) + "}"));

			var menu = new GameObject("menu").AddComponent<EaAvatarPartsBoxMenu>();
			menu.closetCountLabel = Widget<UILabel>("closetCount");
			menu.closetBlankCountLabel = Widget<UILabel>("closetBlank");
			menu.repositoryBlankCountLabel = Widget<UILabel>("repositoryBlank");
			menu.coinPlateButton = Widget<EaAvatarPartsBoxPlateButton>("coinPlate");
			menu.repositoryPlateButton = Widget<EaAvatarPartsBoxPlateButton>("repositoryPlate");
			menu.closetPlateButton = Widget<EaAvatarPartsBoxPlateButton>("closetPlate");
			menu.shopButton = Widget<EaSpriteButton>("shop");
			menu.closetButton = Widget<EaSpriteButton>("closet");
			menu.repositoryButton = Widget<EaSpriteButton>("repository");
			menu.avatarEquipButton = Widget<EaSpriteButton>("avatarEquip");
			Func<string> shown = () => menu.closetCountLabel.text + " " + menu.closetBlankCountLabel.text + " " + menu.repositoryBlankCountLabel.text;
			Func<EaSpriteButton, bool> enabled = button => button.gameObject.activeSelf && button.GetComponent<BoxCollider>().enabled;
			menu.UpdateMenu();
			// Closet: 11 of 12, with 1 free. Box space left: box 1 has 3 - 1 = 2, box 2 has 5, so
			// 7.
			Assert.Equal("11 / 12 1 7", shown());
			Assert.False(menu.coinPlateButton.gameObject.activeSelf);

			AvatarInfo.PartsInfo[] parts = AvatarPartsBoxData.GetClosetInfo().PartsList.ToArray();
			foreach (AvatarInfo.PartsInfo part in parts)
			{
				AvatarPartsBoxData.AddSelectedParts(part);
			}
			// Ten is the limit, so part 11 (parts[10]) is refused. The price is 10 + 20 + ... +
			// 100 = 550.
			Assert.Equal(10, AvatarPartsBoxData.GetSelectedPartsCount());
			Assert.False(AvatarPartsBoxData.HasSelectedParts(parts[10]));
			Assert.Equal(550, AvatarPartsBoxData.GetSelectedPartsPriceSale());
			menu.UpdateMenu();
			Assert.True(enabled(menu.coinPlateButton));
			Assert.True(enabled(menu.repositoryPlateButton));
			// The shop button is off while parts are chosen.
			Assert.False(enabled(menu.shopButton));

			// a part not for sale in the choice keeps the sale plate shown but off
			AvatarPartsBoxData.RemoveSelectedParts(parts[9]);
			AvatarPartsBoxData.AddSelectedParts(parts[10]);
			// Swapping part 10 (100) for part 11 (110) gives 550 - 100 + 110 = 560.
			Assert.Equal(560, AvatarPartsBoxData.GetSelectedPartsPriceSale());
			menu.UpdateMenu();
			Assert.True(menu.coinPlateButton.gameObject.activeSelf);
			Assert.False(enabled(menu.coinPlateButton));

			// the sale adds the chosen prices to the coin at once; the sold parts leave the closet
			AvatarPartsBoxData.RemoveSelectedParts(parts[10]);
			new GameObject("box").AddComponent<EaAvatarPartsBoxMainUI>().OnStartPartsSale();
			// Parts 1 to 9 are chosen: 10 + ... + 90 = 450, added to the 100 coin.
			Assert.Equal(100 + 450, AvatarPartsBoxData.Coin);
			AvatarPartsBoxData.RemoveSelectedPartsList();
			menu.UpdateMenu();
			// Only parts 10 and 11 stay in the closet, and the shop button is on again once the
			// choice is emptied.
			Assert.Equal("2 / 12 10 7", shown());
			Assert.True(enabled(menu.shopButton));

			// moves: the closet's two parts to box 2, box 1's part to the closet
			AvatarPartsBoxData.SelectedRepository = 2;
			AvatarPartsBoxData.AddSelectedParts(parts[9]);
			AvatarPartsBoxData.AddSelectedParts(parts[10]);
			AvatarPartsBoxData.MoveSelectedPartsListToSelectedRepository();
			AvatarPartsBoxData.AddSelectedParts(AvatarPartsBoxData.GetRepositoryInfoAt(1).PartsList[0]);
			// Box 2 gains parts 10 and 11, and box 1's part 20 comes to the closet. That leaves 1
			// / 12 with 11 free, and box space 3 + (5 - 2) = 6.
			AvatarPartsBoxData.MoveSelectedPartsListToCloset();
			menu.UpdateMenu();
			Assert.Equal("1 / 12 11 6", shown());
			Assert.Equal(new[] { 0, 2 }, new[] { 1, 2 }.Select(box => AvatarPartsBoxData.GetRepositoryInfoAt(box).PartsCount));
			Assert.Equal(0, AvatarPartsBoxData.GetSelectedPartsCount());
		}
	}
}

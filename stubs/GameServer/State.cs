// Stands in for the game's server: the state it keeps (Connect accounts and sessions, one player per account, the party, the bosses, the catalogs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	public class PartDef
	{
		public int PartsId;
		public int Category;
		public int Theme;
		public string NameMale;
		public string NameFemale;
		public int Atk;
		public int Def;
		public int PriceSale;
		public int SaleType;
		public int Position;
		public bool Starter;
	}

	public class OwnedPart
	{
		public int SerialId;
		public PartDef Def;
		// 0 is the closet, 1.. the repositories
		public int Box;
		public bool IsNew;
		public int ColorNumber;
		public DateTime CreatedAt;
	}

	public class SetGroup
	{
		public int Job = 1;
		public int Gender = 1;
		public List<int> Serials = new List<int>();
	}

	public class ItemDef
	{
		public int ItemId;
		public int ItemType;
		public string Name;
		public int Rarity;
		public int Attribute;
		public int AtkMin;
		public int AtkMax;
		public int DefMin;
		public int DefMax;
		public int ModelId;
		public int WeaponType;
		public string SkillName;
	}

	public class Item
	{
		public string UniqueId;
		public ItemDef Def;
		public long Exp;
		public int EvolutionCount;
		public int SkillLevel = 1;
		public int BonusPercent;
		public int EquipmentStatus;
		public DateTime CreatedAt;

		public long ExpMax { get { return 100L * Def.Rarity * (EvolutionCount + 1); } }
		public long Atk { get { return Def.AtkMin + (Def.AtkMax - Def.AtkMin) * Exp / ExpMax + 10L * EvolutionCount; } }
		public long DefValue { get { return Def.DefMin + (Def.DefMax - Def.DefMin) * Exp / ExpMax + 10L * EvolutionCount; } }
		public long BoostExp { get { return 20L * Def.Rarity * (EvolutionCount + 1); } }
		public long BoostPrice { get { return 100L * Def.Rarity; } }
		public long EvolutionPrice { get { return 1000L * Def.Rarity * (EvolutionCount + 1); } }
		public long SalePrice { get { return 50L * Def.Rarity * (EvolutionCount + 1); } }
	}

	public class SpecialItem
	{
		public string ItemId;
		// 5 weapon booster (item 100: wizard stone), 6 ability booster, 12 weapon evolution, 13 ability evolution
		public int ItemType;
		public string Name;
		public int Count;
		public int Exp;
		public long Gold;
		public int Rarity;
	}

	public class Mission
	{
		public int MissionId;
		public int MissionType;
		public string Title;
		// the player counter the progress is read from
		public string Stat;
		public int Max;
		public int BonusPattern;
		public string BonusFile;
		public int BonusCount;
	}

	public class Member
	{
		public int UserId;
		public string Name;
		public int Job;
		public int Gender;
		public int Level;
		public int Atk;
		public int Def;
		public int WeaponModelId;
		public int WeaponType;
		public string Comment;
		public bool Online;
	}

	public class Comment
	{
		public int UserId;
		public string UserName;
		public string Text;
		public DateTime Time;
	}

	public class Boss
	{
		public int SerialId;
		public int BossId;
		public string Name;
		public int ModelId;
		public int Element;
		public int Level;
		public long MaxHp;
		public long Hp;
		public bool Rare;
	}

	public class QuestDef
	{
		public int QuestId;
		public int StageId;
		public int AreaId;
		public string Name;
		public int MapModelId;
		public int StaminaCost;
		public int Exp;
		public int Gold;
		public int MonsterModelId;
		public int AreaBossModelId;
	}

	public class MatchTeam
	{
		public string Name;
		public int Rank;
		public int Hearts;
		public int Combo;
		public List<Member> Members = new List<Member>();
		public Boss Boss;
	}

	public class MatchState
	{
		public string Identifier;
		public DateTime End;
		public int Tp;
		public int MaxTp = 100;
		public int SkillCount = 2;
		public MatchTeam[] Teams = new MatchTeam[2];
		public List<Dictionary<string, object>> History = new List<Dictionary<string, object>>();
		public List<Comment> Talk = new List<Comment>();
		public DateTime LastSimulated;
		public int NextBossSerial = 1;
	}

	public class Player
	{
		public int UserId;
		public string Name = "Player";
		public string InviteCode = string.Empty;
		public int Level = 1;
		public long Exp;
		public long Gold = 50000;
		public int Coin = 1000;
		public int Stamina = 100;
		public int StaminaMax = 100;
		public int Bp = 3;
		public int BpMax = 3;
		public long Hp = 1000;
		public long HpMax = 1000;
		public bool FirstLoginDone;
		public bool AvatarMade;
		public bool TutorialFinished;
		public int TeamApiCount;

		public int SelectGroupId = 1;
		public SetGroup[] SetGroups = { new SetGroup(), new SetGroup(), new SetGroup() };
		public List<OwnedPart> Parts = new List<OwnedPart>();
		public int ClosetMax = 50;
		public List<int> RepositoryMax = new List<int> { 20, 20 };
		public int NextSerial = 1;

		public List<Item> Items = new List<Item>();
		public int NextItem = 1;
		public List<SpecialItem> Specials = new List<SpecialItem>();
		public Dictionary<int, int> Potions = new Dictionary<int, int> { { 11, 3 }, { 12, 1 }, { 21, 2 } };
		public int Keys = 1;
		public int PendingTreasures;
		public int PresentBoxCount;
		public Dictionary<string, int> Stats = new Dictionary<string, int>();
		public HashSet<int> AcquiredMissions = new HashSet<int>();
		public Dictionary<int, int> Decks = new Dictionary<int, int> { { 0, 1 }, { 1, 1 } };

		public List<Boss> Bosses = new List<Boss>();
		public bool BossAppeared;
		public int CurrentQuestId = 1;
		public Dictionary<int, int> QuestProgress = new Dictionary<int, int>();
		public HashSet<int> ClearedQuests = new HashSet<int>();
		public HashSet<int> NewlyClearedAreas = new HashSet<int>();
		public Dictionary<int, string> LastQuestResults = new Dictionary<int, string>();
		public int EventPoints;

		public int HaveElemental = 500;
		public int GiveElemental;
		public int PetLevelBonus;

		public MatchState Match;
		public List<Dictionary<string, string>> Notices = new List<Dictionary<string, string>>();
		public byte[] Icon;
		public int GachaDraws;

		public int Stat(string name)
		{
			int value;
			return Stats.TryGetValue(name, out value) ? value : 0;
		}

		public void Count(string name, int add = 1)
		{
			Stats[name] = Stat(name) + add;
		}

		public SetGroup CurrentGroup { get { return SetGroups[SelectGroupId - 1]; } }

		public OwnedPart FindPart(int serialId)
		{
			return Parts.FirstOrDefault(p => p.SerialId == serialId);
		}

		public Item FindItem(string uniqueId)
		{
			return Items.FirstOrDefault(i => i.UniqueId == uniqueId);
		}

		public Item Equipped(int itemType)
		{
			return Items.FirstOrDefault(i => i.Def.ItemType == itemType && (i.EquipmentStatus & 1) != 0);
		}

		public bool IsEquippedPart(int serialId)
		{
			return SetGroups.Any(g => g.Serials.Contains(serialId));
		}

		public long AtkTotal
		{
			get
			{
				long atk = 50 + 5 * Level;
				foreach (Item item in Items.Where(i => (i.EquipmentStatus & 1) != 0))
				{
					atk += item.Atk;
				}
				foreach (int serial in CurrentGroup.Serials)
				{
					OwnedPart part = FindPart(serial);
					atk += part != null ? part.Def.Atk : 0;
				}
				return atk;
			}
		}

		public long DefTotal
		{
			get
			{
				long def = 30 + 3 * Level;
				foreach (Item item in Items.Where(i => (i.EquipmentStatus & 1) != 0))
				{
					def += item.DefValue;
				}
				foreach (int serial in CurrentGroup.Serials)
				{
					OwnedPart part = FindPart(serial);
					def += part != null ? part.Def.Def : 0;
				}
				return def;
			}
		}

		public OwnedPart AddPart(PartDef def, int box)
		{
			OwnedPart part = new OwnedPart { SerialId = NextSerial++, Def = def, Box = box, IsNew = true, CreatedAt = DateTime.Now };
			Parts.Add(part);
			return part;
		}

		public Item AddItem(ItemDef def)
		{
			Item item = new Item { UniqueId = (def.ItemType == 1 ? "w" : "a") + NextItem++, Def = def, CreatedAt = DateTime.Now };
			Items.Add(item);
			return item;
		}
	}

	public class Account
	{
		public int ConnectId;
		public string AccountId;
		public string Password;
		public string MailAddress;
		public string TwitterToken;
		public string TwitterSecret;
		public Player Player;
	}

	public class Session
	{
		public string Token;
		public Account Account;
		public bool Revoked;
	}

	public class GameState
	{
		public readonly List<Account> Accounts = new List<Account>();
		public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
		public readonly Dictionary<string, Account> MigrationKeys = new Dictionary<string, Account>();
		public readonly Dictionary<string, string> DeviceListModified = new Dictionary<string, string>();
		public readonly List<string> ErrorLogs = new List<string>();
		public readonly List<string> PerformanceLogs = new List<string>();
		public readonly List<string> SnsPosts = new List<string>();
		public readonly List<string> PushDevices = new List<string>();
		public readonly List<string> PushTouches = new List<string>();
		public readonly List<string> Requests = new List<string>();

		public bool Maintenance;
		public bool IsUsedAvatar = true;
		public bool IsUsedNativeHome;
		// Whether my page sends the web home's HUD and pet panel (uiInfo, petInfo): their prefabs are engine scenes
		// not written here, and a home that creates them stops there.
		public bool HomeUi;
		public string BootInfoPageUrl = string.Empty;
		public bool ClearCacheDisk;
		public string UnityVersion = "4.6.9f1";
		public int NextConnectId = 100001;
		public int NextTokenNumber = 1;

		public string PartyName = "Torteza Guild";
		public readonly List<Member> PartyMembers = new List<Member>();
		public readonly List<Comment> PartyComments = new List<Comment>();
		public Boss Tyrant;
		public int NextBossSerial = 1;
		public readonly Random Random = new Random(1);

		public readonly Catalog Catalog = new Catalog();
		public readonly Cdn Cdn;

		public GameState()
		{
			PartyMembers.Add(new Member { UserId = 2001, Name = "Aria", Job = 3, Gender = 2, Level = 12, Atk = 420, Def = 310, WeaponModelId = 10300, WeaponType = 3, Comment = "Hello!", Online = true });
			PartyMembers.Add(new Member { UserId = 2002, Name = "Borg", Job = 1, Gender = 1, Level = 15, Atk = 560, Def = 400, WeaponModelId = 10000, WeaponType = 1, Comment = "Raid tonight", Online = false });
			PartyMembers.Add(new Member { UserId = 2003, Name = "Cyra", Job = 4, Gender = 2, Level = 9, Atk = 380, Def = 220, WeaponModelId = 10400, WeaponType = 4, Comment = string.Empty, Online = true });
			PartyComments.Add(new Comment { UserId = 2001, UserName = "Aria", Text = "Welcome to the guild", Time = DateTime.Now.AddHours(-2) });
			Tyrant = NewBoss(9, "Tyrant Dragon", 1099, 3, 50, 200000, true);
			Cdn = new Cdn(this);
		}

		public Boss NewBoss(int bossId, string name, int modelId, int element, int level, long maxHp, bool rare)
		{
			return new Boss { SerialId = NextBossSerial++, BossId = bossId, Name = name, ModelId = modelId, Element = element, Level = level, MaxHp = maxHp, Hp = maxHp, Rare = rare };
		}

		public Account FindAccount(string accountId)
		{
			return Accounts.FirstOrDefault(a => a.AccountId == accountId);
		}

		// A new Connect account with a fresh player: the starter parts in the closet, a weapon and an ability, a raid boss.
		public Account AddAccount(string accountId, string password)
		{
			Account account = new Account { ConnectId = NextConnectId++, AccountId = accountId, Password = password };
			account.MailAddress = "user" + account.ConnectId + "@mail.example";
			Player player = new Player { UserId = account.ConnectId };
			player.Name = "Player" + account.ConnectId;
			foreach (PartDef def in Catalog.Parts.Where(p => p.Starter))
			{
				player.AddPart(def, 0);
			}
			for (int g = 0; g < player.SetGroups.Length; g++)
			{
				foreach (int category in new[] { 3, 4, 5, 7, 8 })
				{
					OwnedPart part = player.Parts.First(p => p.Def.Category == category);
					player.SetGroups[g].Serials.Add(part.SerialId);
				}
			}
			player.AddPart(Catalog.Part(602), 1);
			player.AddItem(Catalog.Item(1001)).EquipmentStatus = 1;
			player.AddItem(Catalog.Item(2001)).EquipmentStatus = 1;
			player.AddItem(Catalog.Item(1001));
			player.AddItem(Catalog.Item(1002));
			player.AddItem(Catalog.Item(2001));
			player.Specials.Add(new SpecialItem { ItemId = "100", ItemType = 5, Name = "Wizard Stone", Count = 5, Exp = 50, Gold = 0, Rarity = 2 });
			player.Specials.Add(new SpecialItem { ItemId = "9002", ItemType = 5, Name = "Gold Ore", Count = 3, Exp = 10, Gold = 100, Rarity = 1 });
			player.Count("login");
			player.Bosses.Add(NewBoss(1, "Forest Golem", 1052, 1, 10, 5000, false));
			account.Player = player;
			Accounts.Add(account);
			return account;
		}

		public Session NewSession(Account account)
		{
			// One live session per account: a sign-in elsewhere takes the older ones over.
			foreach (Session old in Sessions.Values.Where(s => s.Account == account))
			{
				old.Revoked = true;
			}
			Session session = new Session { Token = "s" + (NextTokenNumber++).ToString("D6") + Random.Next(100000, 999999), Account = account };
			Sessions[session.Token] = session;
			return session;
		}

		public Session FindSession(string token)
		{
			Session session;
			if (token != null && Sessions.TryGetValue(token, out session))
			{
				return session;
			}
			return null;
		}
	}

	// The server's own tables: parts, weapons and abilities, quests, missions, gachas.
	public class Catalog
	{
		public readonly List<PartDef> Parts = new List<PartDef>();
		public readonly List<ItemDef> Items = new List<ItemDef>();
		public readonly List<QuestDef> Quests = new List<QuestDef>();
		public readonly List<Mission> HomeMissions = new List<Mission>();
		public readonly List<Mission> CampMissions = new List<Mission>();
		public readonly string[] Colors = { "255,255,255", "200,40,40", "40,120,220", "60,180,80", "30,30,30" };

		public Catalog()
		{
			// partsId, category, theme, male name, female name, atk, def, sale price, sale type, attach position, starter
			AddPart(101, 1, 1, "Short Sword", "Short Sword", 20, 0, 50, 0, 2, true);
			AddPart(201, 2, 1, "Buckler", "Buckler", 0, 15, 50, 0, 1, true);
			AddPart(301, 3, 1, "Calm Eyes", "Calm Eyes", 0, 0, 0, 1, 3, true);
			AddPart(302, 3, 1, "Bright Eyes", "Bright Eyes", 0, 0, 0, 1, 3, true);
			AddPart(401, 4, 1, "Smile", "Smile", 0, 0, 0, 1, 4, true);
			AddPart(501, 5, 1, "Short Hair", "Long Hair", 0, 0, 0, 1, 5, true);
			AddPart(502, 5, 1, "Spiky Hair", "Braids", 0, 0, 0, 1, 5, true);
			AddPart(601, 6, 2, "Leather Cap", "Leather Hat", 2, 8, 80, 0, 6, false);
			AddPart(602, 6, 2, "Iron Helm", "Iron Circlet", 3, 15, 120, 0, 6, false);
			AddPart(701, 7, 1, "Cloth Shirt", "Cloth Blouse", 0, 5, 40, 0, 9, true);
			AddPart(702, 7, 2, "Chain Mail", "Chain Dress", 0, 25, 200, 0, 9, false);
			AddPart(801, 8, 1, "Cloth Trousers", "Cloth Skirt", 0, 4, 40, 0, 8, true);
			AddPart(802, 8, 2, "Greaves", "Greaves", 0, 18, 150, 0, 8, false);
			AddPart(901, 9, 3, "Knight Armor", "Valkyrie Armor", 10, 40, 400, 0, 100, false);
			AddPart(1001, 10, 3, "Ruby Ring", "Ruby Ring", 5, 5, 300, 0, 7, false);
			AddPart(1101, 11, 1, "Black", "Black", 0, 0, 0, 1, 5, true);

			AddItem(1001, 1, "Bronze Sword", 1, 1, 100, 200, 20, 40, 10000, 1, "Slash");
			AddItem(1002, 1, "Iron Axe", 2, 2, 160, 320, 30, 60, 10100, 3, "Cleave");
			AddItem(1003, 1, "Flame Blade", 3, 3, 260, 520, 40, 90, 10200, 1, "Fire Slash");
			AddItem(1004, 1, "Holy Spear", 4, 4, 400, 800, 60, 120, 10300, 6, "Judgement");
			// An ability's model is the effect id of the client's ability table (thunder 4, water 3, fire 8), which holds
			// colours 1-5 of each (the ability's evolutions, Views) and types 1-3.
			AddItem(2001, 2, "Spark", 1, 2, 60, 120, 30, 60, 4, 0, "Spark");
			AddItem(2002, 2, "Frost Nova", 2, 3, 120, 240, 50, 100, 3, 0, "Frost");
			AddItem(2003, 2, "Meteor", 3, 1, 220, 440, 80, 160, 8, 0, "Meteor");

			// questId, stage, area, name, map, stamina cost, exp, gold, monster, area boss
			Quests.Add(new QuestDef { QuestId = 1, StageId = 1, AreaId = 1, Name = "Meadow Path", MapModelId = 9001, StaminaCost = 5, Exp = 10, Gold = 100, MonsterModelId = 1001, AreaBossModelId = 0 });
			Quests.Add(new QuestDef { QuestId = 2, StageId = 1, AreaId = 1, Name = "Old Bridge", MapModelId = 9001, StaminaCost = 6, Exp = 14, Gold = 140, MonsterModelId = 1002, AreaBossModelId = 1050 });
			Quests.Add(new QuestDef { QuestId = 3, StageId = 1, AreaId = 2, Name = "Dark Forest", MapModelId = 9002, StaminaCost = 8, Exp = 20, Gold = 200, MonsterModelId = 1003, AreaBossModelId = 1051 });

			HomeMissions.Add(new Mission { MissionId = 1, MissionType = 1, Title = "Log in today", Stat = "login", Max = 1, BonusPattern = 4, BonusFile = "gold.png", BonusCount = 1 });
			HomeMissions.Add(new Mission { MissionId = 2, MissionType = 1, Title = "Clear 3 quests", Stat = "quest_clear", Max = 3, BonusPattern = 4, BonusFile = "key.png", BonusCount = 1 });
			HomeMissions.Add(new Mission { MissionId = 3, MissionType = 2, Title = "Defeat a raid boss", Stat = "raid_win", Max = 1, BonusPattern = 4, BonusFile = "potion.png", BonusCount = 2 });
			HomeMissions.Add(new Mission { MissionId = 4, MissionType = 2, Title = "Build up an item", Stat = "buildup", Max = 1, BonusPattern = 4, BonusFile = "stone.png", BonusCount = 1 });
			HomeMissions.Add(new Mission { MissionId = 5, MissionType = 3, Title = "Sell an item", Stat = "sale", Max = 1, BonusPattern = 4, BonusFile = "gold.png", BonusCount = 1 });
			CampMissions.Add(new Mission { MissionId = 101, MissionType = 1, Title = "Finish a training quest", Stat = "quest_clear", Max = 1, BonusPattern = 4, BonusFile = "ticket.png", BonusCount = 1 });
			CampMissions.Add(new Mission { MissionId = 102, MissionType = 1, Title = "Check in at the camp", Stat = "login", Max = 1, BonusPattern = 4, BonusFile = "ticket.png", BonusCount = 1 });
		}

		void AddPart(int id, int category, int theme, string male, string female, int atk, int def, int price, int saleType, int position, bool starter)
		{
			Parts.Add(new PartDef { PartsId = id, Category = category, Theme = theme, NameMale = male, NameFemale = female, Atk = atk, Def = def, PriceSale = price, SaleType = saleType, Position = position, Starter = starter });
		}

		void AddItem(int id, int type, string name, int rarity, int attribute, int atkMin, int atkMax, int defMin, int defMax, int model, int weaponType, string skill)
		{
			Items.Add(new ItemDef { ItemId = id, ItemType = type, Name = name, Rarity = rarity, Attribute = attribute, AtkMin = atkMin, AtkMax = atkMax, DefMin = defMin, DefMax = defMax, ModelId = model, WeaponType = weaponType, SkillName = skill });
		}

		public PartDef Part(int partsId)
		{
			return Parts.FirstOrDefault(p => p.PartsId == partsId);
		}

		public ItemDef Item(int itemId)
		{
			return Items.FirstOrDefault(i => i.ItemId == itemId);
		}

		public QuestDef Quest(int questId)
		{
			return Quests.FirstOrDefault(q => q.QuestId == questId);
		}
	}
}

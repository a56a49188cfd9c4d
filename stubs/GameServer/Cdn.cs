// Stands in for the game's resource CDN and web pages: the resource lists, the JSON and CSV tables, blank bundles and images, plain HTML pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class CdnFile
	{
		public int Type;
		public string Path;
		public byte[] Content;
		public string Modified;

		public string Md5 { get { return Convert.ToHexString(MD5.HashData(Content)).ToLowerInvariant(); } }
	}

	public class Cdn
	{
		public const int TypeWeb = 1;
		public const int TypeUnity = 2;
		public const int TypeImages = 4;

		// A 1x1 transparent PNG: the blank placeholder for every image.
		static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
		static readonly string[] Bundles = { "home/Home", "home/bg_0001", "home/bg_0002", "home/bg_0003", "avatar/equip/AvatarEquip", "avatar/gacha/AvatarGacha", "gacha/Gacha", "match/Match" };
		static readonly string[] Images = { "banner/gacha.png", "banner/premium.png", "banner/avatar.png", "banner/quest_1.png", "banner/quest_2.png", "banner/quest_3.png", "party/background/party_bg_001.jpg" };

		readonly GameState state;
		readonly Dictionary<string, CdnFile> files = new Dictionary<string, CdnFile>();
		readonly DateTime started = DateTime.Now;
		int revision;

		public Cdn(GameState state)
		{
			this.state = state;
			Catalog catalog = state.Catalog;
			SetJson("json/image/icon.json", new JsonObject { ["pattern1"] = "avatar/icon", ["pattern2"] = "item/weapon", ["pattern3"] = "item/ability", ["pattern4"] = "item/other", ["pattern5"] = "boss/icon" });
			string[] slotNames = { "None", "Main weapon", "Sub weapon", "Eyes", "Mouth", "Hair", "Head", "Upper body", "Lower body", "Set", "Accessory", "Hair colour" };
			JsonObject equipNames = new JsonObject();
			foreach (PartDef def in catalog.Parts)
			{
				equipNames["equip_" + def.Category + "_" + def.Position + "_0"] = slotNames[def.Category];
			}
			SetJson("json/avatar/equip-name.json", equipNames);
			SetJson("json/avatar/color.json", Json.Indexed("color", catalog.Colors.Select(c => (JsonNode)c)));
			JsonObject help = new JsonObject();
			foreach (Mission mission in catalog.CampMissions.Concat(catalog.HomeMissions))
			{
				help["mission" + mission.MissionId] = mission.Title + ": " + mission.Max + " to go.";
			}
			SetJson("json/boot-camp/mission_help.json", help);
			// The homes' intro scripts (advPattern 1) and the boot camp's system help (systemHelpPattern 2): adv_<pattern>.json.
			SetJson("json/native-home/adv_1.json", Adv("Welcome home.", "Your party is waiting for you."));
			SetJson("json/boot-camp/adv_1.json", Adv("Welcome to the boot camp.", "Clear floors to climb the ranking."));
			SetJson("json/boot-camp/adv_2.json", Adv("Missions give bonuses.", "Tap a cleared mission to receive its bonus."));
			foreach (string language in new[] { "japanese", "korean", "english" })
			{
				SetJson("json/localize/" + language + ".txt", Words());
			}
			SetJson("json/loadingbg.json", new JsonObject { ["resultCode"] = 1, ["bgList"] = Json.Array(new[] { 9001, 9002, 9003 }.Select(m => (JsonNode)new JsonObject { ["bgtype"] = "q", ["mapmodelid"] = m.ToString(), ["loadbgid"] = (m % 100).ToString() })) });
			foreach (string kind in new[] { "base", "tyrant", "avatar" })
			{
				SetJson("json/loadingmessage_" + kind + ".json", new JsonObject { ["messageList"] = Json.Array(new JsonNode[] { new JsonObject { ["face"] = 1, ["message"] = "Loading the " + kind + " data..." }, new JsonObject { ["face"] = 2, ["message"] = "Almost there." } }) });
			}
			SetJson("json/loadingmessage.json", new JsonObject { ["messageList"] = Json.Array(new JsonNode[] { new JsonObject { ["message"] = Json.Escape("Now loading...") } }) });
			SetJson("json/daily-match-error-message.json", new JsonObject
			{
				["errorCommon"] = new JsonObject { ["title"] = "Error", ["message"] = "The match could not go on." },
				["error3001"] = new JsonObject { ["title"] = "Boss down", ["message"] = "The boss was already beaten." },
				["error3002"] = new JsonObject { ["title"] = "Match over", ["message"] = "The match has ended." }
			});
			SetJson("json/daily-match-skill-icon.json", new JsonObject { ["skill1"] = new JsonObject { ["number"] = 1, ["name"] = "Quake" } });
			for (int job = 1; job <= 7; job++)
			{
				JsonObject avatar = new JsonObject { ["jobId"] = job };
				int index = 0;
				foreach (PartDef def in catalog.Parts.Where(p => p.Category == 6 || p.Category == 7 || p.Category == 8).GroupBy(p => p.Category).Select(g => g.ElementAt(job % g.Count())))
				{
					avatar["parts" + index] = Json.Part(new OwnedPart { Def = def, CreatedAt = started }, catalog);
					index++;
				}
				SetJson("json/avatar/default/job-" + job + ".json", new JsonObject { ["avatar0"] = avatar });
			}
			SetFile(TypeWeb, "csv/weapon-name.csv", Encoding.UTF8.GetBytes(string.Join("\n", catalog.Items.Where(i => i.ItemType == 1).Select(i => i.ItemId + "," + i.Name + "," + i.SkillName + " weapon"))));
			SetFile(TypeWeb, "csv/ability-name.csv", Encoding.UTF8.GetBytes(string.Join("\n", catalog.Items.Where(i => i.ItemType == 2).Select(i => i.ItemId + "," + i.Name + "," + i.SkillName + " ability"))));
			foreach (string bundle in Bundles)
			{
				SetFile(TypeUnity, bundle + ".unity3d", Placeholder(bundle + ".unity3d"));
			}
			foreach (string image in Images)
			{
				SetFile(TypeImages, image, BlankPng);
			}
		}

		// A player model's bones and parts, as the game's code finds them by name.
		const string CharParts = "UnityEngine.Animation\n/ch1:bone/ch1:root\n/ch1:bone/ch1:head\n/ch1:bone/ch1:item_Hand_0_L\n/ch1:bone/ch1:item_Hand_0_R\n"
			+ "/ch1:bone/ch1:forearm_L\n/ch1:bone/ch1:forearm_R\n/ch1:mesh/ch1:body UnityEngine.SkinnedMeshRenderer\n";

		// An avatar's base body: the bones its parts attach to and the skin materials the code finds by name.
		const string AvatarBodyParts = "UnityEngine.Animation\n/ch1:bone/ch1:root\n/ch1:bone/ch1:head\n/ch1:bone/ch1:waist\n/ch1:bone/ch1:item_Hand_0_L\n/ch1:bone/ch1:item_Hand_0_R\n"
			+ "/ch1:bone/ch1:forearm_L\n/ch1:bone/ch1:forearm_R\n/ch1:bone/ch1:calf_L\n/ch1:bone/ch1:calf_R\n/ch1:mesh/ch1:body UnityEngine.SkinnedMeshRenderer body_ leg_\n";

		// The stage model of the new-armor animation (SceneArmorGetAnimation's STAGE_MODEL_ID).
		const string NewClothStage = "monster/m6003";

		// A monster's clips (MonsterObject.Motions, played by name) and its touch point (a part whose name holds
		// "null_c_touch", whose renderer's bounds the battles read); its effect part (em..._bas_fbx) is looked for and
		// may be missing.
		const string MonsterParts = "UnityEngine.Animation Idling Attack1 Attack2 Damage1 Damage2 Death Move\n/null_c_touch UnityEngine.MeshRenderer\n";

		// A weapon's mesh: the code reads its renderers' bounds and the mesh filter under it.
		const string WeaponParts = "UnityEngine.MeshFilter\nUnityEngine.MeshRenderer\n";

		// The effects that the game's code creates from the effect bundle by name (EffectAsset.Create): weapon swings and
		// their hits, abilities by element and colour, monster attacks, cures, skills and the quest boss's fall.
		static IEnumerable<string> EffectNames()
		{
			for (int weapon = 1; weapon <= 5; weapon++)
			{
				for (int swing = 1; swing <= 3; swing++)
				{
					yield return "effect_a_000" + weapon + "_0" + swing;
				}
				yield return "effect_a_12" + weapon.ToString("00") + "_01";
				if (weapon <= 3)
				{
					yield return "effect_a_11" + weapon.ToString("00") + "_01";
					yield return "effect_s_000" + weapon;
				}
			}
			foreach (int element in new[] { 3, 4, 5, 8, 16 })
			{
				for (int color = 1; color <= 5; color++)
				{
					yield return "effect_" + element.ToString("0000") + "_0" + color;
				}
			}
			foreach (string name in new[] { "h_0001", "quest_0001_01", "skill_0001_01", "skill_0002_01", "cure_0001_01", "cure_0001_02", "cure_0002_01", "cure_0002_02", "cure_0003_01", "cure_0004_01" })
			{
				yield return "effect_" + name;
			}
		}

		// A blank placeholder bundle: its text names the assets that the game's code loads from a bundle of that kind,
		// as the engine stand-in's AssetBundle reads them; a bundle of no known kind holds an empty object.
		static byte[] Placeholder(string bundle)
		{
			string path = bundle.EndsWith(".unity3d") ? bundle.Substring(0, bundle.Length - ".unity3d".Length) : bundle;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			StringBuilder text = new StringBuilder("placeholder asset bundle: " + bundle + "\n");
			// A model's parts, written under its main object.
			string model = null;
			if (path.StartsWith("chr/job/"))
			{
				model = CharParts + "asset GameObject " + name + "_hair_00_prefab\nasset GameObject " + name + "_head_00_prefab\n";
			}
			else if (path.StartsWith("chr/avatar/body/"))
			{
				model = AvatarBodyParts;
			}
			else if (path.TrimStart('/') == "textures/event/pet/farm")
			{
				// The pet event's ground: a texture the scenes show behind the pet.
				text.Append("main Texture2D farm\n");
			}
			else if (path == NewClothStage)
			{
				// The new-armor animation's stage, loaded as a monster model: it plays its attack, then idles.
				model = "UnityEngine.Animation Attack1:1 Idling:1\n";
			}
			else if (path.StartsWith("monster/m"))
			{
				model = MonsterParts;
			}
			else if (path.StartsWith("weapons/"))
			{
				model = WeaponParts;
			}
			else if (path == "effect/eff_001")
			{
				// Each effect has its blank Animation (no clip: a battle gives it no length).
				foreach (string effect in EffectNames())
				{
					text.Append("asset GameObject ").Append(effect).Append("_prefab\nUnityEngine.Animation\n");
				}
			}
			if (model != null)
			{
				text.Append("main GameObject ").Append(name).Append("_prefab\n").Append(model);
			}
			return Encoding.UTF8.GetBytes(text.ToString());
		}

		// The localize table: every key the client asks for, formats where it formats them.
		static JsonObject Words()
		{
			JsonObject words = new JsonObject
			{
				["avatar_sale_confirm_1"] = "Sell {0} parts?",
				["avatar_sale_confirm_2"] = "You get {0} coins.",
				["avatar_sale_price_text"] = "Coins: {0}",
				["boost_sale_price_text"] = "Gold: {0}",
				["storage_lower_message"] = "Less than {0} MB of storage is free.",
				["native_home_daily_match_my_party_rate"] = "Rate {0}",
				["native_home_daily_match_battle_rate"] = "Win {0}% / Lose {1}%",
				["native_home_daily_match_myself_result"] = "{0} wins {1} losses",
				["native_home_daily_match_myself_to_bonus"] = "{0} points to the bonus",
				["sex_male"] = "Male",
				["sex_female"] = "Female",
				["message_ok"] = "OK",
				["message_yes"] = "Yes",
				["message_no"] = "No",
				["message_cancel"] = "Cancel",
				["loading_list"] = "List Downloading ..."
			};
			string[] jobs = { "Fighter", "Thief", "Cleric", "Wizard", "Musketeer", "Spearman", "Magic Knight" };
			for (int job = 1; job <= jobs.Length; job++)
			{
				words["job_name_" + job] = jobs[job - 1];
				words["job_description_" + job] = "The way of the " + jobs[job - 1] + ".";
			}
			string[] plain =
			{
				"avatar_closet_name", "avatar_coin_credit", "avatar_equip_help_parts_detail", "avatar_equip_help_weapon", "avatar_error_box_info", "avatar_error_change_group",
				"avatar_error_closet_info", "avatar_error_equip_info", "avatar_error_move_to_closet_over", "avatar_error_move_to_repository_over", "avatar_error_parts_info",
				"avatar_error_parts_move", "avatar_error_parts_sale", "avatar_error_save", "avatar_move_repository", "avatar_repository_name", "avatar_sale_confirm_3",
				"avatar_sale_confirm_retry", "avatar_equip_confirm_save", "avatar_equip_confirm_exit", "avatar_equip_warning_same_equip", "avatar_equip_error_accessories_max",
				"avatar_sort_none", "avatar_sort_new", "avatar_sort_equip", "avatar_sort_theme", "avatar_sort_atk", "avatar_sort_def", "avatar_sort_category",
				"boost_api_loading", "boost_confirm_buildup_execute", "boost_confirm_evolution_execute", "boost_disable_select", "boost_equipment_type", "boost_error_gold",
				"boost_error_item", "boost_evolution_limit", "boost_evolution_name", "boost_buildup_name", "boost_buildup_execute", "boost_evolution_execute",
				"boost_buildup_base_item_name", "boost_buildup_base_select", "boost_evolution_base_item_name", "boost_evolution_base_select", "boost_filter_weapon",
				"boost_filter_ability", "boost_sort_new", "boost_sort_equip", "boost_sort_rarity_upper", "boost_sort_rarity_lower", "boost_sort_attribute",
				"boost_sort_can_evolution", "boost_special_material_ability_select", "boost_special_material_default_select", "boost_special_material_evolution_select",
				"boost_special_material_weapon_select", "boot_camp_to_time_up", "local_notification_ap", "local_notification_hp", "message_equipment_changing",
				"message_equipment_exit_no", "message_equipment_exit_yes", "message_equipment_save_finish", "message_equipment_save_no", "message_equipment_save_yes",
				"message_equipment_saving", "message_loading", "native_home_command_limit_time", "native_home_daily_match_in_session", "native_home_daily_match_to_battle_time",
				"native_home_fairy_complete", "native_home_fairy_to_complete", "native_home_user_equipment", "storage_lower_cancel", "storage_lower_ok", "storage_lower_title"
			};
			foreach (string key in plain)
			{
				// The plain text a key names: "boost_error_gold" reads "Boost error gold".
				string text = key.Replace('_', ' ');
				words[key] = char.ToUpperInvariant(text[0]) + text.Substring(1);
			}
			return words;
		}

		// An intro script: the lines said by NPC 1, left and right in turn; the talk can be closed.
		static JsonObject Adv(params string[] lines)
		{
			JsonObject adv = new JsonObject { ["isEnabledClose"] = 1 };
			for (int i = 0; i < lines.Length; i++)
			{
				adv["message" + (i + 1)] = new JsonObject { ["messageText"] = lines[i], ["npcPosition"] = 1 + i % 2, ["waitTime"] = 1.5, ["messageSpeed"] = 1.0, ["npcCharactor"] = 1, ["npcFace"] = 1, ["npcImageSizeType"] = 1 };
			}
			return adv;
		}

		void SetJson(string path, JsonObject json)
		{
			SetFile(TypeWeb, path, Encoding.UTF8.GetBytes(json.ToJsonString()));
		}

		// Adds or replaces a file; its modified stamp moves on, so the next resource list names it.
		public void SetFile(int type, string path, byte[] content)
		{
			revision++;
			files[type + ":" + path] = new CdnFile { Type = type, Path = path, Content = content, Modified = started.AddSeconds(revision).ToString("yyyyMMddHHmmss") };
		}

		public void RemoveFile(int type, string path)
		{
			files.Remove(type + ":" + path);
			revision++;
		}

		public CdnFile Find(int type, string path)
		{
			CdnFile file;
			return files.TryGetValue(type + ":" + path, out file) ? file : null;
		}

		public IEnumerable<CdnFile> Files(int type)
		{
			return files.Values.Where(f => f.Type == type);
		}

		public string ListModified(int type)
		{
			return Files(type).Select(f => f.Modified).DefaultIfEmpty(started.ToString("yyyyMMddHHmmss")).Max();
		}

		string UnityFolder(string platform)
		{
			return state.UnityVersion.Replace(".", "_") + "/" + platform + "/";
		}

		// Files the client lacks or holds in an older form; what it holds and the server has not is deleted.
		public JsonObject ResourceList(ApiRequest request)
		{
			int type = request.Int("resourceType", 0);
			if (type != TypeWeb && type != TypeUnity && type != TypeImages)
			{
				return Json.Error(400);
			}
			Dictionary<string, string> held = new Dictionary<string, string>();
			try
			{
				JsonArray list = JsonNode.Parse(request.Get("resourceList") ?? "[]") as JsonArray;
				foreach (JsonNode entry in list ?? new JsonArray())
				{
					if (entry != null && entry["path"] != null)
					{
						held[WebUtility.UrlDecode(entry["path"].ToString())] = entry["modified"] != null ? entry["modified"].ToString() : string.Empty;
					}
				}
			}
			catch (System.Text.Json.JsonException)
			{
				return Json.Error(400);
			}
			string prefix = type == TypeUnity ? UnityFolder(string.IsNullOrEmpty(request.Get("devicePlatform")) ? "android" : request.Get("devicePlatform")) : string.Empty;
			bool updateOnly = request.Get("updateFileOnly") == "1";
			List<JsonNode> resources = new List<JsonNode>();
			List<JsonNode> deleted = new List<JsonNode>();
			foreach (CdnFile file in Files(type).OrderBy(f => f.Path))
			{
				string path = prefix + file.Path;
				string modified;
				bool isHeld = held.TryGetValue(path, out modified);
				if ((updateOnly && !isHeld) || (isHeld && modified == file.Modified))
				{
					continue;
				}
				resources.Add(new JsonObject { ["path"] = path, ["modified"] = file.Modified, ["md5"] = file.Md5 });
			}
			foreach (string path in held.Keys)
			{
				bool known = path.StartsWith(prefix) && Find(type, path.Substring(prefix.Length)) != null;
				// Images the server does not list are still served blank, so they are not taken away.
				if (!known && type != TypeImages)
				{
					deleted.Add(path);
				}
			}
			return new JsonObject { ["deletedList"] = Json.Array(deleted), ["resourceList"] = Json.Array(resources), ["listModified"] = ListModified(type) };
		}

		static Reply Bytes(byte[] content, string contentType)
		{
			return new Reply { ContentType = contentType, Body = content };
		}

		static Reply NotFound(string path)
		{
			return new Reply { Status = 404, ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("not found: " + path) };
		}

		// appli/1_4/Web/<path>, appli/1_4/Unity/<unity version>/<platform>/<bundle>, images/<path>.
		public Reply Serve(ApiRequest request)
		{
			string path = request.Path;
			const string web = "appli/1_4/Web/";
			const string unity = "appli/1_4/Unity/";
			if (path.StartsWith(web))
			{
				CdnFile file = Find(TypeWeb, path.Substring(web.Length));
				return file != null ? Bytes(file.Content, path.EndsWith(".json") ? "application/json; charset=utf-8" : "text/plain; charset=utf-8") : NotFound(path);
			}
			if (path.StartsWith(unity))
			{
				string[] parts = path.Substring(unity.Length).Split(new[] { '/' }, 3);
				if (parts.Length < 3)
				{
					return NotFound(path);
				}
				if (parts[2].EndsWith("_hash.json"))
				{
					JsonObject hashes = new JsonObject();
					foreach (CdnFile bundle in Files(TypeUnity))
					{
						hashes[UnityFolder(parts[1]) + bundle.Path] = bundle.Md5;
					}
					return Bytes(Encoding.UTF8.GetBytes(hashes.ToJsonString()), "application/json; charset=utf-8");
				}
				CdnFile file = Find(TypeUnity, parts[2]);
				// Bundles the list does not name are made on demand: a blank placeholder named after the bundle.
				return Bytes(file != null ? file.Content : Placeholder(parts[2]), "application/octet-stream");
			}
			if (path.StartsWith("images/"))
			{
				CdnFile file = Find(TypeImages, path.Substring("images/".Length));
				return Bytes(file != null ? file.Content : BlankPng, path.EndsWith(".jpg") ? "image/jpeg" : "image/png");
			}
			return NotFound(path);
		}

		// Every other page is a plain HTML page naming its path and the signed-in player; area pages link to their quests.
		public Reply Page(ApiRequest request)
		{
			Session session = state.FindSession(request.Cookie("connect_session_token") ?? request.Get("connect_session_token"));
			Player player = session != null && !session.Revoked ? session.Account.Player : null;
			string path = request.Path.Length > 0 ? request.Path : "title";
			if (player != null && path == "tutorial_login")
			{
				player.TutorialFinished = true;
			}
			StringBuilder html = new StringBuilder();
			html.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(path)).Append("</title></head><body>\n");
			html.Append("<h1>").Append(WebUtility.HtmlEncode(path)).Append("</h1>\n");
			if (player != null)
			{
				html.Append("<p id=\"player\">").Append(WebUtility.HtmlEncode(player.Name)).Append(" Lv ").Append(player.Level).Append(" gold ").Append(player.Gold).Append(" coin ").Append(player.Coin).Append("</p>\n");
			}
			int areaId;
			if (path == "quest-area/detail" && int.TryParse(request.Get("areaId"), out areaId))
			{
				foreach (QuestDef quest in state.Catalog.Quests.Where(q => q.AreaId == areaId))
				{
					string command = "appcommand://page=questaction&questid=" + quest.QuestId + "&questtype=&questlevel=1&mapmodelid=" + quest.MapModelId;
					html.Append("<p><a href=\"").Append(WebUtility.HtmlEncode(command)).Append("\">").Append(WebUtility.HtmlEncode(quest.Name)).Append("</a></p>\n");
				}
			}
			html.Append("<p><a href=\"appcommand://page=mypage\">Home</a></p>\n</body></html>\n");
			request.SetCookies.Clear();
			Reply page = new Reply { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html.ToString()) };
			// The client's web view learns from its pages that the tutorial is over.
			if (player != null && player.TutorialFinished)
			{
				page.SetCookies.Add("tutorialFinished=1; path=/");
			}
			return page;
		}
	}
}

// Stands in for the game's server: the avatar paths (equip, closet and repositories, sale, gacha, theme show, tutorial avatar, icon upload).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public class AvatarHandlers
	{
		const int SelectMax = 10;
		const int AccessoriesMax = 4;
		readonly GameState state;

		public AvatarHandlers(GameState state)
		{
			this.state = state;
		}

		public void Register(Server server)
		{
			server.Api("avatar_equipment-api/init", Init);
			server.Api("avatar_equipment-api/player-info", PlayerInfo);
			server.Api("avatar_equipment-api/parts-one-info", PartsOne);
			server.Api("avatar_equipment-api/parts-all-info", request => Json.PartsList(request.Player.Parts.Where(p => p.Box == 0), state.Catalog));
			server.Api("avatar_equipment-api/submit", request => Submit(request, request.Int("setGroupId", -1)));
			server.Api("avatar_equipment-api/change", Change);
			server.Upload("avatar_equipment-api/upload-thumbnail", UploadIcon);

			server.Api("avatar_repository-api/init", Init);
			server.Api("avatar_repository-api/player-info", PlayerInfo);
			server.Api("avatar_repository-api/parts-all-info-from-closet", Closet);
			server.Api("avatar_repository-api/parts-all-info-from-repository", Repositories);
			server.Api("avatar_repository-api/parts-sale", Sale);
			server.Api("avatar_repository-api/parts-move-to-repository", request => Move(request, true));
			server.Api("avatar_repository-api/parts-move-to-closet", request => Move(request, false));

			server.Api("avatar_gacha-api/start", Gacha);
			server.Api("avatar_show-animation-api/avatar-info", ShowAnimation);
			server.Api("tutorial_equipment-api/parts-all-info", TutorialParts);
			server.Api("tutorial_avatar-api/submit", TutorialSubmit);
			server.Upload("tutorial_avatar-api/upload-thumbnail", UploadIcon);
		}

		// The screens check only whether "intercept" is there: it is sent only with a pending notice.
		JsonObject Init(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = new JsonObject();
			if (player.Notices.Count > 0)
			{
				reply["intercept"] = 1;
				foreach (KeyValuePair<string, string> pair in player.Notices[0])
				{
					reply[pair.Key] = pair.Value;
				}
				player.Notices.RemoveAt(0);
			}
			return reply;
		}

		JsonObject PlayerInfo(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = new JsonObject { ["selectGroupId"] = player.SelectGroupId, ["coin"] = player.Coin };
			for (int group = 1; group <= player.SetGroups.Length; group++)
			{
				reply["avatar" + (group - 1)] = Json.AvatarInfo(player, group, state.Catalog);
			}
			return reply;
		}

		// One part by its parts id: the player's own copy when there is one, else the catalog part.
		JsonObject PartsOne(ApiRequest request)
		{
			Player player = request.Player;
			PartDef def = state.Catalog.Part(request.Int("partsId", -1));
			int category = request.Int("category", -1);
			if (def == null || (def.Category != category && !(def.Category <= 2 && category <= 2)))
			{
				return Json.Error(400);
			}
			OwnedPart owned = player.Parts.FirstOrDefault(p => p.Def == def) ?? new OwnedPart { SerialId = 0, Def = def, CreatedAt = DateTime.Now };
			return Json.Part(owned, state.Catalog);
		}

		// The parts a submitted avatar names ({"avatar":{"parts0":{"serialId","category"},...}}); serial 0 is a default part.
		List<OwnedPart> SubmittedParts(Player player, JsonNode avatar)
		{
			List<OwnedPart> parts = new List<OwnedPart>();
			JsonObject list = avatar as JsonObject;
			if (list == null)
			{
				return null;
			}
			foreach (KeyValuePair<string, JsonNode> pair in list)
			{
				JsonObject entry = pair.Value as JsonObject;
				if (!pair.Key.StartsWith("parts") || entry == null)
				{
					continue;
				}
				int serial = (int)Number(entry["serialId"]);
				int category = (int)Number(entry["category"]);
				if (serial == 0)
				{
					continue;
				}
				OwnedPart part = player.FindPart(serial);
				bool categoryMatches = part != null && (part.Def.Category == category || part.Def.Category <= 2 && category <= 2);
				if (!categoryMatches || part.Box != 0 || parts.Contains(part))
				{
					return null;
				}
				parts.Add(part);
			}
			bool oneEach = parts.Where(p => p.Def.Category != 10).GroupBy(p => p.Def.Category).All(g => g.Count() == 1);
			return oneEach && parts.Count(p => p.Def.Category == 10) <= AccessoriesMax ? parts : null;
		}

		internal static double Number(JsonNode node)
		{
			if (node == null)
			{
				return 0;
			}
			double value;
			JsonValue json = node as JsonValue;
			if (json != null && json.TryGetValue(out value))
			{
				return value;
			}
			return double.TryParse(node.ToString(), out value) ? value : 0;
		}

		// Saves a set group's parts; the saved group becomes the one in use.
		JsonObject Submit(ApiRequest request, int groupId)
		{
			Player player = request.Player;
			if (groupId < 1 || groupId > player.SetGroups.Length)
			{
				return Json.Error(400);
			}
			List<OwnedPart> parts = SubmittedParts(player, request.JsonParam("avatar"));
			if (parts == null)
			{
				return Json.Error(400);
			}
			SetGroup group = player.SetGroups[groupId - 1];
			group.Serials = parts.Select(p => p.SerialId).ToList();
			foreach (OwnedPart part in parts)
			{
				part.IsNew = false;
			}
			player.SelectGroupId = groupId;
			return new JsonObject { ["avatarInfo"] = Json.AvatarInfo(player, groupId, state.Catalog) };
		}

		JsonObject Change(ApiRequest request)
		{
			Player player = request.Player;
			int groupId = request.Int("setGroupId", -1);
			if (groupId < 1 || groupId > player.SetGroups.Length)
			{
				return Json.Error(400);
			}
			player.SelectGroupId = groupId;
			return new JsonObject { ["selectGroupId"] = groupId };
		}

		JsonObject UploadIcon(ApiRequest request)
		{
			byte[] icon;
			if (!request.Files.TryGetValue("upfile", out icon) || icon.Length == 0)
			{
				request.Status = 400;
				return Json.Error(400);
			}
			request.Player.Icon = icon;
			return new JsonObject { ["size"] = icon.Length };
		}

		JsonObject Closet(ApiRequest request)
		{
			Player player = request.Player;
			return new JsonObject { ["max"] = player.ClosetMax, ["partsList"] = Json.PartsList(player.Parts.Where(p => p.Box == 0), state.Catalog) };
		}

		JsonObject Repositories(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = new JsonObject();
			for (int box = 1; box <= player.RepositoryMax.Count; box++)
			{
				int id = box;
				reply["repository" + box] = new JsonObject { ["max"] = player.RepositoryMax[box - 1], ["partsList"] = Json.PartsList(player.Parts.Where(p => p.Box == id), state.Catalog) };
			}
			return reply;
		}

		// The parts a box request names ({"partsList":{"parts0":{"serialId","category"},...}}), or null if one is not the player's.
		List<OwnedPart> RequestedParts(ApiRequest request)
		{
			JsonObject list = request.JsonParam("partsList") as JsonObject;
			if (list == null)
			{
				return null;
			}
			List<OwnedPart> parts = new List<OwnedPart>();
			foreach (KeyValuePair<string, JsonNode> pair in list)
			{
				OwnedPart part = request.Player.FindPart((int)Number(pair.Value != null ? pair.Value["serialId"] : null));
				if (part == null || parts.Contains(part))
				{
					return null;
				}
				parts.Add(part);
			}
			return parts.Count > 0 && parts.Count <= SelectMax ? parts : null;
		}

		// Selling raises the coin by the parts' prices and takes them away; a part worn or not for sale refuses the sale.
		JsonObject Sale(ApiRequest request)
		{
			Player player = request.Player;
			List<OwnedPart> parts = RequestedParts(request);
			if (parts == null || parts.Any(p => p.Def.SaleType > 0 || player.IsEquippedPart(p.SerialId)))
			{
				return Json.Error(400);
			}
			foreach (OwnedPart part in parts)
			{
				player.Coin += part.Def.PriceSale;
				player.Parts.Remove(part);
			}
			player.Count("sale", parts.Count);
			return new JsonObject { ["coin"] = player.Coin };
		}

		// Between the closet and one repository, within the free space of the box they go to.
		JsonObject Move(ApiRequest request, bool toRepository)
		{
			Player player = request.Player;
			int repository = request.Int("targetRepository", -1);
			List<OwnedPart> parts = RequestedParts(request);
			if (repository < 1 || repository > player.RepositoryMax.Count || parts == null)
			{
				return Json.Error(400);
			}
			int from = toRepository ? 0 : repository;
			int to = toRepository ? repository : 0;
			int max = toRepository ? player.RepositoryMax[repository - 1] : player.ClosetMax;
			if (parts.Any(p => p.Box != from || player.IsEquippedPart(p.SerialId)) || player.Parts.Count(p => p.Box == to) + parts.Count > max)
			{
				return Json.Error(400);
			}
			foreach (OwnedPart part in parts)
			{
				part.Box = to;
			}
			return new JsonObject { ["closetCount"] = player.Parts.Count(p => p.Box == 0), ["repositoryCount"] = player.Parts.Count(p => p.Box == repository) };
		}

		// gachaId 1: one part for 100 coins; 2: three parts for 250. The parts go to the closet, or a repository with room.
		JsonObject Gacha(ApiRequest request)
		{
			Player player = request.Player;
			string gachaId = request.Get("gachaId");
			int count = gachaId == "1" ? 1 : gachaId == "2" ? 3 : 0;
			int price = gachaId == "1" ? 100 : 250;
			if (count == 0 || player.Coin < price)
			{
				return Json.Error(1000);
			}
			List<PartDef> pool = state.Catalog.Parts.Where(p => !p.Starter).ToList();
			List<OwnedPart> won = new List<OwnedPart>();
			for (int i = 0; i < count; i++)
			{
				int box = -1;
				for (int b = player.RepositoryMax.Count; b >= 0; b--)
				{
					int room = b == 0 ? player.ClosetMax : player.RepositoryMax[b - 1];
					if (player.Parts.Count(p => p.Box == b) < room)
					{
						box = b;
					}
				}
				if (box < 0)
				{
					break;
				}
				OwnedPart part = player.AddPart(pool[state.Random.Next(pool.Count)], box);
				part.ColorNumber = state.Random.Next(state.Catalog.Colors.Length);
				won.Add(part);
			}
			if (won.Count == 0)
			{
				return Json.Error(1001);
			}
			player.Coin -= price;
			player.Count("gacha");
			return new JsonObject { ["partsList"] = Json.PartsList(won, state.Catalog), ["endUrl"] = Json.Escape("appcommand://page=avatar-closet"), ["coin"] = player.Coin };
		}

		// A theme's outfit, worn by the chosen set group's job and sex.
		JsonObject ShowAnimation(ApiRequest request)
		{
			Player player = request.Player;
			int theme = request.Int("theme", -1);
			int groupId = Math.Max(1, Math.Min(player.SetGroups.Length, request.Int("group", 1)));
			List<PartDef> outfit = state.Catalog.Parts.Where(p => p.Theme == theme).ToList();
			if (outfit.Count == 0)
			{
				return Json.Error(1000);
			}
			SetGroup group = player.SetGroups[groupId - 1];
			JsonObject avatar = new JsonObject { ["jobId"] = group.Job, ["gender"] = group.Gender, ["setGroupId"] = groupId, ["atkTotal"] = outfit.Sum(p => p.Atk), ["defTotal"] = outfit.Sum(p => p.Def) };
			int index = 0;
			foreach (PartDef def in outfit)
			{
				avatar["parts" + index] = Json.Part(new OwnedPart { SerialId = 0, Def = def, CreatedAt = DateTime.Now }, state.Catalog);
				index++;
			}
			return new JsonObject { ["avatarInfo"] = avatar, ["mainUrl"] = Json.Escape("avatar/theme?theme=" + theme) };
		}

		// The starter parts to choose from, and what the player has entered so far.
		JsonObject TutorialParts(ApiRequest request)
		{
			Player player = request.Player;
			JsonObject reply = Json.PartsList(player.Parts.Where(p => p.Def.Starter && p.Box == 0), state.Catalog);
			reply["playerName"] = player.Name;
			reply["inviteCode"] = player.InviteCode;
			reply["gender"] = player.SetGroups[0].Gender;
			reply["jobId"] = player.SetGroups[0].Job;
			return reply;
		}

		// Name, invite code, job, sex and the first avatar; every set group starts as this one.
		JsonObject TutorialSubmit(ApiRequest request)
		{
			Player player = request.Player;
			string name = Json.Unescape(request.Get("playerName")).Trim();
			int job = request.Int("jobId", 0);
			int gender = request.Int("gender", 0);
			List<OwnedPart> parts = SubmittedParts(player, request.JsonParam("avatar"));
			if (name.Length == 0 || name.Length > 12 || job < 1 || job > 7 || gender < 1 || gender > 2 || parts == null)
			{
				return Json.Error(400);
			}
			player.Name = name;
			player.InviteCode = Json.Unescape(request.Get("inviteCode"));
			foreach (SetGroup group in player.SetGroups)
			{
				group.Job = job;
				group.Gender = gender;
				group.Serials = parts.Select(p => p.SerialId).ToList();
			}
			foreach (OwnedPart part in parts)
			{
				part.IsNew = false;
			}
			player.SelectGroupId = 1;
			player.AvatarMade = true;
			return new JsonObject { ["avatarInfo"] = Json.AvatarInfo(player, 1, state.Catalog) };
		}
	}
}

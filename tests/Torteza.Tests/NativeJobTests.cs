using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Torteza.Tests
{
	// The native scenes' jobs, reached from the home with the link a page sends. Their UIs are prefabs, which are not
	// here: each run is read up to where the scene creates its UI.
	[Collection("game")]
	public class NativeJobTests
	{
		readonly GameRun run;

		public NativeJobTests(GameRun run)
		{
			this.run = run;
		}

		// From Main to the home, the link sent there, then a few hundred frames; the log from the link on and the requests.
		string RunLink(string link, out string[] requests, int frames = 1200)
		{
			lock (run.Server.State)
			{
				run.Server.State.Requests.Clear();
			}
			bool sent = false;
			string log = GameRun.Run(run.Addresses, run.Device, "--frames " + frames, line =>
			{
				if (sent || line != "scene: SceneWebHome" || link == null) return null;
				sent = true;
				return link;
			});
			lock (run.Server.State)
			{
				requests = run.Server.State.Requests.ToArray();
			}
			return link == null ? log : log.Substring(log.IndexOf("link: " + link + "\n"));
		}

		// From the home the link is sent; once the server has had the awaited request, the page's next link is sent, and
		// the run quits at the scene it leads to (once the server has had the last request, if any). The log from the
		// link on and the requests.
		string Follow(string link, string awaited, string next, string nextScene, out string[] requests, string last = null)
		{
			lock (run.Server.State)
			{
				run.Server.State.Requests.Clear();
			}
			var home = new ManualResetEventSlim();
			bool left = false;
			string log = GameRun.Run(run.Addresses, run.Device, "--frames 8000", line =>
			{
				if (line == "scene: SceneWebHome" && !home.IsSet)
				{
					home.Set();
					return link;
				}
				if (home.IsSet && !left && line == "link: " + next)
				{
					left = true;
				}
				if (!left || line != "scene: " + nextScene)
				{
					return null;
				}
				if (last != null)
				{
					run.WaitFor(last);
				}
				return "appcommand://state=application_quit";
			}, send =>
			{
				home.Wait();
				run.WaitFor(awaited);
				send(next);
			});
			lock (run.Server.State)
			{
				requests = run.Server.State.Requests.ToArray();
			}
			return log.Substring(log.IndexOf("link: " + link + "\n"));
		}

		// The first exception after the scene change, where the scene creates its UI (prefab): the stack names the step reached.
		static string FirstException(string log, string scene)
		{
			string after = log.Substring(log.IndexOf("scene: " + scene + "\n"));
			int at = after.IndexOf("[Exception]");
			Assert.True(at >= 0);
			int end = after.IndexOf("\n[Exception]", at + 1);
			return end < 0 ? after.Substring(at) : after.Substring(at, end - at);
		}

		GameServer.Player Player
		{
			get { return run.Server.State.Accounts[0].Player; }
		}

		[Fact]
		public void NativeHomeIsTheHomeWhenTheServerSaysSoAndStartsFromItsInit()
		{
			string[] requests;
			string log;
			lock (run.Server.State) run.Server.State.IsUsedNativeHome = true;
			try
			{
				log = RunLink(null, out requests);
			}
			finally
			{
				lock (run.Server.State) run.Server.State.IsUsedNativeHome = false;
			}
			Assert.Contains("scene: SceneTitle\nscene: SceneNativeHome\n", log);
			Assert.DoesNotContain("SceneWebHome", log);
			Assert.Contains("POST native-mypage_api/init", requests);
			Assert.DoesNotContain("POST mypage-api/start", requests);
			// The init's reply parsed without error: the scene goes on to its UI (not here) and not to its error exit.
			string first = FirstException(log, "SceneNativeHome");
			Assert.Contains("The Object you want to instantiate is null", first);
			Assert.Contains("SceneNativeHome.ModePlayingStart", first);
		}

		[Fact]
		public void BootCampHomeLoadsItsInitViewMembersMapAndThePlayersAvatar()
		{
			string[] requests;
			string log = RunLink("appcommand://page=boot-camp-home", out requests);
			Assert.Contains("scene: SceneBootCampHome\n", log);
			Assert.Equal(1, requests.Count(r => r == "POST boot-camp_home-api/init"));
			// The reply's player (shared slot 0): its avatar is loaded (from the device once an earlier run has it) before the
			// UI starts, while the home's view is asked.
			Assert.NotEmpty(System.IO.Directory.GetFiles(run.Device, "body_m_*.unity3d", System.IO.SearchOption.AllDirectories));
			int view = System.Array.IndexOf(requests, "POST boot-camp_home-api/view-info");
			Assert.True(view > System.Array.IndexOf(requests, "POST boot-camp_home-api/init"));
			// Then the members are asked and the view's map (9102) loaded as the UI starts.
			Assert.True(System.Array.IndexOf(requests, "POST boot-camp_home-api/members-info") > view);
			Assert.Contains(requests, r => r.EndsWith("/map/home/map_h_9102.unity3d"));
			Assert.Contains("SceneBootCampHome.ModePlayingStart", log);
			Assert.DoesNotContain("SceneBootCampHome.ModeExit", log);
		}

		[Fact]
		public void BoostLinksOpenTheBuildUpAndEvolutionPages()
		{
			string[] requests;
			string log = RunLink("appcommand://page=buildup", out requests, 900);
			Assert.Contains("scene: SceneWebMain\n", log);
			Assert.Contains("GET buildup-weapon/index", requests);
			log = RunLink("appcommand://page=evolution-ability", out requests, 900);
			Assert.Contains("scene: SceneWebMain\n", log);
			Assert.Contains("GET evolution-ability/index", requests);
			Assert.DoesNotContain("GET buildup-weapon/index", requests);
		}

		// The theme's outfit is shown on its stage, then its product page opens; the next link there is taken.
		[Fact]
		public void AvatarThemeShowcaseShowsTheThemesOutfitThenTakesThePagesNextLink()
		{
			string[] requests;
			string log = Follow("appcommand://page=avatar-theme-animation&theme=2&group=1", "GET avatar/theme", "appcommand://page=gacha-animation&gachaId=1", "SceneGachaAnimation", out requests);
			Assert.Contains("scene: SceneAvatarShowAnimation\n", log);
			Assert.Equal(1, requests.Count(r => r == "POST avatar_show-animation-api/avatar-info"));
			// Theme 2 is the helm (602), the chain mail (702) and the greaves (802): they replace the player's own parts.
			Assert.Contains(requests, r => r.EndsWith("/head/head_m_20602.unity3d"));
			Assert.Contains(requests, r => r.EndsWith("/forearm/forearm_m_20702.unity3d"));
			Assert.Contains(requests, r => r.EndsWith("/waist/waist_m_20802.unity3d"));
			Assert.DoesNotContain(requests, r => r.Contains("_20701.") || r.Contains("_20801."));
			// Opened once the outfit, the atlas and the stage have loaded.
			Assert.Contains("GET avatar/theme", requests);
			Assert.DoesNotContain("[Exception]", log.Substring(0, log.IndexOf("scene: SceneGachaAnimation\n")));
		}

		[Fact]
		public void WeaponGachaDrawsFromTheNormalOrTheEventGacha()
		{
			long gold;
			int items;
			lock (run.Server.State)
			{
				Player.Gold = 50000;
				gold = Player.Gold;
				items = Player.Items.Count;
			}
			string[] requests;
			string log = RunLink("appcommand://page=gacha-animation&gachaId=1", out requests, 900);
			Assert.Contains("scene: SceneGachaAnimation\n", log);
			Assert.Contains("POST gacha-api/start", requests);
			Assert.DoesNotContain("POST event_box-gacha-api/start", requests);
			lock (run.Server.State)
			{
				Assert.Equal(gold - 1000, Player.Gold);
				Assert.Equal(items + 1, Player.Items.Count);
			}
			// The reply was read: the atlas's texture pack and the weapons drawn are loaded and made, up to the draw's
			// animation (an engine scene whose script reads the objects wired to it in the editor, not here).
			Assert.Contains(requests, r => r.StartsWith("GET appli/") && r.EndsWith("/texturepack/gacha.unity3d"));
			Assert.Contains("SceneGachaAnimation.CreateAnimationObject", FirstException(log, "SceneGachaAnimation"));

			log = RunLink("appcommand://page=gacha-animation&gachaId=1&eventId=1", out requests, 900);
			Assert.Contains("scene: SceneGachaAnimation\n", log);
			Assert.Contains("POST event_box-gacha-api/start", requests);
			Assert.DoesNotContain("POST gacha-api/start", requests);
			lock (run.Server.State)
			{
				Assert.Equal(gold - 1500, Player.Gold);
				Assert.Equal(items + 2, Player.Items.Count);
				Assert.Equal(1, Player.Stat("box:1"));
			}

			// An event gacha with nothing left answers an error: the scene opens the error alert, draws nothing.
			log = RunLink("appcommand://page=gacha-animation&gachaId=1&eventId=2", out requests, 900);
			Assert.Contains("scene: SceneGachaAnimation\n", log);
			Assert.Contains("POST event_box-gacha-api/start", requests);
			Assert.DoesNotContain("Exception", log.Substring(log.IndexOf("scene: SceneGachaAnimation\n")));
			lock (run.Server.State)
			{
				Assert.Equal(gold - 1500, Player.Gold);
				Assert.Equal(items + 2, Player.Items.Count);
			}
		}

		// The character and its stage play the new cloth's animation, then its page opens, whose link goes home.
		[Fact]
		public void NewClothAnimationPlaysOnItsStageThenItsPageLeadsHome()
		{
			string[] requests;
			string log = Follow("appcommand://state=newclothanimation&jobId=2&clothId=702&gender=2", "GET job-degree/brandnew-effect", "appcommand://page=mypage", "SceneWebHome", out requests);
			Assert.Contains("scene: SceneArmorGetAnimation\n", log);
			// Opened once the character and the stage (monster model 6003) have loaded.
			Assert.Contains("GET job-degree/brandnew-effect", requests);
			Assert.Contains("link: appcommand://page=mypage\nscene: SceneWebHome\n", log);
			Assert.DoesNotContain("[Exception]", log);
		}

		// The equip scene asks its init and loads its atlas, then makes its window (whose preview reads the camera and
		// menu wired to it in the editor, not here); the closet's link is taken from there.
		[Fact]
		public void AvatarEquipAsksItsInitAndLoadsItsAtlasThenTakesTheClosetsLink()
		{
			string[] requests;
			string log = Follow("appcommand://page=avatar-equip", "GET appli/1_4/Unity/4_6_9f1/android/texturepack/avatar-equip.unity3d", "appcommand://page=avatar-closet", "SceneAvatarPartsBox", out requests);
			Assert.Contains("scene: SceneAvatarEquip\n", log);
			Assert.True(System.Array.IndexOf(requests, "POST avatar_equipment-api/init") >= 0, string.Join(", ", requests));
			Assert.True(System.Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/texturepack/avatar-equip.unity3d") > System.Array.IndexOf(requests, "POST avatar_equipment-api/init"));
			Assert.Contains("scene: SceneAvatarPartsBox\n", log.Substring(log.IndexOf("link: appcommand://page=avatar-closet\n")));
		}

		// A notice that opens in a layout: once the info view that its page opens is closed, the equip scene asks its
		// init again.
		[Fact]
		public void AvatarEquipsNoticeInALayoutGoesOnOnceItsInfoViewCloses()
		{
			lock (run.Server.State)
			{
				Player.Notices.Add(new Dictionary<string, string> { { "layout", "4" }, { "url", "help" } });
				run.Server.State.Requests.Clear();
			}
			var home = new ManualResetEventSlim();
			GameRun.Run(run.Addresses, run.Device, "--frames 8000", line =>
			{
				if (line != "scene: SceneWebHome" || home.IsSet) return null;
				home.Set();
				return "appcommand://page=avatar-equip";
			}, send =>
			{
				home.Wait();
				run.WaitFor("GET help");
				send("appcommand://state=infoopen&url=information/boot");
				run.WaitFor("GET information/boot");
				send("appcommand://state=infoclose");
				run.WaitFor(seen => seen.Count(r => r == "POST avatar_equipment-api/init") == 2);
				send("appcommand://state=application_quit");
			});
			string[] requests = run.Requests();
			int notice = System.Array.IndexOf(requests, "GET help");
			Assert.True(notice >= 0, string.Join(", ", requests));
			Assert.True(System.Array.LastIndexOf(requests, "POST avatar_equipment-api/init") > notice, string.Join(", ", requests));
		}

		// The closet asks its init and loads its atlases, then opens its layout and makes its UI (whose fade, with no
		// texture wired to it, ends at once: the UI is started before its own Start, which sets it back to waiting); its
		// link home is taken.
		[Fact]
		public void AvatarClosetAsksItsInitLoadsItsAtlasesAndOpensItsLayoutThenGoesHome()
		{
			string[] requests;
			string log = Follow("appcommand://page=avatar-closet", "GET widget/header", "appcommand://page=mypage", "SceneWebHome", out requests);
			Assert.Contains("scene: SceneAvatarPartsBox\n", log);
			int init = System.Array.IndexOf(requests, "POST avatar_repository-api/init");
			Assert.True(init >= 0, string.Join(", ", requests));
			Assert.True(System.Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/texturepack/avatar-closet-ui.unity3d") > init);
			Assert.True(System.Array.IndexOf(requests, "GET widget/header") > System.Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/texturepack/avatar-closet-bg.unity3d"));
			Assert.Contains("link: appcommand://page=mypage\nscene: SceneWebHome\n", log);
			Assert.DoesNotContain("[Exception]", log);
		}

		// The pet's model is the one whose levels hold the level that the elementals given, the player's and the party's,
		// have reached. The top's link to the show is taken: the show asks the status again and opens its page, up to its
		// UI (an NGUI window whose script reads the labels wired to it in the editor, not here).
		[Fact]
		public void PetEventTopShowsThePetGrownToTheElementalsGivenThenTakesTheShowsLink()
		{
			string[] requests;
			string log;
			lock (run.Server.State) Player.GiveElemental = 1800;
			try
			{
				log = Follow("appcommand://page=event-pet-top&eventId=1", "GET appli/1_4/Unity/4_6_9f1/android/monster/m7025.unity3d", "appcommand://page=event-pet-show&eventId=1", "SceneEventPetShow", out requests, "GET event_pet/show");
			}
			finally
			{
				lock (run.Server.State) Player.GiveElemental = 0;
			}
			int status = System.Array.IndexOf(requests, "POST event_pet_api/status");
			Assert.True(status >= 0, string.Join(", ", requests));
			Assert.True(System.Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/monster/m7025.unity3d") > status);
			Assert.DoesNotContain("[Exception]", log.Substring(0, log.IndexOf("scene: SceneEventPetShow\n")));
			Assert.True(System.Array.LastIndexOf(requests, "POST event_pet_api/status") > System.Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/monster/m7025.unity3d"));
			Assert.Contains("GET event_pet/show", requests);
			Assert.Contains("SceneEventPetShow.CreateUI", FirstException(log, "SceneEventPetShow"));
		}

		[Fact]
		public void TestAvatarViewIsReachedFromItsLink()
		{
			string[] requests;
			string log = RunLink("appcommand://page=test-avatar-equip", out requests, 900);
			Assert.Contains("scene: TestAvatarPreview\n", log);
			// It goes on to create its debug equip UI (a prefab, not here), which then calls the debug API.
			Assert.Contains("TestAvatarPreview.ModeInit", FirstException(log, "TestAvatarPreview"));
		}
	}
}

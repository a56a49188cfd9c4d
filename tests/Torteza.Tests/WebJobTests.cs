/*
 * Drives the game end to end against a server whose state every test reads and changes under a
 * lock on that state. A typical test clears the server list it will check, starts a run, answers
 * chosen log lines with newline-joined links, and sends the application_quit link once the awaited
 * request or scene turns up. Visit, UntilLines and RunUntil wrap these steps in different ways.
 * Tests that change shared values (the boot page URL, the account password, the player's stamina)
 * restore them in a finally block. Tests that need a first run use a new device directory and
 * delete it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Torteza.Tests
{
	/// <summary>
	/// Being in the "game" collection, the GameRun given to the constructor is shared by every test
	/// here, so anything a test leaves on its server or device carries into the tests after it.
	/// </summary>
	[Collection("game")]
	public class WebJobTests
	{
		readonly GameRun run;

		public WebJobTests(GameRun run)
		{
			this.run = run;
		}

		/// <summary>
		/// The first account's player; the tests that read or change it do so inside the lock on
		/// the server state.
		/// </summary>
		GameServer.Player Player
		{
			get { return run.Server.State.Accounts[0].Player; }
		}

		// From the home the links are sent; once the scene is reached, the run waits (10 s at most) until the server
		// has had the request awaited, then quits. Gives the log and the server's requests of this run.
		string Visit(string scene, string awaited, out string[] requests, params string[] links)
		{
			// The server also fills this list, so it is cleared under the lock; the requests read
			// afterwards then belong to this visit only.
			lock (run.Server.State)
			{
				run.Server.State.Requests.Clear();
			}
			// Stays null until the target scene is first logged, so the wait and the quit happen
			// once even if that scene is logged again.
			string[] seen = null;
			string log = run.Run("None", line =>
			{
				// The links answer every home line, joined into one reply, so two links give
				// "first\nsecond". This check comes before the scene check.
				if (line == "scene: SceneWebHome" && links.Length > 0)
				{
					return string.Join("\n", links);
				}
				if (line == "scene: " + scene && seen == null)
				{
					// Blocks this callback until the server has had the awaited request; the
					// requests it returns are handed back through the out parameter.
					seen = run.WaitFor(awaited);
					return "appcommand://state=application_quit";
				}
				return null;
			});
			// The trailing newline keeps a longer scene name that only begins with the target from
			// satisfying the check.
			Assert.Contains("scene: " + scene + "\n", log);
			requests = seen;
			return log;
		}

		/// <summary>
		/// Cuts the log at the first occurrence of the marker. A missing marker gives IndexOf -1,
		/// and Substring then throws ArgumentOutOfRangeException.
		/// </summary>
		static string After(string log, string marker)
		{
			return log.Substring(log.IndexOf(marker));
		}

		[Fact]
		public void TheHomeStartsThePlayerAndMyPageThenShowsThePendingNotice()
		{
			lock (run.Server.State)
			{
				// Queues a pending notice for the "help" page. The test then expects it to be
				// fetched after my page starts, and the list on the server to be empty afterwards.
				Player.Notices.Add(new Dictionary<string, string> { { "page", "help" } });
			}
			string[] requests;
			string log = Visit("SceneWebMain", "GET help", out requests);
			Assert.Contains("scene: SceneWebHome\nscene: SceneWebMain\n", log);
			// Order matters: profile start first, then my page start, then the notice's page. On
			// failure the message lists the requests.
			int profile = Array.IndexOf(requests, "POST profile-api/start");
			int mypage = Array.IndexOf(requests, "POST mypage-api/start");
			Assert.True(profile >= 0 && mypage > profile, string.Join(", ", requests));
			Assert.True(Array.IndexOf(requests, "GET help") > mypage);
			lock (run.Server.State)
			{
				Assert.Empty(Player.Notices);
			}
		}

		[Fact]
		public void TheBootPageIsShownAtTheTitleAndItsCloseLinkGoesOnToTheHome()
		{
			lock (run.Server.State)
			{
				// The value is stored escaped, so the slash becomes %2F. The title is then
				// expected to request "GET information/boot"; the finally block puts back the
				// empty value.
				run.Server.State.BootInfoPageUrl = Uri.EscapeDataString("information/boot");
				run.Server.State.Requests.Clear();
			}
			try
			{
				// The close link is sent only at the title, and only once the returned requests
				// contain the boot page; otherwise null is returned and nothing is sent.
				string log = run.Run("SceneWebHome", line => line == "scene: SceneTitle" && run.WaitFor("GET information/boot").Contains("GET information/boot") ? "appcommand://state=boot_page_close" : null);
				// EndsWith proves the home is the last scene logged, right after the close link.
				Assert.EndsWith("scene: SceneTitle\nlink: appcommand://state=boot_page_close\nscene: SceneWebHome\n", log);
			}
			finally
			{
				lock (run.Server.State)
				{
					run.Server.State.BootInfoPageUrl = string.Empty;
				}
			}
		}

		[Fact]
		public void AWebMainLinkLoadsItsPageInTheMainView()
		{
			string[] requests;
			// The url parameter arrives escaped as mypage%2Fnews and must be requested as "GET
			// mypage/news".
			string log = Visit("SceneWebMain", "GET mypage/news", out requests, "appcommand://page=webmain&url=mypage%2Fnews");
			Assert.Contains("GET mypage/news", requests);
			// Only the part of the log from the main scene onward is searched for exceptions.
			Assert.DoesNotContain("Exception", After(log, "scene: SceneWebMain"));
		}

		[Fact]
		public void AProfileLinkFetchesThatPlayersRecordAndLoadsItsAvatar()
		{
			string[] requests;
			// Awaits the avatar's weapon bundle, which must be requested after the profile start
			// for user 2001.
			Visit("SceneProfile", "GET appli/1_4/Unity/4_6_9f1/android/weapons/weapon_010300.unity3d", out requests, "appcommand://page=profile&userid=2001");
			int profile = Array.IndexOf(requests, "POST profile-api/start/2001");
			Assert.True(profile >= 0, string.Join(", ", requests));
			Assert.True(Array.IndexOf(requests, "GET appli/1_4/Unity/4_6_9f1/android/weapons/weapon_010300.unity3d") > profile);
		}

		[Fact]
		public void APartyLinkFetchesTheMembersAndTheirBackground()
		{
			string[] requests;
			Visit("SceneParty", "GET images/party/background/party_bg_001.jpg", out requests, "appcommand://page=party&partyid=1");
			Assert.Contains("POST party-api/start/1", requests);
			Assert.Contains("GET images/party/background/party_bg_001.jpg", requests);
		}

		// The server refuses the party (resultCode 0): the player goes back to the title, not left in a waiting scene.
		[Fact]
		public void APartyTheServerRefusesGoesBackToTheTitle()
		{
			// Each flag makes its step happen once. The party link goes out at the first home, and
			// the quit only at the first title that follows the party scene.
			bool sent = false, party = false, title = false;
			string log = run.Run("None", line =>
			{
				if (line == "scene: SceneWebHome" && !sent)
				{
					sent = true;
					return "appcommand://page=party&partyid=2";
				}
				// The |= keeps the flag set once the party scene has been logged.
				party |= line == "scene: SceneParty";
				if (party && line == "scene: SceneTitle" && !title)
				{
					title = true;
					return "appcommand://state=application_quit";
				}
				return null;
			});
			// The title must come directly after the party scene.
			Assert.Contains("scene: SceneParty\nscene: SceneTitle\n", log);
		}

		[Fact]
		public void VersionUpAndMaintenanceLinksShowTheirErrorPages()
		{
			string[] requests;
			Visit("SceneAlert", "GET error/upgrade", out requests, "appcommand://page=versionup");
			Assert.Contains("GET error/upgrade", requests);
			// A second visit in the same run of the test; Visit clears the requests again first.
			Visit("SceneMaintenance", "GET error/maintenance", out requests, "appcommand://page=maintenance");
			Assert.Contains("GET error/maintenance", requests);
		}

		// The restart forgets when the resources were last listed: the title asks for the bundles' hashes and the web,
		// Unity and image lists again before the home, which a plain start does not.
		[Fact]
		public void ARestartGoesBackThroughTheTitleAndItsResourceListsToTheHome()
		{
			// first collects the requests up to the first home, and requests collects those made
			// between the restart and the next home.
			string[] first = null, requests = null;
			int homes = 0;
			lock (run.Server.State)
			{
				run.Server.State.Requests.Clear();
			}
			string log = run.Run("None", line =>
			{
				if (line != "scene: SceneWebHome") return null;
				homes++;
				// Requests are read and cleared before the restart link, so the second list holds
				// only what the restart caused.
				if (homes == 1)
				{
					first = run.Requests();
					lock (run.Server.State) run.Server.State.Requests.Clear();
					return "appcommand://page=restart";
				}
				requests = run.Requests();
				return "appcommand://state=application_quit";
			});
			Assert.Contains("link: appcommand://page=restart\nscene: SceneTitle\nscene: SceneWebHome\n", log);
			Assert.DoesNotContain("POST native-app/resource-list", first);
			// Exactly four resource-list posts, and the boot post must come before the first of
			// them.
			Assert.Equal(4, requests.Count(r => r == "POST native-app/resource-list"));
			Assert.True(Array.IndexOf(requests, "POST native-app/boot") < Array.IndexOf(requests, "POST native-app/resource-list"));
		}

		[Fact]
		public void AReloginFromTheHomeSignsInAgainThenReloadsMyPage()
		{
			string[] requests = null;
			// Links the two callbacks. The line callback sets it at the first home, and the second
			// callback, which sends links through send, blocks on it before watching the server.
			var home = new ManualResetEventSlim();
			GameRun.Run(run.Addresses, run.Device, "--frames 5000", line =>
			{
				if (line != "scene: SceneWebHome" || home.IsSet) return null;
				lock (run.Server.State) run.Server.State.Requests.Clear();
				home.Set();
				return "appcommand://page=relogin";
			}, send =>
			{
				home.Wait();
				// LastIndexOf lets only a my page start that follows the sign-in post count.
				requests = run.WaitFor(seen => Array.IndexOf(seen, "POST connect/ja/index.php") >= 0 && Array.LastIndexOf(seen, "POST mypage-api/start") > Array.IndexOf(seen, "POST connect/ja/index.php"));
				send("appcommand://state=application_quit");
			});
			int login = Array.IndexOf(requests, "POST connect/ja/index.php");
			Assert.True(login >= 0, string.Join(", ", requests));
			Assert.True(Array.LastIndexOf(requests, "POST mypage-api/start") > login);
		}

		[Fact]
		public void ThePagesOfTheGamesDomainAreAskedForOverTls()
		{
			// A named layout part and a plain page path must both come out as https URLs.
			Assert.StartsWith("https://", Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.ENCOUNTERED_LIST));
			Assert.StartsWith("https://", Web.LayoutUrl.GetUrl("mypage/main"));
		}

		// The sign-in is refused (the password was changed elsewhere): once its error popup is closed, the title.
		[Fact]
		public void AReloginTheConnectServerRefusesGoesBackToTheTitle()
		{
			// Kept so the finally block can restore the shared account's password.
			string password = run.Server.State.Accounts[0].Password;
			var home = new ManualResetEventSlim();
			try
			{
				string log = GameRun.Run(run.Addresses, run.Device, "--frames 20000", line =>
				{
					if (line == "scene: SceneWebHome" && !home.IsSet)
					{
						lock (run.Server.State)
						{
							run.Server.State.Requests.Clear();
							// Changed under the same lock as the clear, so the relogin's sign-in
							// is refused.
							run.Server.State.Accounts[0].Password = "changed elsewhere";
						}
						home.Set();
						return "appcommand://page=relogin";
					}
					// Quits only at a title reached after the relogin, not at the one passed on
					// the way in.
					return home.IsSet && line == "scene: SceneTitle" ? "appcommand://state=application_quit" : null;
				}, send =>
				{
					home.Wait();
					run.WaitFor("POST connect/ja/index.php");
					// After the sign-in post, 500 ms pass before input=end closes the error popup.
					// The log must show that link right after the relogin and before the title.
					Thread.Sleep(500);
					send("appcommand://input=end");
				});
				Assert.Contains("link: appcommand://page=relogin\nlink: appcommand://input=end\nscene: SceneTitle\n", log);
			}
			finally
			{
				lock (run.Server.State) run.Server.State.Accounts[0].Password = password;
			}
		}

		[Fact]
		public void AWebNetworkErrorIsLoggedOnceToTheServerAndShowsTheErrorScene()
		{
			lock (run.Server.State)
			{
				run.Server.State.ErrorLogs.Clear();
			}
			string[] requests;
			// The error text arrives escaped with %20 and must reach the server exactly once, with
			// a space.
			Visit("SceneWebViewError", "POST native-app/error-log", out requests, "appcommand://state=webnetworkerror&error=quest%20page%20lost");
			lock (run.Server.State)
			{
				Assert.Single(run.Server.State.ErrorLogs, m => m.Contains("quest page lost"));
			}
		}

		[Fact]
		public void AFileErrorLogsTheFileAndDeletesItsBundleFromTheDevice()
		{
			// Single throws unless exactly one Home.unity3d exists on the device, so the deletion
			// is checked on a known file.
			string file = Directory.GetFiles(run.Device, "Home.unity3d", SearchOption.AllDirectories).Single();
			lock (run.Server.State)
			{
				run.Server.State.ErrorLogs.Clear();
			}
			string[] requests;
			// The bundle path is escaped so its slashes survive the query string.
			Visit("SceneFileError", "POST native-app/error-log", out requests, "appcommand://state=fileerror&error=" + Uri.EscapeDataString("1_4/Unity/4_6_9f1/android/home/Home.unity3d"));
			Assert.False(File.Exists(file));
			lock (run.Server.State)
			{
				Assert.Single(run.Server.State.ErrorLogs, m => m.Contains("FileError : 1_4/Unity/4_6_9f1/android/home/Home.unity3d"));
			}
		}

		// Responses slower than timeOverSeconds are kept in a file on the device and sent at the next start.
		[Fact]
		public void TheSlowResponsesKeptOnTheDeviceAreSentAtTheNextStart()
		{
			string file = Directory.GetFiles(run.Device, "time_over.txt", SearchOption.AllDirectories).Single();
			// Two slow responses are written as kept. After the start, the server's single
			// performance log must begin with them, and the file must be left empty rather than
			// deleted.
			File.WriteAllText(file, "boot 6.2s\nmypage 7.9s\n");
			lock (run.Server.State)
			{
				run.Server.State.PerformanceLogs.Clear();
			}
			run.Run("SceneWebHome", line => null);
			lock (run.Server.State)
			{
				Assert.StartsWith("boot 6.2s\nmypage 7.9s\n", Assert.Single(run.Server.State.PerformanceLogs));
			}
			Assert.Equal(string.Empty, File.ReadAllText(file));
		}

		[Fact]
		public void TheSettingPageAndItsSoundSwitchesAreSavedOnTheDevice()
		{
			string file = Directory.GetFiles(run.Device, "sound_setting.dat", SearchOption.AllDirectories).Single();
			// The bytes before the change are kept. Turning music off must change the file, and
			// turning it back on must restore exactly these bytes.
			byte[] before = File.ReadAllBytes(file);
			string[] requests;
			// The setting page follows the switch so that "GET config" gives the visit a request
			// to wait for.
			Visit("SceneWebMain", "GET config", out requests, "appcommand://state=setting_bgm_off", "appcommand://page=setting");
			Assert.Contains("GET config", requests);
			byte[] off = File.ReadAllBytes(file);
			Assert.NotEqual(before, off);
			Visit("SceneWebMain", "GET config", out requests, "appcommand://state=setting_bgm_on", "appcommand://page=setting");
			Assert.Equal(before, File.ReadAllBytes(file));
		}

		// On a device of its own: the sign-in, tutorial, sound and cached resource files go, the app quits, and the next run is a
		// first run.
		[Fact]
		public void InitializingTheApplicationForgetsTheAccountAndItsFiles()
		{
			string device = GameRun.NewDevice();
			try
			{
				// The first run makes an account from the tutorial and leaves character bundles
				// under files/chr, which the next check relies on.
				GameRun.Run(run.Addresses, device, "--frames 2500", line => line == "scene: SceneTutorial" ? "appcommand://state=tutorialloginnewaccount&page=mypage" : null);
				string files = Path.Combine(device, "files");
				Assert.NotEmpty(Directory.GetFiles(Path.Combine(files, "chr"), "*.unity3d", SearchOption.AllDirectories));
				// The second run sends the initialize link at the home; the log must show the quit
				// right after it.
				string log = GameRun.Run(run.Addresses, device, "--frames 5000", line => line == "scene: SceneWebHome" ? "appcommand://state=application_initialize" : null);
				Assert.Contains("link: appcommand://state=application_initialize\nApplication.Quit\n", log);
				Assert.Empty(Directory.GetFiles(Path.Combine(files, "chr"), "*.unity3d", SearchOption.AllDirectories));
				Assert.Empty(Directory.GetFiles(Path.Combine(files, "json"), "*", SearchOption.AllDirectories));
				Assert.False(File.Exists(Path.Combine(files, "sound_setting.dat")));
				// A third run that stops at the tutorial shows the device is back to a first run.
				Assert.EndsWith("scene: SceneTutorial\n", GameRun.Run(run.Addresses, device, "--frames 2500 --until SceneTutorial", line => null));
			}
			finally
			{
				Directory.Delete(device, true);
			}
		}

		[Fact]
		public void AMigrationKeyIsMadeForTheAccount()
		{
			int keys;
			lock (run.Server.State)
			{
				keys = run.Server.State.MigrationKeys.Count;
			}
			// The address is escaped, so %40 stands for the at sign.
			RunUntil(() => run.Server.State.MigrationKeys.Count > keys, "appcommand://state=createmigrationkey&url=user%40mail.example");
			lock (run.Server.State)
			{
				Assert.Equal(keys + 1, run.Server.State.MigrationKeys.Count);
			}
		}

		// On a new device the key, given on the tutorial's page, signs in with the account: the next run goes to its home.
		[Fact]
		public void AMigrationKeyMovesTheAccountToANewDevice()
		{
			int accounts;
			lock (run.Server.State)
			{
				// The key is mapped straight to the first account. The account count taken here
				// shows that no new account is made, and the key must be gone once it has been
				// used.
				run.Server.State.MigrationKeys["Kmove1"] = run.Server.State.Accounts[0];
				accounts = run.Server.State.Accounts.Count;
			}
			string device = GameRun.NewDevice();
			try
			{
				// The first run gives the key at the tutorial; the second must go from the title
				// straight to the home.
				GameRun.Run(run.Addresses, device, "--frames 2500", line => line == "scene: SceneTutorial" ? "appcommand://state=getmigrationdata&migrationkey=Kmove1" : null);
				string log = GameRun.Run(run.Addresses, device, "--frames 5000 --until SceneWebHome", line => null);
				Assert.EndsWith("scene: SceneTitle\nscene: SceneWebHome\n", log);
				lock (run.Server.State)
				{
					Assert.Equal(accounts, run.Server.State.Accounts.Count);
					Assert.DoesNotContain("Kmove1", run.Server.State.MigrationKeys.Keys);
				}
			}
			finally
			{
				Directory.Delete(device, true);
			}
		}

		// No partner app is installed on the device: no points are asked for, the page's fallback URL is loaded.
		[Fact]
		public void ABootWithPointLinkWithoutThePartnerAppLoadsItsFallbackPage()
		{
			string[] requests;
			// The scheme and fallback URLs are escaped. The setting page is sent last so the visit
			// has "GET config" to wait for.
			Visit("SceneWebMain", "GET config", out requests, "appcommand://state=application_boot_with_point&appname=partner&schemeurl=partner%3A%2F%2Fboot&url=campaign%2Fpartner", "appcommand://page=setting");
			Assert.Contains("GET campaign/partner", requests);
			Assert.DoesNotContain("POST campaign_app-boot-api/point", requests);
		}

		// From the home the links are sent; the run quits once a line starts with each of the awaited beginnings.
		string UntilLines(string[] links, params string[] awaited)
		{
			// Holds the beginnings not yet seen. RemoveAll drops every one the line starts with,
			// and the quit goes out only on the line that empties the list.
			var left = new List<string>(awaited);
			return run.Run("None", line =>
			{
				if (line == "scene: SceneWebHome")
				{
					return string.Join("\n", links);
				}
				if (left.RemoveAll(line.StartsWith) > 0 && left.Count == 0)
				{
					return "appcommand://state=application_quit";
				}
				return null;
			});
		}

		// The store is not reached from this machine: each purchase a page asks for ends unpaid.
		[Fact]
		public void APaymentOrARestoreOpensTheStoresViewWhichClosesUnpaid()
		{
			string log = UntilLines(new[] { "appcommand://state=payment&salesitemid=3&salesitemcnt=2", "appcommand://state=connectrestore" }, "store: not paid: view/connectpayment.html?productid=restore");
			Assert.Contains("store: not paid: view/connectpayment.html?salesitemid=3&salesitemcnt=2\n", log);
		}

		[Fact]
		public void TheServersScheduleAndThePagesHpRecoveryAreSetAsLocalNotifications()
		{
			lock (run.Server.State)
			{
				// Two below the maximum leaves stamina to recover; the finally block sets it back
				// to full.
				Player.Stamina = Player.StaminaMax - 2;
			}
			// The hp time lies an hour ahead and the ap time an hour back. Only the future time
			// should give a notification, logged with that exact time.
			string recovered = DateTime.Now.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss");
			string past = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss");
			try
			{
				string log = UntilLines(new[] { "appcommand://state=userstatechange&aprecoveredat=" + Uri.EscapeDataString(past), "appcommand://state=userstatechange&hprecoveredat=" + Uri.EscapeDataString(recovered) },
					"local notification stamina at ", "local notification key_hp_recover at " + recovered + ": ");
				Assert.DoesNotContain("local notification key_ap_recover", log);
			}
			finally
			{
				lock (run.Server.State)
				{
					Player.Stamina = Player.StaminaMax;
				}
			}
		}

		// Once signed in, the device's push token is registered with Connect; at a later start, a push the player touched
		// is reported with it, once.
		[Fact]
		public void TheDevicesPushTokenIsRegisteredAndThePushTouchedReported()
		{
			lock (run.Server.State)
			{
				run.Server.State.PushDevices.Clear();
				run.Server.State.PushTouches.Clear();
			}
			// Waits for the registration; the token read from the device must appear between
			// colons in the single registered entry.
			RunUntil(() => run.Server.State.PushDevices.Count > 0);
			string token = File.ReadAllText(Path.Combine(run.Device, "device", "push_token"));
			lock (run.Server.State)
			{
				Assert.Matches(":" + token + ":", Assert.Single(run.Server.State.PushDevices));
			}
			string pushId = Path.Combine(run.Device, "device", "push_id");
			// Writing push_id marks a touched push. The next start must report "push42:" with the
			// token once and then remove the file.
			File.WriteAllText(pushId, "push42");
			RunUntil(() => run.Server.State.PushTouches.Count > 0);
			lock (run.Server.State)
			{
				Assert.Equal("push42:" + token, Assert.Single(run.Server.State.PushTouches));
			}
			Assert.False(File.Exists(pushId));
		}

		// A run from Main that sends the links at the home and quits once done holds on the server (10 s at most).
		void RunUntil(Func<bool> done, params string[] links)
		{
			// Links are sent at the home only when some are given. The second callback waits on
			// the server until done holds, then quits.
			GameRun.Run(run.Addresses, run.Device, "--frames 5000", line => line == "scene: SceneWebHome" && links.Length > 0 ? string.Join("\n", links) : null, send =>
			{
				run.WaitFor(requests =>
				{
					// done reads the server state, so it is evaluated inside the lock.
					lock (run.Server.State) return done();
				});
				send("appcommand://state=application_quit");
			});
		}

		// The capture takes a few frames: empty lines let them pass before the page asks to confirm the post.
		[Fact]
		public void ACaptureIsPostedWithThePagesMessageWithTheAccountsSnsTokens()
		{
			lock (run.Server.State)
			{
				run.Server.State.SnsPosts.Clear();
			}
			var links = new List<string> { "appcommand://state=captureforsns" };
			links.AddRange(Enumerable.Repeat(string.Empty, 15));
			links.Add("appcommand://state=snscaptureconfirm&message=Boss%20down");
			links.Add("appcommand://state=twitterpostcapture");
			string[] requests;
			Visit("SceneWebHome", "POST web-service_twitter-api/post", out requests, links.ToArray());
			lock (run.Server.State)
			{
				// The post must end with the message and an image whose byte count has no leading
				// zero and is not zero.
				Assert.Matches(":Boss down \\[image [1-9][0-9]* bytes\\]$", Assert.Single(run.Server.State.SnsPosts));
			}
		}
	}
}

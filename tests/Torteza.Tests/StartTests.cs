/*
 * Runs the client twice on one device folder against one server: first through the tutorial's
 * new-account link up to the home, then straight to the home. Both runs must end on the expected
 * scenes without exceptions, leave exactly one account, and only the first may sign in for the
 * first time.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Torteza.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheFirstRunSignsInANewAccountFromTheTutorialAndTheNextSignsInWithItStraightToTheHome()
		{
			var server = new GameServer.Server();
			server.State.IsUsedAvatar = false;
			var addresses = server.Start();
			string device = GameRun.NewDevice();
			try
			{
				// The home's native HUD is a prefab, which is not here: the first run is read up to the home.
				string[] atHome = null;
				string first = GameRun.Run(addresses, device, "--frames 2500", line =>
				{
					if (line == "scene: SceneTutorial") return "appcommand://state=tutorialloginnewaccount&page=mypage";
					// The request log is copied under the lock when the home appears, since later
					// frames keep adding requests.
					if (line == "scene: SceneWebHome") lock (server.State) atHome = server.State.Requests.ToArray();
					return null;
				});
				// The log is cut at the first home line; if the home never appears, IndexOf gives
				// -1 and Substring throws.
				string toHome = first.Substring(0, first.IndexOf("scene: SceneWebHome\n"));
				Assert.EndsWith("scene: SceneTitle\nscene: SceneTutorial\nlink: appcommand://state=tutorialloginnewaccount&page=mypage\n", toHome);
				Assert.DoesNotContain("Exception", toHome);
				Assert.Contains("POST native-app/boot", atHome);
				Assert.Equal(3, atHome.Count(r => r == "POST native-app/resource-list"));
				Assert.Contains("POST native-app/first-login", atHome);
				lock (server.State)
				{
					Assert.Single(server.State.Accounts);
					// Clearing here leaves only the second run's requests to check.
					server.State.Requests.Clear();
				}

				// The second run stops at the home and its callback sends no links.
				string second = GameRun.Run(addresses, device, "--until SceneWebHome", line => null);
				Assert.EndsWith("scene: SceneTitle\nscene: SceneWebHome\n", second);
				Assert.DoesNotContain("Exception", second);
				lock (server.State)
				{
					Assert.Single(server.State.Accounts);
					Assert.DoesNotContain("POST native-app/first-login", server.State.Requests);
				}
			}
			finally
			{
				server.Stop();
				Directory.Delete(device, true);
			}
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Torteza.Tests
{
	// The program as it starts: the example (the engine's part) in a process of its own, the device's files kept in
	// a folder between runs, against the server stand-in.
	public class StartTests
	{
		[Fact]
		public void TheFirstRunSignsInANewAccountFromTheTutorialAndTheNextSignsInWithItStraightToTheHome()
		{
			var server = new GameServer.Server();
			server.State.IsUsedAvatar = false;
			var addresses = server.Start();
			string device = Path.Combine(Path.GetTempPath(), "torteza-start-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The home's native HUD is a prefab, which is not here: the first run is read up to the home.
				string[] atHome = null;
				string first = Run(addresses, device, "--frames 2500", line =>
				{
					if (line == "scene: SceneTutorial") return "appcommand://state=tutorialloginnewaccount&page=mypage";
					if (line == "scene: SceneWebHome") lock (server.State) atHome = server.State.Requests.ToArray();
					return null;
				});
				string toHome = first.Substring(0, first.IndexOf("scene: SceneWebHome\n"));
				Assert.EndsWith("scene: SceneTitle\nscene: SceneTutorial\nlink: appcommand://state=tutorialloginnewaccount&page=mypage\n", toHome);
				Assert.DoesNotContain("Exception", toHome);
				Assert.Contains("POST native-app/boot", atHome);
				Assert.Equal(3, atHome.Count(r => r == "POST native-app/resource-list"));
				Assert.Contains("POST native-app/first-login", atHome);
				lock (server.State)
				{
					Assert.Single(server.State.Accounts);
					server.State.Requests.Clear();
				}

				string second = Run(addresses, device, "--until SceneWebHome", line => null);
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

		// Runs the example; what onLine answers to a line of its output is sent as a page's link.
		static string Run(GameServer.ServerAddresses server, string device, string stop, Func<string, string> onLine)
		{
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " --server " + server.HttpPort + " " + server.HttpsPort + " " + stop)
			{
				RedirectStandardOutput = true,
				RedirectStandardInput = true,
				UseShellExecute = false
			};
			start.Environment["UNITY_STANDIN_DATA"] = device;
			var log = new StringBuilder();
			using (Process example = Process.Start(start))
			{
				string line;
				while ((line = example.StandardOutput.ReadLine()) != null)
				{
					log.Append(line).Append('\n');
					string link = onLine(line);
					if (link != null)
					{
						example.StandardInput.WriteLine(link);
					}
				}
				Assert.True(example.WaitForExit(60000));
			}
			return log.ToString();
		}
	}
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Torteza.Tests
{
	// The program as it starts: the example (the engine's part) in a process of its own, the device's files kept in
	// a folder, against the server stand-in.
	public class StartTests
	{
		[Fact]
		public void TheFirstRunGoesThroughTheTitleToTheTutorialWhosePageSignsInANewAccountAndOpensTheHome()
		{
			var server = new GameServer.Server();
			server.State.IsUsedAvatar = false;
			var addresses = server.Start();
			string device = Path.Combine(Path.GetTempPath(), "torteza-start-" + Guid.NewGuid().ToString("N"));
			try
			{
				var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " --server " + addresses.HttpPort + " " + addresses.HttpsPort + " --frames 5000 --until SceneWebHome")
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
						log.AppendLine(line);
						if (line == "scene: SceneTutorial")
						{
							lock (server.State) Assert.Empty(server.State.Accounts);
							example.StandardInput.WriteLine("appcommand://state=tutorialloginnewaccount&page=mypage");
						}
					}
					Assert.True(example.WaitForExit(60000));
				}
				string output = log.ToString();
				Assert.Contains("scene: SceneTitle\nscene: SceneTutorial\n", output);
				Assert.EndsWith("scene: SceneWebHome\n", output);
				Assert.DoesNotContain("Exception", output);
				lock (server.State)
				{
					Assert.Single(server.State.Accounts);
					Assert.Contains("POST native-app/boot", server.State.Requests);
					Assert.Equal(3, server.State.Requests.Count(r => r == "POST native-app/resource-list"));
					Assert.Contains("POST native-app/first-login", server.State.Requests);
					Assert.True(server.State.Accounts[0].Player.TutorialFinished);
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

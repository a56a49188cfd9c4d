using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Torteza.Tests
{
	// The program as it starts: the example (the engine's part) in a process of its own, the device's files kept in a
	// folder between runs, against the server stand-in. As a fixture: one server and one device whose player has been
	// through the tutorial, so that each run signs in with the stored account straight to the home.
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer.Server Server = new GameServer.Server();
		public readonly GameServer.ServerAddresses Addresses;
		public readonly string Device = NewDevice();

		public GameRun()
		{
			Server.State.IsUsedAvatar = false;
			Addresses = Server.Start();
			Run(Addresses, Device, "--frames 2500", line => line == "scene: SceneTutorial" ? "appcommand://state=tutorialloginnewaccount&page=mypage" : null);
		}

		// From Main to the home, then the links that onLine answers to the lines of the log, until the scene is reached.
		public string Run(string untilScene, Func<string, string> onLine)
		{
			return Run(Addresses, Device, "--frames 5000 --until " + untilScene, onLine);
		}

		// The requests the server has had so far.
		public string[] Requests()
		{
			lock (Server.State)
			{
				return Server.State.Requests.ToArray();
			}
		}

		// Polls the server (10 s at most) until it has had the request.
		public string[] WaitFor(string awaited)
		{
			return WaitFor(requests => requests.Contains(awaited));
		}

		// Polls the server (10 s at most) until its requests so far make done true; gives them.
		public string[] WaitFor(Func<string[], bool> done)
		{
			Stopwatch wait = Stopwatch.StartNew();
			string[] requests;
			while (!done(requests = Requests()) && wait.ElapsedMilliseconds < 10000)
			{
				Thread.Sleep(20);
			}
			return requests;
		}

		public void Dispose()
		{
			Server.Stop();
			Directory.Delete(Device, true);
		}

		public static string NewDevice()
		{
			return Path.Combine(Path.GetTempPath(), "torteza-device-" + Guid.NewGuid().ToString("N"));
		}

		// Runs the example; what onLine answers to a line of its output is sent as a page's link, as is what the driver,
		// if any, sends from a thread of its own while the run goes on.
		public static string Run(GameServer.ServerAddresses server, string device, string arguments, Func<string, string> onLine, Action<Action<string>> driver = null)
		{
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " --server " + server.HttpPort + " " + server.HttpsPort + " " + arguments)
			{
				RedirectStandardOutput = true,
				RedirectStandardInput = true,
				UseShellExecute = false
			};
			start.Environment["UNITY_STANDIN_DATA"] = device;
			var log = new StringBuilder();
			using (Process example = Process.Start(start))
			{
				Action<string> send = link =>
				{
					lock (example)
					{
						try
						{
							example.StandardInput.WriteLine(link);
						}
						catch (IOException)
						{
							// The run is over.
						}
					}
				};
				if (driver != null)
				{
					new Thread(() => driver(send)) { IsBackground = true }.Start();
				}
				string line;
				while ((line = example.StandardOutput.ReadLine()) != null)
				{
					log.Append(line).Append('\n');
					string link = onLine(line);
					if (link != null)
					{
						send(link);
					}
				}
				Assert.True(example.WaitForExit(60000));
			}
			return log.ToString();
		}
	}

	[CollectionDefinition("game")]
	public class GameCollection : ICollectionFixture<GameRun>
	{
	}
}

// Stands in for the game's server: the command line (dotnet run --project stubs/GameServer -- --http-port N --https-port M [--unity-version V] [--native-home] [--no-avatar]).
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int httpPort = 0;
			int httpsPort = 0;
			GameState state = new GameState();
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
				case "--http-port":
					httpPort = int.Parse(value);
					i++;
					break;
				case "--https-port":
					httpsPort = int.Parse(value);
					i++;
					break;
				case "--unity-version":
					state.UnityVersion = value;
					i++;
					break;
				case "--native-home":
					state.IsUsedNativeHome = true;
					break;
				case "--no-avatar":
					state.IsUsedAvatar = false;
					break;
				default:
					Console.Error.WriteLine("usage: GameServer [--http-port N] [--https-port M] [--unity-version V] [--native-home] [--no-avatar]  (0 = a free port)");
					return 2;
				}
			}

			Server server = new Server(state);
			ServerAddresses addresses = server.Start(httpPort, httpsPort);
			Console.WriteLine("http  " + addresses.HttpUrl);
			Console.WriteLine("https " + addresses.HttpsUrl);
			Console.Out.Flush();

			ManualResetEventSlim stop = new ManualResetEventSlim();
			using (PosixSignalRegistration interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stop.Set(); }))
			using (PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stop.Set(); }))
			{
				stop.Wait();
			}
			server.Stop();
			return 0;
		}
	}
}

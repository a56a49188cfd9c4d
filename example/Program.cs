using System;
using System.Collections.Concurrent;
using System.Threading;
using Torteza.Scene;
using UnityEngine;

namespace Example
{
	// Starts the game against the server stand-in (its own, --no-avatar as BOOT's isUsedAvatar=0, or one already
	// running: --server HTTP_PORT HTTPS_PORT)
	// and runs frames, printing the log and each scene change, until --frames N have run or --until SCENE is
	// reached. Each line on standard input (or argument) is a link a page sends, handed to the main web view as the
	// device delivers it, e.g. appcommand://page=profile&userid=1
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = int.MaxValue;
			string until = null;
			GameServer.ServerAddresses addresses = null;
			bool avatars = true;
			var links = new ConcurrentQueue<string>();
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--frames") frames = int.Parse(args[++i]);
				else if (args[i] == "--until") until = args[++i];
				else if (args[i] == "--no-avatar") avatars = false;
				else if (args[i] == "--server") addresses = new GameServer.ServerAddresses { HttpPort = int.Parse(args[++i]), HttpsPort = int.Parse(args[++i]) };
				else links.Enqueue(args[i]);
			}
			GameServer.Server server = null;
			if (addresses == null) {
				server = new GameServer.Server();
				server.State.IsUsedAvatar = avatars;
				addresses = server.Start();
				Console.WriteLine("server stand-in: " + addresses.HttpUrl + " " + addresses.HttpsUrl);
			}
			new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) links.Enqueue(line.Trim()); }) { IsBackground = true }.Start();

			Start.Boot(addresses);
			string scene = null;
			for (int i = 0; i < frames && !EngineLoop.HasQuit; i++) {
				EngineLoop.Frame();
				if (SceneManager.CurrentSceneName != scene) {
					scene = SceneManager.CurrentSceneName;
					Console.WriteLine("scene: " + scene);
					if (scene == until) break;
				}
				string link;
				AndroidWebView view = AndroidWebView.Find("LayoutManagerWebView0");
				if (view != null && links.TryDequeue(out link) && link.Length > 0) {
					Console.WriteLine("link: " + link);
					view.SendUrl(link);
				}
				Thread.Sleep(1);
			}
			EngineLoop.Quit();
			if (server != null) server.Stop();
			return 0;
		}
	}
}

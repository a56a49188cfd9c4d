using System;
using System.Collections.Concurrent;
using System.Threading;
using Torteza.Scene;
using UnityEngine;

namespace Example
{
	// Starts the server stand-in and the game, and runs frames at 30 a second, printing the log and each scene
	// change. Each line on standard input (or argument) is a link a page sends, handed to the main web view as the
	// device delivers it, e.g. appcommand://page=profile&userid=1
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = int.MaxValue;
			var links = new ConcurrentQueue<string>();
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--frames") frames = int.Parse(args[++i]);
				else links.Enqueue(args[i]);
			}
			var server = new GameServer.Server();
			var addresses = server.Start();
			Console.WriteLine("server stand-in: " + addresses.HttpUrl + " " + addresses.HttpsUrl);
			new Thread(() => { string line; while ((line = Console.In.ReadLine()) != null) links.Enqueue(line.Trim()); }) { IsBackground = true }.Start();

			Start.Boot(addresses);
			string scene = null;
			for (int i = 0; i < frames && !EngineLoop.HasQuit; i++) {
				EngineLoop.Frame();
				if (SceneManager.CurrentSceneName != scene) {
					scene = SceneManager.CurrentSceneName;
					Console.WriteLine("scene: " + scene);
				}
				string link;
				AndroidWebView view = AndroidWebView.Find("LayoutManagerWebView0");
				if (view != null && links.TryDequeue(out link) && link.Length > 0) {
					Console.WriteLine("link: " + link);
					view.SendUrl(link);
				}
				Thread.Sleep(1000 / 30);
			}
			server.Stop();
			return 0;
		}
	}
}

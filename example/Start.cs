using System;
using Torteza;
using UnityEngine;

namespace Example
{
	// Does what the engine and the game's scene do before the first frame, and no more: the device's name
	// resolution pointed at the server stand-in, the debug domain set, the cameras and the Main object created.
	public static class Start
	{
		// The game's own debug domain (AppConfig); its CDN is "i." + it.
		public const string Domain = "dev1.app-server.example";

		// The Connect hosts that DrateDor/ConnectPlatform.cs names.
		static readonly string[] ConnectHosts = { "connect-dev.example", "connect.example", "api1.connect.example" };

		public static Main Boot(GameServer.ServerAddresses server)
		{
			foreach (string host in new[] { Domain, "i." + Domain }) {
				HostTable.Map(host, 80, server.HttpPort);
				HostTable.Map(host, 443, server.HttpsPort);
			}
			foreach (string host in ConnectHosts) {
				HostTable.Map(host, 80, server.HttpPort);
				HostTable.Map(host, 443, server.HttpsPort);
			}
			AppConfig.SetDebugDomain(Domain);
			EngineLoop.ResourcesFolder = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

			Camera main = NewCamera("Main Camera");
			main.gameObject.tag = "MainCamera";
			NewCamera("SkyCamera").gameObject.AddComponent<Skybox>();
			NewCamera("DR2DCamera");
			NewCamera("DR2DBGCamera");
			NewCamera("OrthoCamera");
			// The NGUI camera and the anchor the game puts its native UI under.
			Camera ui = NewCamera("NGUICamera");
			ui.gameObject.AddComponent<UICamera>();
			new GameObject("NGUIAnchor").transform.parent = ui.transform;

			GameObject audio = new GameObject("CntlAudio");
			CntlAudio sound = audio.AddComponent<CntlAudio>();
			sound.bgmSource = audio.AddComponent<AudioSource>();
			sound.seSource = audio.AddComponent<AudioSource>();

			new GameObject("AppSNS").AddComponent<AppSNS>();
			new GameObject("ConnectMigrationController").AddComponent<Torteza.ea.ConnectMigrationController>();

			Main game = new GameObject("Main").AddComponent<Main>();
			game.cameraList = new[] { main };
			return game;
		}

		static Camera NewCamera(string name)
		{
			return new GameObject(name).AddComponent<Camera>();
		}
	}
}

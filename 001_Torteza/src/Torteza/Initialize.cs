/*
 * Runs the game's startup work as four static steps. InitSystems sets up caches, the 2D layer,
 * native system info, localization, settings and the performance log. InitDevices sets frame
 * timing and HTTP, and it reads GameSetting, which InitSystems initializes. InitGame sets up game
 * variables and the sky, and hides the "2D" layer from the main camera. InitScenes registers a
 * factory for each scene name and then switches to the title scene.
 */
using Gui;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Torteza.Utility;

namespace Torteza
{
	public class Initialize
	{
		public static void InitSystems()
		{
			// When a cache is disabled in AppConfig, its Init is still called, with a size of 0
			// instead of the configured size.
			StorageCache.Init((!AppConfig.EnableStorageCache) ? 0 : AppConfig.StorageCacheSize);
			MemoryCache.Init((!AppConfig.EnableMemoryCache) ? 0 : AppConfig.MemoryCacheSize);
			DRLayer2D.Initial();
			// The instance is fetched for the current build target and then initialized by a
			// separate call.
			NativeSystemInfo instance = NativeSystemInfo.GetInstance(AppConfig.BuildTarget, -1);
			instance.Initialize();
			// Index 0 picks the "japanese" entry of Localize's file table. Localize ignores later
			// Initialize calls until ReloadDictionary, so this choice holds from here on.
			Localize.Initialize(0);
			GameSetting.Initialize();
			SoundSetting.Initialize();
			PerformaneLog.Initialize();
		}

		public static void InitDevices()
		{
			// Low-spec devices have AppConfig.BaseFrameRate overwritten with 20 before it is
			// applied, so later readers of BaseFrameRate also see 20. Other devices keep the
			// configured value.
			if (GameSetting.IsLowSpecDevice())
			{
				AppConfig.BaseFrameRate = 20;
			}
			Application.targetFrameRate = AppConfig.BaseFrameRate;
			// A 0.04 s fixed step gives 25 fixed updates per second, and after a stall at most 0.1
			// s of game time passes in one frame.
			Time.maximumDeltaTime = 0.1f;
			Time.fixedDeltaTime = 0.04f;
			Http.Init();
		}

		public static void InitGame()
		{
			ea.GameVariables.Init();
			// Clears the bit for the "2D" layer, so the main camera stops rendering objects on
			// that layer while keeping all other layers it had.
			Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("2D"));
			ea.SkyManager.Init();
		}

		public static void InitScenes()
		{
			// Each call maps a name to a lambda, not to a built scene. The scene object is
			// constructed only when the lambda is invoked, so registering dozens of scenes here
			// creates none of them.
			Scene.SceneCreator.AddCreator("SceneWebHome", ()=>
				new Scene.SceneObject(new ea.SceneWebHome(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneProfile", ()=>
				new Scene.SceneObject(new ea.SceneProfile(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneRaidBossTop",()=>
				new Scene.SceneObject(new ea.SceneRaidBossTop(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneGuild", ()=>
				new Scene.SceneObject(new ea.SceneGuild(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneGuildTutorial", ()=>
				new Scene.SceneObject(new ea.SceneGuildTutorial(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneParty", ()=>
				new Scene.SceneObject(new ea.SceneParty(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneWebMain", ()=>
				new Scene.SceneObject(new ea.SceneWebMain(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAlert", ()=>
				new Scene.SceneObject(new ea.SceneAlert(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneTutorial", ()=>
				new Scene.SceneObject(new ea.SceneTutorial(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneMaintenance", ()=>
				new Scene.SceneObject(new ea.SceneMaintenance(), new object[0])
			);
			// Unlike most entries, the title and both battle scenes below pass the result of a
			// GetInstance call instead of a freshly constructed object.
			Scene.SceneCreator.AddCreator("SceneTitle", ()=>
				new Scene.SceneObject(ea.SceneTitle.GetInstance(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneInitBossBattle", ()=>
				new Scene.SceneObject(new ea.SceneInitBossBattle(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneBossBattle", ()=>
				new Scene.SceneObject(ea.SceneBossBattle.GetInstance(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneInitTyrantBattle", ()=>
				new Scene.SceneObject(new ea.SceneInitTyrantBattle(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneTyrantBattle", ()=>
				new Scene.SceneObject(ea.SceneTyrantBattle.GetInstance(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneTyrantTop", ()=>
				new Scene.SceneObject(new ea.SceneTyrantTop(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneInitQuest", ()=>
				new Scene.SceneObject(new ea.SceneInitQuest(), new object[0])
			);
			// Quest variants share one factory, SceneBaseQuest.GetInstance, which is given the
			// concrete quest type. Battle does the same with SceneBaseBattle.
			Scene.SceneCreator.AddCreator("SceneNormalQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneNormalQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneTutorialQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneTutorialQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneEventQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneEventQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneMatchQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneMatchQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneBootCampQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneBootCampQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneNetworkError", ()=>
				new Scene.SceneObject(new ea.SceneNetworkError(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneApiError", ()=>
				new Scene.SceneObject(new ea.SceneApiError(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneFileError", ()=>
				new Scene.SceneObject(new ea.SceneFileError(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneWebViewError", ()=>
				new Scene.SceneObject(new ea.SceneWebViewError(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAreaSelect", ()=>
				new Scene.SceneObject(new ea.SceneAreaSelect(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneEventPetTop", ()=>
				new Scene.SceneObject(new ea.SceneEventPetTop(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneEventPetShow", ()=>
				new Scene.SceneObject(new ea.SceneEventPetShow(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneGachaAnimation", ()=>
				new Scene.SceneObject(new ea.SceneGachaAnimation(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneInitMatchBattle", ()=>
				new Scene.SceneObject(new ea.SceneInitMatchBattle(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneMatchMainBattle", ()=>
				new Scene.SceneObject(ea.SceneBaseBattle.GetInstance(typeof(ea.SceneMatchMainBattle)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAvatarEquip", ()=>
				new Scene.SceneObject(new ea.SceneAvatarEquip(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAvatarPartsBox", ()=>
				new Scene.SceneObject(new ea.SceneAvatarPartsBox(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAvatarGachaAnimation", ()=>
				new Scene.SceneObject(new ea.SceneAvatarGachaAnimation(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAvatarTutorialMake", ()=>
				new Scene.SceneObject(new ea.SceneAvatarTutorialMake(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneAvatarShowAnimation", ()=>
				new Scene.SceneObject(new ea.SceneAvatarShowAnimation(), new object[0])
			);
			// A scene from the ea.Test namespace is registered in the same table as the regular
			// scenes.
			Scene.SceneCreator.AddCreator("TestAvatarPreview", ()=>
				new Scene.SceneObject(new ea.Test.TestAvatarPreview(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneBootCampHome", ()=>
				new Scene.SceneObject(new ea.SceneBootCampHome(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneBoost", ()=>
				new Scene.SceneObject(new ea.SceneBoost(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneArmorGetAnimation", ()=>
				new Scene.SceneObject(new SceneArmorGetAnimation(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneNativeHome", ()=>
				new Scene.SceneObject(new ea.SceneNativeHome(), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneDailyQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneDailyQuest)), new object[0])
			);
			Scene.SceneCreator.AddCreator("SceneEmergencyQuest", ()=>
				new Scene.SceneObject(ea.SceneBaseQuest.GetInstance(typeof(ea.SceneEmergencyQuest)), new object[0])
			);
			// Comes after every AddCreator call, so "SceneTitle" and every other name is
			// registered before the first scene change.
			Scene.SceneManager.Change("SceneTitle");
		}
	}
}

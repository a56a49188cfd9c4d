using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// A native home mission's entry: which missions a tap claims, and how the entry shows it.
	public class NativeHomeMissionTests : IDisposable
	{
		readonly string dataFolder = Path.Combine(Path.GetTempPath(), "mission-tests-" + Guid.NewGuid().ToString("N"));
		readonly bool enabledSe;

		public NativeHomeMissionTests()
		{
			EngineLoop.Reset();
			EngineLoop.DataFolder = dataFolder;
			// a tap plays a sound: the audio object starts on the first frame
			var audio = new GameObject("audio").AddComponent<CntlAudio>();
			audio.bgmSource = audio.gameObject.AddComponent<AudioSource>();
			audio.seSource = audio.gameObject.AddComponent<AudioSource>();
			EngineLoop.Frame();
			enabledSe = SoundSetting.EnabledSe;
			SoundSetting.EnabledSe = false;
		}

		public void Dispose()
		{
			// no claim request that a test started goes out later
			Torteza.Net.Http.CancelAllRequest();
			SoundSetting.EnabledSe = enabledSe;
			EngineLoop.Reset();
			if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
		}

		[Fact]
		public void ATapClaimsOnlyAClearedMissionWhoseBonusIsNotYetReceived()
		{
			// (isCleared, isAcquiredBonus, received by an earlier tap) → claimed
			var cases = new[] {
				Tuple.Create(0, 0, false, false),
				Tuple.Create(1, 1, false, false),
				Tuple.Create(1, 0, true, false),
				Tuple.Create(1, 0, false, true),
			};
			foreach (var c in cases)
			{
				var info = new EaMissionInfo();
				info.Parse(new JSONObject("{\"missionId\":7,\"missionType\":0,\"title\":\"Win 3 battles\",\"progressCurrent\":" + (3 * c.Item1) + ",\"progressMax\":3,\"isCleared\":" + c.Item1
					+ ",\"isAcquiredBonus\":" + c.Item2 + ",\"bonusItems\":{\"index0\":{\"iconPattern\":1,\"iconFileName\":\"gold.png\",\"count\":100}}}"));
				info.isManualReceivedBonus = c.Item3;

				var item = new GameObject("mission").AddComponent<NativeHomeMissionListItem>();
				item.bgSprite = new GameObject("bg").AddComponent<UISprite>();
				item.markSprite = new GameObject("mark").AddComponent<UISprite>();
				item.loadingObj = new GameObject("loading");
				item.loadingObj.SetActive(false);
				item.SetInfo(0, info);
				// the mark shows on the missions a tap would claim
				Assert.Equal(c.Item4, item.markSprite.gameObject.activeSelf);

				item.OnClickItem();
				Assert.Equal(c.Item4, item.loadingObj.activeSelf);
			}
		}
	}
}

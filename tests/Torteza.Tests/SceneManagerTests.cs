/*
 * Drives the scene manager through a fixed run of change, push, pop and pop-to-root requests,
 * using probe scenes that record each lifecycle callback in one shared log. Creators for three
 * probe names are registered first, the manager is destroyed and woken around the run, and each
 * request is followed by Update before the log and the current names are checked.
 */
using System.Collections.Generic;
using Torteza.Scene;
using UnityEngine;
using Xunit;

namespace Torteza.Tests
{
	// The scene stack: a pushed scene suspends the one below, a pop ends it and resumes the one below.
	public class SceneManagerTests
	{
		/// <summary>
		/// Writes "&lt;name&gt; start", "end", "suspend" or "resume" to the shared list, so the
		/// assertions can compare the exact order of callbacks across scenes.
		/// </summary>
		class Probe : SceneBase
		{
			readonly string name;
			readonly List<string> log;

			public Probe(string name, List<string> log)
			{
				this.name = name;
				this.log = log;
			}

			public override void OnStart() { log.Add(name + " start"); }
			public override void OnEnd() { log.Add(name + " end"); }
			public override void OnProcess() { }
			public override void OnDraw() { }
			public override void OnSuspend() { log.Add(name + " suspend"); }
			public override void OnResume() { log.Add(name + " resume"); }
		}

		[Fact]
		public void PopAndPopToRootResumeTheSceneBelowUnderItsOwnName()
		{
			EngineLoop.Reset();
			List<string> log = new List<string>();
			Dictionary<string, Probe> made = new Dictionary<string, Probe>();
			string[] names = { "SceneProbeA", "SceneProbeB", "SceneProbeC" };
			foreach (string name in names)
			{
				string n = name;
				// Each creator stores the probe it builds under its name, so the test can check
				// that a pop brings back that same instance.
				SceneCreator.AddCreator(n, () => { made[n] = new Probe(n, log); return new SceneObject(made[n]); });
			}
			SceneManager.Destroy();
			SceneManager.Awake();
			try
			{
				Assert.True(SceneManager.Change("SceneProbeA"));
				SceneManager.Update();
				Assert.True(SceneManager.ChangePush("SceneProbeB"));
				SceneManager.Update();
				Assert.True(SceneManager.ChangePush("SceneProbeC"));
				SceneManager.Update();
				Assert.Equal(new[] { "SceneProbeA start", "SceneProbeA suspend", "SceneProbeB start", "SceneProbeB suspend", "SceneProbeC start" }, log);
				// The root name stays that of the first scene while pushed scenes sit above it.
				Assert.Equal(("SceneProbeC", "SceneProbeA"), (SceneManager.CurrentSceneName, SceneManager.CurrentRootSceneName));

				log.Clear();
				Assert.True(SceneManager.ChangePop());
				SceneManager.Update();
				Assert.Equal(new[] { "SceneProbeC end", "SceneProbeB resume" }, log);
				Assert.Same(made["SceneProbeB"], SceneManager.GetCurrentSceneInstance());
				Assert.Equal("SceneProbeB", SceneManager.CurrentSceneName);

				// Pushing C again restores the stack A, B, C; pop-to-root then ends the scenes
				// from the top down before resuming A.
				SceneManager.ChangePush("SceneProbeC");
				SceneManager.Update();
				log.Clear();
				Assert.True(SceneManager.ChangePopToRoot());
				SceneManager.Update();
				Assert.Equal(new[] { "SceneProbeC end", "SceneProbeB end", "SceneProbeA resume" }, log);
				Assert.Equal(("SceneProbeA", "SceneProbeA"), (SceneManager.CurrentSceneName, SceneManager.CurrentRootSceneName));

				// nothing left below: a pop is refused and the scene stays
				log.Clear();
				Assert.False(SceneManager.ChangePop());
				Assert.False(SceneManager.ChangePopToRoot());
				SceneManager.Update();
				Assert.Empty(log);

				// the next scene learns which scene it came from
				SceneManager.Change("SceneProbeB");
				SceneManager.Update();
				Assert.Equal(new[] { "SceneProbeA end", "SceneProbeB start" }, log);
				// The expected value is the previous scene's name, lower-cased and without its
				// Scene prefix.
				Assert.Equal("probea", made["SceneProbeB"].FromSceneName);
			}
			finally
			{
				// Runs even when an assertion fails, leaving a fresh manager and no probe creator
				// registered.
				SceneManager.Destroy();
				SceneManager.Awake();
				foreach (string name in names)
				{
					SceneCreator.DeleteCreator(name);
				}
			}
		}
	}
}

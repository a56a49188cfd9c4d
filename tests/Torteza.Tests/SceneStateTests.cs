using System.Collections.Generic;
using Torteza.Scene;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torteza.Tests
{
	// The state machine every scene runs its modes on.
	public class SceneStateTests
	{
		enum Modes { Init, Load, Done }

		[Fact]
		public void StatesStartProcessAndEndInOrderAndWaitHoldsTheNext()
		{
			var calls = new List<string>();
			var p = new ProcessStateTransition<Modes>();
			p.Add(Modes.Init, () => calls.Add("init"));
			p.Add(Modes.Load, () => calls.Add("load-start"), () => { calls.Add("load"); p.Change(Modes.Done, 0.1); }, () => calls.Add("load-end"));
			p.Add(Modes.Done, () => calls.Add("done"));

			p.Process();
			Assert.True(p.Change(Modes.Load));
			p.Process();
			Assert.Equal(new[] { "init", "load-start", "load", "load-end" }, calls);

			// the 0.1 s wait holds the next state for the frames it lasts (30 frames a second)
			calls.Clear();
			EngineLoop.Frame();
			p.Process();
			Assert.Empty(calls);
			EngineLoop.Run(3);
			for (int i = 0; i < 3; i++) p.Process();
			Assert.Equal(new[] { "done" }, calls);
		}

		[Fact]
		public void ChangeIsRefusedWhileTheCurrentStateHasNoHandler()
		{
			var p = new ProcessStateTransition<Modes>();
			p.Add(Modes.Load, () => { });
			Assert.False(p.Change(Modes.Load));
			Assert.Equal(Modes.Init, p.Next);
		}
	}
}

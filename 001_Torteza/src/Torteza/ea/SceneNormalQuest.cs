/*
 * Specializes the base quest scene with a normal-quest loader and runs the default parameter setup
 * before the base handler; everything else is inherited.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Scene;
using Gui;
using Torteza.ea;

using Boot = AppDebug;

namespace Torteza.ea
{
    public class SceneNormalQuest : SceneBaseQuest
    {
        public SceneNormalQuest ()
		{
			loader = new EaQuestNormalLoader();
		}

		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}

    }
}

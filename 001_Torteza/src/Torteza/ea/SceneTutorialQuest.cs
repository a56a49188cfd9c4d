/*
 * Specializes the base quest scene for the tutorial with its own loader, the tutorial API type,
 * default parameter setup before the base handler and layout 13 as its base. Every layout it opens
 * first copies tutorialStep into the shared tutorial data's CurrentStep, so the step is set before
 * the base opens it.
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
    public class SceneTutorialQuest : SceneBaseQuest
    {
        public SceneTutorialQuest ()
		{
			loader = new EaQuestTutorialLoader();
		}

		protected override EaQuestBaseLoader.ApiType GetApiLoaderType ()
		{
			return EaQuestBaseLoader.ApiType.TUTORIAL;
		}

		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}

		public override void QuestOpenLayout(int layoutType, string url, bool allload, bool preLoad, string finishedJs = null)
		{
			GameVariables.tutorialData.CurrentStep = tutorialStep;
			base.QuestOpenLayout(layoutType, url, allload, preLoad, finishedJs);
		}

		protected override int GetBaseQuestLayout()
		{
			return 13;	// チュートリアルLayout
		}
    }

}

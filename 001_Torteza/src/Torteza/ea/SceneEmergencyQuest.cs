/*
 * Specializes the base quest scene for emergency quests: it installs an emergency loader, runs the
 * default parameter setup before the base handler, opens the emergency clear layout as layout type
 * 6 and keeps the default result footer.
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
    public class SceneEmergencyQuest : SceneBaseQuest
    {
        public SceneEmergencyQuest ()
		{
			loader = new EaQuestEmergencyLoader();
		}

		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}


		protected override void OnOpenLayoutQuestClear ()
		{
			QuestOpenLayout(6, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_CLEAR_EMERGENCY), false, false, null);
		}

		protected override FooterType GetResultFooterType ()
		{
			return FooterType.Default;
		}

    }
}

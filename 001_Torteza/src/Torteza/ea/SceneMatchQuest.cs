/*
 * Specializes the base quest scene for daily match quests: a match loader, default parameter setup
 * before the base handler, the daily-match clear layout as layout type 6, and the DailyMatch
 * result footer rather than the default.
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
    public class SceneMatchQuest : SceneBaseQuest
    {
        public SceneMatchQuest ()
		{
			loader = new EaQuestMatchLoader();
		}

		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}

		protected override void OnOpenLayoutQuestClear ()
		{
			QuestOpenLayout( 6, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_CLEAR_DAILY_MATCH), false, false, null);
		}

		protected override FooterType GetResultFooterType ()
		{
			return FooterType.DailyMatch;
		}
    }
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Net;
using Net.Communication;
using Net.ServerParams;
using Quest;
using Torteza.Scene;
using Torteza.Gui;
using Torteza.ea;
using KeyDataList = Quest.MonsterFactory.BattleMonsterDataList.KeyDataList;

using Boot = AppDebug;

namespace Torteza.ea
{
    public class SceneNormalQuest : SceneBaseQuest
    {
        public SceneNormalQuest ()
		{
			loader = new EaQuestNormalLoader();
		}

		/// <summary>
		/// Defaults are set before the base call, which relies on them already being in place.
		/// </summary>
		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}

    }
}

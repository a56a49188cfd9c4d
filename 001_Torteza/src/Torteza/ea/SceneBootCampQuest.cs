/*
 * Specializes the base quest scene for the boot camp. It installs its own loader, runs the default
 * parameter setup before the base handler, and opens the boot-camp clear layout as layout type 6.
 * It keeps the default footer, reloads the header through lm.Reload(3) and uses layout 26 as its
 * base.
 */
using UnityEngine;
using System.Collections;
using Torteza.Scene;
using Gui;
using Torteza.ea;

using Boot = AppDebug;

namespace Torteza.ea
{
    public class SceneBootCampQuest : SceneBaseQuest
    {
        public SceneBootCampQuest ()
		{
			loader = new EaQuestBootCampLoader();
		}

		protected override void SetQuestParam (System.Collections.IDictionary data)
		{
			SetQuestParamDefault (data);

			base.SetQuestParam (data);
		}

		protected override void OnOpenLayoutQuestClear ()
		{
			QuestOpenLayout(6, Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_CLEAR_BOOT_CAMP), false, false, null);
		}

		protected override FooterType GetResultFooterType ()
		{
			return FooterType.Default;
		}

		/// <summary>
		/// クエスト情報の更新（ヘッダー等）
		/// </summary>
		protected override void QuestReloadHeader ()
		{
			lm.Reload(3);
		}

		protected override int GetBaseQuestLayout()
		{
			return 26;	// 冒険者養成所バトルLayout
		}
    }
}

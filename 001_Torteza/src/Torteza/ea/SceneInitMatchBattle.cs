/*
 * Sets the base flow up for match battles: the match main battle scene, no music, the match
 * prepare API (or its debug variant), and avatarNone = 1 when the avatar is not to be updated.
 */
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
    public class SceneInitMatchBattle : SceneInitBaseBattle
    {
        protected override void StartSetup()
        {
            base.StartSetup();
            this.battleScene = SceneBaseBattle.GetInstance(typeof(SceneMatchMainBattle));

            this.loadingType = Loading.Type.Raid;
            this.bgmId = CntlAudio.BGM_ID.none;

            this.prepareApiId = Web.ApiUrl.API_ID.MATCH_PREPARE;
            var isUpdateAvatar = EaMatchBattleData.GetInstance().isUpdateAvatar;
            if(!isUpdateAvatar)
            {
                this.prepareApiParams = new System.Collections.Generic.Dictionary<string, object>();
                this.prepareApiParams.Add("avatarNone", 1);
            }
            
            // The debug check comes after the parameters, so the debug API still receives
            // avatarNone.
            if(EaMatchBattleRequest.IsDebugMode)
            {
                this.prepareApiId = Web.ApiUrl.API_ID.MATCH_PREPARE_DEBUG;
            }
        }
    }
}

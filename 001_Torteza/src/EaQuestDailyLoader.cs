/*
 * Lets the base loader send daily quest requests: Request asks this GetApiId override for the id,
 * and everything after that, from posting to parsing the reply, is the base class's.
 */
using System.Collections.Generic;

/// <summary>
/// Maps each quest command to the daily quest request, present treasure included. There is no
/// daily status request, so STATUS maps to NONE.
/// </summary>
public class EaQuestDailyLoader : EaQuestBaseLoader
{
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestDailyLoader()
    {
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_DAILY         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_DAILY          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_DAILY   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_DAILY     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_DAILY  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_DAILY      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.NONE      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE_DAILY   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY_DAILY    },
        };
        // Set after the base constructor, which left it NORMAL, so GetApiType now reports DAILY.
        apiType = ApiType.DAILY;
    }

    /// <summary>
    /// Consults only the daily table; an unlisted command, like one mapping to NONE such as STATUS,
    /// makes Request return false without starting a connection.
    /// </summary>
    protected override Web.ApiUrl.API_ID GetApiId(ApiCommand cmd)
    {
        if( commandList.ContainsKey(cmd) )
        {
            return commandList[cmd];
        }
        return Web.ApiUrl.API_ID.NONE;
    }
}

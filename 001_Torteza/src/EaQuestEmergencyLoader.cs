/*
 * Routes each quest command of an emergency quest to its own request id through the GetApiId
 * override, while sending, polling with Process and reading the reply stay in the base loader.
 */
using System.Collections.Generic;

/// <summary>
/// Maps each quest command to the emergency quest request, present treasure included. There is
/// no emergency status request, so STATUS maps to NONE.
/// </summary>
public class EaQuestEmergencyLoader : EaQuestBaseLoader
{
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestEmergencyLoader()
    {
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_EMERGENCY         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_EMERGENCY          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_EMERGENCY   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_EMERGENCY     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_EMERGENCY  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_EMERGENCY      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.NONE      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE_EMERGENCY   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY_EMERGENCY    },
        };
        // Runs after the base constructor has set NORMAL, overriding it so GetApiType reports
        // EMERGENCY to callers.
        apiType = ApiType.EMERGENCY;
    }

    /// <summary>
    /// Uses this table alone; for STATUS or any command not listed it returns NONE, and the base
    /// Request then clears the connection and returns false.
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

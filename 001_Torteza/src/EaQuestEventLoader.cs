/*
 * Maps each generic quest command to the API id used for event quests. The constructor fills the
 * table once, and the GetApiId override reads it. Any command not in the table resolves to NONE.
 */
using System.Collections.Generic;

public class EaQuestEventLoader : EaQuestBaseLoader
{
    /// <summary>
    /// Holds one entry per command. The initializer calls Add, so listing a key twice would throw
    /// ArgumentException during construction.
    /// </summary>
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestEventLoader()
    {
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_EVENT         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_EVENT          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_EVENT   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_EVENT     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_EVENT  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_EVENT      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.QUEST_STATUS_EVENT      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY    },
        };
        // apiType is inherited; this marks the loader as the event variant.
        apiType = ApiType.EVENT;
    }

    protected override Web.ApiUrl.API_ID GetApiId(ApiCommand cmd)
    {
        // The ContainsKey check means an unlisted command returns NONE instead of throwing
        // KeyNotFoundException.
        if( commandList.ContainsKey(cmd) )
        {
            return commandList[cmd];
        }
        return Web.ApiUrl.API_ID.NONE;
    }
}

/*
 * Maps generic quest commands to match-quest API ids. It follows the same table-plus-override
 * pattern as the other quest loaders.
 */
using System.Collections.Generic;

public class EaQuestMatchLoader : EaQuestBaseLoader
{
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestMatchLoader()
    {
        // STATUS is listed but maps to NONE, so it behaves the same as an unlisted command. The
        // two present-treasure entries use the shared ids, not match-specific ones.
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_MATCH         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_MATCH          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_MATCH   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_MATCH     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_MATCH  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_MATCH      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.NONE      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY    },
        };
        // apiType is inherited; this tags the loader as the match variant.
        apiType = ApiType.MATCH;
    }

    protected override Web.ApiUrl.API_ID GetApiId(ApiCommand cmd)
    {
        // Unknown commands fall back to NONE rather than throwing.
        if( commandList.ContainsKey(cmd) )
        {
            return commandList[cmd];
        }
        return Web.ApiUrl.API_ID.NONE;
    }
}

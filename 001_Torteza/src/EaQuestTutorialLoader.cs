/*
 * Maps generic quest commands to tutorial API ids. The table is built once in the constructor and
 * looked up by the GetApiId override.
 */
using System.Collections.Generic;

public class EaQuestTutorialLoader : EaQuestBaseLoader
{
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestTutorialLoader()
    {
        // STATUS maps to NONE, which has the same effect as leaving it out. The present-treasure
        // commands reuse the shared ids.
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_TUTORIAL         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_TUTORIAL          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_TUTORIAL   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_TUTORIAL     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_TUTORIAL  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_TUTORIAL      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.NONE      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY    },
        };
        // apiType is inherited; this marks the loader as the tutorial variant.
        apiType = ApiType.TUTORIAL;
    }

    protected override Web.ApiUrl.API_ID GetApiId(ApiCommand cmd)
    {
        // Commands absent from the table yield NONE instead of a KeyNotFoundException.
        if( commandList.ContainsKey(cmd) )
        {
            return commandList[cmd];
        }
        return Web.ApiUrl.API_ID.NONE;
    }
}

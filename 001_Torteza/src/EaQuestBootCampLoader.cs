/*
 * Supplies boot camp request ids to the base loader by overriding GetApiId, so the base Request,
 * Process and reply checks run unchanged. A command mapped to NONE makes Request return false and
 * send nothing.
 */
using System.Collections.Generic;

/// <summary>
/// Maps each quest command to the boot camp quest request. Boot camp quests have no status
/// request (NONE) and use the shared present treasure ids.
/// </summary>
public class EaQuestBootCampLoader : EaQuestBaseLoader
{
    private Dictionary<ApiCommand, Web.ApiUrl.API_ID> commandList;

    public EaQuestBootCampLoader()
    {
        this.commandList = new Dictionary<ApiCommand, Web.ApiUrl.API_ID>()
        {
            { ApiCommand.EXECUTE      , Web.ApiUrl.API_ID.QUEST_EXECUTE_BOOT_CAMP         },
            { ApiCommand.RESUME       , Web.ApiUrl.API_ID.QUEST_RESUME_BOOT_CAMP          },
            { ApiCommand.RESULT_COMMIT, Web.ApiUrl.API_ID.QUEST_RESULT_COMMIT_BOOT_CAMP   },
            { ApiCommand.TREASURE_TRY    , Web.ApiUrl.API_ID.QUEST_TREASURE_TRY_BOOT_CAMP     },
            { ApiCommand.TREASURE_INFORM , Web.ApiUrl.API_ID.QUEST_TREASURE_INFORM_BOOT_CAMP  },
            { ApiCommand.POTION_USE     , Web.ApiUrl.API_ID.QUEST_POTION_USE_BOOT_CAMP      },
            { ApiCommand.STATUS     , Web.ApiUrl.API_ID.NONE      },
            { ApiCommand.PRESENT_TREASURE_RECEIVE   , Web.ApiUrl.API_ID.PRESENT_TREASURE_RECEIVE   },
            { ApiCommand.PRESENT_TREASURE_TRY   , Web.ApiUrl.API_ID.PRESENT_TREASURE_TRY    },
        };
        // The base constructor has already run and set apiType to NORMAL, so this assignment is
        // what makes GetApiType report BOOT_CAMP.
        apiType = ApiType.BOOT_CAMP;
    }

    /// <summary>
    /// Looks only in this table, not in the base normal table; a command absent here also gives
    /// NONE.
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

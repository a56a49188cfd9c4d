/*
 * Sorts mission entries into three groups: cleared missions whose bonus is not yet acquired come
 * first, then missions not yet cleared, then missions whose bonus is acquired. Within each group,
 * entries are ordered by ascending missionId.
 */
using System.Collections.Generic;
public class BootCampMissionComparer : IComparer<EaMissionInfo>
{
    public BootCampMissionComparer ()
    {
    }
    
    public int Compare (EaMissionInfo xInfo, EaMissionInfo yInfo)
    {
        // An entry with an acquired bonus always sorts after an entry without one. Two acquired
        // entries fall back to missionId order.
        if (xInfo.isAcquiredBonus)
        {
            if (yInfo.isAcquiredBonus)
            {
                if (xInfo.missionId < yInfo.missionId)
                {
                    return -1;
                }
                else if (xInfo.missionId > yInfo.missionId)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 1;
            }
        }
        
        if (yInfo.isAcquiredBonus)
        {
            return -1;
        }
        
        // This point is reached only when neither bonus is acquired. A cleared entry then sorts
        // before an uncleared one, so a cleared id 7 against an uncleared id 2 returns -1.
        if (xInfo.isCleared)
        {
            if (yInfo.isCleared)
            {
                if (xInfo.missionId < yInfo.missionId)
                {
                    return -1;
                }
                else if (xInfo.missionId > yInfo.missionId)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return -1;
            }
        }

        if (yInfo.isCleared)
        {
            return 1;
        }
        
        // 両方クリアしていないのでID順
        if (xInfo.missionId < yInfo.missionId)
        {
            return -1;
        }
        else if (xInfo.missionId > yInfo.missionId)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }
}

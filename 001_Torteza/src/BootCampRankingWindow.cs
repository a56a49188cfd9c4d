/*
 * Small ranking window that shows the player between the users directly above and below, with
 * open, rank-in and close animations. PlayAnimtion records the clip name and an optional callback,
 * and Update fires that callback once the clip stops; this is how closing hides the window and
 * clears isOpened. The detail and bonus list buttons forward to callbacks set from outside and do
 * nothing when none is set. Destroy releases the three rows and then the window's own GameObject.
 */
using UnityEngine;

public class BootCampRankingWindow : MonoBehaviour
{
    public BootCampRankingListItem myselfItem;
    public BootCampRankingListItem upperItem;
    public BootCampRankingListItem underItem;

    private string OPEN_ANIME_NAME = "bootcamp_ranking_window_open";
    private string CLOSE_ANIME_NAME = "bootcamp_ranking_window_close";
    private string RANK_IN_TOP_ANIME_NAME = "bootcamp_ranking_window_in_top";
    private string RANK_IN_DEFAULT_ANIME_NAME = "bootcamp_ranking_window_in";

    private float TOP_ITEM_Y = 95f;
    private float ITEM_HEIGHT = 95f;

    /// <summary>
    /// Empty when no clip is being watched; Update checks the animation only while this holds a
    /// name.
    /// </summary>
    private string playingName = string.Empty;
    private System.Action callbackEndAnimation;
    private bool isOpened = false;

    private System.Action callbackDetailPage;
    private System.Action callbackBonusListPage;

    private BootCampRankingInfo rankingInfo;

    public void SetCallbackDetailPage(System.Action callback)
    {
        callbackDetailPage = callback;
    }

    public void SetCallbackBonusListPage(System.Action callback)
    {
        callbackBonusListPage = callback;
    }

    public void Destroy()
    {
        if(myselfItem != null)
        {
            myselfItem.Destroy();
            myselfItem = null;
        }

        if(upperItem != null)
        {
            upperItem.Destroy();
            upperItem = null;
        }

        if(underItem != null)
        {
            underItem.Destroy();
            underItem = null;
        }

        Object.Destroy(gameObject);
    }

    public void PlayOpen()
    {
        gameObject.SetActive(true);
        PlayAnimtion(OPEN_ANIME_NAME, null);
        // isOpened becomes true immediately, but turns false only after the close clip finishes.
        isOpened = true;
    }

    public void PlayRankIn()
    {
        gameObject.SetActive(true);
        // With ranking info and no user above the player, the top variant plays; missing ranking
        // info falls back to the default clip.
        if(rankingInfo != null && rankingInfo.upperOneUserInfo == null)
        {
            PlayAnimtion(RANK_IN_TOP_ANIME_NAME, null);
        }
        else
        {
            PlayAnimtion(RANK_IN_DEFAULT_ANIME_NAME, null);
        }
        
        isOpened = true;
    }

    public void PlayClose()
    {
        PlayAnimtion(CLOSE_ANIME_NAME, OnEndCloseAnimation);
    }

    public bool IsOpened()
    {
        return isOpened;
    }

    void Update()
    {
        if(!string.IsNullOrEmpty(playingName) && !animation.IsPlaying(playingName))
        {
            playingName = string.Empty;
            // The callback is cleared after one call, so each clip end fires it at most once;
            // starting a new clip replaces any pending callback.
            if(callbackEndAnimation != null)
            {
                callbackEndAnimation();
                callbackEndAnimation = null;
            }
        }
    }

    public void OnClose()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();
        PlayClose();
    }

    public void OnDetailPage()
    {
        if(callbackDetailPage != null)
        {
            callbackDetailPage();
        }
    }

    public void OnBonusListPage()
    {
        if(callbackBonusListPage != null)
        {
            callbackBonusListPage();
        }
    }

    private void OnEndCloseAnimation()
    {
        isOpened = false;
        gameObject.SetActive(false);
    }


    private void PlayAnimtion(string animeName, System.Action callback)
    {
        playingName = animeName;
        animation.Play(playingName);
        callbackEndAnimation = callback;
    }

    public void SetInfo(BootCampHomeInfo homeInfo)
    {
        rankingInfo = homeInfo.rankingInfo;

        // Without ranking info, the rows keep whatever they showed before.
        if(rankingInfo != null)
        {
            int nowRank = homeInfo.questInfo.nowRankNumber;
            // Rows stack downward from y = 95 in 95-unit steps: with a user above, the rows sit at
            // 95, 0 and -95; without one, the player's row takes 95 and the row below takes 0.
            float posY = TOP_ITEM_Y;

            if(rankingInfo.upperOneUserInfo != null)
            {
                // Neighbour ranks are derived from the player's rank, so at rank 10 the upper row
                // shows 9 and the lower row 11.
                upperItem.SetInfo(nowRank - 1, rankingInfo.upperOneUserInfo);
                upperItem.gameObject.SetActive(true);
                upperItem.transform.localPosition = new Vector3(0f, posY, 0f);
                posY -= ITEM_HEIGHT;
            }
            else
            {
                upperItem.gameObject.SetActive(false);
            }

            var myselfInfo = new BootCampRankingInfo.UserInfo();
            myselfInfo.dp = homeInfo.questInfo.dp;
            // The player's row takes its id and name from the first member entry and its DP from
            // the quest info, so memberInfoList must not be empty.
            myselfInfo.userId = homeInfo.memberInfoList[0].userId;
            myselfInfo.userName = homeInfo.memberInfoList[0].userName;

            myselfItem.SetInfo(nowRank, myselfInfo);
            myselfItem.transform.localPosition = new Vector3(0f, posY, 0f);
            posY -= ITEM_HEIGHT;

            if(rankingInfo.underOneUserInfo != null)
            {
                underItem.gameObject.SetActive(true);

                underItem.SetInfo(nowRank + 1, rankingInfo.underOneUserInfo);
                underItem.transform.localPosition = new Vector3(0f, posY, 0f);
                posY -= ITEM_HEIGHT;
            }
            else
            {
                underItem.gameObject.SetActive(false);
            }
        }
    }


}

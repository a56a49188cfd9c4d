/*
 * Shows the player's boot camp quest status and plays the rank change animations. SetQuestInfo
 * must run first, because it stores the info that PlayAnimation, IsRankUp and the tween callbacks
 * read; it also fills the labels and arranges the rank marks and the quest and boss buttons.
 * PlayAnimation staggers a rank number tween and, when the rank level rises, a rank-up clip and
 * particle effect. Callers poll IsEndAnimation to learn when both have finished. Update and
 * Destroy remove the particle effect once it stops or the menu goes away.
 */
using UnityEngine;
using System.Collections;

public class BootCampQuestMenu : BootCampBasePanelMenu
{
    public UILabel rankNumberLabel;
    public UILabel dpLabel;
    public UILabel floorLabel;
    public UISprite rankMarkOldSprite;
    public UISprite rankMarkNowSprite;
    public UILabel bossLabel;
    public UISprite buttonQuest;
    public GameObject buttonQuestEffectObj;
    public UISprite buttonBoss;

    private const float BUTTON_POSITION_WIDTH = 90f;
    private const string ANIM_RANK_UP = "bootcamp_ranking_up";
    private const string PREFAB_RANK_UP_EFFECT = "boot-camp/BootCampRankEffect";

    private BootCampQuestInfo info;
    private bool isPlayingNumber = false;
    private bool isPlayingRank = false;
    /// <summary>
    /// isPlayingNumber is cleared by the tween's completion callback; the two rank flags are
    /// cleared together by IsEndAnimation once the rank-up clip stops.
    /// </summary>
    private bool isPlayingRankAnime = false;
    private GameObject rankUpEffectObj;


    public void Destroy()
    {
        DestroyRankingUpEffect();
    }

    public void SetQuestInfo(BootCampQuestInfo _info)
    {
        info = _info;
        
        rankNumberLabel.text = info.nowRankNumber.ToString();
        dpLabel.text = info.dp.ToString();
        floorLabel.text = info.floorCount.ToString();
        bossLabel.text = info.normalBossCount.ToString();

        // On a rank up both sprites get their names, but only the old mark stays visible; the
        // new mark is hidden so the rank-up animation can reveal it.
        if(IsRankUp()) {
            rankMarkOldSprite.gameObject.SetActive(true);
            rankMarkNowSprite.gameObject.SetActive(true);
            rankMarkOldSprite.spriteName = GetRankSpriteName(info.oldRankLevel);
            rankMarkNowSprite.spriteName = GetRankSpriteName(info.nowRankLevel);
            rankMarkNowSprite.gameObject.SetActive(false);
        }
        else {
            rankMarkOldSprite.gameObject.SetActive(false);
            rankMarkNowSprite.gameObject.SetActive(true);
            rankMarkNowSprite.spriteName = GetRankSpriteName(info.nowRankLevel);
        }

        // A boss model id of 0 or more adds the boss button: the quest button shrinks to 0.7 and
        // moves 90 units left, and the boss button sits 90 units right. A negative id centres a
        // full-size quest button with its effect.
        if(0 <= info.myselfBossModelId) {
                buttonQuest.transform.localPosition = new Vector3(-BUTTON_POSITION_WIDTH, 0f, 0f);
                buttonQuest.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                buttonQuestEffectObj.SetActive(false);
    
                buttonBoss.gameObject.SetActive(true);
                buttonBoss.transform.localPosition = new Vector3(BUTTON_POSITION_WIDTH, 0f, 0f);
            }
            else {
                buttonBoss.gameObject.SetActive(false);
                buttonQuest.transform.localPosition = Vector3.zero;
                buttonQuest.transform.localScale = Vector3.one;
                buttonQuestEffectObj.SetActive(true);
                
            }
    }

    public bool IsRankUp()
    {
        // Compares rank levels, not rank numbers; only a level rise triggers the mark animation
        // and effect.
        return info.oldRankLevel < info.nowRankLevel;
    }

    public void PlayAnimation()
    {
        // The number tween starts after 1.5 s; when it runs, the rank-up steps wait 0.8 s longer
        // and begin at 2.3 s instead of 1.5 s.
        float playStartDelay = 1.5f;

        if(info.oldRankNumber != info.nowRankNumber) {
            isPlayingNumber = true;
            rankNumberLabel.text = info.oldRankNumber.ToString();
            iTween.ValueTo(gameObject, iTween.Hash(
                "from", info.oldRankNumber, 
                "to", info.nowRankNumber,
                "delay", playStartDelay,
                "time", 0.3f,
                "easetype", iTween.EaseType.easeOutQuad,
                "onstart", "OnStartValueRankNumber",
                "onstarttarget", gameObject,
                "onupdate", "OnUpdateValueRankNumber",
                "onupdatetarget", gameObject,
                "oncomplete", "OnCompleteValueRankNumber",
                "oncompletetarget", gameObject
                ));

            playStartDelay += 0.8f;
        }

        if(IsRankUp()) {
            isPlayingRank = true;
            StartCoroutine("PlayRankingUpAnimation", playStartDelay);

            // The effect is skipped on minimum-spec devices, while the rank-up clip always plays.
            if(!Torteza.GameSetting.IsMinimumSpecDevice()) {
                StartCoroutine("PlayRankingUpEffect", playStartDelay);
            }
        }
    }

    IEnumerator PlayRankingUpAnimation(float delay)
    {
        yield return new WaitForSeconds(delay);

        animation.Play(ANIM_RANK_UP);
        isPlayingRankAnime = true;

        // The sound effect plays 0.45 s into the rank-up clip.
        yield return new WaitForSeconds(0.45f);

        CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.HIT_PIERCE_R, 1.5f);
    }

    public bool IsEndAnimation()
    {
        // The rank flags clear only after the number tween has finished and the clip has actually
        // started, so polling during the coroutine's delay still reports the animation as
        // unfinished.
        if (!isPlayingNumber && isPlayingRank && isPlayingRankAnime)
        {
            if (!animation.IsPlaying(ANIM_RANK_UP))
            {
                // ランクアップアニメ終わってたら
                isPlayingRank = false;
                isPlayingRankAnime = false;
            }
        }

        return (!isPlayingNumber && !isPlayingRank);
    }

    public void OnStartValueRankNumber()
    {
        // A drop in the rank number is shown at size 42 in yellow, and a rise at size 38 in red.
        if(info.nowRankNumber < info.oldRankNumber) {
            rankNumberLabel.fontSize = 42;
            rankNumberLabel.color = Color.yellow;
        }
        else {
            rankNumberLabel.fontSize = 38;
            rankNumberLabel.color = Color.red;
        }
    }

    public void OnUpdateValueRankNumber(int val)
    {
        rankNumberLabel.text = val.ToString();
    }

    public void OnCompleteValueRankNumber()
    {
        // Sets the exact final value and marks the number step as done for IsEndAnimation.
        rankNumberLabel.text = info.nowRankNumber.ToString();
        isPlayingNumber = false;
    }

    public string GetRankSpriteName(int rank)
    {
        // Levels 1 to 6 map to suffixes e, d, c, b, a and s; for example, level 4 gives
        // bc_ranking_b, and any other level, such as 0 or 7, falls back to bc_ranking_e.
        string ret = "bc_ranking_";

        switch (rank)
        {
            case 1:
                ret += "e";
                break;
            case 2:
                ret += "d";
                break;
            case 3:
                ret += "c";
                break;
            case 4:
                ret += "b";
                break;
            case 5:
                ret += "a";
                break;
            case 6:
                ret += "s";
                break;
            default:
                ret += "e";
                break;
        }

        return ret;
    }

    IEnumerator PlayRankingUpEffect(float delay)
    {
        // Waits 0.63 s longer than the rank-up clip does.
        yield return new WaitForSeconds(delay + 0.63f);

        var frontCamera = EaUtility.GetFront3DCamera();
        if(frontCamera != null)
        {
            // The effect is parented to the front 3D camera; if no such camera is found, no effect
            // is created.
            rankUpEffectObj = PrefabTools.Instantiate(PREFAB_RANK_UP_EFFECT, frontCamera.transform, true);
            rankUpEffectObj.particleSystem.Play();
        }
    }


    private void DestroyRankingUpEffect()
    {
        if(rankUpEffectObj != null)
        {
            Object.Destroy(rankUpEffectObj);
            rankUpEffectObj = null;
        }
    }

    void Update()
    {
        // Checked each frame, so the effect is removed as soon as its particle system stops
        // playing.
        if(rankUpEffectObj != null)
        {
            if(!rankUpEffectObj.particleSystem.isPlaying)
            {
                DestroyRankingUpEffect();
            }
        }
    }

}

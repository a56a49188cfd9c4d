/*
 * Top bar of the boot camp home: a remaining-time countdown, the present box counter, a system
 * help mark and a fly-in effect for received presents. Each frame, Update counts the stored
 * seconds down through SetRemainingTime, which also formats the label. PlayPresentGetEffect spawns
 * one icon per bonus item and tweens it to the present box. When an icon lands, its completion
 * handler looks up the stored data, shakes the box, updates the counter and runs the callback.
 * Destroy stops and removes any icons still in flight.
 */
using UnityEngine;
using System.Collections.Generic;

public class BootCampTopMenu : MonoBehaviour
{
    /// <summary>
    /// Data carried by one flying present icon until it lands.
    /// </summary>
    private class PresentInfo
    {
        public int count;
        public System.Action callback;

        public PresentInfo()
        {
            count = 0;
            callback = null;
        }
    }

    public UILabel timeRemainingLabel;
    public UISprite presentBoxSprite;
    public GameObject presentBoxCountObj;
    public UILabel presentBoxCountLabel;
    public UISprite systemHelpMarkSprite;

    private const string ANIME_PRESENT_SHAKE = "bootcamp_presentbox_shake";
    private const string PRESENT_EFFECT_PATH = "boot-camp/BootCampMissionBonusItem";

    private double remainingSeconds;
    private System.Action callbackOpenSystemHelp;

    /// <summary>
    /// Cached in Start and used as the target of every present icon tween.
    /// </summary>
    private Vector3 presentBoxWorldPos = Vector3.zero;
    private Dictionary<GameObject, PresentInfo> presentEffectDic = new Dictionary<GameObject, PresentInfo>();


    void Start()
    {
        presentBoxWorldPos = presentBoxSprite.transform.position;
    }

    void Update()
    {
        UpdateRemainingTime();
    }

    public void Destroy()
    {
        foreach(var pair in presentEffectDic)
        {
            iTween.Stop(pair.Key);
            Object.Destroy(pair.Key);
        }

        presentEffectDic.Clear();
    }

    private void UpdateRemainingTime()
    {
        if(timeRemainingLabel != null && remainingSeconds > 0)
        {
            // Subtracts the frame time and clamps at zero; because SetRemainingTime stores the
            // result, the countdown advances each frame and stops once it reaches zero.
            var nowSecond = remainingSeconds;
            {
                nowSecond -= Time.deltaTime;
                if(nowSecond < 0)
                {
                    // 時間切れ
                    nowSecond = 0;
                }

                SetRemainingTime(nowSecond);
            }
        }
    }

    public void SetInfo(BootCampHomeInfo info)
    {
        SetRemainingTime(info.remainingSeconds);

        if(info.presentBoxCount > 0)
        {
            presentBoxCountObj.SetActive(true);
            presentBoxCountLabel.text = info.presentBoxCount.ToString();
        }
        else
        {
            presentBoxCountObj.SetActive(false);
        }

        // The help mark is hidden first, and shown only for a positive pattern whose local flag is
        // still unset.
        SetVisibleSystemHelpMark(false);
        if (info.systemHelpPattern > 0)
        {
            if (Torteza.GameSetting.GetLocalFlag(GetSystemHelpKey(info.systemHelpPattern)) == false)
            {
                SetVisibleSystemHelpMark(true);
            }
        }
    }

    public void PlayPresentGetEffect
        (Vector3[] startWorldPos, EaMissionInfo missionInfo, int presentCount, System.Action callbackEnd = null)
    {
        int i = 0;
        foreach(var bonusItem in missionInfo.bonusItemList)
        {
            var obj = PrefabTools.Instantiate(PRESENT_EFFECT_PATH, transform, true);
            // startWorldPos needs one entry per bonus item, matched by order.
            obj.transform.position = startWorldPos[i];
            var icon = obj.GetComponent<EaCardIcon>();
            icon.Load(bonusItem.iconPattern, bonusItem.iconFileName, null);

            iTween.MoveTo(obj, iTween.Hash(
                "x", presentBoxWorldPos.x,
                "y", presentBoxWorldPos.y,
                "z", presentBoxWorldPos.z,
                "time", 0.6f,
                "easetype", iTween.EaseType.easeOutQuad,
                "oncomplete", "OnEndPresentGetEffect",
                "oncompletetarget", gameObject,
                "oncompleteparams", obj));

            var info = new PresentInfo();
            // Every icon from one call stores the same count and callback, so the callback runs
            // once per landed icon.
            info.count = presentCount;
            info.callback = callbackEnd;
            presentEffectDic.Add(obj, info);

            ++i;
        }
    }

    public string GetSystemHelpKey(int helpPattern)
    {
        // For example, pattern 2 gives the local flag key boot-camp-system-help-2.
        string ret = "boot-camp-system-help-" + helpPattern;
        return ret;
    }

    public void SetVisibleSystemHelpMark(bool _visible)
    {
        if(systemHelpMarkSprite != null)
        {
            systemHelpMarkSprite.gameObject.SetActive(_visible);
        }
    }

    private void SetRemainingTime(double seconds)
    {
        remainingSeconds = seconds;

        var span = System.TimeSpan.FromSeconds(seconds);
        int hour, minute, second;
        if(span.TotalSeconds < 0)
        {
            // 時間切れ
            hour = 0;
            minute = 0;
            second = 0;
        }
        else if(span.TotalHours >= 100)
        {
            // 100時間以上はカンストで表示
            hour = 99;
            minute = 59;
            second = 59;
        }
        else
        {
            // Hours are not capped at 24: 3725 s gives 1 h, 2 min and 5 s, shown as 01:02:05, and
            // 90000 s shows as 25:00:00.
            hour = (int)System.Math.Floor(span.TotalHours);
            minute = (int)(System.Math.Floor(span.TotalMinutes) - hour * 60);
            second = (int)(System.Math.Floor(span.TotalSeconds) - hour * 60 * 60 - minute * 60);
        }

        var outputText = string.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
        timeRemainingLabel.text = Torteza.Localize.GetWord("boot_camp_to_time_up") + " " + outputText;
    }

    public void OnEndPresentGetEffect(GameObject effectObj)
    {
        CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.GET_EXP, 1.5f);
        Object.Destroy(effectObj);

        // The icon is destroyed first; the box shake, counter update and callback then run only if
        // the icon is still in the dictionary.
        if (presentEffectDic.ContainsKey(effectObj))
        {
            var info = presentEffectDic[effectObj];
            presentEffectDic.Remove(effectObj);

            if (presentBoxSprite != null)
            {
                presentBoxSprite.animation.Play(ANIME_PRESENT_SHAKE);
            }

            if (presentBoxCountObj != null && presentBoxCountLabel != null)
            {
                presentBoxCountObj.SetActive(true);
                presentBoxCountLabel.text = info.count.ToString();
            }

            if (info.callback != null)
            {
                info.callback();
            }
        }
    }

}

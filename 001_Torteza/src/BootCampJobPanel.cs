/*
 * Shows the player's job details and as many bonus item icons as both the slots and the bonus list
 * allow, then lays those icons out in a row. The labels and user icon are filled only when the job
 * info carries the player's own data; otherwise they keep their previous content. The exp bar and
 * the next bonus level are always updated. Destroy releases the user icon and every bonus icon.
 */
using UnityEngine;

public class BootCampJobPanel : BootCampBaseInfoPanel
{
    public EaUserIcon userIcon;

    public UILabel jobNameLabel;
    public UILabel jobLevelLabel;
    public UILabel atkLabel;
    public UILabel defLabel;
    public UILabel descriptionLabel;
    public EaCardIcon[] bonusIconList;
    public UILabel nextBonusLevelLabel;
    public UISprite nextJobExpPercentSprite;

    private const float BONUS_ITEM_ICON_WIDTH = 60f;

    public override void SetInfo(BootCampHomeInfo homeInfo)
    {
        var info = homeInfo.jobInfo;

        // The number of visible icons is the smaller of slot count and list size; for example, 4
        // slots and 2 items give 2 shown and 2 hidden.
        int max = System.Math.Min(bonusIconList.Length, info.bonusItemList.Count);

        if(info.myselfInfo != null)
        {
            var member = info.myselfInfo;
            userIcon.Load(member.userId);
            jobNameLabel.text = Torteza.Localize.GetWord("job_name_" + member.jobId);
            jobLevelLabel.text = member.jobLevel.ToString();
            atkLabel.text = member.atklTotal.ToString();
            defLabel.text = member.defTotal.ToString();
            descriptionLabel.text = Torteza.Localize.GetWord("job_description_" + member.jobId);
        }

        nextBonusLevelLabel.text = info.nextJobItemLevel.ToString();
        // nextJobPercent is a 0 to 100 value scaled to the sprite's 0 to 1 fill, so 45 fills 0.45.
        nextJobExpPercentSprite.fillAmount = info.nextJobPercent / 100f;

        for(int i = 0; i < bonusIconList.Length; ++i)
        {
            if(i < max)
            {
                var item = info.bonusItemList[i];
                bonusIconList[i].Load(item.iconPattern, item.iconFileName, string.Empty);
                bonusIconList[i].gameObject.SetActive(true);
            }
            else
            {
                bonusIconList[i].gameObject.SetActive(false);
            }
        }

        // 最大値設定による位置再調整
        if (info.bonusItemList.Count > 1)
        {
            // Icons are spaced 60 units apart starting at x = -30, so two icons sit at -30 and 30.
            // With a single item the existing positions are left untouched.
            float startPosX = -30f;
            for (int i = 0; i < max; ++i)
            {
                var pos = bonusIconList[i].transform.localPosition;
                pos.x = startPosX + i * BONUS_ITEM_ICON_WIDTH;
                bonusIconList[i].transform.localPosition = pos;
            }
        }
    }

    public override void Destroy()
    {
        base.Destroy();

        if(userIcon != null)
        {
            userIcon.Destroy();
            userIcon = null;
        }

        if(bonusIconList != null)
        {
            for(int i = 0; i < bonusIconList.Length; ++i)
            {
                bonusIconList[i].Destroy();
                bonusIconList[i] = null;
            }

            bonusIconList = null;
        }
    }


    public override void Close()
    {
        base.Close();

    }
}

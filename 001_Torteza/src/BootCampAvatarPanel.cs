/*
 * Fills the avatar panel from the home info's avatar gacha data: shows only the first ticket, if
 * there is one, and loads the banner image when a path is given.
 */
using UnityEngine;

public class BootCampAvatarPanel : BootCampBaseInfoPanel
{
    public BootCampTicketListItem ticketItem;
    public EaBannerView bannerView;

    public override void SetInfo(BootCampHomeInfo _info)
    {
        var avatarGachaInfo = _info.avatarGachaInfo;
        if(avatarGachaInfo.ticketInfoList.Count > 0)
        {
            ticketItem.SetInfo(avatarGachaInfo.ticketInfoList[0]);
        }

        if(!string.IsNullOrEmpty(avatarGachaInfo.bannerImageFullPath))
        {
            bannerView.Load(avatarGachaInfo.bannerImageFullPath, false);
        }
    }

    void Start()
    {
    }

    void Update()
    {
    }

}

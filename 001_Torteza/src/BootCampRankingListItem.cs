/*
 * One row of the ranking list: fills in the rank, user icon, name and DP text, and releases the
 * user icon on Destroy.
 */
using UnityEngine;

public class BootCampRankingListItem : MonoBehaviour
{
    public UILabel rankLabel;
    public EaUserIcon userIcon;
    public UILabel nameLabel;
    public UILabel dpLabel;


    public void Destroy()
    {
        if(userIcon != null)
        {
            userIcon.Destroy();
            userIcon = null;
        }
    }


    public void SetInfo(int rankNumber, BootCampRankingInfo.UserInfo userInfo)
    {
        rankLabel.text = rankNumber.ToString();

        userIcon.Load(userInfo.userId);

        nameLabel.text = userInfo.userName;
        // DP is shown with a suffix, so 1200 becomes "1200 DP".
        dpLabel.text = userInfo.dp.ToString() + " DP";
    }


}

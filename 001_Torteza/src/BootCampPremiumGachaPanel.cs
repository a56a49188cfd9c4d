/*
 * Loads the banner image and builds one ticket row per ticket, up to three, stacking the rows
 * downward under ticketParent. Each row is kept in itemList so that Destroy can tear down the
 * banner and every row.
 */
using UnityEngine;
using System.Collections.Generic;

public class BootCampPremiumGachaPanel : BootCampBaseInfoPanel {
	// プレミアムチケットの種類数
	private const int TICKET_TYPE_MAX = 3;
	// プレミアムチケット列の高さ
	private const float TICKET_ITEM_HEIGHT = 80f;
	// チケットアイテムの親になるobject
	public Transform ticketParent;
	// プレミアムガシャのバナー画像
	public EaBannerView bannerView;
	private List<BootCampTicketListItem> itemList = new List<BootCampTicketListItem>();

	public override void SetInfo(BootCampHomeInfo info) {
		// バナー画像の設定
		bannerView.Load(info.premiumGachaInfo.bannerImageFullPath, false);

		// チケットの設定
		if(info.premiumGachaInfo.ticketInfoList != null) {
			for(int i=0;i<info.premiumGachaInfo.ticketInfoList.Count;i++) {
				// 仕様上３枚以上AP側から数が来ることはありえないが、コード上は３枚必ずになるように
				if( i >= TICKET_TYPE_MAX ) {
					break;
				}

				BootCampTicketInfo ticketInfo = info.premiumGachaInfo.ticketInfoList[i];

				// 行作成
				GameObject obj = PrefabTools.Instantiate("boot-camp/BootCampTicketItem", ticketParent, true);
				Vector3 pos = obj.transform.localPosition;
				// Each row sits 80 units below the one before it, so the third row (i = 2) is
				// placed at y = -160.
				pos.y = i * -TICKET_ITEM_HEIGHT;
				obj.transform.localPosition = pos;

				// 作成した行にチケットの情報を反映
				BootCampTicketListItem item = obj.GetComponent<BootCampTicketListItem>();
				item.SetInfo(ticketInfo);
				itemList.Add(item);
			}
		}
	}

	public override void Destroy() {
		base.Destroy();

		if(bannerView != null) {
			bannerView.Destroy();
			bannerView = null;
		}

		foreach(BootCampTicketListItem item in itemList) {
			item.Destroy();
		}
		// Clearing drops the references to the rows that were just destroyed.
		itemList.Clear();
	}
}

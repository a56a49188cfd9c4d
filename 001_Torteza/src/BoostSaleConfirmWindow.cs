/*
 * Confirmation window for selling the selected items, showing their icons, the player's gold and
 * the total sale price, with OK and Cancel buttons. Awake gathers the label under each button
 * sprite, and Open sets localized text on those labels. Open reads everything from the
 * BoostPlayerItemData singleton and fills one icon slot per sale item, in order. OnSelected passes
 * the clicked button's index to callbackSelected. When there is no callback, the window closes
 * itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostSaleConfirmWindow : MonoBehaviour 
{
	public EaCardIcon[] iconList;
	public UILabel[] saleLabels = null;
	public GameObject[] buttonGameObjs;

	public System.Action<int> callbackSelected;

	private List<UILabel> buttonLabelList = new List<UILabel>();

	private Dictionary<EaNativeIconLoader, UITexture> iconLoaderTable = new Dictionary<EaNativeIconLoader, UITexture>();

	public UISprite[] buttonSprites;


	protected static Vector3 BUTTON_LEFT_POSITION_X = new Vector3(-115f, 0f, 0f);
	protected static Vector3 BUTTON_CENTER_POSITION_X = new Vector3(0f, 0f, 0f);
	protected static Vector3 BUTTON_RIGHT_POSITION_X = new Vector3(115f, 0f, 0f);

	//-----------------------------------------------------------

	void Awake() 
	{
		foreach(UISprite button in buttonSprites)
		{
			// Sprites without a child label are skipped, so list positions can differ from the
			// sprite array's.
			UILabel label = button.GetComponentInChildren<UILabel>();
			if(label != null)
			{
				buttonLabelList.Add(label);
			}
		}
	}

	void Start() 
	{
		
	}
	
	void Update() 
	{
	
	}

	public void Destroy()
	{
		foreach(EaCardIcon icon in iconList)
		{
			icon.Destroy();
		}

		Destroy(this.gameObject);
	}

	public void Open()
	{
		BoostPlayerItemData playerItemData = BoostPlayerItemData.GetInstance();
		ulong gold = playerItemData.gold;
		ulong price = playerItemData.GetSelectedSaleResultPrice();
		List<EaMaterialItemInfo> saleItemList = BoostPlayerItemData.GetInstance().GetSelectedSaleItemList();

		// Every slot is released and hidden first, so icons from an earlier Open don't remain.
		for(int i = 0; i < iconList.Length; i++)
		{
			iconList[i].Destroy();
			iconList[i].gameObject.SetActive(false);
		}

		int idx = 0;
		foreach(EaMaterialItemInfo _itemInfo in saleItemList)
		{
			EaCardIcon icon = iconList[idx];
			icon.gameObject.SetActive(true);
			icon.Load(_itemInfo.iconPattern, _itemInfo.fileName, _itemInfo.GetBonusName(), -1);

			idx++;
		}
		
		// "#,0" groups thousands with no decimals, e.g. 1234567 becomes "1,234,567" under a
		// culture that uses commas.
		string myGold = string.Format("{0:#,0}", gold);
		string saleGold = string.Format(Torteza.Localize.GetWord("boost_sale_price_text"), myGold);
		saleLabels[0].text = saleGold;

		string savePrice = string.Format("{0:#,0}", price);
		saleLabels[1].text = savePrice;

		// Button 0 is OK on the left at x = -115 and button 1 is Cancel on the right at x = 115;
		// these indices are what OnSelected reports.
		buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
		buttonGameObjs[0].SetActive(true);
		buttonLabelList[0].text = Torteza.Localize.GetWord("message_ok");

		buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
		buttonGameObjs[1].SetActive(true);
		buttonLabelList[1].text = Torteza.Localize.GetWord("message_cancel");
		
		this.gameObject.SetActive(true);
	}

	public void OnSelected(GameObject gameObj)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		// If gameObj matches no button, idx ends equal to the array length.
		int idx = 0;
		foreach(GameObject buttonObj in buttonGameObjs)
		{
			if(gameObj == buttonObj)
			{
				break;
			}
			idx++;
		}

		if(callbackSelected != null)
		{
			// The window stays open here, so the callback must close it.
			callbackSelected(idx);
		}
		else
		{
			Close();
		}
	}

	public void OnClose()
	{
		Close();
	}

	public void Close()
	{
		this.gameObject.SetActive(false);
	}

}

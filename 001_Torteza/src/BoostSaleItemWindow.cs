/*
 * Runs the sale mode of the boost item window. Taps toggle items in the shared sale selection, and
 * a confirm window guards the sale request. ExecuteSale sends the request, shows the loading
 * window and sets apiState to SaleProcess. Update then polls UpdateApiState until BoostApi reports
 * done. At that point it stores the returned gold, removes the sold items, clears the selection,
 * refreshes the list and closes both the loading and confirm windows.
 */
using System;
using UnityEngine;

public class BoostSaleItemWindow : BoostBaseItemWindow
{
    private enum ApiState {
        None,
        SaleProcess,
    }

    /// <summary>
    /// Created on the first confirm, then reused. Destroy releases it.
    /// </summary>
    private BoostSaleConfirmWindow confirmWindow;

    private ApiState apiState = ApiState.None;

    public void Destroy()
    {
        base.Destroy();

        if (confirmWindow != null) {
            confirmWindow.Destroy();
            confirmWindow = null;
        }
    }

    /// <summary>
    /// The item mode and isInBaseItem are set before calling base.Open, so they are already in
    /// place while it runs.
    /// </summary>
    public override void Open(Action _callbackClose = null, bool isResetScroll = false, int _sortIndex = -1)
    {
        itemMode = BoostMaterialListItem.ItemMode.Sale;
        isInBaseItem = true;
        base.Open(_callbackClose, isResetScroll, _sortIndex);
    }

	private void Close()
	{
        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();

        // 選択している売却アイテムを破棄
		playerItem.ClearSelectedSaleItems();

        // Closing during a request also stops the polling, so the result handling in
        // UpdateApiState will not run.
        apiState = ApiState.None;
		gameObject.SetActive(false);
	}

    public void OnClose()
    {
        Close();

        if (callbackClose != null) {
            callbackClose();
            // Cleared after use, so the close callback fires once per Open.
            callbackClose = null;
        }
    }

	protected override void OnSelectedItem(BoostMaterialListItem selectedItem)
	{
        CntlAudio.GetInstance().PlaySeBasicOn();

        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();
		EaMaterialItemInfo info = selectedItem.info;
		// A tap toggles the item. An unselected item is added only while CanAddSelectedSaleItem
		// allows it; otherwise the tap only plays the sound.
		if (playerItem.HasSelectedSaleItem(info)) {
			playerItem.RemoveSelectedSaleItem(info);
            UpdateItemInfo(false);
        }
		else if (playerItem.CanAddSelectedSaleItem()) {
			playerItem.AddSelectedSaleItem(info);
            UpdateItemInfo(false);
        }
    }

	protected override void SetSortIndex(int index)
	{
        sortIndex = index;

		BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();
        Torteza.GameSetting.SaleSortIndex = index;
    }

    void Update()
    {
        UpdateWindow();
        UpdateApiState();
    }

    private void UpdateApiState()
    {
        switch (apiState) {
        case ApiState.SaleProcess:
            {
                BoostApi api = BoostApi.GetInstance();
        		BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();
                if (api.IsDone()) {
                    playerItem.gold = api.GetResultGold();
                    playerItem.RemoveHaveSelectedSaleItems();
                    playerItem.ClearSelectedSaleItems();
                    UpdateItemInfo(true);
                    BoostMainUI.GetInstance().CloseApiLoadingWindow();
                    // The confirm window stays open behind the loading window until the result
                    // arrives.
                    confirmWindow.Close();
                    apiState = ApiState.None;
                }
            }
            break;
        default:
            break;
        }
    }

    public void OnOpenConfirm()
    {
        CntlAudio.GetInstance().PlaySeBasicOn();

        BoostPlayerItemData playerItem = BoostPlayerItemData.GetInstance();
        // An empty selection never opens the confirm window.
        if (playerItem.GetSelectedSaleItemList().Count <= 0) {
            return;
        }

        if (confirmWindow == null) {
            GameObject go = PrefabTools.Instantiate("boost/BoostSaleConfirmWindow", gameObject.transform.parent, true);
            confirmWindow = go.GetComponent<BoostSaleConfirmWindow>();
            confirmWindow.callbackSelected = OnSelectedSaleConfirm;
        }
        confirmWindow.Open();
    }

    public void OnSelectedSaleConfirm(int index)
    {
		// Choice 0 starts the sale. Any other choice just closes the confirm window.
		switch (index) {
		case 0:
			ExecuteSale();
			break;
		default:
            confirmWindow.Close();
			break;
        }
    }

    private void ExecuteSale()
    {
        BoostApi api = BoostApi.GetInstance();
        api.RequesExecuteSale();
        BoostMainUI.GetInstance().OpenApiLoadingWindow();
        apiState = ApiState.SaleProcess;
    }
}

/*
 * Row in the home mission list that shows a mission's title, progress, state sprites and bonus
 * items, and lets the player claim a cleared mission's bonus. A click on a claimable mission
 * starts a bonus request and shows the loading object. Update then pumps that request each frame
 * until it is done. It marks the mission received on success or on the already-acquired error,
 * passes slot positions to NativeHomeMainUI when boxes were granted, and redraws the row. Clicks
 * are ignored while the request is pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Torteza.Net;

public class NativeHomeMissionListItem : MonoBehaviour {
	private static readonly string BG_ON_SPRITE = "bc_mission_00";
	private static readonly string BG_OFF_SPRITE = "bc_mission_01";

	public GameObject rootObj;

	public UISprite bgSprite;
	public UILabel label;
	public UISprite markSprite;

	public GameObject completeObj;

	public GameObject loadingObj;

	public GameObject receivedObj;

	public UILabel progressLabel;

	public List<GameObject> bonusItemObjList = new List<GameObject>();
		
	private List<EaCardIcon> cardIconList = new List<EaCardIcon>();
	private List<UILabel> countLabelList = new List<UILabel>();

	private EaMissionInfo info;
	private int index;
	private Transform baseTransform;

	private bool isWaitBonusApi = false;
	private ApiConnect bonusItemApi;
	private EaMissionInfo bonusMissionInfo;

	void Awake()
	{		
		// cardIconList and countLabelList are built in step with bonusItemObjList, so each slot
		// object needs an EaCardIcon below it and a child named LabelCount.
		foreach(var obj in this.bonusItemObjList) {
			EaCardIcon ci = obj.GetComponentInChildren<EaCardIcon>();
			UILabel cl = obj.transform.FindChild("LabelCount").GetComponent<UILabel>();
			
			cardIconList.Add(ci);
			countLabelList.Add(cl);
		}

		if(this.completeObj != null)
		{
			this.completeObj.SetActive(false);
		}

		if(this.loadingObj != null)
		{
			this.loadingObj.SetActive(false);
		}

		if(this.receivedObj != null)
		{
			this.receivedObj.SetActive(false);
		}

	}

	void Update()
	{
		UpdateWaitGetBonusApi();
	}

	private void UpdateWaitGetBonusApi()
	{
		if(this.isWaitBonusApi == true && this.bonusItemApi != null)
		{
			// Process is called every frame until IsDone; nothing else drives the request.
			this.bonusItemApi.Process();
			if(this.bonusItemApi.IsDone == true)
			{
				// ボーナス受け取りAPIは成功する場合はINFO
				// すでに受け取り済みの場合はERROR
				if(this.bonusItemApi.State == ApiConnect.STATE_SUCCESS)
				{
					this.bonusMissionInfo.isManualReceivedBonus = true;

					// レスポンス.
					JSONObject responseJson = new JSONObject(this.bonusItemApi.ResponseJson);
					JSONObjectWrapper responseData = new JSONObjectWrapper(responseJson);

					// ボーナスボックス取得総数
					int totalCounts = responseData.GetInt("presentBoxCount", -1);
					if(totalCounts > 0)
					{
						// World positions of every slot, hidden ones included, are passed along
						// with the mission and the box count.
						Vector3[] bonusItemPositions = new Vector3[this.bonusItemObjList.Count];
						for(int i = 0; i < this.bonusItemObjList.Count; i++)
						{
							bonusItemPositions[i] = bonusItemObjList[i].transform.position;
						}

						// ミッションボーナスの受け取り動作.
						NativeHomeMainUI mainUI = NativeHomeMainUI.GetInstance();
						mainUI.OnReceivedMissionBonusItem(bonusItemPositions, this.bonusMissionInfo, totalCounts);
					}
				}
				else if(this.bonusItemApi.ResponseCode == BootCampApi.ERROR_CODE_BONUS_ALREADY_ACQUIRED)
				{
					AppDebug.Log.Warning("Already acquired bonus");
					// 既に受け取っているのに受け取り操作した場合は受け取り完了情報にする
					this.bonusMissionInfo.isManualReceivedBonus = true;
				}
				else
				{
					// Any other failure leaves the mission unreceived, so it can be clicked again.
					AppDebug.Log.Warning("Already acquired error!");
				}

				// 表示情報を更新し
				if(this.info == this.bonusMissionInfo)
				{
					this.SetInfo(this.index, this.info);
				}

				this.CloseLoading();

				this.isWaitBonusApi = false;
			}
		}
	}

	// ミッションのリスト情報表示
	public void SetInfo(int _index, EaMissionInfo _info)
	{
		this.index = _index;
		this.info = _info;

		// ミッションの概要テキスト.
		if(this.label != null)
		{
			this.label.text = _info.title;
		}
	
		// ボーナスと受け取り状況に応じてボタンの
		// 見え方を変化させる
		if(this.bgSprite != null && this.markSprite != null)
		{
			// A received bonus, by the server flag or by a claim made here, dims the background
			// and hides the mark; otherwise the mark shows only for a cleared mission.
			if(info.isAcquiredBonus == true || 
			   info.isManualReceivedBonus == true)
			{
				this.bgSprite.spriteName = BG_OFF_SPRITE;
				this.markSprite.gameObject.SetActive(false);
			}
			else
			{
				this.bgSprite.spriteName = BG_ON_SPRITE;
				this.markSprite.gameObject.SetActive(info.isCleared);
			}
		}

		// 達成済みを表示
		if(this.completeObj != null)
		{
			this.completeObj.SetActive(info.isAcquiredBonus);
		}

		// 受け取り済みを表示
		if(this.receivedObj != null)
		{
			this.receivedObj.SetActive(info.isManualReceivedBonus);
		}

		if(this.progressLabel != null)
		{
			// Progress reads current/max, e.g. 3/10.
			this.progressLabel.text = info.progressCurrent + "/" + info.progressMax;
		}

		// ボーナスアイテムの表示.
		for(int i = 0; i < this.bonusItemObjList.Count; ++i) {
			// Slot i is shown only when the mission has an i-th bonus. With 3 slots and 2 bonuses,
			// slot 2 is hidden; bonuses beyond the slot count are not shown.
			if(i < info.bonusItemList.Count) {
				this.bonusItemObjList[i].SetActive(true);

				EaMissionInfo.BonusItemInfo itemInfo = info.bonusItemList[i];
				
				cardIconList[i].Load(itemInfo.iconPattern, itemInfo.iconFileName);
				countLabelList[i].text = itemInfo.count.ToString();
			} else {
				this.bonusItemObjList[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// Turns the event trigger, drag-scroll and collider on or off together, skipping any that this
	/// object lacks.
	/// </summary>
	public void SetEnabledTouch(bool _enabled)
	{
		UIEventTrigger eventTrigger = this.GetComponent<UIEventTrigger>();
		UIDragScrollView dragScroll = this.GetComponent<UIDragScrollView>();
		BoxCollider bc = this.GetComponent<BoxCollider>();

		if(eventTrigger != null)
		{
			eventTrigger.enabled = _enabled;
		}

		if(dragScroll != null)
		{
			dragScroll.enabled = _enabled;
		}

		if(bc != null)
		{
			bc.enabled = _enabled;
		}
	}

	public void SetBaseTransfom(Transform tf)
	{
		this.baseTransform = tf;
	}

	// このオブジェクトを削除する
	public void Destroy()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	// ミッションのアイテムをクリックしたときの動作.
	public void OnClickItem()
	{
		// ボーナス取得処理中は処理しない.
		if(this.isWaitBonusApi == true) { return; }

		CntlAudio.GetInstance().PlaySeBasicOn();

		// クリアしていて取得してない場合は
		// ミッションボーナス取得処理.
		if(info.isCleared == true && 
		   info.isAcquiredBonus == false &&
		   info.isManualReceivedBonus == false)
		{
			// ミッションボーナス受け取り.
			this.bonusMissionInfo = info;
			this.bonusItemApi = NativeHomeApi.GetInstance().RequestGetMissionBonus(info.missionId);

			// ミッションボーナス取得APIが通信成功したら
			// ミッションボーナスが持っている情報を配布済みにする
			this.OpenLoading();

			this.isWaitBonusApi = true;
		}
	}

	private void OpenLoading()
	{
		if(this.loadingObj != null)
		{
			this.loadingObj.SetActive(true);
		}
	}

	private void CloseLoading()
	{
		if(this.loadingObj != null)
		{
			this.loadingObj.SetActive(false);
		}
	}

	// ヘルプを閉じたら呼び出される.
	void OnCloseMissionHelp()
	{
	}

}

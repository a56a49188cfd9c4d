/*
 * Ranking window. SetInfo rebuilds one row per ranked user, with a taller prefab for the top
 * three. PlayOpen and PlayClose play Animation clips, and Update detects their end by polling.
 * Closing finishes by hiding the GameObject and clearing isOpened, while opening sets isOpened as
 * soon as the clip starts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NativeHomeRankingWindow : MonoBehaviour {
	private string OPEN_ANIME_NAME = "bootcamp_ranking_window_open";
	private string CLOSE_ANIME_NAME = "bootcamp_ranking_window_close";

	private const int TOP_ITEM_COUNT = 3;

	private const float ITEM_UPPER_HEIGHT = 80f;
	private const float ITEM_LOWER_HEIGHT = 60f;
	private const float ITEM_OTHER_TOP_Y = -245f;

	public Transform itemRoot;

	private List<NativeHomeRankingListItem> itemList = new List<NativeHomeRankingListItem>();

	private string playingName = string.Empty;
	private System.Action callbackEndAnimation;
	private bool isOpened = false;

	private NativeHomeRankingInfo rankingInfo;


	public void Destroy()
	{
		// Each row releases its icon before its GameObject is destroyed, and then the window
		// itself is destroyed.
		foreach(var item in itemList)
		{
			item.Destroy();
			UnityEngine.Object.Destroy(item.gameObject);
		}
		itemList.Clear();

		UnityEngine.Object.Destroy(base.gameObject);
	}

	public void PlayOpen()
	{
		base.gameObject.SetActive(true);

		this.PlayAnimtion(OPEN_ANIME_NAME, null);

		// 表示状態にする
		this.isOpened = true;
	}

	public void PlayClose()
	{
		this.PlayAnimtion(CLOSE_ANIME_NAME, this.OnEndCloseAnimation);
	}

	public bool IsOpened()
	{
		return this.isOpened;
	}

	// Update is called once per frame.
	void Update ()
	{
		// アニメーション監視.
		if(string.IsNullOrEmpty(this.playingName) == false)
		{
			// Once the clip stops, the pending callback runs once and is cleared; a new
			// PlayAnimtion call replaces any callback still waiting.
			if(this.animation.IsPlaying(this.playingName) == false)
			{
				this.playingName = string.Empty;
				
				// アニメーションが終わったら呼び出しコールバックを実行.
				if(this.callbackEndAnimation != null)
				{
					this.callbackEndAnimation();
					this.callbackEndAnimation = null;
				}
			}
		}
	}

	// 閉じるボタン押下
	public void OnClose()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		this.PlayClose();
	}

	private void OnEndCloseAnimation()
	{
		// 非表示状態にする
		this.isOpened = false;

		// 非表示
		base.gameObject.SetActive(false);
	}

	private void PlayAnimtion(string animeName, System.Action callback)
	{
		this.playingName = animeName;

		this.animation.Play(this.playingName);
		this.callbackEndAnimation = callback;
	}

	// ランキング情報の更新.
	public void SetInfo(NativeHomeMainInfo homeInfo)
	{
		this.rankingInfo = homeInfo.rankingInfo;

		// A null ranking keeps the rows already shown.
		if(rankingInfo != null)
		{
			//一度リスト要素を破棄する.
			foreach(var item in itemList)
			{
				item.Destroy();
				UnityEngine.Object.Destroy(item.gameObject);
			}
			itemList.Clear();

			string myselfUserId = homeInfo.GetMyselfUserId();

			// 座標補正用変数.
			int rankNumber = 0;
			float posCount = 0f;

			foreach(var userInfo in rankingInfo.userInfoList)
			{
				// 下位オブジェクトの座標補正.
				if(rankNumber == TOP_ITEM_COUNT)
				{
					// From the fourth row on, Y restarts at ITEM_OTHER_TOP_Y. The top rows sit at
					// 0, -80 and -160, and the rest at -245, -305, -365 and so on.
					posCount = ITEM_OTHER_TOP_Y;
				}
				
				// リスト要素を生成
				NativeHomeRankingListItem item = null;
				GameObject obj;
				float itemHeight = 0f;
				// The player's own row is found by matching its user id.
				bool isMyself = userInfo.userId.Equals(myselfUserId);
				if(rankNumber < TOP_ITEM_COUNT)
				{
					obj = PrefabTools.Instantiate("native-home/sub/FullNativeHomeRankingListItemUpper", this.itemRoot, true);
				
					itemHeight = ITEM_UPPER_HEIGHT;
				}
				else
				{
					obj = PrefabTools.Instantiate("native-home/sub/FullNativeHomeRankingListItemLower", this.itemRoot, true);
				
					itemHeight = ITEM_LOWER_HEIGHT;
				}
				item = obj.GetComponent<NativeHomeRankingListItem>();
				// Ranks passed to rows are 1-based.
				item.SetInfo(rankNumber+1, userInfo, isMyself);
				this.itemList.Add(item);
				
				// 配置.
				Vector3 defPos = new Vector3(0f, posCount, 0f);
				item.gameObject.transform.localPosition = defPos;
				
				// 配置更新.
				posCount -= itemHeight;
				
				++rankNumber;
			}

		}
	}
}

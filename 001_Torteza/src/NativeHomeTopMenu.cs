/// <summary>
/// Drives the top strip of the native home screen. SetInfo fills the player name, the present and
/// news badges, and a horizontal row of banners from a NativeHomeMainInfo. PlayPresentGetEffect
/// flies one icon per bonus item from the given world positions to the present box and records each
/// icon in presentEffectDic with a count and a callback. iTween calls OnEndPresentGetEffect on this
/// object as each flight ends; that call updates the badge and removes the entry. Every frame,
/// Update turns the banner scroll offset into a selected banner index.
/// </summary>
public class NativeHomeTopMenu : UnityEngine.MonoBehaviour {
	/// <summary>プレゼントボックスがコツコツされる</summary>
	private const string ANIME_PRESENT_SHAKE = "bootcamp_presentbox_shake";
	/// <summary> プレゼントGetエフェクトパス</summary>
	private const string PRESENT_EFFECT_PATH = "native-home/sub/FullNativeHomeMissionBonusItem";
	/// <summary> バナープレハブのパス</summary>
	private const string PREFAB_BANNER_VIEW = "native-home/sub/FullNativeHomeBanner";
	/// <summary> バナービュー幅 </summary>
	private const float BANNER_VIEW_WIDTH = 276f;

	/** <summary> 自分の名前ラベル</summary> */
	public UILabel myselfNameLabel;
	/** <summary> プレゼントスプライト背景 </summary> */
	public UISprite	presentBoxSprite;
	/** <summary> プレゼントカウント </summary> */
	public UnityEngine.GameObject presentBoxCountObj;
	/** <summary> プレゼントカウントラベル </summary> */
	public UILabel presentBoxCountLabel;
	/** <summary> インフォカウント </summary> */
	public UnityEngine.GameObject infoCountObj;
	/** <summary> インフォカウントラベル </summary> */
	public UILabel infoCountLabel;
	/** <summary> バナースクロールビュー </summary> */
	public UIScrollView bannerScrollView;
	/** <summary> 妖精メニュー </summary> */
	public NativeHomeFairyMenu fairyMenu;

	/** <summary> プレゼントスプライトの位置 </summary> */
	private UnityEngine.Vector3 presentBoxWorldPos = UnityEngine.Vector3.zero;
	/** <summary> プレゼントエフェクトリスト </summary> */
	private System.Collections.Generic.Dictionary<UnityEngine.GameObject,PresentInfo> presentEffectDic = new System.Collections.Generic.Dictionary<UnityEngine.GameObject,PresentInfo>();
	/** <summary> バナービューリスト </summary> */
	private System.Collections.Generic.List<NativeHomeBannerView> bannerViewList = new System.Collections.Generic.List<NativeHomeBannerView>();
	/** <summary> 選択中のバナーインデックス </summary> */
	private int selectedBannerIndex = -1;

	/// <summary>  残り時間 </summary>
	private double remainingSeconds;

	/// <summary>
	/// 初期化します。
	/// </summary>
	private void Start(){
		// The flight target is captured here; effects started before Start runs fly toward the
		// zero vector instead.
		presentBoxWorldPos = presentBoxSprite.transform.position;
	}

	/// <summary>
	/// 破棄します。
	/// </summary>
	public void Destroy(){
		// Stopping the tween before destroying the icon means its completion call never arrives,
		// so the pending counts and callbacks are dropped without being invoked.
		foreach(var i in presentEffectDic){
			iTween.Stop(i.Key);
			UnityEngine.Object.Destroy(i.Key);
		}
		presentEffectDic.Clear();
	}
	/// <summary>
	/// メニュー表示をセットします。
	/// </summary>
	/// <param name="_visible"></param>
	public void SetVisible(bool _visible){
		gameObject.SetActive(_visible);
	}
	/// <summary>
	/// 妖精メニュー表示をセットします。
	/// </summary>
	/// <param name="_visible"></param>
	public void SetVisibleFairy(bool _visible){
		if(fairyMenu != null){
			fairyMenu.gameObject.SetActive(_visible);
		}
	}
	/// <summary>
	/// お知らせカウント表示をセットします。
	/// </summary>
	/// <param name="_visible"></param>
	public void SetVisibleNewsCount(bool _visible){
		// When newsCount was zero, SetInfo empties the label, so this call cannot reveal an empty
		// badge.
		if(infoCountObj != null && infoCountLabel != null && (!string.IsNullOrEmpty(infoCountLabel.text))){
			infoCountObj.SetActive(_visible);
		}
	}

	/// <summary>
	/// トップメニュー情報をセットします。
	/// </summary>
	/// <param name="homeInfo"></param>
	public void SetInfo(NativeHomeMainInfo homeInfo){
		myselfNameLabel.text = homeInfo.GetMyselfName();
		//プレゼント
		if(0 < homeInfo.presentBoxCount){
			presentBoxCountObj.SetActive(true);
			presentBoxCountLabel.text = homeInfo.presentBoxCount.ToString();
		}else{
			presentBoxCountObj.SetActive(false);
		}
		//infoイベント
		if(0 < homeInfo.newsCount){
			infoCountObj.SetActive(true);
			infoCountLabel.text = homeInfo.newsCount.ToString();
		}else{
			infoCountLabel.text = string.Empty;
			infoCountObj.SetActive(false);
		}

		//お知らせバナーの生成
		if(homeInfo.bannerInfo != null){
			foreach(var oldView in bannerViewList){
				// A Unity object that has already been destroyed compares equal to null, so this
				// check skips banners removed elsewhere.
				if(oldView != null){
					UnityEngine.Object.Destroy(oldView.gameObject);
				}
			}
			bannerViewList.Clear();
			float x = 0.0f;
			foreach(var viewInfo in homeInfo.bannerInfo.viewInfoList){
				UnityEngine.GameObject effectObj = PrefabTools.Instantiate(PREFAB_BANNER_VIEW, bannerScrollView.transform, true);
				effectObj.transform.localPosition = new UnityEngine.Vector3(x, 0, 0);
				NativeHomeBannerView viewBase = effectObj.GetComponent<NativeHomeBannerView>();
				viewBase.Load(viewInfo);
				bannerViewList.Add(viewBase);
				// Banners are laid out left to right, 276 units apart: the third banner sits at x
				// = 552.
				x+=BANNER_VIEW_WIDTH;
			}
		}

		if(fairyMenu != null){
			fairyMenu.SetInfo(homeInfo);
		}
	}

	/// <summary>
	/// プレゼントGetエフェクトを再生します。
	/// </summary>
	/// <param name="startWorldPos">開始位置</param>
	/// <param name="missionInfo">ミッション情報</param>
	/// <param name="presentCount">プレゼント数</param>
	public void PlayPresentGetEffect(UnityEngine.Vector3[] startWorldPos, EaMissionInfo missionInfo, int presentCount, System.Action callbackEnd = null){
		int startPosCount = 0;
		foreach(var bonusInfo in missionInfo.bonusItemList){
			UnityEngine.GameObject effectObj = PrefabTools.Instantiate(PRESENT_EFFECT_PATH, transform, true);
			// Each bonus item takes the next start position, so startWorldPos needs at least as
			// many entries as bonusItemList, or indexing throws.
			effectObj.transform.position = startWorldPos[startPosCount];
			EaCardIcon icon = effectObj.GetComponent<EaCardIcon>();
			icon.Load(bonusInfo.iconPattern, bonusInfo.iconFileName, null, -1);
			// iTween sends the completion message by name to this gameObject, with the icon as its
			// argument, which is why OnEndPresentGetEffect is public and takes a GameObject.
			iTween.MoveTo
			(
				effectObj,
				iTween.Hash
				(
					"x",presentBoxWorldPos.x,
					"y",presentBoxWorldPos.y,
					"z",presentBoxWorldPos.z,
					"time",0.6f,
					"easetype",iTween.EaseType.easeOutQuad,
					"oncomplete","OnEndPresentGetEffect",
					"oncompletetarget",gameObject,
					"oncompleteparams",effectObj
				)
			);
			PresentInfo info = new PresentInfo();
			// Every icon from one call carries the same count and callback, so the callback runs
			// once per bonus item.
			info.count = presentCount;
			info.callback = callbackEnd;
			presentEffectDic.Add(effectObj, info);
			startPosCount++;
		}
	}

	public void OnEndPresentGetEffect(UnityEngine.GameObject effectObj){
		CntlAudio.GetInstance().playSe(CntlAudio.SE_ID.GET_EXP, 1.5f);
		UnityEngine.Object.Destroy(effectObj);
		// Destroy only takes effect at the end of the frame, so effectObj still works as a
		// dictionary key here. Icons that are not registered change nothing.
		if(presentEffectDic.ContainsKey(effectObj)){
			var info = presentEffectDic[effectObj];
			presentEffectDic.Remove(effectObj);
			if(presentBoxCountObj != null && presentBoxCountLabel != null){
				presentBoxCountObj.SetActive(true);
				// The badge shows the stored total rather than adding to the current number.
				presentBoxCountLabel.text = info.count.ToString();
			}
			if(info.callback != null){
				info.callback();
			}
		}
	}

	/// <summary>
	/// バナースクロール位置に応じて選択中のインデックスを更新
	/// </summary>
	private void UpdateBannerLabel(){
		if(bannerScrollView != null && 0 < bannerViewList.Count){
			// While the user drags, no banner counts as selected.
			if(bannerScrollView.isDragging){
				//スクロール中
				selectedBannerIndex = -1;
			}else{
				// Scrolling left makes this offset negative.
				float viewCenterPos = bannerScrollView.transform.localPosition.x;
				float oldMin = (-BANNER_VIEW_WIDTH/2f);
				float oldMax = (BANNER_VIEW_WIDTH/2f);

				int index = 0;
				for(int i = 0; i < bannerViewList.Count; i++){
					// Slot i covers the range from -(i+0.5)*276 up to but not including
					// -(i-0.5)*276. For example, x = -300 misses slot 0 (-138 to 138) and falls in
					// slot 1 (-414 to -138), giving index 1. An offset outside every slot leaves
					// index at 0.
					if((oldMin <= viewCenterPos) && (viewCenterPos < oldMax)){
						//このインデックス
						index = i;
						break;
					}
					oldMax = oldMin;
					oldMin -= BANNER_VIEW_WIDTH;
				}
				if(index != selectedBannerIndex){
					//インデックス切替
					selectedBannerIndex = index;
				}
			}
		}
	}

	/// <summary>
	/// 毎フレーム処理します。
	/// </summary>
	void Update(){
		UpdateBannerLabel();
	}


	/// <summary>
	/// プレゼント情報
	/// </summary>
	private class PresentInfo{
		/// <summary>
		/// This is the total shown on the badge once the icon lands, not an increment.
		/// </summary>
		public int count;
		public System.Action callback;

        public PresentInfo(){
			count = 0;
			callback= null;
		}
	}

}

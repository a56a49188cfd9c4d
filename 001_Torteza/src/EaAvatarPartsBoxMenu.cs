/*
 * Runs the avatar parts box screen and switches it between a closet mode and a repository mode.
 * Start creates the info, sale and repository-confirm windows, wires the tab, sort and pop-menu
 * callbacks, and enters closet mode. StartMenu must then connect the scroll view and refresh.
 * Shared state lives in the static AvatarPartsBoxData (screen mode, selected repository, selected
 * parts, coins), and UpdateInfo copies it into labels and button states. A mode change plays a
 * clip, Update polls until it ends, and the end callback swaps the panels. Sale and move requests
 * go through confirm windows, then through public Action callbacks that the owner must carry out.
 */
using UnityEngine;
using System;
using Torteza;

/// <summary>
/// パーツボックス メニュー
/// </summary>
public class EaAvatarPartsBoxMenu : MonoBehaviour
{
	/// <summary>
	/// Prefab paths that Start instantiates under this object's parent, so the windows sit beside
	/// the menu rather than inside it.
	/// </summary>
	private const string PREFAB_PARTS_INFO_WINDOW = "avatar/box/AvatarPartsBoxPartsInfoWindow";
	private const string PREFAB_PARTS_SALE_WINDOW = "avatar/box/AvatarPartsBoxSaleWindow";
	private const string PREFAB_REPOSITORY_SELECTED_WINDOW = "avatar/box/AvatarPartsBoxSelectedRepositoryWindow";

	// 移動アニメーション名
	private const string ANIME_MOVE_TO_CLOSET = "avatar_box_item_list_move_to_closet";
	/// <summary>
	/// Clip names in this object's legacy Animation component; PlayAnimation starts one and
	/// UpdateWaitAnimation polls it to completion.
	/// </summary>
	private const string ANIME_MOVE_TO_REPOSITORY = "avatar_box_item_list_move_to_repository";

	// タブグループ
	public EaTabButtonGroup tabClosetGroup;
	/// <summary>
	/// There is one tab group per mode; on a mode change the incoming group copies the selected
	/// index from the outgoing one, so the category survives the switch.
	/// </summary>
	public EaTabButtonGroup tabRepositoryGroup;

	// スクロールUI
	public EaAvatarPartsBoxScrollUI scrollUI;

	// 並び順グループ
	public EaAvatarPartsBoxSortGroupUI sortGroupUI;

	// Title表示用
	public UILabel titleLabel;

	// 所有コイン表示用
	public UILabel coinCountLabel;
	/// <summary>
	/// Appears only while parts are selected, and is enabled only when every selected part can be
	/// sold; when this field is null, UpdateInfo skips all button-state handling.
	/// </summary>
	public EaAvatarPartsBoxPlateButton coinPlateButton;

	// リポジトリ用 上のパーツ


	public GameObject repositoryTopParentObject; // 非表示用
	/// <summary>
	/// Lists the repositories; when it closes it reports the chosen list position to
	/// OnCloseRepositoryPopMenu.
	/// </summary>
	public EaAvatarPartsBoxPopMenu repositoryPopMenu;
	public UILabel repositoryNameLabel; // 選択中リポジトリ名
	public UILabel repositoryCountLabel; // 選択中リポジトリ所持数

	// リポジトリ用 下のパーツ
	public GameObject repositoryButtomParentObject; // 非表示用
	public UILabel repositoryBlankCountLabel; // 空きスペース数
	/// <summary>
	/// Shown in closet mode while parts are selected, to move them to a repository.
	/// </summary>
	public EaAvatarPartsBoxPlateButton repositoryPlateButton;

	// クロゼット用 上のパーツ
	public GameObject closetTopParentObject; // 非表示用
	public UILabel closetCountLabel; // 選択中クロゼット所持数

	// クロゼット用 下のパーツ
	public GameObject closetButtomParentObject; // 非表示用
	public UILabel closetBlankCountLabel; // 空きスペース数
	/// <summary>
	/// Shown in repository mode while parts are selected, to move them to the closet.
	/// </summary>
	public EaAvatarPartsBoxPlateButton closetPlateButton;

	// モード切り替えボタン
	public EaSpriteButton shopButton;
	public EaSpriteButton closetButton;
	public EaSpriteButton repositoryButton;
	/// <summary>
	/// UpdateInfo disables all four mode buttons while any part is selected, so the mode cannot
	/// change with a selection pending.
	/// </summary>
	public EaSpriteButton avatarEquipButton;

	// パーツ売却開始時コールバック
	public Action CallbackStartPartsSale;
	// パーツ移動開始時コールバック
	public Action<int /*移動先リポジトリ ID*/> CallbackStartPartsMoveToRepository;
	/// <summary>
	/// None of these callbacks performs the action here; each is invoked only if assigned, and the
	/// owner does the real sale, move or screen change.
	/// </summary>
	public Action CallbackStartPartsMoveToCloset;
	// 新しいコイン設置画面へ移動
	public Action CallbackChangeToCoinShop;
	public Action CallbackChangeToAvatarEquipment;

	// リポジトリ以下のパーツのコントロール
	private EaAvatarPartsBoxBgController bgCtrl = null;

	// パーツ情報ウィンドウ
	EaAvatarPartsInfoWindow partsInfoWindow = null;
	// パーツ売却ウィンドウ
	EaAvatarPartsBoxSaleWindow saleWindow = null;
	// パーツ移動確認ウィンドウ
	EaAvatarPartsBoxSelectedRepositoryWindow selectedRepositoryWindow = null;
	// ロードウィンドウ
	EaAvatarPartsBoxLoadingWindow loadingWindow = null;
	// メッセージウィンドウ
	EaAvatarMessageWindow messageWindow = null;

	/// <summary>
	/// A non-empty value means a clip is in flight and its end callback is still owed;
	/// UpdateWaitAnimation resets it to empty once the clip stops.
	/// </summary>
	private string playingAnimeName = string.Empty;
	/// <summary>
	/// The tab is always in the Clothes main category; only the index varies, starting at 0 in
	/// Start.
	/// </summary>
	private EaAvatarBaseUtility.TabInfo selectedTabInfo;

	// 再生中アニメーション終了時コールバック
	private Action callbackEndAnimation = null;


	//=========================================================
	// MonoBehaviour
	//=========================================================
	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		// パーツ情報ウィンドウ
		if (partsInfoWindow == null)
		{
			// Each window is created only if none has been assigned yet, so Start never makes a
			// duplicate.
			GameObject go = PrefabTools.Instantiate(PREFAB_PARTS_INFO_WINDOW, this.transform.parent, /*互換性あり*/true);
			partsInfoWindow = go.GetComponent<EaAvatarPartsInfoWindow>();
		}

		// パーツ売却ウィンドウ
		if (saleWindow == null)
		{
			GameObject go = PrefabTools.Instantiate(PREFAB_PARTS_SALE_WINDOW, this.transform.parent, /*互換性あり*/true);
			saleWindow = go.GetComponent<EaAvatarPartsBoxSaleWindow>();
		}

		// リポジトリ確認ウィンドウ
		if (selectedRepositoryWindow == null)
		{
			GameObject go = PrefabTools.Instantiate(PREFAB_REPOSITORY_SELECTED_WINDOW, this.transform.parent, /*互換性あり*/true);
			selectedRepositoryWindow = go.GetComponent<EaAvatarPartsBoxSelectedRepositoryWindow>();
		}

		// 選択中タブ情報初期化
		selectedTabInfo = EaAvatarBaseUtility.GetTabInfo(EaAvatarBaseUtility.MainTabCategory.Clothes, 0);

		// クロゼット設置時のみ、使用するので初期化しておく
		if (tabClosetGroup != null)
		{
			// Both tab groups feed the same handler, because only one group is visible at a time.
			tabClosetGroup.SetCallbackSelected(OnSelectedTab);
		}
		if (tabRepositoryGroup != null)
		{
			tabRepositoryGroup.SetCallbackSelected(OnSelectedTab);
		}
		if (sortGroupUI != null)
		{
			sortGroupUI.SetCallbackSelected( OnSelectedItemSort );
		}

		if (repositoryPopMenu != null)
		{
			// Start ends by calling ChangeClosetMode, which sets the panels, the mode and an empty
			// selection before any refresh runs.
			repositoryPopMenu.SetCallbackedClose(OnCloseRepositoryPopMenu);
		}

		// 初期モードをクロゼットにしておく
		ChangeClosetMode();
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		// Update does nothing besides polling for the end of a mode-change clip.
		UpdateWaitAnimation();
	}

	/// <summary>
	/// オブジェクトの破棄
	/// </summary>
	public void Destroy()
	{
		// Passing gameObject selects the static UnityEngine.Object.Destroy(Object) overload rather
		// than this parameterless method, so the call does not recurse.
		Destroy( this.gameObject );
	}

	//=========================================================
	// メソッド
	//=========================================================
	/// <summary>
	/// メニュー開始処理
	/// </summary>
	public void StartMenu()
	{
		// scrollUI receives the current tab before its callbacks are attached; from then on, every
		// scroll view refresh runs UpdateInfo through OnUpdatedScrollView.
		if (scrollUI != null)
		{
			scrollUI.SetSelectedTab(selectedTabInfo);
			scrollUI.SetCallbackUpdated(OnUpdatedScrollView);
			scrollUI.callbackOnLoad = OnLoadStartScrollView;
			scrollUI.callbackOnEnd = OnLoadEndScrollView;
		}
		UpdateMenu();
	}

	/// <summary>
	/// ロードウィンドウのセット
	/// </summary>
	public void SetLoadingWidnow(EaAvatarPartsBoxLoadingWindow window)
	{
		loadingWindow = window;
	}

	public void SetMessageWindow(EaAvatarMessageWindow window)
	{
		messageWindow = window;
	}

	public void SetBgController( EaAvatarPartsBoxBgController _bgCtrl )
	{
		bgCtrl = _bgCtrl;
	}

	/// <summary>
	/// メニュー更新処理
	/// </summary>
	public void UpdateMenu()
	{
		// タブ再取得
		if (scrollUI != null)
		{
			// Refreshes the scroll list for the current tab and sort, then the confirm window's
			// info, then this menu's labels.
			scrollUI.UpdateSelectedTab();
		}

		if (selectedRepositoryWindow != null)
		{
			selectedRepositoryWindow.UpdateInfo();
		}

		UpdateInfo();
	}

	/// <summary>
	/// 情報の更新
	/// </summary>
	private void UpdateInfo()
	{
		if (closetCountLabel != null)
		{
			// Both closet labels are re-read from AvatarPartsBoxData on every call.
			closetCountLabel.text = AvatarPartsBoxData.GetClosetInfo().GetCountLabelText();
		}
		if (closetBlankCountLabel != null)
		{
			closetBlankCountLabel.text = AvatarPartsBoxData.GetClosetInfo().GetSpaceCount().ToString();
		}

		// 選択中のリポジトリを取得する
		int selected = AvatarPartsBoxData.SelectedRepository;
		// If the selected repository has no info, both repository labels keep their old text; they
		// are written only when both labels exist.
		AvatarPartsBoxData.BoxInfo boxInfo = AvatarPartsBoxData.GetRepositoryInfoAt(selected);
		if (boxInfo != null)
		{
			if (repositoryNameLabel != null && repositoryCountLabel != null)
			{
				repositoryNameLabel.text = boxInfo.GetNameLabelText();
				repositoryCountLabel.text = boxInfo.GetCountLabelText();
			}
		}

		if (coinPlateButton != null)
		{
			// This branch calls shopButton, closetButton, repositoryButton, avatarEquipButton and
			// both plate buttons without null checks, so all of them must be assigned whenever
			// coinPlateButton is.
			if (AvatarPartsBoxData.GetSelectedPartsCount() > 0)
			{
				shopButton.SetEnabled(false);
				closetButton.SetEnabled(false);
				repositoryButton.SetEnabled(false);
				avatarEquipButton.SetEnabled(false);
				// Visible in any case, but disabled as soon as one selected part is not for sale.
				coinPlateButton.SetActiveWithEnabled(true, AvatarPartsBoxData.HasSelectedNotSaleParts() == false);

				if (AvatarPartsBoxData.CurrentScreenMode == AvatarPartsBoxData.ScreenMode.Closet)
				{
					// リポジトリボタン
					repositoryPlateButton.SetActive(true);
				}
				else
				{
					// クロゼットボタン表示
					closetPlateButton.SetActive(true);
				}
			}
			else
			{
				// 売却ボタン非表示
				shopButton.SetEnabled(true);
				closetButton.SetEnabled(true);
				repositoryButton.SetEnabled(true);
				avatarEquipButton.SetEnabled(true);
				coinPlateButton.SetActive(false);
				repositoryPlateButton.SetActive(false);
				closetPlateButton.SetActive(false);
			}
		}

		if (coinCountLabel != null)
		{
			// Shows the coin count followed by the localized unit word; a count of 120 becomes
			// "120" plus that word.
			string labelText = AvatarPartsBoxData.Coin.ToString() + Torteza.Localize.GetWord("avatar_coin_credit");
			coinCountLabel.text = labelText;
		}

		if (repositoryBlankCountLabel != null)
		{
			repositoryBlankCountLabel.text = AvatarPartsBoxData.GetSpacePartsCountByRepository().ToString();
		}
	}

	/// <summary>
	/// クロゼットモード変更
	/// </summary>
	private void ChangeClosetMode()
	{
		// In closet mode the closet header and the repository footer show, while their
		// counterparts and both plate buttons hide. The selection is cleared so parts picked in
		// the other mode do not carry over.
		titleLabel.text = Torteza.Localize.GetWord("avatar_closet_name");

		closetTopParentObject.SetActive(true);
		closetButtomParentObject.SetActive(false);

		closetPlateButton.SetActive(false);

		repositoryTopParentObject.SetActive(false);
		repositoryButtomParentObject.SetActive(true);

		repositoryPlateButton.SetActive(false);
		AvatarPartsBoxData.CurrentScreenMode = AvatarPartsBoxData.ScreenMode.Closet;
		AvatarPartsBoxData.ClearSelectedParts();
	}

	/// <summary>
	/// リポジトリモード変更
	/// </summary>
	private void ChangeRepositoryMode()
	{
		// This mirrors ChangeClosetMode: the repository header and closet footer show, and the
		// selection is cleared here too.
		titleLabel.text = Torteza.Localize.GetWord("avatar_repository_name");

		closetTopParentObject.SetActive(false);
		closetButtomParentObject.SetActive(true);

		closetPlateButton.SetActive(false);

		repositoryTopParentObject.SetActive(true);
		repositoryButtomParentObject.SetActive(false);

		repositoryPlateButton.SetActive(false);
		AvatarPartsBoxData.CurrentScreenMode = AvatarPartsBoxData.ScreenMode.Repository;
		AvatarPartsBoxData.ClearSelectedParts();
	}

	/// <summary>
	/// アニメーション再生
	/// </summary>
	/// <param name="name">The name.</param>
	/// <param name="callback">The callback.</param>
	private void PlayAnimation(string name, Action callback)
	{
		// Any pending end callback is replaced, so only the most recent clip's callback will fire.
		playingAnimeName = name;
		//アニメーションを取得して再生する
		animation.Play(playingAnimeName);
		callbackEndAnimation = callback;
	}

	/// <summary>
	/// アニメーション再生中に処理させないように、まてボウヤをいれる
	/// </summary>
	private void UpdateWaitAnimation()
	{
		// The end callback fires once, on the first frame the named clip is no longer playing;
		// clearing the name afterwards stops further polling.
		if (!string.IsNullOrEmpty(playingAnimeName) && !animation.IsPlaying(playingAnimeName))
		{
			// 再生が終了したらコールバックを受け取る
			if (callbackEndAnimation != null)
			{
				callbackEndAnimation();
				callbackEndAnimation = null;
			}

			playingAnimeName = string.Empty;
		}
	}

	//=========================================================
	// コールバック
	//=========================================================
	/// <summary>
	/// 選択タブが選ばれた
	/// </summary>
	/// <param name="group"></param>
	/// <param name="index"></param>
	private void OnSelectedTab(EaTabButtonGroup group, int index)
	{
		// The same index is mapped into the Clothes category. Picking the tab that is already
		// shown does nothing: no refresh and no sound.
		selectedTabInfo = EaAvatarBaseUtility.GetTabInfo(EaAvatarBaseUtility.MainTabCategory.Clothes, index);
		if( scrollUI != null && !scrollUI.IsSameTabInfo( selectedTabInfo ) )
		{
			scrollUI.SetSelectedTab(selectedTabInfo);
			UpdateMenu();

			CntlAudio.GetInstance().PlaySeBasicOn();
		}
	}

	/// <summary>
	/// ソートが選択された
	/// </summary>
	/// <param name="index"></param>
	private void OnSelectedItemSort( int index )
	{
		// The sort choice is stored globally under the ClothesBox sort type, so the scroll view
		// picks it up on refresh.
		AvatarPartsBoxData.CurrentSortCategoryType = EaAvatarBaseUtility.GetSortCategory(EaAvatarBaseUtility.SortTabType.ClothesBox, index);
		if (scrollUI != null)
		{
			scrollUI.UpdateSelectedTab();
			CntlAudio.GetInstance().PlaySeBasicOn();
		}
	}

	/// <summary>
	/// スクロールビューが更新終了した
	/// </summary>
	private void OnUpdatedScrollView()
	{
		// Keeps labels and button states in step with selection changes made inside the scroll
		// view.
		UpdateInfo();
	}

	/// <summary>
	/// スクロールビュー読み込み開始
	/// </summary>
	private void OnLoadStartScrollView()
	{
		if (loadingWindow != null)
		{
			// The loading window is optional; without one, loads run with no indicator.
			loadingWindow.Open(Torteza.Localize.GetWord("message_loading") );
		}
	}

	/// <summary>
	/// スクロールビュー読み込み終了
	/// </summary>
	private void OnLoadEndScrollView()
	{
		if (loadingWindow != null)
		{
			loadingWindow.Close();
		}
	}

	// 売却ボタンが押された
	public void OnSaleParts()
	{
		if (saleWindow != null)
		{
			// Sale flow: choice 0 in the sale window opens a red OK/Cancel confirm, and choice 0
			// there invokes CallbackStartPartsSale. Any other choice in the sale window just
			// closes it.
			saleWindow.callbackSelected = OnSelectedSaleWindow;
			saleWindow.Open();

			// セレクト音
			CntlAudio.GetInstance().PlaySeBasicOn();
		}
	}

	// アバターの着せ替え画面へ移動
	public void OnMoveToAvatarEquipment()
	{
		// セレクト音
		CntlAudio.GetInstance().PlaySeBasicOn();

		if (CallbackChangeToAvatarEquipment != null)
		{
			CallbackChangeToAvatarEquipment();
		}
	}

	// 新しいコイン設置画面へ移動
	public void OnMoveToCoinShop()
	{
		// セレクト音
		CntlAudio.GetInstance().PlaySeBasicOn();

		if (CallbackChangeToCoinShop != null)
		{
			CallbackChangeToCoinShop();
		}
	}

	/// <summary>
	/// 売却ウィンドウの選択時コールバック
	/// </summary>
	/// <param name="index"></param>
	private void OnSelectedSaleWindow(int index)
	{
		switch (index)
		{
			case 0:

				if (messageWindow != null)
				{
					// The result is handled in OnSelectedSaleConfirm; the sale window stays open
					// underneath.
					messageWindow.Open(Torteza.Localize.GetWord("avatar_sale_confirm_retry"), EaAvatarMessageWindow.WindowType.OkAndCancelRed, OnSelectedSaleConfirm);
				}

				break;

			default:

				saleWindow.Close();
				break;
		}
	}

	private void OnSelectedSaleConfirm(int index)
	{
		switch (index)
		{
			case 0:

				if (CallbackStartPartsSale != null)
				{
					CallbackStartPartsSale();
				}

				// Only the confirmed path closes the sale window; a cancel returns to it.
				saleWindow.Close();
				break;

			default:
				break;
		}

		// The confirm window closes on every answer.
		messageWindow.Close();
	}

	/// <summary>
	/// 移動ボタンが押された
	/// </summary>
	public void OnMovePartsToRepository()
	{
		if (selectedRepositoryWindow != null)
		{
			// セレクト音
			CntlAudio.GetInstance().PlaySeBasicOn();

			// The OK/Cancel answer comes back to OnSelectedMoveToRepositoryWindow.
			selectedRepositoryWindow.Open(Torteza.Localize.GetWord("avatar_move_repository"), EaAvatarMessageWindow.WindowType.OkAndCancel, OnSelectedMoveToRepositoryWindow);
		}
	}

	/// <summary>
	/// クロゼットへの移動ボタンを押した
	/// </summary>
	public void OnMovePartsToCloset()
	{
		// セレクト音
		CntlAudio.GetInstance().PlaySeBasicOn();

		if (CallbackStartPartsMoveToCloset != null)
		{
			CallbackStartPartsMoveToCloset();
		}
	}

	/// <summary>
	/// クロゼットモードへ変更
	/// </summary>
	public void OnChangeModeCloset()
	{
		// セレクト音
		CntlAudio.GetInstance().PlaySeBasicOn();

		// The panels do not swap yet: the clip plays with the list hidden, and OnEndChangeToCloset
		// performs the actual mode change when it ends.
		PlayAnimation(ANIME_MOVE_TO_CLOSET, OnEndChangeToCloset);

		// scrollUIを非表示にしておく
		scrollUI.gameObject.SetActive(false);

		// タブグループのタブを合わせておく(同じタグ情報は無視するかも)
		tabClosetGroup.SetSelectedIndex(tabRepositoryGroup.GetSelectedIndex());

		if( bgCtrl != null )
		{
			bgCtrl.Change( EaAvatarPartsBoxBgController.BgNumber.Bg0 );
		}
	}

	/// <summary>
	/// リポジトリモードへ変更
	/// </summary>
	public void OnChangeModeRepository()
	{
		// セレクト音
		CntlAudio.GetInstance().PlaySeBasicOn();

		// This mirrors OnChangeModeCloset, with the Bg1 background and repository-mode completion.
		PlayAnimation(ANIME_MOVE_TO_REPOSITORY, OnEndChangeToRepository);

		// scrollUIを非表示にしておく
		scrollUI.gameObject.SetActive(false);

		// タブグループのタブを合わせておく(同じタグ情報は無視するかも)
		tabRepositoryGroup.SetSelectedIndex(tabClosetGroup.GetSelectedIndex());

		if (bgCtrl != null)
		{
			bgCtrl.Change(EaAvatarPartsBoxBgController.BgNumber.Bg1);
		}
	}

	/// <summary>
	/// リポジトリ選択ウィンドウの選択時コールバック
	/// </summary>
	/// <param name="index"></param>
	private void OnSelectedMoveToRepositoryWindow(int index)
	{
		switch (index)
		{
			case 0:

				if (CallbackStartPartsMoveToRepository != null)
				{
					// The destination is whichever repository is selected when OK is pressed.
					int repo = AvatarPartsBoxData.SelectedRepository;
					CallbackStartPartsMoveToRepository(repo);
				}
				break;

			default:
				break;
		}

		// The confirm window closes on both OK and Cancel.
		selectedRepositoryWindow.Close();
	}

	/// <summary>
	/// リポジトリ選択ポップメニューを表示
	/// </summary>
	public void OnSelectedPopRepositoryMenu()
	{
		if (repositoryPopMenu != null)
		{
			// セレクト音
			CntlAudio.GetInstance().PlaySeBasicOn();

			// The button toggles the menu. When opening, the list gets a blank entry, then
			// repositories 1 through N, then a blank entry, so list position i matches repository
			// i when every info exists.
			if (repositoryPopMenu.IsOpened())
			{
				repositoryPopMenu.Close();
			}
			else
			{
				repositoryPopMenu.StartCustomMenuItem();
				int repositoryNum = AvatarPartsBoxData.GetRepositoryCount();
				for (int i = 1; i <= repositoryNum; ++i)
				{
					AvatarPartsBoxData.BoxInfo boxInfo = AvatarPartsBoxData.GetRepositoryInfoAt(i);
					if (boxInfo != null)
					{
						string strItemName = boxInfo.GetNameLabelText();
						string strCountText = boxInfo.GetCountLabelText();
						repositoryPopMenu.AddMenuItem(strItemName, strCountText);
					}
				}
				repositoryPopMenu.FixCustomMenuItem();
				// Opens scrolled to the selected repository; closing later reports the position
				// under the view to OnCloseRepositoryPopMenu.
				repositoryPopMenu.Open(AvatarPartsBoxData.SelectedRepository);
			}
		}
	}

	/// <summary>
	/// リポジトリ選択ポップメニューを閉じた
	/// </summary>
	private void OnCloseRepositoryPopMenu(int selectedIndex)
	{
		// Reopening and closing on the same repository changes nothing. A different one switches
		// repository, drops the current selection and refreshes.
		if (AvatarPartsBoxData.SelectedRepository != selectedIndex)
		{
			// セレクト音
			CntlAudio.GetInstance().PlaySeBasicOn();
			AvatarPartsBoxData.SelectedRepository = selectedIndex;
			AvatarPartsBoxData.ClearSelectedParts();

			UpdateMenu();
		}
	}

	/// <summary>
	/// クロゼットモードへの変更が終わったら呼ばれる、タブ情報の情報取得をすると動かなくなるので代わりに情報取得を行う
	/// </summary>
	private void OnEndChangeToCloset()
	{
		// gamobject を表示
		scrollUI.gameObject.SetActive(true);

		// The scroll view is reactivated before ChangeClosetMode and UpdateMenu, so the refresh
		// runs on an active list.
		ChangeClosetMode();// モード変更
		UpdateMenu();
	}

	/// <summary>
	/// リポジトリモードへの変更が終わったら呼ばれる、タブ情報の取得をすると動かなくなるので代わりに情報取得を行う
	/// </summary>
	private void OnEndChangeToRepository()
	{
		// gamobject を表示
		scrollUI.gameObject.SetActive(true);

		// This uses the same order as OnEndChangeToCloset, for repository mode.
		ChangeRepositoryMode();// モード変更
		UpdateMenu();
	}
}

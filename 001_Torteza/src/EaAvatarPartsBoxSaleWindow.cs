/*
 * Shows a confirmation window for selling the parts selected in the parts box. Open reads the coin
 * count, sale total, selected parts and current sex from AvatarPartsBoxData, fills the message and
 * coin labels, places OK on the left and Cancel on the right, and starts loading an icon for each
 * part. Icons that are already loaded are applied at once; pending loaders are kept and polled
 * every frame by Update. A button press passes the button's index to callbackSelected, or closes
 * the window when no callback is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// パーツBOXで選択中パーツを買取りレベル選択ウインドウ
public class EaAvatarPartsBoxSaleWindow : EaAvatarBaseWindow
{
	// テキストラベル
	public UILabel[] labelMessages;

	// アイコンテクスチャ
	public UITexture[] iconTextures;

	// 買取りラベル
	public UILabel[] saleLabels;

	// ボタンオブジェクト
	public GameObject[] buttonGameObjs;

	// ボタン選択コールバック
	public Action<int> callbackSelected;

	// ボタンスプライト名
	static string SPRITE_NAME_BASE_BUTTON = "sysmsg_btn";
	static string SPRITE_NAME_RED_BUTTON  = "sysmsg_btn_red";

	// ボタン位置
	protected static Vector3 BUTTON_LEFT_POSITION_X   = new Vector3(-115.0f, 0.0f, 0.0f);
	protected static Vector3 BUTTON_CENTER_POSITION_X = new Vector3(0.0f, 0.0f, 0.0f);
	protected static Vector3 BUTTON_RIGHT_POSITION_X  = new Vector3(115.0f, 0.0f, 0.0f);

	// ボタンラベルリスト
	private List<UILabel> buttonLabelList = new List<UILabel>();
	public UISprite[] buttonSprites;


	// ローダーハッシュ
	private Dictionary<EaNativeIconLoader, UITexture> iconLoaderTable = new Dictionary<EaNativeIconLoader, UITexture>();

	// 同一ローダーを共有する追加スロット
	private List<KeyValuePair<EaNativeIconLoader, UITexture>> iconLoaderSharedList = new List<KeyValuePair<EaNativeIconLoader, UITexture>>();

	// 初期処理
	void Awake()
	{
		// 基本処理
		Initialize();

		// ラベルリストを構築
		foreach (UISprite rButton in buttonSprites) {
			// A label is collected only when the sprite has a child UILabel, so list positions
			// match buttonSprites only if every sprite has one; Open uses entries 0 and 1.
			UILabel rLabel = rButton.GetComponentInChildren<UILabel>();
			if (rLabel != null) {
				buttonLabelList.Add(rLabel);
			}
		}
	}

	/// <summary>
	/// Runs after Awake has built the label list, so the window starts hidden until Open.
	/// </summary>
	private void Start()
	{
		// ウィンドウは非表示
		gameObject.SetActive(false);
	}

	// 更新処理
	private void Update()
	{
		// ウインドウ更新
		UpdateWindow();

		// ローダーの処理
		UpdateLoader();
	}

	// ローダーの更新処理
	private void UpdateLoader()
	{
		// Finished loaders are gathered first and removed after the loop, because removing from a
		// Dictionary while enumerating it throws.
		List<EaNativeIconLoader> rListRemove = new List<EaNativeIconLoader>();
		foreach (KeyValuePair<EaNativeIconLoader, UITexture> rKeyValue in iconLoaderTable) {
			var rLoader = rKeyValue.Key;
			if (rLoader.IsDone()) {
			var rIconTexture  = rKeyValue.Value;

				// 読込済みならテクスチャをセットして削除リストに登録
				rIconTexture.material    = rLoader.GetMaterial();
				rIconTexture.mainTexture = rLoader.GetTexture();
				rListRemove.Add(rLoader);
			}
		}
		foreach (var rRemoveItem in rListRemove) {
			// ハッシュから削除
			iconLoaderTable.Remove(rRemoveItem);
		}
		// Shared slots are applied and removed in one pass, so a slot waiting on the same loader
		// as a table entry gets its texture in the same frame.
		iconLoaderSharedList.RemoveAll(rPair => {
			if (!rPair.Key.IsDone()) {
				return false;
			}
			rPair.Value.material    = rPair.Key.GetMaterial();
			rPair.Value.mainTexture = rPair.Key.GetTexture();
			return true;
		});
	}

	// OpenWindow実行
	public override void Open()
	{	
		// 所持コイン数を取得
		int coin = AvatarPartsBoxData.Coin;

		// 性別を取得
		Torteza.ea.CharInfo.Sexs sexs = AvatarPartsBoxData.GetCurrentSexs();

		// 合計売却対象価格を取得
		long salePrice = AvatarPartsBoxData.GetSelectedPartsPriceSale();

		// 表示中パーツのリストを取得
		List<AvatarInfo.PartsInfo> curParts = AvatarPartsBoxData.GetSelectedPartsList();

		// アイコンをクリア
		foreach (var rIcon in iconTextures) {
			rIcon.material    = null;
			rIcon.mainTexture = null;
		}
		// Clearing both collections drops pending loads from an earlier Open, so old icons are not
		// written into reused slots.
		iconLoaderTable.Clear();
		iconLoaderSharedList.Clear();
		// Sexs is treated as 1-based; for example, a value of 2 selects icon info at index 1.
		int nSexIndex = (int)sexs - 1;
		EaAvatarPartsIconManager iconManager = EaAvatarPartsIconManager.GetInstance();
		// iconTextures needs at least as many slots as selected parts, because slot i is indexed
		// directly.
		for (var i = 0; i < curParts.Count; i++) {
			// パーツ情報を取得
			AvatarInfo.PartsInfo parts = curParts[i];

			// パーツスロット位置情報
			var rTexture = iconTextures[i];

			// アイコン情報
			AvatarInfo.IconInfo rIconInfo = parts.GetIconInfoAt(nSexIndex);

			// 画像ファイル名導出
			string iconFullPath = ImageIconPathTable.GetInstance().GetIconFullPath(rIconInfo.PatternNumber, rIconInfo.FileName);

			// イメージファイル読込み開始
			EaNativeIconLoader rLoader = iconManager.LoadTexture(iconFullPath);
			if (rLoader.IsDone()) {

				// 読込済なら、テクスチャ更新
				rTexture.material    = rLoader.GetMaterial();
				rTexture.mainTexture = rLoader.GetTexture();

			} else {

				// ハッシュに登録
				if (iconLoaderTable.ContainsKey(rLoader)) {
					// A dictionary key holds only one texture, so a second part that gets the same
					// loader has its slot tracked here instead.
					iconLoaderSharedList.Add(new KeyValuePair<EaNativeIconLoader, UITexture>(rLoader, rTexture));
				} else {
					iconLoaderTable.Add(rLoader, rTexture);
				}
			}
		}

		// 売却メッセージ生成
		string msg = string.Format(Torteza.Localize.GetWord("avatar_sale_confirm_1"), curParts.Count);
		labelMessages[0].text = msg;

		// 価格メッセージ生成
		string priceMsg = string.Format(Torteza.Localize.GetWord("avatar_sale_confirm_2"), salePrice);
		labelMessages[1].text = priceMsg;

		// 確認メッセージ生成
		string confirmMsg = Torteza.Localize.GetWord("avatar_sale_confirm_3");
		labelMessages[2].text = confirmMsg;

		// 現有コイン数を表示
		string hasCoinMsg = string.Format(Torteza.Localize.GetWord("avatar_sale_price_text"), coin);
		saleLabels[0].text = hasCoinMsg;

		// 売却後のコイン数を表示
		string sumCoin = (coin + salePrice).ToString();
		// The addition widens coin to long; for example, 500 coins plus a sale price of 120 shows
		// 620.
		saleLabels[1].text = sumCoin;

		// OKボタンのテキスト
		buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
		buttonGameObjs[0].SetActive(true);
		buttonLabelList[0].text = Torteza.Localize.GetWord("message_ok");

		// CANCELボタンのテキスト
		buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
		buttonGameObjs[1].SetActive(true);
		buttonLabelList[1].text = Torteza.Localize.GetWord("message_cancel");

		// 表示状態に遷移
		base.Open();
	}

	// ボタン押下処理
	public void OnSelected(GameObject gameObj)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();

		// インデックスを取得
		int nIdx = 0;
		// nIdx ends at the pressed object's position, or at buttonGameObjs.Length if nothing
		// matches; pressing Cancel, placed at index 1, passes 1.
		foreach (GameObject rBtnItem in buttonGameObjs) {
			if (gameObj == rBtnItem) {
				break;
			}
			nIdx++;
		}

		// コールバック実行
		if (callbackSelected != null) {
			callbackSelected(nIdx);
		
		// ウィンドウを閉じる
		} else {
			Close();
		}
	}

	// ウィンドウを閉じる時の処理
	public void OnClose()
	{
	}
}

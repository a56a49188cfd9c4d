/*
 * Shows a shared message box with one or two localized buttons and reports which one was pressed.
 * Start hides the window and registers it as the instance that GetInstance returns, and OnDestroy
 * clears it. Open writes the message lines and resets every button to hidden with the base sprite.
 * It then lays out and labels the buttons for the window type and stores the callback. OnSelected
 * turns the clicked button into its array index and passes that to the callback, or closes the
 * window when there is no callback.
 */
using UnityEngine;

/// <summary>
/// アバター共通メッセージ
/// </summary>
public class EaAvatarMessageWindow : EaAvatarBaseWindow
{
	/// <summary>
	/// ウインドウタイプ
	/// </summary>
	public enum WindowType : int
	{
		OK = 0,			// 確認ボタンのみのウインドウ
		YesNo,			// はい、いいえ選択ボタンのウインドウ.
		OkAndCancel,	// OK, Cancelボタンのウインドウ.
		OkAndCancelRed,	// OK, Cancelボタンの赤いウインドウ.
		SaveConfirm,	// 変更を保存の確認用のウインドウ.
		ExitConfirm,	// アバター組立場から出るときの赤いウインドウ.
	}
	public UILabel[]        labelMessages;      // メッセージ表示ラベル
	public GameObject[]     buttonGameObjs;     // 選択ボタンのUIオブジェクト
	public System.Action<int>   callbackSelected;   // ボタン押下時のコールバック関数

	public static string	SPRITE_NAME_BASE_BUTTON      = "sysmsg_btn";     // メッセージウインドウ用ボタンのスプライト名.
	public static string	SPRITE_NAME_RED_BUTTON       = "sysmsg_btn_red"; // メッセージウインドウ用ボタン(赤色)のスプライト名.
	protected static Vector3 BUTTON_LEFT_POSITION_X      = new Vector3(-115, 0, 0);  // 左ボタンのarray位置.
	protected static Vector3 BUTTON_CENTER_POSITION_X    = new Vector3(0, 0, 0);     // 中央ボタンのarray位置.
	protected static Vector3 BUTTON_RIGHT_POSITION_X     = new Vector3(115, 0, 0);   // 右側ボタンのarray位置.
	public UISprite[]   buttonSprites; 

	// =========================================================

	private static EaAvatarMessageWindow instance = null;

	/// <summary>
	/// 本クラスのインスタンス取得
	/// </summary>
	/// <returns></returns>
	public	static EaAvatarMessageWindow	GetInstance()
	{
		// Null until an instance has run Start, and null again after it is destroyed.
		return instance;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	void Awake()
	{
		Initialize();
	}
	
	protected override void Initialize()
	{
		base.Initialize();

		if (buttonGameObjs != null && buttonGameObjs.Length > 0) {
			// buttonSprites[i] is the sprite of buttonGameObjs[i], so one index addresses both.
			// With no buttons, the array keeps whatever it already held.
			buttonSprites = new UISprite[buttonGameObjs.Length];
			for (int i = 0; i < buttonSprites.Length; i ++)
			{
				buttonSprites[i] = buttonGameObjs[i].GetComponent<UISprite>();
			}
		}
	}

	/// <summary>
	/// 開始
	/// </summary>
	void Start()
	{
		this.gameObject.SetActive(false);
		instance = this;
	}

	/// <summary>
	/// 破棄
	/// </summary>
	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// メッセージウインドウを開く
	/// </summary>
	/// <param name="_message">表示するメッセージ.</param>
	/// <param name="_windowType">ウインドウタイプ</param>
	/// <param name="_callback">ボタン押下時のコールバック</param>
	public void Open(string _message, WindowType _windowType, System.Action<int> _callback = null)
	{
		Open(new string[] { _message }, _windowType, _callback);
	}

	/// <summary>
	/// メッセージウインドウを開く
	/// </summary>
	/// <param name="_message">表示するメッセージ配列.</param>
	/// <param name="_windowType">ウインドウタイプ</param>
	/// <param name="_callback">ボタン押下時のコールバック</param>
	public void Open(string[] _message, WindowType _windowType, System.Action<int> _callback = null)
	{
		base.Open();
		// Message i goes to labelMessages[i], so there must be at least as many labels as lines.
		// Labels beyond the message count keep their earlier text.
		for (int i = 0; i < _message.Length; i ++)
		{
			this.labelMessages[i].text = _message[i];
		}
		
		// The reset must come first. SetUpButton only turns buttons on and colours button 0 red,
		// so without the reset a red sprite or a second button from an earlier window would
		// remain.
		this.SetupDefaultButton();
		this.SetUpButton(_windowType);
		
		this.callbackSelected = _callback;
		
		// OnOpenWindow runs after labels, buttons and callback are all set, so subclasses see the
		// finished layout.
		this.OnOpenWindow();
	}

	/// <summary>
	/// コンファームボタンの有無をセットアップ
	/// </summary>
	/// <param name="_windowType"> ウインドウタイプ </param>
	protected void SetUpButton(WindowType _windowType)
	{
		switch(_windowType)
		{
		// A single centred button, reported as index 0.
		case WindowType.OK :
			// Okボタンを中央に表示
			buttonGameObjs[0].transform.localPosition = BUTTON_CENTER_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_ok");
			
			break;

		// はい、いいえ
		case WindowType.YesNo :
			// Two-button types put button 0 on the left at x −115 and button 1 on the right at x
			// 115. The callback therefore gets 0 for yes/OK and 1 for no/cancel.
			buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_yes");
			
			buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			buttonGameObjs[1].SetActive(true);
			this.GetLabel(this.buttonGameObjs[1]).text = Torteza.Localize.GetWord("message_no");
			break;
			
			// Ok, Cancelボタン.
		case WindowType.OkAndCancel :
			buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_ok");
			
			buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			buttonGameObjs[1].SetActive(true);
			this.GetLabel(this.buttonGameObjs[1]).text = Torteza.Localize.GetWord("message_cancel");
			break;
		
			// OK、Cancelボタンの赤色ボタンァ.
		case WindowType.OkAndCancelRed :
			// Only the left button turns red; the right one keeps the base sprite from the reset.
			buttonSprites[0].spriteName = SPRITE_NAME_RED_BUTTON;
			buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_ok");
			
			buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			buttonGameObjs[1].SetActive(true);
			this.GetLabel(this.buttonGameObjs[1]).text = Torteza.Localize.GetWord("message_cancel");
			break;
			
			// アバタ部品保存確認ボタン.
		case WindowType.SaveConfirm :
			buttonSprites[0].spriteName = SPRITE_NAME_RED_BUTTON;
			buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_equipment_save_yes");
			
			buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			buttonGameObjs[1].SetActive(true);
			this.GetLabel(this.buttonGameObjs[1]).text = Torteza.Localize.GetWord("message_equipment_save_no");
			break;

			// アバタ部品組立場から出るときの確認ボタン.
		case WindowType.ExitConfirm :
			buttonSprites[0].spriteName = SPRITE_NAME_RED_BUTTON;
			buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			buttonGameObjs[0].SetActive(true);
			this.GetLabel(this.buttonGameObjs[0]).text = Torteza.Localize.GetWord("message_equipment_exit_yes");
			
			buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			buttonGameObjs[1].SetActive(true);
			this.GetLabel(this.buttonGameObjs[1]).text = Torteza.Localize.GetWord("message_equipment_exit_no");
			break;

		// Other types leave every button hidden.
		default :	
			break;
		}
	}

	/// <summary>
	/// ボタンをデフォルトの状態へ戻す
	/// </summary>
	private void SetupDefaultButton()
	{
		foreach (UISprite sprite in this.buttonSprites)
		{
			sprite.spriteName = SPRITE_NAME_BASE_BUTTON;
		}
		
		foreach (GameObject obj in this.buttonGameObjs)
		{
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// ラベルのを取得
	/// </summary>
	/// <param name="buttonObj"> ボタンオブジェクト </param>
	/// <returns></returns>
	protected UILabel GetLabel(GameObject buttonObj)
	{
		return buttonObj.GetComponentInChildren<UILabel>();
	}

	/// <summary>
	/// ボタン選択時
	/// </summary>
	/// <param name="gameObj"> 選択されたボタン </param>
	public void OnSelected(GameObject gameObj)
	{
        CntlAudio.GetInstance().PlaySeBasicOn();
		// index is the clicked object's position in buttonGameObjs. An object not in the array
		// gives buttonGameObjs.Length.
		var index = 0;
		foreach(var obj in buttonGameObjs)
		{
			if(gameObj == obj)
			{
				break;
			}
			index++;
		}

		// When there is a callback, the window stays open and closing is left to the caller.
		if (this.callbackSelected != null)
		{
			this.callbackSelected(index);
		}
		else
		{
			this.Close();
		}
	}

	/// <summary>
	/// ウインドウを開いた際の処理.
	/// </summary>
	public virtual void OnOpenWindow()
	{
	}
	
	public void OnClose()
	{
		this.Close();
        CntlAudio.GetInstance().PlaySeBasicOn();
	}
}

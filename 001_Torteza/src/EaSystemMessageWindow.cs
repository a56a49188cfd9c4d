using UnityEngine;

/// <summary>
/// システムメッセージウインドウ（ネイティブ画面共通）
/// One window at a time, opened and closed through the static methods. The buttons give the
/// callback their index: 0 is OK, 1 is Cancel.
/// </summary>
public class EaSystemMessageWindow : MonoBehaviour
{
	/// <summary>
	/// ウインドウタイプ
	/// </summary>
	public enum WindowType : int
	{
		OK = 0,			// 確認ボタンのみのウインドウ
		OkAndCancelRed,	// OK, Cancelボタンの赤いウインドウ.
	}

	public static string	SPRITE_NAME_BASE_BUTTON      = "sysmsg_btn";     // メッセージウインドウ用ボタンのスプライト名.
	public static string	SPRITE_NAME_RED_BUTTON       = "sysmsg_btn_red"; // メッセージウインドウ用ボタン(赤色)のスプライト名.

	/// <summary>
	/// Local x offsets for the buttons: -115 on the left, 0 in the centre and 115 on the right.
	/// </summary>
	protected static Vector3 BUTTON_LEFT_POSITION_X      = new Vector3(-115, -80, 0);
	protected static Vector3 BUTTON_CENTER_POSITION_X    = new Vector3(0, -80, 0);
	protected static Vector3 BUTTON_RIGHT_POSITION_X     = new Vector3(115, -80, 0);

	private const int BUTTON_NUM = 2;

	public UILabel				labelMessage;		// メッセージ表示ラベル
	public GameObject[]			buttonGameObjs;		// 選択ボタンのUIオブジェクト
	public UISprite[]			buttonSprites;
	public UILabel[]			buttonLabels;
	public System.Action<int>	callbackSelected;	// ボタン押下時のコールバック関数

	private static EaSystemMessageWindow instance = null;

	/// <summary>
	/// 開いているウインドウ（なければnull）
	/// </summary>
	public static EaSystemMessageWindow GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// メッセージウインドウを開く. With a callback the window stays open after a button, so the
	/// callback must close it; without one a button closes it.
	/// </summary>
	public static void Open(string message, WindowType windowType, System.Action<int> callback = null)
	{
		if (instance == null)
		{
			GameObject obj = new GameObject("EaSystemMessageWindow");
			Transform parent = WLNGUITools.GetDefaultAttachTransform();
			if (parent != null)
			{
				obj.transform.parent = parent;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
			}
			instance = obj.AddComponent<EaSystemMessageWindow>();
		}
		instance.Setup(message, windowType, callback);
	}

	/// <summary>
	/// メッセージウインドウを閉じる
	/// </summary>
	public static void Close()
	{
		if (instance != null)
		{
			instance.callbackSelected = null;
			instance.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public void Destroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		GameObject.Destroy(this.gameObject);
	}

	void Awake()
	{
		this.labelMessage = CreateChild<UILabel>(this.transform, "Message", Vector3.zero);

		this.buttonGameObjs = new GameObject[BUTTON_NUM];
		this.buttonSprites = new UISprite[BUTTON_NUM];
		this.buttonLabels = new UILabel[BUTTON_NUM];
		for (int i = 0; i < BUTTON_NUM; i++)
		{
			UISprite sprite = CreateChild<UISprite>(this.transform, "Button" + i, Vector3.zero);
			this.buttonSprites[i] = sprite;
			this.buttonGameObjs[i] = sprite.gameObject;
			this.buttonLabels[i] = CreateChild<UILabel>(sprite.transform, "Label", Vector3.zero);
			UIEventListener.Get(sprite.gameObject).onClick = OnSelected;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static T CreateChild<T>(Transform parent, string name, Vector3 localPosition) where T : Component
	{
		GameObject obj = new GameObject(name);
		obj.transform.parent = parent;
		obj.transform.localPosition = localPosition;
		obj.transform.localScale = Vector3.one;
		return obj.AddComponent<T>();
	}

	private void Setup(string message, WindowType windowType, System.Action<int> callback)
	{
		this.gameObject.SetActive(true);
		this.labelMessage.text = message;

		// Every button is reset first, so a red sprite left from an earlier type does not carry over.
		for (int i = 0; i < BUTTON_NUM; i++)
		{
			this.buttonSprites[i].spriteName = SPRITE_NAME_BASE_BUTTON;
			this.buttonGameObjs[i].SetActive(false);
		}

		switch (windowType)
		{
		case WindowType.OK:
			// Okボタンを中央に表示
			this.buttonGameObjs[0].transform.localPosition = BUTTON_CENTER_POSITION_X;
			this.buttonGameObjs[0].SetActive(true);
			this.buttonLabels[0].text = Torteza.Localize.GetWord("message_ok");
			break;

		case WindowType.OkAndCancelRed:
			// The red variant recolours only the left, confirming button.
			this.buttonSprites[0].spriteName = SPRITE_NAME_RED_BUTTON;
			this.buttonGameObjs[0].transform.localPosition = BUTTON_LEFT_POSITION_X;
			this.buttonGameObjs[0].SetActive(true);
			this.buttonLabels[0].text = Torteza.Localize.GetWord("message_ok");

			this.buttonGameObjs[1].transform.localPosition = BUTTON_RIGHT_POSITION_X;
			this.buttonGameObjs[1].SetActive(true);
			this.buttonLabels[1].text = Torteza.Localize.GetWord("message_cancel");
			break;
		}

		this.callbackSelected = callback;
	}

	/// <summary>
	/// ボタン選択時
	/// </summary>
	public void OnSelected(GameObject gameObj)
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		int index = System.Array.IndexOf(this.buttonGameObjs, gameObj);

		if (this.callbackSelected != null)
		{
			this.callbackSelected(index);
		}
		else
		{
			Close();
		}
	}
}

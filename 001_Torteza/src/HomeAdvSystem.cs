using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ホームADVシステム.
/// </summary>
public class HomeAdvSystem : MonoBehaviour {

	/// <summary>
	/// ルートオブジェクト.
	/// </summary>
	public GameObject rootGameObj;

	/// <summary>
	/// 背景オブジェクト.
	/// </summary>
	public GameObject bgObj;

	/// <summary>
	/// 閉じるボタンオブジェクト.
	/// </summary>
	public GameObject closeObj;

	/// <summary>
	/// 表示モード.
	/// </summary>
	public int mode = MODE_CHAT;

	/// <summary>
	/// モード：なし.
	/// </summary>
	private const int MODE_NONE = 0;

	/// <summary>
	/// モード：チャット.
	/// </summary>
	private const int MODE_CHAT = 1;

	/// <summary>
	/// モード：トーク.
	/// </summary>
	private const int MODE_TALK = 2;

	/// <summary>
	/// ロードエラーフラグ.
	/// </summary>
	protected bool isError;

	/// <summary>
	/// Gets a value indicating whether this is error.
	/// </summary>
	/// <returns><c>true</c> if this instance is error; otherwise, <c>false</c>.</returns>
	public bool IsError() { return isError; }

	/// <summary>
	/// 自動再生フラグ.
	/// </summary>
	protected bool isAutoPlay;

	/// <summary>
	/// トーク表示ステート.
	/// </summary>
	protected TalkState talkState;

	/// <summary>
	/// トーク表示ステート.
	/// </summary>
	protected enum TalkState {
		None = 0,
		OpenBg,
		Start,
		PlayingMessage,
		CloseTalk,
		CloseBg,
		End,	
	}

	/// <summary>
	/// トーク表示UI.
	/// </summary>
	protected HomeAdvTalkUI talkUi;

	/// <summary>
	/// チャット表示ステート.
	/// </summary>
	protected ChatState chatState;

	/// <summary>
	/// チャット表示ステート.
	/// </summary>
	protected enum ChatState {
		None = 0,
		Start,
		PlayingMessage,
		MoveMessage,
		End,	
	}

	/// <summary>
	/// ADV表示情報.
	/// </summary>
	protected HomeAdvInfo info = new HomeAdvInfo();

	/// <summary>
	/// 表示中のインデックス番号 (-1:表示していない場合).
	/// </summary>
	protected int currentIndex = -1;

	/// <summary>
	/// 初期化処理が完了したかどうか.
	/// </summary>
	protected bool isDone = true;

	/// <summary>
	/// メッセージUIリスト.
	/// </summary>
	protected List<HomeAdvMessageUI> messageUiList = new List<HomeAdvMessageUI>();

	/// <summary>
	/// 初期化.
	/// </summary>
	private void Start () {
		if (bgObj != null) {
			bgObj.SetActive(false);
		}
		if (closeObj != null) {
			closeObj.SetActive(false);
		}
	}

	/// <summary>
	/// 破棄処理.
	/// </summary>
	public void Destroy()
	{
		EaNpcDialogIconManager.GetInstance().ReleaseAll();
	}

	/// <summary>
	/// Jsonディレクトリパスを設定.
	/// </summary>
	/// <param name="path">パス.</param>
	public void SetJsonDirecitoryPath(string path)
	{
		jsonDirPath = path;
	}


	/// <summary>
	/// データを読み込み.
	/// </summary>
	/// <param name="pattern">パターン番号.</param>
	/// <param name="_isAutoPlay">自動再生フラグ.</param>
	public void Load (int pattern, bool _isAutoPlay) {
		// A positive pattern loads asynchronously and Update finishes it, while zero or below
		// loads the local sample at once, so isDone is already true and auto play never fires.
		if (pattern > 0) {
			info.LoadAsset(pattern, jsonDirPath);
			isDone = false;
			isError = false;
		} else {
			info.LoadLocalSample();
			isDone = true;
			isError = false;
		}
		isAutoPlay = _isAutoPlay;
	}
	private string jsonDirPath = string.Empty;

	/// <summary>
	/// 読み込み完了したかどうか.
	/// </summary>
	/// <returns><c>true</c> if this instance is done; otherwise, <c>false</c>.</returns>
	public bool IsDone() { return isDone; }

	/// <summary>
	/// 再生開始.
	/// </summary>
	public void Play() {
		if (rootGameObj.activeSelf == false) {
			rootGameObj.SetActive(true);
		}
		switch (mode) {
		case MODE_CHAT:
			InitializeModeChat();
			break;
		case MODE_TALK:
			InitializeModeTalk();
			break;
		default:
			InitializeModeChat();
			break;
		}
	}

	/// <summary>
	/// 再生中かどうか.
	/// </summary>
	/// <returns><c>true</c> if this instance is playing; otherwise, <c>false</c>.</returns>
	public bool IsPlaying()
	{
		switch (mode) {
		case MODE_CHAT:
			if (chatState == ChatState.End) {
				return false;
			}
			break;
		case MODE_TALK:
			if (talkState == TalkState.End) {
				return false;
			}
			break;
		default:
			return false;
		}
		return true;
	}

	/// <summary>
	/// チャットモード初期化.
	/// </summary>
	protected virtual void InitializeModeChat()
	{
		// Play can be called again, so earlier message objects are destroyed first to stop stacked
		// duplicates under the root.
		if (messageUiList.Count > 0) {
			foreach (var ui in messageUiList) {
				ui.Destroy();
			}
			messageUiList.Clear();
		}
		var rootPos = rootGameObj.transform.localPosition;
		rootPos.y = 0.0f;
		rootGameObj.transform.localPosition = rootPos;
		foreach(var info in this.info.messageList) {
			var no = messageUiList.Count;
			var prefabPath = GetUIPrefabPath();
			var instObj = PrefabTools.Instantiate(prefabPath, rootGameObj.transform, true);
			instObj.name = "message" + (no + 1);
			var messageUi = instObj.GetComponent<HomeAdvMessageUI>();
			messageUi.SetMessageInfo(info);
			// Messages stack downward one HEIGHT apart, so message n sits at y = -HEIGHT * n (with
			// HEIGHT 100, the third message is at -200).
			Vector3 pos = new Vector3(0.0f, -HomeAdvMessageUI.HEIGHT * no, 0.0f);
			messageUi.SetLocalPosition(pos);
			messageUiList.Add(messageUi);
		}
		currentIndex = 0;
		chatState = ChatState.Start;
	}

	/// <summary>
	/// トークモード初期化.
	/// </summary>
	protected virtual void InitializeModeTalk()
	{
		if (talkUi != null) {
			talkUi.Destroy();
			talkUi = null;
		}
		var prefabPath = GetUIPrefabPath();
		var instObj = PrefabTools.Instantiate(prefabPath, rootGameObj.transform, true);
		instObj.name = "talk";
		talkUi = instObj.GetComponent<HomeAdvTalkUI>();
		talkUi.SetLocalPosition(Vector3.zero);
		currentIndex = 0;
		
		talkState = TalkState.OpenBg;
		// Talk mode waits in OpenBg until the open tween calls OnCompleteOpenBg, which moves it to
		// Start.
		PlayOpenBg();
	}

	/// <summary>
	/// 毎フレーム更新.
	/// </summary>
	private void Update() {
		UpdateInfoLoading();
		UpdateAdv();
	}

	/// <summary>
	/// 情報初期化中処理.
	/// </summary>
	private void UpdateInfoLoading()
	{
		// Runs once per load: isDone flips to true here, so Play is not called again on later
		// frames.
		if (isDone == false && info.IsDone == true) {
			isDone = true;
			if (info.IsError == true) {
				isError = true;
			} else {
				// Auto play starts only on a load without error, and if the load fails the
				// dialogue stays hidden until the caller checks IsError.
				if (isAutoPlay == true) {
					Play();
				}
			}
		}
	}

	/// <summary>
	/// 表示処理.
	/// </summary>
	private void UpdateAdv() {
		switch (mode) {
		case MODE_CHAT:
			UpdateModeChat();
			break;
		case MODE_TALK:
			UpdateModeTalk();
			break;
		default:
			break;
		}
	}
	
	/// <summary>
	/// チャットモード更新処理.
	/// </summary>
	private void UpdateModeChat()
	{
		switch(chatState) {
		case ChatState.Start:
			if (currentIndex < messageUiList.Count) {
				chatState = ChatState.PlayingMessage;
			} else {
				chatState = ChatState.End;
			}
			break;
		case ChatState.PlayingMessage:
			UpdateChatMessage();
			break;
		// Nothing happens here; the move tween's OnCompleteTweenMove advances the index and goes
		// back to Start.
		case ChatState.MoveMessage:
			break;
		case ChatState.End:
			if (rootGameObj.activeSelf == true) {
				rootGameObj.SetActive(false);
			}
			break;
		}
	}

	/// <summary>
	/// トークモード更新処理.
	/// </summary>
	private void UpdateModeTalk()
	{
		// Play has not run yet, so talkUi may still be null.
		if (currentIndex < 0) {
			return;
		}
		switch (talkState) {
		case TalkState.Start:
			// Once past the last message, the talk panel closes, then the backdrop closes, then
			// the state reaches End.
			if (currentIndex < info.messageList.Count) {
				var info = this.info.messageList[currentIndex];
				talkUi.SetMessageInfo(info);
				talkUi.PlayStart();
				talkState = TalkState.PlayingMessage;
			} else {
				talkUi.PlayClose();
				talkState = TalkState.CloseTalk;
			}
			break;
		case TalkState.PlayingMessage:
			if (talkUi.IsEndTalk() == true) {
				currentIndex++;
				talkState = TalkState.Start;
			}
			break;
		case TalkState.CloseTalk:
			if (talkUi.IsEndClose() == true) {
				PlayCloseBg();
				talkState = TalkState.CloseBg;
			}
			break;
		case TalkState.End:
			if (rootGameObj.activeSelf == true) {
				rootGameObj.SetActive(false);
			}
			break;
		}
	}

	/// <summary>
	/// チャットメッセージの更新処理.
	/// </summary>
	private void UpdateChatMessage()
	{
		if (currentIndex < messageUiList.Count) {
			var messageUi = messageUiList[currentIndex];
			if (messageUi.IsStarted() == false) {
				// 一度も再生していない場合.
				messageUi.Play();
			}
			else if (messageUi.IsEnd() == true) {
				// 最後まで表示し終わた場合.
				MoveToNextChatMessage();
				chatState = ChatState.MoveMessage;
			}
		}
	}

	/// <summary>
	/// 次のチャットメッセージに移動.
	/// </summary>
	private void MoveToNextChatMessage() {
		// Raises the root by one HEIGHT per step, so the message at the next index slides into the
		// place where message 0 began (index 1 gives y = 2 * HEIGHT).
		iTween.MoveTo(rootGameObj, iTween.Hash(
			"islocal", true, 
			"y", ((currentIndex + 1) * HomeAdvMessageUI.HEIGHT), 
			"time", 0.3f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnCompleteTweenMove",
			"oncompletetarget", gameObject));
	}

	/// <summary>
	/// 背景開くアニメ開始.
	/// </summary>
	protected void PlayOpenBg() {
		// The backdrop starts flat on y and grows to full height, so a scale left at zero from an
		// earlier close is reset too.
		bgObj.SetActive(true);
		var scale = bgObj.transform.localScale;
		scale.y = 0.0f;
		bgObj.transform.localScale = scale;
		if (closeObj != null) {
			closeObj.SetActive(false);
		}
		iTween.ScaleTo(bgObj, iTween.Hash(
			"islocal", true, 
			"y", 1.0f, 
			"time", 0.2f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnCompleteOpenBg",
			"oncompletetarget", gameObject));
	}
	
	/// <summary>
	/// 背景閉じるアニメ開始.
	/// </summary>
	private void PlayCloseBg() {
		if (closeObj != null) {
			closeObj.SetActive(false);
		}
		iTween.ScaleTo(bgObj.gameObject, iTween.Hash(
			"islocal", true, 
			"y", 0.0f, 
			"time", 0.2f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnCompleteCloseBg",
			"oncompletetarget", gameObject));
	}

	/// <summary>
	/// チャットの次へ進む処理.
	/// </summary>
	private void NextStepChat()
	{
		// Indexes only in PlayingMessage, where currentIndex is always in range.
		switch (chatState) {
		case ChatState.PlayingMessage:
			{
				var messageUi = messageUiList[currentIndex];
				// 表示中の場合.
				messageUi.ToEnd();
				// The index goes up in OnCompleteTweenMove, so a tap moves one message.
				MoveToNextChatMessage();
				chatState = ChatState.MoveMessage;
			}
			break;
		}
	}
	
	/// <summary>
	/// チャットの終了処理.
	/// </summary>
	private void EndStepChat()
	{
	}

	/// <summary>
	/// トークの次へ進む処理.
	/// </summary>
	private void NextStepTalk()
	{
		switch (talkState) {
		case TalkState.PlayingMessage:
			{
				// The first tap finishes the text and shows the wait mark, and a second tap moves
				// on to the next message.
				if (talkUi.IsWaiting() == true) {
					// 次へ表示中は次のメッセージに進める.
					talkUi.ToEndTalk();
					currentIndex++;
					talkState = TalkState.Start;
				} else {
					// それ以外は次へ表示設定.
					talkUi.ToWaitTalk();
					talkState = TalkState.PlayingMessage;
				}
			}
			break;
		}
	}
	
	/// <summary>
	/// トークの終了処理.
	/// </summary>
	private void EndStepTalk()
	{
		switch (talkState) {
		case TalkState.PlayingMessage:
			{
				talkUi.ToEndTalk();
				// Jumps straight to End and skips the close animations, so the root is hidden on
				// the next Update.
				talkState = TalkState.End;
			}
			break;
		}
	}
	
	/// <summary>
	/// プレハブのパスを取得.
	/// </summary>
	/// <returns>取得したパス.</returns>
	private string GetUIPrefabPath()
	{
		// An empty uIPrefabPath falls back to the built-in prefab for the current mode; any value
		// set replaces both of them.
		if (string.IsNullOrEmpty(uIPrefabPath)) {
			switch (mode) {
			case MODE_CHAT:
				return "boot-camp/BootCampAdvMessage";
			default:
				return "boot-camp/BootCampAdvTalk";
			}
		}
		return uIPrefabPath;
	}

	/// <summary>
	/// オリジナルのプレハブのパス.
	/// </summary>
	public string uIPrefabPath = string.Empty;

	/// <summary>
	/// チャットメッセージを移動アニメ完了処理.
	/// </summary>
	private void OnCompleteTweenMove()
	{
		currentIndex++;
		chatState = ChatState.Start;
	}

	/// <summary>
	/// 背景オープンアニメ完了.
	/// </summary>
	private void OnCompleteOpenBg() {
		switch (mode) {
		case MODE_CHAT:
			chatState = ChatState.Start;
			break;
		case MODE_TALK:
		default:
			talkState = TalkState.Start;
			break;
		}
		if (closeObj != null) {
			// The close button shows only after the backdrop has opened fully, and only if the
			// loaded info allows closing.
			closeObj.SetActive(info.IsEnabledClose);
		}
	}
	
	/// <summary>
	/// 背景閉じるアニメ完了.
	/// </summary>
	private void OnCompleteCloseBg() {
		switch (mode) {
		case MODE_CHAT:
			chatState = ChatState.End;
			break;
		case MODE_TALK:
		default:
			talkState = TalkState.End;
			break;
		}
	}

	/// <summary>
	/// 「次へ」押下処理.
	/// </summary>
	public void OnNextStep()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		switch (mode) {
		case MODE_CHAT:
			NextStepChat();
			break;
		case MODE_TALK:
			NextStepTalk();
			break;
		}
	}

	/// <summary>
	/// 「閉じる」押下処理.
	/// </summary>
	public void OnEndStep()
	{
		CntlAudio.GetInstance().PlaySeBasicOn();
		switch (mode) {
		case MODE_CHAT:
			EndStepChat();
			break;
		case MODE_TALK:
			EndStepTalk();
			break;
		}
	}
}

/*
 * Shows one line of NPC dialogue: it slides the speaker's icon in on the left or right, types the
 * message out one character at a time, waits, and then reports the talk as ended so the caller can
 * give it another message or close it. Update runs a state machine, and the public calls
 * SetMessageInfo, PlayStart, ToWaitTalk, ToEndTalk and PlayClose move it between states. Callers
 * poll IsStarted, IsWaiting, IsEndTalk and IsEndClose to follow it. The tween callbacks clear
 * isMoving, which the MoveOutCharactor, MoveInCharactor and CloseTalk states wait for. npcData
 * keeps the character shown on each side from one message to the next, and PlayStart returns at
 * once until SetMessageInfo has supplied info.
 */
using System;
using UnityEngine;
using Gui;
///////////////////////////////////////////////////////////////////////////////
// 会話表示UI
public class HomeAdvTalkUI : MonoBehaviour
{
	public static float HEIGHT = 150.0f;

	private static float NPC_POSITION_X_LEFT = -240.0f;
	private static float NPC_POSITION_X_RIGHT = 240.0f;

	/// <summary>
	/// Seconds per character before scaling by info.messageSpeed. With messageSpeed 2, each
	/// character takes 0.1 seconds.
	/// </summary>
	private static double ONE_CHAR_TEXT_TIME = 0.05f;

	// NPCアイコン左
	public EaNpcDialogIcon npcLeftIcon;
	// NPCアイコン右
	public EaNpcDialogIcon npcRightIcon;
	// メッセージ背景
	public UISprite messageBg;
	// メッセージラベル
	public UILabel messageLabel;

	// NPC保持データ
	private class NpcData
	{
		// NPC No左
		public int leftCharactor = -1;
		// NPC No右
		public int rightCharactor = -1;
	}

	// 状態
	private enum State
	{
		// 開始
		Start,
		// NPCアイコン削除
		MoveOutCharactor,
		// NPCアイコン表示
		MoveInCharactor,
		// 文字表示開始
		StartMessage,
		// メッセージ表示中
		Playing,
		// 待機中
		Waiting,
		// 終了
		EndTalk,
		// 終了待機
		CloseTalk,
		// 終了
		End
	}

	// 状態
	private State state = State.Start;
	// メッセージ情報
	private HomeAdvMessageInfo info = null;
	// 開始時間
	private System.DateTime startTime;
	// 待機時間
	private float waitTime;

	// NPCデータ
	private NpcData npcData = new NpcData();

	// 移動先
	private float toMoveX;
	// 移動中
	private bool isMoving = false;

	/// <summary>
	/// 起動
	/// </summary>
	void Awake()
	{
		// Icons and the message background stay hidden until PlayStart or PlayNpcIn turns them on.
		npcLeftIcon.gameObject.SetActive(false);
		npcRightIcon.gameObject.SetActive(false);
		messageBg.gameObject.SetActive(false);
		messageLabel.text = string.Empty;
	}

	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
		switch(this.state)
		{
			case State.Start:
				break;
			// The old speaker's slide-out has finished, so the new speaker's icon on the same side
			// slides in.
			case State.MoveOutCharactor:
				if(!isMoving)
					PlayNpcIn();
				break;
			case State.MoveInCharactor:
				if(!isMoving)
					this.state = State.StartMessage;
				break;
			case State.StartMessage:
				StartMessage();
				this.state = State.Playing;
				break;
			case State.Playing:
				UpdateMessage();
				break;
			case State.Waiting:
				UpdateWaiting();
				break;
			case State.EndTalk:
				break;
			case State.CloseTalk:
				if(!isMoving)
					this.state = State.End;
				break;
		}
	}

	/// <summary>
	/// 削除
	/// </summary>
	public void Destroy()
	{
		Destroy(this.gameObject);
	}

	/// <summary>
	/// メッセージ更新
	/// </summary>
	private void UpdateMessage()
	{
		TimeSpan ts = System.DateTime.Now - this.startTime;
		// The number of visible characters comes from elapsed real time, not frame count. After
		// 0.35 s at speed 1, 0.35 / 0.05 gives index 7, so the first 8 characters show. In the
		// first 0.05 s, index 0 shows one character.
		int charactorIndex = (int)(ts.TotalSeconds / (ONE_CHAR_TEXT_TIME * this.info.messageSpeed));
		// Once every character is due, the full text stays shown and the wait countdown starts. An
		// empty messageText gives index -1, which goes straight to Waiting and is kept out of
		// Substring by the check below.
		if(charactorIndex >= this.info.messageText.Length)
		{
			charactorIndex = this.info.messageText.Length - 1;
			this.waitTime = this.info.waitTime;
			this.state = State.Waiting;
		}

		if(charactorIndex >= 0)
		{
			string message = this.info.messageText.Substring(0, charactorIndex + 1);
			messageLabel.text = message;
		}
	}

	/// <summary>
	/// 待機更新
	/// </summary>
	private void UpdateWaiting()
	{
		LayoutManager layoutManager = LayoutManager.GetInstance();
		// The countdown is frozen while IsSubMainVisibility returns true, so the wait resumes
		// where it stopped.
		if(layoutManager.IsSubMainVisibility())
			return;

		this.waitTime -= Time.deltaTime;
		if(this.waitTime <= 0.0f)
		{
			// Records who now sits on this side so the next message's PlayStart can tell whether
			// the speaker changed. Any position other than 1 is recorded as the right side.
			if(this.info.npcPosition == 1)
				this.npcData.leftCharactor = this.info.npcIconInfo.npcCharactor;
			else
				this.npcData.rightCharactor = this.info.npcIconInfo.npcCharactor;

			this.state = State.EndTalk;
		}
	}

	/// <summary>
	/// メッセージ情報設定
	/// </summary>
	/// <param name="_info">メッセージ情報</param>
	public void SetMessageInfo(HomeAdvMessageInfo _info)
	{
		this.info = _info;
		ClearMessage();
	}

	/// <summary>
	/// ローカル位置設定
	/// </summary>
	/// <param name="pos">ローカル位置</param>
	public void SetLocalPosition(Vector3 pos)
	{
		this.transform.localPosition = pos;
	}

	/// <summary>
	/// 開始演出
	/// </summary>
	public void PlayStart()
	{
		if(this.info == null)
			return;

		// A different character on the same side is slid out first. The same character is reloaded
		// in place and skips the slide. An empty side slides straight in. A position other than 1
		// or 2 does nothing and leaves the state at Start.
		switch(this.info.npcPosition)
		{
			case 1:
				if(this.npcData.leftCharactor >= 0)
				{
					if(this.npcData.leftCharactor != this.info.npcIconInfo.npcCharactor)
						PlayNpcOut();
					else
					{
						SetupNpc();
						this.state = State.StartMessage;
					}
				}
				else
					PlayNpcIn();
				break;
			case 2:
				if(this.npcData.rightCharactor >= 0)
				{
					if(this.npcData.rightCharactor != this.info.npcIconInfo.npcCharactor)
						PlayNpcOut();
					else
					{
						SetupNpc();
						this.state = State.StartMessage;
					}
				}
				else
					PlayNpcIn();
				break;
		}
	}

	/// <summary>
	/// クローズ演出
	/// </summary>
	public void PlayClose()
	{
		// Only sides with a recorded character are tweened, out to twice their resting x, for
		// example -480 on the left. Both tweens call the same completion handler.
		messageBg.gameObject.SetActive(false);
		messageLabel.text = string.Empty;

		if(IsSetPositionNpc(1))
		{
			iTween.MoveTo(npcLeftIcon.gameObject, iTween.Hash(
				"islocal", true,
				"x", (NPC_POSITION_X_LEFT*2f), 
				"time", 0.3f, 
				"easetype", iTween.EaseType.easeOutQuad,
				"oncomplete", "OnCompleteTweenClose",
				"oncompletetarget", this.gameObject
				));
		}
		if(IsSetPositionNpc(2))
		{
			iTween.MoveTo(npcRightIcon.gameObject, iTween.Hash(
				"islocal", true,
				"x", (NPC_POSITION_X_RIGHT*2f),
				"time", 0.3f,
				"easetype", iTween.EaseType.easeOutQuad,
				"oncomplete", "OnCompleteTweenClose",
				"oncompletetarget", this.gameObject
				));
		}

		isMoving = true;
		this.state = State.CloseTalk;
	}

	/// <summary>
	/// スタート済み
	/// </summary>
	/// <returns></returns>
	public bool IsStarted()
	{
		return this.state != State.Start;
	}

	/// <summary>
	/// 会話待機中
	/// </summary>
	/// <returns></returns>
	public bool IsWaiting()
	{
		return this.state == State.Waiting;
	}

	/// <summary>
	/// 会話待機中へ
	/// </summary>
	public void ToWaitTalk()
	{
		// Skips the typing effect and any running slide. The full text is shown and the icon jumps
		// to the slide's destination, with the wait still applied.
		messageLabel.text = this.info.messageText;

		if(!messageBg.gameObject.activeSelf)
			messageBg.gameObject.SetActive(true);

		iTween.Stop(npcLeftIcon.gameObject);
		iTween.Stop(npcRightIcon.gameObject);

		EaNpcDialogIcon movedIcon = GetCurrentIcon();
		switch(this.state)
		{
			// toMoveX holds the current slide's destination only while a slide is running, so the
			// snap applies only in these two states.
			case State.MoveOutCharactor:
			case State.MoveInCharactor:
				Vector3 localPos = movedIcon.gameObject.transform.localPosition;
				localPos.x = this.toMoveX;
				movedIcon.gameObject.transform.localPosition = localPos;
				break;
		}

		this.waitTime = this.info.waitTime;
		this.state = State.Waiting;
	}

	/// <summary>
	/// 会話終了へ
	/// </summary>
	public void ToEndTalk()
	{
		messageLabel.text = this.info.messageText;

		iTween.Stop(npcLeftIcon.gameObject);
		iTween.Stop(npcRightIcon.gameObject);

		EaNpcDialogIcon movedIcon = GetCurrentIcon();
		switch(this.state)
		{
			case State.MoveOutCharactor:
			case State.MoveInCharactor:
				Vector3 localPos = movedIcon.gameObject.transform.localPosition;
				localPos.x = this.toMoveX;
				movedIcon.gameObject.transform.localPosition = localPos;
				break;
		}

		// Like ToWaitTalk but with no wait: the speaker is recorded for its side and the talk ends
		// at once.
		if(this.info.npcPosition == 1)
			this.npcData.leftCharactor = this.info.npcIconInfo.npcCharactor;
		else
			this.npcData.rightCharactor = this.info.npcIconInfo.npcCharactor;

		this.state = State.EndTalk;
	}

	/// <summary>
	/// 会話終了
	/// </summary>
	/// <returns></returns>
	public bool IsEndTalk()
	{
		return this.state == State.EndTalk;
	}

	/// <summary>
	/// クローズ終了
	/// </summary>
	/// <returns></returns>
	public bool IsEndClose()
	{
		return this.state == State.End;
	}

	/// <summary>
	/// メッセージのクリア
	/// </summary>
	private void ClearMessage()
	{
		messageLabel.text = string.Empty;
	}

	/// <summary>
	/// メッセージ開始
	/// </summary>
	private void StartMessage()
	{
		// The start time is reset here, so typing counts from when the message begins, not from
		// when the talk was set up.
		messageBg.gameObject.SetActive(true);
		messageLabel.text = string.Empty;
		this.state = State.Playing;
		this.startTime = System.DateTime.Now;
	}


	/// <summary>
	/// NPCアイコンの表示演出
	/// </summary>
	private void PlayNpcIn()
	{
		SetupNpc();

		EaNpcDialogIcon icon = GetCurrentIcon();
		icon.gameObject.SetActive(true);

		Vector3 localPos = icon.transform.localPosition;
		// The icon starts at twice its resting x and eases in to it. On the left it moves from
		// -480 to -240 in 0.3 s.
		localPos.x = GetCurrentPositionX() * 2.0f;
		icon.transform.localPosition = localPos;

		this.toMoveX = GetCurrentPositionX();
		iTween.MoveTo(icon.gameObject, iTween.Hash(
			"islocal", true,
			"x", this.toMoveX, 
			"time", 0.3f, 
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnCompleteTweenMoveIn",
			"oncompletetarget", this.gameObject
			));

		isMoving = true;
		this.state = State.MoveInCharactor;
	}

	/// <summary>
	/// NPCアイコンの削除演出
	/// </summary>
	private void PlayNpcOut()
	{
		EaNpcDialogIcon icon = GetCurrentIcon();

		// Uses the side of the new message. Its icon still shows the previous character and moves
		// out to twice its resting x, for example 480 on the right.
		this.toMoveX = GetCurrentPositionX() * 2.0f;
		iTween.MoveTo(icon.gameObject, iTween.Hash(
			"islocal", true,
			"x", this.toMoveX,
			"time", 0.3f,
			"easetype", iTween.EaseType.easeOutQuad,
			"oncomplete", "OnCompleteTweenMoveOut",
			"oncompletetarget", this.gameObject
			));

		isMoving = true;
		this.state = State.MoveOutCharactor;
	}

	/// <summary>
	/// NPCのセットアップ処理
	/// </summary>
	private void SetupNpc()
	{
		switch(this.info.npcPosition)
		{
			case 1:
				Vector3 localPosLeft = npcLeftIcon.transform.localPosition;
				localPosLeft.x = NPC_POSITION_X_LEFT;
				npcLeftIcon.transform.localPosition = localPosLeft;
				// The icon is placed at its resting x and loaded with the new character. The
				// message background is mirrored for the right side.
				npcLeftIcon.Load(this.info.npcIconInfo, -1);
				messageBg.flip = UISprite.Flip.Nothing;
				break;
			case 2:
				Vector3 localPosRight = npcRightIcon.transform.localPosition;
				localPosRight.x = NPC_POSITION_X_RIGHT;
				npcRightIcon.transform.localPosition = localPosRight;
				npcRightIcon.Load(this.info.npcIconInfo, -1);
				messageBg.flip = UISprite.Flip.Horizontally;
				break;
		}

		messageLabel.text = string.Empty;
	}

	/// <summary>
	/// 現在の表示アイコンを取得
	/// </summary>
	/// <returns></returns>
	private EaNpcDialogIcon GetCurrentIcon()
	{
		// Returns null for any npcPosition other than 1 or 2, and the callers use the result
		// without checking it.
		EaNpcDialogIcon icon = null;
		switch(this.info.npcPosition)
		{
			case 1:
				icon = npcLeftIcon;
				break;
			case 2:
				icon = npcRightIcon;
				break;
		}

		return icon;
	}

	/// <summary>
	/// 現在の表示位置を取得
	/// </summary>
	/// <returns></returns>
	private float GetCurrentPositionX()
	{
		float pos = 0.0f;
		switch(this.info.npcPosition)
		{
			case 1:
				pos = NPC_POSITION_X_LEFT;
				break;
			case 2:
				pos = NPC_POSITION_X_RIGHT;
				break;
		}

		return pos;
	}

	/// <summary>
	/// 指定した位置にNPCを設定しているか
	/// </summary>
	/// <param name="positionType"></param>
	/// <returns></returns>
	private bool IsSetPositionNpc(int positionType)
	{
		// A side counts as occupied once a character number of 0 or more has been recorded. The
		// default -1 means empty.
		switch(positionType)
		{
			case 1:
				if(this.npcData.leftCharactor >= 0)
					return true;
				break;
			case 2:
				if(this.npcData.rightCharactor >= 0)
					return true;
				break;
		}

		return false;
	}


	/// <summary>
	/// iTween calls these handlers by name through the oncomplete setting, so renaming them would
	/// leave isMoving stuck at true.
	/// </summary>
	private void OnCompleteTweenClose()
	{
		isMoving = false;
	}

	private void OnCompleteTweenMoveIn()
	{
		isMoving = false;
	}

	private void OnCompleteTweenMoveOut()
	{
		isMoving = false;
	}
}

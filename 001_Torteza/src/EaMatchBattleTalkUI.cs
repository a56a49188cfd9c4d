/*
 * Queues speech-bubble messages and shows them one at a time from the head of the queue. Each
 * bubble slides in from x 650 to 0 and stays for three seconds. AddTalk arms a half-second timer
 * when nothing is showing. Update counts viewTime down by uiDeltaTime, showing the next entry when
 * it reaches zero, or hiding the root once the queue is empty and the last timer ends. ShowTalk
 * places the text after the measured name and cuts overflowing text with an ellipsis.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// E000146: 1on1_吹き出し（Talk）
/// </summary>
public class EaMatchBattleTalkUI : EaMatchBaseUI
{
	/// <summary>
	/// 表示時間（秒)
	/// </summary>
	private const double VIEW_SPAN_SECONDS = 3.0;

	/// <summary>
	/// 吹き出しの横幅の最大値
	/// </summary>
	private const int LABEL_TOTAL_WIDTH_MAX = 570;

	/// <summary>
	/// 表示情報の管理クラス
	/// </summary>
	private class TalkData
	{
		/// <summary>
		/// プレイヤー名
		/// </summary>
		public string playerName;

		/// <summary>
		/// 吹き出しに表示するテキスト
		/// </summary>
		public string talk;

		/// <summary>
		/// When set, the text is wrapped in 『』 and truncation drops three characters instead of
		/// one.
		/// </summary>
		public bool optionMessage;
	}

	public GameObject rootObj;
	public UILabel nameLabel;
	public UILabel talkLabel;

	/// <summary>
	/// 表示中の情報管理
	/// </summary>
	private double viewTime = 0.0;

	/// <summary>
	/// 再生予定のTalkリスト
	/// </summary>
	List<TalkData> talkList = new List<TalkData>();

	private void Update()
	{
		base.Update();

		// With nothing queued, the timer only counts down the bubble on screen and hides the root
		// when it ends.
		if (this.talkList.Count <= 0) {
			// 表示中かつ表示している情報が無い場合は非表示にする
			if (this.viewTime > 0) {
				this.viewTime -= base.uiDeltaTime;
				if (this.viewTime <= 0.0 ){
					this.viewTime = 0.0;
					rootObj.SetActive( false );
				}
			}

			return;
		}

		// The timer runs only while positive, so after AddTalk sets 0.5 the first talk appears
		// about half a second later.
		if (0 < this.viewTime) {
			// 現在再生しているものがあったら、時間を減算
			this.viewTime = this.viewTime - base.uiDeltaTime;

			// 表示時間が経過していたら、次の情報を表示
			if (0 >= this.viewTime) {
				// 即１件目を表示する
				TalkData data = this.talkList [0];
				// ShowTalk resets viewTime to three seconds, so each later entry waits for the
				// current one.
				this.ShowTalk (data);
				// 1件目を削除する
				this.talkList.Remove(data);
			}
		}
	}

	/// <summary>
	/// 再生予定のTalkリストに登録します
	/// </summary>
	public void AddTalk(string playerName, string talk, bool optionMessag=false)
	{
		// 値が正常ではない場合は処理しない
		if (string.IsNullOrEmpty (playerName) || string.IsNullOrEmpty (talk)) {
			return;
		}

		// 情報を格納
		TalkData data = new TalkData ();
		data.playerName = string.Copy (playerName);
		data.talk = string.Copy (talk);
		data.optionMessage = optionMessag;
		this.talkList.Add (data);

		// 再生していない場合は、即時再生
		if (this.viewTime <= 0.0) {
			// Only arms the timer when idle; an entry added while another bubble is showing waits
			// its turn.
			this.viewTime = 0.5;
		}
	}

	/// <summary>
	/// 渡されたTalk情報をもとに表示を行います
	/// </summary>
	private void ShowTalk(TalkData data)
	{
		float inc_x = 0.0f;

		// 表示設定
		rootObj.SetActive( true );

		// 名前の表示
		nameLabel.text = "";
		nameLabel.text = data.playerName;

		// 次のTalkLabelの横座標を計算
		NGUIText.fontSize = nameLabel.fontSize;
		// NGUIText.fontSize is set from the name label first, so the measurement uses that size;
		// the talk text then starts 10 units after the name.
		Vector2 printedSizerNameLabel = NGUIText.CalculatePrintedSize (nameLabel.text);
		inc_x = printedSizerNameLabel.x + 10.0f;

		Vector3 currentPosTalkLabel = talkLabel.transform.localPosition;
		currentPosTalkLabel.x = nameLabel.transform.localPosition.x + inc_x;
		talkLabel.transform.localPosition = currentPosTalkLabel;

		// 吹き出しに表示するテキストを取得
		string processedText = data.talk;
		talkLabel.text = processedText;

		// 名前の幅を除いた残りの横幅に合わせる
		int stringWidth = LABEL_TOTAL_WIDTH_MAX - (int)inc_x;
		// A printed name width of 100 gives inc_x 110, which leaves 570 - 110 = 460 for the talk
		// label.
		talkLabel.width = stringWidth;

		// 書き出し長文が書き出される場合は、後ろを「...」にして表示
		if( talkLabel.text != talkLabel.processedText )
		{
			// processedText differs from text only when the label cut the text to fit. Then the
			// fitted text loses one character, or three for option messages, and gets "…":
			// "abcdef" becomes "abcde…".
			int chopNum = 1;
			if( data.optionMessage )
			{
				chopNum = 3;
			}
			processedText		=  talkLabel.processedText;
			processedText		= processedText.Substring(0 , processedText.Length - chopNum);
			processedText	   += "…" ;
		}
		// The brackets are added after truncation, and the label is widened by two font sizes to
		// hold them.
		if (data.optionMessage) {
			// セリフにかかる『』を追加
			processedText = '『' + processedText;
			processedText += '』';

			// Labelの後ろに隙間をもたせるようにする
			talkLabel.width = talkLabel.width + (talkLabel.fontSize * 2);
		}

		talkLabel.text = processedText;

		// 画面外から表示する場合は、アニメーションをつける
		Vector3 localPos = rootObj.transform.localPosition;
		// The bubble starts at x 650 and slides to 0 over 0.5 s; this half second counts toward
		// the three-second view time.
		localPos.x = 650.0f;
		rootObj.transform.localPosition = localPos;

		iTween.MoveTo(rootObj, iTween.Hash(
			"islocal",			true,
			"x",				0.0f,
			"time",				0.5f,
			"easetype",			iTween.EaseType.easeOutQuad,
			"oncomplete",		"OnEndMotion",
			"oncompletetarget",	gameObject
			));

		// 表示時間の登録
		this.viewTime = VIEW_SPAN_SECONDS;
	}

	/// <summary>
	/// Target of the slide's oncomplete; it does nothing.
	/// </summary>
	private void OnEndMotion()
	{
	}
}

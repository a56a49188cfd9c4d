/*
 * Builds a home screen from a HomeUiInfo, parsed from JSON by SetInfo or filled with sample values
 * when none is given, then refreshes its timed buttons every frame. SetInfo runs SetupGUI once,
 * which sets the counters, sprites and scrolling message and draws the errand, tyrant and match
 * buttons. Update then redraws only the buttons whose countdown is still running. HomeUiInfo turns
 * each six-digit remaining time into a deadline measured from the moment of parsing. A countdown
 * ends once its deadline passes, which also unlocks the tyrant or match button. Each button
 * handler runs its command through LayoutManager when the matching link is not empty.
 */
using UnityEngine;
using System;

public class NativeHomeUIScript : MonoBehaviour {
	/// <summary>
	/// Null until SetInfo runs, and UpdateGui does nothing until then; the button handlers and
	/// update methods read it, so SetInfo must come first.
	/// </summary>
	private HomeUiInfo info = null;
	
	public	GameObject	messageGroupGameObj;
	public	EaLabelScroll	messageScroll;
	
	public	EaNGUICountLabel	apCount;
	public	UISprite			apTwitterSprite;
	public	EaNGUICountLabel	systemInfoCount;
	public	EaNGUICountLabel	missionCount;
	public	EaNGUICountLabel	treasureBoxCount;
	public	UISprite			treasureBoxTutorialSprite;
	public	GameObject	treasureBoxBaseObj;
	public	GameObject	treasureBoxEffectObj;
	public	EaNGUICountLabel	gameInfoCount;
	public	UISprite			gameInfoSprite;
	
	public	UISprite	questBaseSprite;
	public	UISprite	questBarSprite;
	
	public	UISprite	errandSprite;
	public	UILabel		errandLabel;

	public	UISprite	tyrantBaseSprite;
	public	UISprite	tyrantOpenedSprite;
	public	UILabel		tyrantLabel;
	
	public	UISprite	matchBaseSprite;
	public	UISprite	matchOpenedSprite;
	public	UILabel		matchLabel;
	
	private	Gui.LayoutManager lm;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		UpdateGui();
	}
	
	public void SetInfo(JSONObjectWrapper uiInfo)
	{
		if (uiInfo == null) {
			// データがないのでサンプルを表示
			info = GetDummyInfo();
		} else {
			info = new HomeUiInfo(uiInfo);
		}
		
		SetupGUI(info);
	}
	
	public void Destroy()
	{
		// Destroys the whole GameObject, not just this component.
		UnityEngine.Object.Destroy(this.gameObject);
	}
	
	private HomeUiInfo GetDummyInfo()
	{
		// Also stores the sample in the info field as well as returning it. All other fields keep
		// their declared defaults, which leaves the message hidden and every countdown off.
		info = new HomeUiInfo();
		info.apRecoverCount = 1;
		info.isAvailableApRecoverTwitter = false;
		info.isEnabledSpecialQuest = true;
		info.percentQuest = 70;
		info.buttonTextErrandColor = HomeUiInfo.ConvertColorFromHex("55FF00FF");
		
		return info;
	}

	private void SetupGUI(HomeUiInfo info)
	{
		// An empty message hides the whole message group instead of showing an empty scroll.
		if (string.IsNullOrEmpty(info.messageText)) {
			messageGroupGameObj.SetActive(false);
		} else {
			messageGroupGameObj.SetActive(true);
			messageScroll.SetLabelText(info.messageText);
			messageScroll.Play(true);
		}
		
		SetupUpGroupGUI(info);
		
		SetupBottomGroupGUI(info);
	}

	private void SetupUpGroupGUI(HomeUiInfo info)
	{
		apCount.SetCount(info.apRecoverCount);
		if (info.isAvailableApRecoverTwitter) {
			apTwitterSprite.gameObject.SetActive(true);
		} else {
			apTwitterSprite.gameObject.SetActive(false);
		}
		
		systemInfoCount.SetCount(info.systemInfoCount);
		missionCount.SetCount(info.missionCount);
		treasureBoxCount.SetCount(info.treasureBoxCount);
		if (info.isTutorialTreasureBox) {
			treasureBoxTutorialSprite.gameObject.SetActive(true);
		} else {
			treasureBoxTutorialSprite.gameObject.SetActive(false);
		}
		// The treasure box animates and shows its effect only while its count is above zero.
		if (info.treasureBoxCount > 0) {
			treasureBoxBaseObj.animation.Play();
			treasureBoxEffectObj.SetActive(true);
		} else {
			treasureBoxBaseObj.animation.Stop();
			treasureBoxEffectObj.SetActive(false);
		}
		
		gameInfoCount.SetCount(info.gameInfoCount);
		if (info.gameInfoCount > 0) {
			// With no game info the icon is dimmed to 30% alpha, and OnButtonGameInfo ignores taps
			// in that case too.
			gameInfoSprite.alpha = 1.0f;
		} else {
			gameInfoSprite.alpha = 0.3f;
		}
	}

	private void SetupBottomGroupGUI(HomeUiInfo info)
	{
		string questSpriteName = "mypage_questbtn";
		if (info.isEnabledSpecialQuest) {
			questSpriteName = "mypage_eventbtn";
		}
		questBaseSprite.spriteName = questSpriteName;
		
		// percentQuest is treated as a percentage: 70 becomes a fillAmount of 0.7.
		questBarSprite.fillAmount = info.percentQuest / 100.0f;
		
		// Drawn once here whatever the countdown flags say, so buttons with no countdown still
		// show their locked, opened or finished state.
		UpdateGuiErrand();
		
		UpdateGuiTyrant();
		
		UpdateGuiMatch();
	}

	private void UpdateGui()
	{
		if (info == null) {
			return;
		}
		
		// Each flag drops to false in its update method when the deadline passes, so that call
		// draws the final state and later frames skip the button.
		if (info.isEnabledCountDownErrand) {
			UpdateGuiErrand();
		}
		
		if (info.isEnabledCountDownTyrant) {
			UpdateGuiTyrant();
		}
		
		if (info.isEnabledCountDownMatch) {
			UpdateGuiMatch();
		}
	}

	private void UpdateGuiErrand()
	{
		string spriteName = "mypage_errandbtn";
		// Only the sprite depends on isEnabledErrand; the countdown and label below ignore it.
		if (info.isEnabledErrand) {
		} else {
			spriteName = "mypage_errandbtn_lock";
		}
		errandSprite.spriteName = spriteName;
		
		TimeSpan timeMin = TimeSpan.Zero;
		if (info.isEnabledCountDownErrand) {
			timeMin = info.finishTimeErrand.Subtract(DateTime.Now);
			// A negative remainder means the deadline has passed; clearing the flag here makes the
			// label switch to the finished text in this same call.
			if (timeMin.TotalSeconds < 0) {
				info.isEnabledCountDownErrand = false;
			}
		}
		
		if (info.isEnabledCountDownErrand) {
			// Uses the Hours component and drops seconds: with 1 hour 5 minutes 30 seconds left,
			// the label reads the text followed by 1:05.
			errandLabel.text = info.buttonTextErrand + timeMin.Hours + ":" + string.Format("{0:D2}", timeMin.Minutes);
			errandLabel.color = info.buttonTextErrandColor;
			if (info.isEnabledErrandTextAnimation) {
				errandLabel.animation.Play();
			} else {
				errandLabel.animation.Stop();
			}
		} else {
			errandLabel.text = info.buttonTextErrandFinished;
			errandLabel.color = info.buttonTextErrandFinishedColor;
			if (info.isEnabledErrandTextFinishedAnimation) {
				errandLabel.animation.Play();
			} else {
				errandLabel.animation.Stop();
			}
		}
	}

	private void UpdateGuiTyrant()
	{
		TimeSpan timeMin = TimeSpan.Zero;
		if (info.isEnabledCountDownTyrant) {
			timeMin = info.openTimeTyrant.Subtract(DateTime.Now);
			// Passing the deadline also enables the tyrant, so from this call on the opened sprite
			// replaces the countdown label.
			if (timeMin.TotalSeconds < 0) {
				info.isEnabledCountDownTyrant = false;
				info.isEnabledTyrant = true;
			}
		}
			
		if (info.isEnabledTyrant) {
			tyrantOpenedSprite.gameObject.SetActive(true);
			tyrantLabel.gameObject.SetActive(false);
		} else {
			tyrantOpenedSprite.gameObject.SetActive(false);
			tyrantLabel.gameObject.SetActive(true);
			tyrantLabel.text = info.buttonTextTyrant;
			tyrantLabel.color = info.buttonTextTyrantColor;
			// Whole hours come from TotalHours, so spans over a day keep counting. For example,
			// 1563.5 total minutes gives hourPart 26 and minutePart 1563 - 1560 = 3, shown as
			// 26:03. With no countdown timeMin stays zero and the label ends in 0:00.
			int hourPart = (int)Math.Floor(timeMin.TotalHours);
			int minutePart = (int)(Math.Floor(timeMin.TotalMinutes) - hourPart * 60);
			tyrantLabel.text = info.buttonTextTyrant + hourPart + ":" + string.Format("{0:D2}", minutePart);
		}
	}

	private void UpdateGuiMatch()
	{
		TimeSpan timeMin = TimeSpan.Zero;
		if (info.isEnabledCountDownMatch) {
			timeMin = info.openTimeMatch.Subtract(DateTime.Now);
			// Same rule as the tyrant button: once openTimeMatch passes, the countdown stops and
			// the match button shows as opened.
			if (timeMin.TotalSeconds < 0) {
				info.isEnabledCountDownMatch = false;
				info.isEnabledMatch = true;
			}
		}
			
		if (info.isEnabledMatch) {
			matchOpenedSprite.gameObject.SetActive(true);
			matchLabel.gameObject.SetActive(false);
		} else {
			matchOpenedSprite.gameObject.SetActive(false);
			matchLabel.gameObject.SetActive(true);
			matchLabel.text = info.buttonTextMatch;
			matchLabel.color = info.buttonTextMatchColor;
			int hourPart = (int)Math.Floor(timeMin.TotalHours);
			int minutePart = (int)(Math.Floor(timeMin.TotalMinutes) - hourPart * 60);
			matchLabel.text = info.buttonTextMatch + hourPart + ":" + string.Format("{0:D2}", minutePart);
		}
	}
	
	#region Button delegates
	public void OnClickMessage()
	{
		// IsNullOrEmpty also covers link fields that have no initializer and stay null in the
		// sample info, so a button whose link was not set does nothing.
		if (! string.IsNullOrEmpty(info.messageLinkCommand)) {
			Gui.LayoutManager.ExecuteAppCommand(info.messageLinkCommand);
		}
	}
	public void OnButtonApRecover()
	{
		if (! string.IsNullOrEmpty(info.linkUrlApRecover)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlApRecover);
		}
	}
	
	public void OnButtonSystemInfo()
	{
		if (! string.IsNullOrEmpty(info.linkUrlSystemInfo)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlSystemInfo);
		}
	}
	
	public void OnButtonMission()
	{
		if (! string.IsNullOrEmpty(info.linkUrlMission)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlMission);
		}
	}
	
	public void OnButtonTreasureBox()
	{
		if (! string.IsNullOrEmpty(info.linkUrlTreasureBox)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlTreasureBox);
		}
	}
	
	public void OnButtonGameInfo()
	{
		if (info.gameInfoCount > 0) {
			if (!string.IsNullOrEmpty(info.linkUrlGameInfo)) {
				Gui.LayoutManager.ExecuteAppCommand(info.linkUrlGameInfo);
			}
		}
	}
	
	public void OnButtonQuest()
	{
		if (! string.IsNullOrEmpty(info.linkUrlQuest)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlQuest);
		}
	}
	
	public void OnButtonErrand()
	{
		if (! string.IsNullOrEmpty(info.linkUrlErrand)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlErrand);
		}
	}
	
	public void OnButtonTyrant()
	{
		if (! string.IsNullOrEmpty(info.linkUrlTyrant)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlTyrant);
		}
	}
	
	public void OnButtonMatch()
	{
		if (! string.IsNullOrEmpty(info.linkUrlMatch)) {
			Gui.LayoutManager.ExecuteAppCommand(info.linkUrlMatch);
		}
	}
	#endregion
}

/// <summary>
/// Plain data behind the home screen: counts, link commands, texts and colors read from JSON, plus
/// countdown flags and absolute deadlines that NativeHomeUIScript updates as time passes.
/// </summary>
[System.Serializable]
public class HomeUiInfo
{
	public string messageText = string.Empty;
	public string messageLinkCommand = string.Empty;
	
	public int apRecoverCount;
	public string linkUrlApRecover;
	
	public bool isAvailableApRecoverTwitter;
	
	public int systemInfoCount;
	public string linkUrlSystemInfo;
	
	public int missionCount;
	public string linkUrlMission;
	
	public int treasureBoxCount;
	public bool isTutorialTreasureBox;
	public string linkUrlTreasureBox;
	
	public int gameInfoCount;
	public string linkUrlGameInfo;
	
	public bool isEnabledSpecialQuest;
	public string linkUrlQuest = string.Empty;
	public float percentQuest;
	
	public bool isEnabledErrand;
	public string linkUrlErrand = string.Empty;
	public string buttonTextErrand = string.Empty;
	public bool isEnabledErrandTextAnimation;
	public Color buttonTextErrandColor = Color.white;
	public string buttonTextErrandFinished = string.Empty;
	public bool isEnabledErrandTextFinishedAnimation;
	public Color buttonTextErrandFinishedColor = Color.white;
	public bool isEnabledCountDownErrand;
	/// <summary>
	/// Deadlines are absolute local times set by Parse; MinValue only marks that no remaining time
	/// was given.
	/// </summary>
	public DateTime finishTimeErrand = DateTime.MinValue;
	
	public bool isEnabledTyrant;
	public string linkUrlTyrant = string.Empty;
	public string buttonTextTyrant = string.Empty;
	public Color buttonTextTyrantColor = Color.white;
	public bool isEnabledCountDownTyrant;
	public DateTime openTimeTyrant = DateTime.MinValue;
	
	public bool isEnabledMatch;
	public string linkUrlMatch = string.Empty;
	public string buttonTextMatch = string.Empty;
	public Color buttonTextMatchColor = Color.white;
	public bool isEnabledCountDownMatch;
	public DateTime openTimeMatch = DateTime.MinValue;
	
	public HomeUiInfo()
	{
	}
	
	public HomeUiInfo(JSONObjectWrapper uiInfo)
	{
		Parse(uiInfo);
	}
	
	private void Parse(JSONObjectWrapper uiInfo)
	{
		// A null wrapper leaves every field at its declared default.
		if (uiInfo == null) {
			return;
		}
		
		// Text fields are read with GetUnicodeString and link commands with GetUrlEncodeString,
		// each passing string.Empty as the default.
		messageText = uiInfo.GetUnicodeString("messageText", string.Empty);
		messageLinkCommand = uiInfo.GetUrlEncodeString("messageLinkCommand", string.Empty);
		
		apRecoverCount = uiInfo.GetInt("apRecoverCount", 0);
		linkUrlApRecover = uiInfo.GetUrlEncodeString("linkUrlApRecover", string.Empty);
		
		isAvailableApRecoverTwitter = uiInfo.GetBool("isAvailableApRecoverTwitter", false);
		
		systemInfoCount = uiInfo.GetInt("systemInfoCount", 0);
		linkUrlSystemInfo = uiInfo.GetUrlEncodeString("linkUrlSystemInfo", string.Empty);
		
		missionCount = uiInfo.GetInt("missionCount", 0);
		linkUrlMission = uiInfo.GetUrlEncodeString("linkUrlMission", string.Empty);
		
		treasureBoxCount = uiInfo.GetInt("treasureBoxCount", 0);
		linkUrlTreasureBox = uiInfo.GetUrlEncodeString("linkUrlTreasureBox", string.Empty);
		isTutorialTreasureBox = uiInfo.GetBool("isTutorialTreasureBox", false);
		
		gameInfoCount = uiInfo.GetInt("gameInfoCount", 0);
		linkUrlGameInfo = uiInfo.GetUrlEncodeString("linkUrlGameInfo", string.Empty);
		
		isEnabledSpecialQuest = uiInfo.GetBool("isEnabledSpecialQuest", false);
		linkUrlQuest = uiInfo.GetUrlEncodeString("linkUrlQuest", string.Empty);
		percentQuest = uiInfo.GetFloat("percentQuest", 0.0f);
		
		isEnabledErrand = uiInfo.GetBool("isEnabledErrand", false);
		linkUrlErrand = uiInfo.GetUrlEncodeString("linkUrlErrand", string.Empty);
		buttonTextErrand = uiInfo.GetUnicodeString("buttonTextErrand", string.Empty);
		isEnabledErrandTextAnimation = uiInfo.GetBool("isEnabledErrandTextAnimation", false);
		// Colors have no default here: whatever GetString returns goes straight to
		// ConvertColorFromHex, whose length check decides the result.
		buttonTextErrandColor = ConvertColorFromHex(uiInfo.GetString("buttonTextErrandColor"));
		buttonTextErrandFinished = uiInfo.GetUnicodeString("buttonTextErrandFinished", string.Empty);
		isEnabledErrandTextFinishedAnimation = uiInfo.GetBool("isEnabledErrandTextFinishedAnimation", false);
		buttonTextErrandFinishedColor = ConvertColorFromHex(uiInfo.GetString("buttonTextErrandFinishedColor"));
		// Remaining times arrive as six-digit strings, and each non-empty one becomes DateTime.Now
		// plus that span. Each countdown is therefore measured from when this object was parsed.
		string timeStr;
		TimeSpan span;
		timeStr = uiInfo.GetUrlEncodeString("remainingTimeErrand", string.Empty);
		if (string.IsNullOrEmpty(timeStr)) {
			isEnabledCountDownErrand = false;
		} else {
			// A non-empty string of the wrong length converts to a zero span, so the deadline
			// equals parse time and the first refresh ends the countdown.
			span = ConvertTimeSpan(timeStr);
			finishTimeErrand = DateTime.Now.Add(span);
			isEnabledCountDownErrand = true;
		}
		
		isEnabledTyrant = uiInfo.GetBool("isEnabledTyrant", false);
		linkUrlTyrant = uiInfo.GetUrlEncodeString("linkUrlTyrant", string.Empty);
		buttonTextTyrant = uiInfo.GetUnicodeString("buttonTextTyrant", string.Empty);
		buttonTextTyrantColor = ConvertColorFromHex(uiInfo.GetString("buttonTextTyrantColor"));
		timeStr = uiInfo.GetUrlEncodeString("remainingTimeTyrant", string.Empty);
		if (string.IsNullOrEmpty(timeStr)) {
			isEnabledCountDownTyrant = false;
		} else {
			span = ConvertTimeSpan(timeStr);
			openTimeTyrant = DateTime.Now.Add(span);
			isEnabledCountDownTyrant = true;
		}
		
		isEnabledMatch = uiInfo.GetBool("isEnabledMatch", false);
		linkUrlMatch = uiInfo.GetUrlEncodeString("linkUrlMatch", string.Empty);
		buttonTextMatch = uiInfo.GetUnicodeString("buttonTextMatch", string.Empty);
		buttonTextMatchColor = ConvertColorFromHex(uiInfo.GetString("buttonTextMatchColor"));
		timeStr = uiInfo.GetUrlEncodeString("remainingTimeMatch", string.Empty);
		if (string.IsNullOrEmpty(timeStr)) {
			isEnabledCountDownMatch = false;
		} else {
			span = ConvertTimeSpan(timeStr);
			openTimeMatch = DateTime.Now.Add(span);
			isEnabledCountDownMatch = true;
		}
	}
	
	public static TimeSpan ConvertTimeSpan(string timeStr)
	{
		if(string.IsNullOrEmpty(timeStr)) 
		{
			return TimeSpan.Zero;
		}
		
		// Expects exactly six digits as HHMMSS: 012530 gives 1 hour 25 minutes 30 seconds; any
		// other length gives a zero span.
		if(timeStr.Length != 6)
		{
			return TimeSpan.Zero;
		}
		
		int hours = int.Parse(timeStr.Substring(0, 2));
		int minutes = int.Parse(timeStr.Substring(2, 2));
		int seconds = int.Parse(timeStr.Substring(4, 2));
		
		TimeSpan ret = new TimeSpan(hours, minutes, seconds);
		
		return ret;
	}
	
	public static Color ConvertColorFromHex(string hex)
	{
		// Six characters are read as RRGGBB with alpha 1: FF8000 gives red 1, green 128/255 ≈
		// 0.502 and blue 0.
		if (hex.Length == 6) {
			string red = hex.Substring(0, 2);
			string green = hex.Substring(2, 2);
			string blue = hex.Substring(4, 2);
			
			float nRed = System.Convert.ToInt32(red, 16) / 255.0f;
			float nGreen = System.Convert.ToInt32(green, 16) / 255.0f;
			float nBlue = System.Convert.ToInt32(blue, 16) / 255.0f;
			
			Color ret = new Color(nRed, nGreen, nBlue);
			
			return ret;
		} else if (hex.Length == 8) {
			string alpha = hex.Substring(0, 2);
			string red = hex.Substring(2, 2);
			string green = hex.Substring(4, 2);
			string blue = hex.Substring(6, 2);
			
			float nAlpha = System.Convert.ToInt32(alpha, 16) / 255.0f;
			float nRed = System.Convert.ToInt32(red, 16) / 255.0f;
			float nGreen = System.Convert.ToInt32(green, 16) / 255.0f;
			float nBlue = System.Convert.ToInt32(blue, 16) / 255.0f;
			
			Color ret = new Color(nRed, nGreen, nBlue, nAlpha);
			
			return ret;
		}
		
		// Any other length, including empty, gives new Color(), which is all zeros, so a label
		// colored with it is fully transparent black.
		return new Color();
	}
}

/*
 * Drives one speech-bubble message. SetMessageInfo stores the message data, moves the NPC icon to
 * the left or right, flips the bubble background and loads the icon. Play then reveals the text
 * one character per 0.1 seconds of wall-clock time. Once the whole text shows, the bubble waits
 * info.waitTime seconds of frame time and then reports End. ToEnd jumps straight to the full text
 * and End, and callers poll IsStarted and IsEnd. Play does nothing until SetMessageInfo has
 * supplied info.
 */
using UnityEngine;
using System;

/// <summary>
/// 吹き出しのほうのメッセージ.
/// </summary>
public class HomeAdvMessageUI : MonoBehaviour
{
    //-----------------------------------------
    // 1. define.
    //-----------------------------------------
    private enum State
    {
        Start = 0,
        Playing,
        Waiting,
        End,
    }

    public static float HEIGHT = 150.0f;

    private static float LEFT_NPC_POSITION_X = -240.0f;
    private static float RIGHT_NPC_POSITION_X = 240.0f;

    private static double ONE_CHAR_TEXT_TIME = 0.1f;

    //-----------------------------------------
    // 2. public 変数.
    //-----------------------------------------

    public EaNpcDialogIcon npcIcon = null;
    public UISprite messageBg = null;
    public UILabel messageLabel = null;

    //-----------------------------------------
    // 3. private 変数.
    //-----------------------------------------
    private State state = State.Start;

    private HomeAdvMessageInfo info = null;

    private DateTime startTime;

    private float waitTime;
    
    //-----------------------------------------
    // 4. MonoBehaviour 継承.
    //-----------------------------------------


    //-----------------------------------------
    // 5. public 関数.
    //-----------------------------------------

    /// <summary>
    /// Start.
    /// </summary>
    private void Start()
    {
        messageLabel.text = string.Empty;
    }

    /// <summary>
    /// 自殺.
    /// </summary>
    public void Destroy()
    {
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Update.
    /// </summary>
    private void Update()
    {
        switch (state)
        {
            case State.Start:
                break;
            case State.Playing:
                UpdateMessage();
                break;
            case State.Waiting:
                UpdateWaiting();
                break;
            case State.End:
                break;
        }
    }

    /// <summary>
    /// message.
    /// </summary>
    private void UpdateMessage()
    {
        var ts = DateTime.Now.Subtract(startTime);
        // Elapsed wall-clock seconds divided by the per-character time gives the last visible
        // index. For example, after 0.35 s this is 3, so the first four characters are shown.
        int charIndex = (int)(ts.TotalSeconds / ONE_CHAR_TEXT_TIME);

        // Clamping to the last character keeps Substring within bounds, and the full text is still
        // written below in this same frame before Waiting takes over.
        if (charIndex >= info.messageText.Length)
        {
            charIndex = info.messageText.Length - 1;
            waitTime = info.waitTime;
            state = State.Waiting;
        }


        // For an empty message the index is clamped to -1, so the label stays empty and the bubble
        // goes straight to waiting.
        if (charIndex >= 0)
        {
            string str = info.messageText.Substring(0, charIndex + 1);
            messageLabel.text = str;
        }
    }

    /// <summary>
    /// 待ち.
    /// </summary>
    private void UpdateWaiting()
    {
        // The wait is counted in Time.deltaTime, which is scaled game time, while the typing above
        // follows DateTime.Now.
        waitTime -= Time.deltaTime;

        if (waitTime <= 0.0f)
        {
            state = State.End;
        }
    }

    /// <summary>
    /// 吹き出しメッセージ情報を、Set する.
    /// </summary>
    public void SetMessageInfo(HomeAdvMessageInfo _info)
    {
        info = _info;
        SetUp();
    }
    
    /// <summary>
    /// localPosition.
    /// </summary>
    public void SetLocalPosition(Vector3 pos)
    {
        this.transform.localPosition = pos;
    }

    /// <summary>
    /// 再生.
    /// </summary>
    public void Play()
    {
        if (info == null) { return; }
        messageLabel.text = string.Empty;

        state = State.Playing;
        startTime = DateTime.Now;
    }
    

    /// <summary>
    /// 開始しているか.
    /// </summary>
    public bool IsStarted()
    {
        // This stays true through Playing, Waiting and End, so it only tells whether Play has run.
        return state != State.Start;
    }
    

    /// <summary>
    /// 全文を表示して終了させる.
    /// </summary>
    public void ToEnd()
    {
        messageLabel.text = info.messageText;
        waitTime = 0.0f;
        // This skips the Waiting state, so IsEnd returns true at once.
        state = State.End;
    }

    /// <summary>
    /// 終わったか.
    /// </summary>
    public bool IsEnd()
    {
        return state == State.End;
    }

    //-----------------------------------------
    // 6. private 関数.
    //-----------------------------------------

    /// <summary>
    /// セットアップ.
    /// </summary>
    private void SetUp()
    {
        Vector3 localpos = npcIcon.transform.localPosition;

        // Value 1 places the icon on the left with an unflipped bubble, and 2 places it on the
        // right with a mirrored bubble. Any other value keeps the icon's current x and the current
        // flip.
        switch (info.npcPosition)
        {
            case 1:
                localpos.x = LEFT_NPC_POSITION_X;
                messageBg.flip = UIBasicSprite.Flip.Nothing;
                break;
            case 2:
                localpos.x = RIGHT_NPC_POSITION_X;
                messageBg.flip = UIBasicSprite.Flip.Horizontally;
                break;
        }

        npcIcon.transform.localPosition = localpos;
        npcIcon.Load(info.npcIconInfo, -1);
        messageLabel.text = string.Empty;
    }
}

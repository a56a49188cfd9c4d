/*
 * Holds one party comment parsed from JSON, turning its time text into a DateTime.
 */
using System;
using System.Text;


/// <summary>
/// パーティコメント格納クラス.
/// </summary>
public class EaPartyCommentInfo
{
    /// <summary>ユーザーID</summary>
    public string userId;
    /// <summary>ユーザー名</summary>
    public string userName;
    /// <summary>投稿内容</summary>
    public string text;
    /// <summary>投稿日時</summary>
    public DateTime time;

    /// <summary>
    /// パース.
    /// </summary>
    /// <param name="jObj">Json Object.</param>
    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);
        userId = wrappedJson.GetString("userId");
        userName = wrappedJson.GetUnicodeString("userName", string.Empty);
        text = wrappedJson.GetUnicodeString("text", string.Empty);
        string timeStr = wrappedJson.GetString("time");
        // A missing or empty time becomes DateTime.MinValue instead of raising an error.
        if (string.IsNullOrEmpty(timeStr))
        {
            time = DateTime.MinValue;
        }
        else
        {
            // The text must match year-month-day with 24-hour time exactly, or FormatException is
            // thrown; a null provider means the current culture's format info.
            time = DateTime.ParseExact(timeStr, "yyyy-MM-dd HH:mm:ss", null);
        }
    }
}

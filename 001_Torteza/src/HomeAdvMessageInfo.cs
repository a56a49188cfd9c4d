using System.Collections;

/// <summary>
/// ホームADVのメッセージ一件.
/// One line of a home intro script (HomeAdvInfo): the text, the NPC that says it and on which
/// side (1 left, 2 right), how slowly it types (a factor on the time per letter) and how long it
/// stays once typed, in seconds.
/// </summary>
public class HomeAdvMessageInfo
{
	public string messageText = string.Empty;
	public EaNpcDialogIconInfo npcIconInfo = new EaNpcDialogIconInfo();
	public int npcPosition = 1;
	public float waitTime = 1.0f;
	public float messageSpeed = 1.0f;

	/// <summary>
	/// The NPC is given in the same object: npcCharactor, npcFace, npcImageSizeType.
	/// </summary>
	public void Parse(IDictionary jObj)
	{
		MiniJSONWrapper wrap = new MiniJSONWrapper(jObj);
		messageText = wrap.GetUnicodeString("messageText", string.Empty);
		npcPosition = wrap.GetInt("npcPosition", 1);
		waitTime = wrap.GetFloat("waitTime", 1.0f);
		messageSpeed = wrap.GetFloat("messageSpeed", 1.0f);
		npcIconInfo = new EaNpcDialogIconInfo();
		npcIconInfo.Parse(jObj);
	}
}

/// <summary>
/// Holds an equipped item's display data copied from one JSON object. Parse reads every field
/// through JSONObjectWrapper with per-key fallbacks, such as itemType 1 and counts of 0, and reads
/// name through the Unicode string accessor. Parse has no null check and no placeholder path.
/// </summary>
public class EaEquipmentItemInfo
{
    public string name;
    public int itemType;
    public int nowExp;
    public int maxExp;
    public int level;
    public int atk;
    public int def;
    public int iconPattern;
    public string iconFileName;
    public int bonusParam;
    public int attribute;

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper json = new JSONObjectWrapper(jObj);
        name = json.GetUnicodeString("name", string.Empty);
        itemType = json.GetInt("itemType", 1);
        nowExp = json.GetInt("nowExp", 0);
        maxExp = json.GetInt("maxExp", 0);
        level = json.GetInt("level", 0);
        atk = json.GetInt("atk", 0);
        def = json.GetInt("def", 0);
        iconPattern = json.GetInt("iconPattern", 0);
        iconFileName = json.GetString("iconFileName");
        bonusParam = json.GetInt("bonusParam", 0);
        attribute = json.GetInt("attribute", 0);
    }
}

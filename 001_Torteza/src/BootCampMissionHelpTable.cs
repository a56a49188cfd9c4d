/// <summary>
/// Lazily created shared table that looks up mission help text by mission id in a JSON file,
/// returning an empty string whenever the data or key is missing.
/// </summary>
public class BootCampMissionHelpTable : EaBaseJsonTable {
    public BootCampMissionHelpTable() {
    }
    protected static BootCampMissionHelpTable instance = null;
    /// <summary>
    /// Reports false until GetInstance has created the instance.
    /// </summary>
    public static bool IsDone() {
        if (instance != null) {
            return instance.IsEndLoad();
        }
        return false;
    }
    public static BootCampMissionHelpTable GetInstance() {
        if (instance == null) {
            instance = new BootCampMissionHelpTable();
        }
        return instance;
    }
    public override string GetFileName() {
        return "json/boot-camp/mission_help.json";
    }
    public string GetHelpString(int missionId) {
        // While loader is set, every lookup returns empty.
        if (loader != null) {
            return string.Empty;
        }
        if (jsonWrap == null) {
            return string.Empty;
        }
        // Mission 7 looks up "mission7".
        string key = "mission"+missionId.ToString();
        if (jsonWrap.ContainsKey(key)) {
            return GetValueString(key);
        }
        return string.Empty;
    }
}

/*
 * Looks up the display name for an equipment piece, identified by category, position and option,
 * in a lazily created shared JSON table.
 */
using UnityEngine;

public class AvatarEquipNameTable : EaBaseJsonTable {
    public AvatarEquipNameTable() {
    }

    // singleton
    protected static AvatarEquipNameTable instance = null;
    public static AvatarEquipNameTable GetInstance() {
        if (instance == null) {
            instance = new AvatarEquipNameTable();
        }

        return instance;
    }

    public override string GetFileName() {
        return "json/avatar/equip-name.json";
    }

    public string GetEquipName(int category, int position, int option)
    {
        // Category 2, position 5, option 1 gives the key "equip_2_5_1".
        string key = "equip_" + category + "_" + position + "_" + option;
        if (ContainsKey(key))
        {
            string name = GetValueUnicodeString(key);
            return name;
        }

        // An unknown key is logged as a warning and yields an empty string rather than null.
        AppDebug.Log.Warning("[AvatarEquipNameTable] None " + key);
        return string.Empty;
    }
}

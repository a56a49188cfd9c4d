/*
 * Turns a color number into a Unity Color, read from a lazily created shared JSON table whose
 * entries hold comma-separated 0 to 255 channel values.
 */
using UnityEngine;

public class AvatarColorTable : EaBaseJsonTable {
    public AvatarColorTable() {
    }

    // singleton
    protected static AvatarColorTable instance = null;
    public static AvatarColorTable GetInstance() {
        if (instance == null) {
            instance = new AvatarColorTable();
        }

        return instance;
    }

    public override string GetFileName() {
        return "json/avatar/color.json";
    }

    public Color GetColor(int colorNumber) {
        string key = "color" + colorNumber;
        if (ContainsKey(key)) {
            string hex = GetValueString(key);
            if (!string.IsNullOrEmpty(hex)) {
                string[] str = hex.Split(',');
                // Each channel is divided by 255 to fit the 0 to 1 range, so "255,128,0" gives (1,
                // about 0.502, 0), with alpha left at 1.
                Color color = new Color(
                    int.Parse(str[0])/255.0f,
                    int.Parse(str[1])/255.0f,
                    int.Parse(str[2])/255.0f
                    );
                return color;
            }
        }

        // A missing key or an empty value falls back to white.
        return Color.white;
    }
}

/// <summary>
/// Loads the icon path, avatar color and equip name tables through their singletons. Reload clears
/// all three before loading again, and IsDone returns true only once every table reports that its
/// load has ended.
/// </summary>
public class AvatarTableManager {
	public static void Load() {
		ImageIconPathTable.GetInstance().Load();
        AvatarColorTable.GetInstance().Load();
        AvatarEquipNameTable.GetInstance().Load();
    }

    public static void Reload() {
        ImageIconPathTable.GetInstance().Clear();
        AvatarColorTable.GetInstance().Clear();
        AvatarEquipNameTable.GetInstance().Clear();

		Load();
    }

	public static bool IsDone() {
		if (!ImageIconPathTable.GetInstance().IsEndLoad()) {
			return false;
		}
        if (!AvatarColorTable.GetInstance().IsEndLoad()) {
            return false;
        }
        if (!AvatarEquipNameTable.GetInstance().IsEndLoad()) {
            return false;
        }
        return true;
	}
}

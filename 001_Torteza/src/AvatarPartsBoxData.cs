/*
 * Keeps the avatar closet state in static fields: the coin count, the committed avatar for each
 * set group, the closet box, the numbered repository boxes and a working selection of parts. The
 * parse methods rebuild this state from JSON objects. ScreenMode picks whether the sorted view is
 * built from the closet or from the selected repository. The move and remove methods act on the
 * selection and empty it afterwards. All callers share this state, and the list returned by
 * GetSortPartsInfoList is reused and overwritten by the next call.
 */
using System.Collections.Generic;

public class AvatarPartsBoxData {
    public static int Coin = 0;

    /// <summary>
    /// Cap on the selection size, enforced only by AddSelectedParts.
    /// </summary>
    private const int SELECTED_MAX = 10;  

    /// <summary>
    /// Keyed by set group number from 1 to SET_GROUP_MAX; ClearAvatarSetGroup puts an empty
    /// AvatarInfo under every key, so each group has an entry after a clear or a parse.
    /// </summary>
    private static Dictionary<int, AvatarInfo> avatarCommitDictionary = new Dictionary<int, AvatarInfo>();

    private static BoxInfo closetInfo = new BoxInfo();
    private static Dictionary<int, BoxInfo> repositoryDictionary = new Dictionary<int, BoxInfo>();

    /// <summary>
    /// Parts picked for a batch move, removal or sale total; holds at most SELECTED_MAX entries.
    /// </summary>
    private static List<AvatarInfo.PartsInfo> selectedPartsInfoList = new List<AvatarInfo.PartsInfo>();

    public static EaAvatarBaseUtility.SortCategoryType CurrentSortCategoryType = EaAvatarBaseUtility.SortCategoryType.New;
    public static ScreenMode CurrentScreenMode = ScreenMode.Closet;
    public static int SelectedRepository = 1;
    public static int UseSetGroup = 1;

    /// <summary>
    /// Shared result buffer of GetSortPartsInfoList; it is cleared on each call, so a caller
    /// holding the previous result sees it change.
    /// </summary>
    private static List<AvatarInfo.PartsInfo> workPartsInfoList = new List<AvatarInfo.PartsInfo>();

    /// <summary>
    /// Starts as Female, but ParseAvatarInfos resets it to Male before reading avatars.
    /// </summary>
    private static Torteza.ea.CharInfo.Sexs CurrentSexs = Torteza.ea.CharInfo.Sexs.Female;

    public enum ScreenMode {
        Closet,
        Repository
    };

    public static void Initialize() {
        Clear();
    }

    /// <summary>
    /// Resets coin, screen mode, selected repository and boxes, and gives every set group a fresh
    /// empty avatar; the selection, UseSetGroup, sort type and CurrentSexs keep their values.
    /// </summary>
    public static void Clear() {
        Coin = 0;
        CurrentScreenMode = ScreenMode.Closet;
        SelectedRepository = 1;
        ClearAvatarSetGroup();
        closetInfo.Clear();
        repositoryDictionary.Clear();
    }

    public static Torteza.ea.CharInfo.Sexs GetCurrentSexs() {
        return CurrentSexs;
    }

    /// <summary>
    /// Reads keys avatar0, avatar1, ... in order and stores them under set groups 1, 2, .... The
    /// loop stops at the first missing key or after SET_GROUP_MAX groups. For example, with avatar0
    /// and avatar1 present and selectGroupId 2, group 2 gets avatar1 and CurrentSexs takes its sex.
    /// Groups that are not read keep the empty avatar from ClearAvatarSetGroup.
    /// </summary>
    public static void ParseAvatarInfos(JSONObject jObj) {
        ClearAvatarSetGroup();
        repositoryDictionary.Clear();
        // Male stays in place when no parsed avatar falls in UseSetGroup.
        CurrentSexs = Torteza.ea.CharInfo.Sexs.Male;
        
        JSONObjectWrapper jObjWrapper = new JSONObjectWrapper(jObj);
        // Coin keeps its previous value when the key is absent.
        if (jObjWrapper.ContainsKey("coin")) {
            Coin = jObjWrapper.GetInt("coin", 0);
        }

        int lastSelectGroup = jObjWrapper.GetInt("selectGroupId", 1);
        UseSetGroup = lastSelectGroup;

        int index = 0;
        int setGroup = 1;
        while (setGroup <= EaAvatarBaseUtility.SET_GROUP_MAX) {
            string key = "avatar" + index;
            if (jObjWrapper.ContainsKey(key)) {
                JSONObject avatarInfoJObj = jObjWrapper.GetJsonObject(key);
                AvatarInfo avatarInfo = new AvatarInfo(avatarInfoJObj, true);

                if (avatarCommitDictionary.ContainsKey(setGroup)) {
                    avatarCommitDictionary.Remove(setGroup);
                }
                avatarCommitDictionary[setGroup] = avatarInfo;

                if (setGroup == UseSetGroup) {
                    CurrentSexs = avatarInfo.GetSex();
                }

                index++;
                setGroup++;
            } else {
                break;
            }
        }
    }

    public static void ParseClosetInfo(JSONObject jObj) {
        closetInfo.Clear();
        closetInfo.Parse(0, jObj);
    }

    /// <summary>
    /// Keys start at repository1, and each box's id equals its key number, so dictionary keys run
    /// without gaps from 1 up to the first missing key. A response with only repository2 yields no
    /// boxes.
    /// </summary>
    public static void ParseRepositoryInfo(JSONObject jObj) {
        repositoryDictionary.Clear();

        JSONObjectWrapper jObjWrapper = new JSONObjectWrapper(jObj);
        int index = 1;
        while (true) {
            string key = "repository" + index;
            if (jObjWrapper.ContainsKey(key)) {
                JSONObject repositoryJObj = jObjWrapper.GetJsonObject(key);
                BoxInfo info = new BoxInfo();
                info.Parse(index, repositoryJObj);
                repositoryDictionary.Add(index, info);
            }
            else {
                break;
            }
            index++;
        }
    }

    /// <summary>
    /// Unlike GetCurrentSexs, reads the sex from the committed avatar of UseSetGroup at call time,
    /// and falls back to Male if that group has no entry.
    /// </summary>
    public static Torteza.ea.CharInfo.Sexs GetSexs() {
        if (avatarCommitDictionary.ContainsKey(UseSetGroup)) {
            AvatarInfo info = avatarCommitDictionary[UseSetGroup];
            return info.GetSex();
        }
        return Torteza.ea.CharInfo.Sexs.Male;
    }

    public static int GetSexsNumber() {
        if (avatarCommitDictionary.ContainsKey(UseSetGroup)) {
            AvatarInfo info = avatarCommitDictionary[UseSetGroup];
            return info.GetSexsNumber();
        }
        return 1;
    }

    /// <summary>
    /// Returns the position in the selection, or -1 when the part is not selected.
    /// </summary>
    public static int GetSelectedPartsIndex(AvatarInfo.PartsInfo partsInfo) {
        for (int i = 0; i < selectedPartsInfoList.Count; i++) {
            if (partsInfo == selectedPartsInfoList[i]) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Filters the active box's parts by the tab category, then orders them. When the sort type has
    /// a comparer, the list is sorted with it. When it has none and the type is not None, parts
    /// worn by any committed avatar are moved to the front. For example, filtered [A, B, C] with B
    /// and C equipped becomes [C, B, A], because each equipped part is inserted at index 0 in turn,
    /// which reverses their order.
    /// </summary>
    public static List<AvatarInfo.PartsInfo> GetSortPartsInfoList(EaAvatarBaseUtility.TabInfo tabInfo) {

        workPartsInfoList.Clear();

        List<AvatarInfo.PartsInfo> partsInfoList = null;

        switch (CurrentScreenMode) {
            case ScreenMode.Closet:
                partsInfoList = closetInfo.PartsList;
                break;
            case ScreenMode.Repository:
                partsInfoList = GetSelectedBoxPartsList();
                break;
            default:

                break;
        }

        List<AvatarInfo.PartsInfo> workEquipmentPartsInfoList = new List<AvatarInfo.PartsInfo>();
        foreach (var info in partsInfoList) {
            if (IsMatchCategory(tabInfo.category, info)) {
                
                // リストに追加
                workPartsInfoList.Add(info);

                if (IsEquipmentParts(info)) {
                    workEquipmentPartsInfoList.Add(info);
                }
            }
        }

        IComparer<AvatarInfo.PartsInfo> sortComparer = EaAvatarBaseUtility.GetSortComparer(CurrentSortCategoryType);

        if (sortComparer == null) {
            if (CurrentSortCategoryType != EaAvatarBaseUtility.SortCategoryType.None) {
                foreach (var info in workEquipmentPartsInfoList) {
                    workPartsInfoList.Remove(info);
                    workPartsInfoList.Insert(0, info);
                }
            }
        }
        else {
            workPartsInfoList.Sort(sortComparer);
        }

        return workPartsInfoList;
    }

    public static BoxInfo GetClosetInfo() {
        return closetInfo;
    }

    public static int GetClosetPartsCount() {
        return closetInfo.PartsList.Count;
    }
    
    public static int GetClosetPartsMax() {
        return closetInfo.MaxCount;
    }

    /// <summary>
    /// Sums MaxCount minus PartsCount over every repository; a box holding more than its max adds a
    /// negative value.
    /// </summary>
    public static int GetSpacePartsCountByRepository() {
        int count = 0;
        foreach (var info in repositoryDictionary) {
            var info0 = info.Value;
            int workCount = info0.GetSpaceCount();
            count += workCount;
        }
        return count;
    }

    public static int GetRepositoryCount() {
        return repositoryDictionary.Count;
    }

    /// <summary>
    /// Looks up by repository id, not by position. Ids start at 1, so 0 or a negative id returns
    /// null, and a positive id with no box throws KeyNotFoundException.
    /// </summary>
    public static BoxInfo GetRepositoryInfoAt(int index) {
        if (index > 0) {
            return repositoryDictionary[index];
        }
        return null;
    }

    private static BoxInfo GetSelectedBoxInfo() {
        if (repositoryDictionary.ContainsKey(SelectedRepository)) {
            return repositoryDictionary[SelectedRepository];
        }
        return null;
    }

    private static List<AvatarInfo.PartsInfo> GetSelectedBoxPartsList() {
        if (repositoryDictionary.ContainsKey(SelectedRepository)) {
            return repositoryDictionary[SelectedRepository].PartsList;
        }
        return null;
    }

    public static void ClearSelectedParts() {
        selectedPartsInfoList.Clear();
    }

    /// <summary>
    /// Drops each selected part from the closet and from every repository, wherever it is stored.
    /// </summary>
    public static void RemoveSelectedPartsList() {
        foreach (var info in selectedPartsInfoList) {
            closetInfo.RemoveParts(info);
            foreach (var info0 in repositoryDictionary) {
                info0.Value.RemoveParts(info);
            }
        }
        selectedPartsInfoList.Clear();
    }

    /// <summary>
    /// Takes each selected part out of all repositories and adds it to the closet; AddParts skips
    /// parts already there, so nothing is duplicated.
    /// </summary>
    public static void MoveSelectedPartsListToCloset() {
        // 保管
        foreach (var info in selectedPartsInfoList) {
            // 箱
            foreach (var info0 in repositoryDictionary) {
                info0.Value.RemoveParts(info);
            }
            closetInfo.AddParts(info);
        }
        selectedPartsInfoList.Clear();
    }

    /// <summary>
    /// Moves parts from the closet into the box for SelectedRepository only.
    /// </summary>
    public static void MoveSelectedPartsListToSelectedRepository() {
        BoxInfo boxInfo = GetSelectedBoxInfo();
        foreach (var info in selectedPartsInfoList) {
            closetInfo.RemoveParts(info);
            boxInfo.AddParts(info);
        }
        selectedPartsInfoList.Clear();
    }

    public static List<AvatarInfo.PartsInfo> GetSelectedPartsList() {
        return selectedPartsInfoList;
    }

    public static int GetSelectedPartsCount() {
        return selectedPartsInfoList.Count;
    }

    /// <summary>
    /// SaleType above zero marks a part that is not for sale; one such part makes the whole
    /// selection report true.
    /// </summary>
    public static bool HasSelectedNotSaleParts() {
        foreach (var info in selectedPartsInfoList) {
            if (info.SaleType > 0) {
                // 非売品あり
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Totals the sale prices in a long; returns 0 for an empty selection.
    /// </summary>
    public static long GetSelectedPartsPriceSale() {
        long count = 0;
        foreach (var info in selectedPartsInfoList) {
            count += info.PriceSale;
        }
        return count;
    }

    public static bool HasSelectedParts(AvatarInfo.PartsInfo partsInfo) {
        return selectedPartsInfoList.Contains(partsInfo);
    }

    /// <summary>
    /// Adds are silently ignored once SELECTED_MAX parts are selected. There is no duplicate check,
    /// so the same part can be added twice.
    /// </summary>
    public static void AddSelectedParts(AvatarInfo.PartsInfo partsInfo) {
        if (selectedPartsInfoList.Count >= SELECTED_MAX) {
            return;
        }
        selectedPartsInfoList.Add(partsInfo);
    }

    public static void RemoveSelectedParts(AvatarInfo.PartsInfo partsInfo) {
        selectedPartsInfoList.Remove(partsInfo);
    }

    /// <summary>
    /// Checks every set group's committed avatar, not only the group in use.
    /// </summary>
    public static bool IsEquipmentParts(AvatarInfo.PartsInfo partsInfo) {
        foreach (var info in avatarCommitDictionary) {
            AvatarInfo info0 = info.Value;
            if (info0.HasSamePartsInfo(partsInfo)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Replaces each group from 1 to SET_GROUP_MAX with a new empty AvatarInfo instead of emptying
    /// the dictionary, so every group key exists afterwards.
    /// </summary>
    private static void ClearAvatarSetGroup() {
        for (int i = 1; i <= EaAvatarBaseUtility.SET_GROUP_MAX; i++) {
            if (avatarCommitDictionary.ContainsKey(i)) {
                avatarCommitDictionary.Remove(i);
            }
            AvatarInfo avatarInfo = new AvatarInfo();
            avatarCommitDictionary.Add(i, avatarInfo);
        }
    }

    /// <summary>
    /// The main weapon tab shows both main and sub weapons. The sub weapon tab shows both except
    /// two-handed ones. Every other tab needs an exact category match. For example, a two-handed
    /// main weapon appears under WeaponMain but not under WeaponSub.
    /// </summary>
    private static bool IsMatchCategory(AvatarInfo.PartsCategory category, AvatarInfo.PartsInfo partsInfo) {
        if (category == AvatarInfo.PartsCategory.WeaponMain) {
            if (partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain || partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub) {
                return true;
            }
            return false;
        }
        else if (category == AvatarInfo.PartsCategory.WeaponSub) {
            if (partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain || partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub) {
                if (partsInfo.IsTwoHandedWeapon()) {
                    return false;
                }
                return true;
            }
            return false;
        }
        else if (category == partsInfo.Category) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 金庫・倉庫
    /// </summary>
    public class BoxInfo {
        
        /// <summary>
        /// Set by Parse: 0 for the closet and the key number for each repository.
        /// </summary>
        public int RepositoryId;
        public int MaxCount;
        public List<AvatarInfo.PartsInfo> PartsList = new List<AvatarInfo.PartsInfo>();

        public int PartsCount {
            get { return PartsList.Count; }
        }

        public void Clear() {
            MaxCount = 0;
            PartsList.Clear();
        }

        /// <summary>
        /// Reads max, then parts0, parts1, ... under partsList until the first missing key; null
        /// entries are skipped, but counting goes on. Parts are appended without clearing the list,
        /// so ParseClosetInfo clears the closet first and ParseRepositoryInfo uses new boxes. A
        /// missing partsList leaves the list unchanged.
        /// </summary>
        public void Parse(int id, JSONObject jObj) {
            this.RepositoryId = id;

            JSONObjectWrapper jObjWrapper = new JSONObjectWrapper(jObj);
            MaxCount = jObjWrapper.GetInt("max", 0);

            JSONObjectWrapper partsListJObjWrapper = jObjWrapper.GetJsonWrapper("partsList");
            int index = 0;
            while (true) {
                if (partsListJObjWrapper == null) {
                    break;
                }
                
                string key = "parts" + index;
                if (partsListJObjWrapper.ContainsKey(key)) {
                    JSONObject partsJObj = partsListJObjWrapper.GetJsonObject(key);
                    if (partsJObj != null) {
                        AvatarInfo.PartsInfo partsInfo = new AvatarInfo.PartsInfo();
                        partsInfo.Parse(partsJObj);

                        PartsList.Add(partsInfo);
                    }
                }
                else {
                    break;
                }
                
                index++;
            }
        }

        /// <summary>
        /// Goes negative when the box holds more parts than MaxCount.
        /// </summary>
        public int GetSpaceCount() {
            return MaxCount - PartsCount;
        }

        /// <summary>
        /// The localized word is followed directly by the id; for example, id 3 appends "3".
        /// </summary>
        public string GetNameLabelText() {
            return Torteza.Localize.GetWord("avatar_repository_name") + RepositoryId;
        }

        /// <summary>
        /// For example, 4 parts with a max of 20 gives "4 / 20".
        /// </summary>
        public string GetCountLabelText() {
            return PartsCount + " / " + MaxCount;
        }

        /// <summary>
        /// Ignores a part that is already in the list, so repeated moves do not duplicate it.
        /// </summary>
        public void AddParts(AvatarInfo.PartsInfo info) {
            if (!PartsList.Contains(info)) {
                PartsList.Add(info);
            }
        }
        
        /// <summary>
        /// Does nothing when the part is not in this box.
        /// </summary>
        public void RemoveParts(AvatarInfo.PartsInfo info) {
            if (PartsList.Contains(info)) {
                PartsList.Remove(info);
            }
        }
    }
}

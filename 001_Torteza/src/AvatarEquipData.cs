/*
 * Keeps static state for editing avatar outfits across numbered groups 1 to
 * EaAvatarBaseUtility.SET_GROUP_MAX. Each group holds a working AvatarInfo and a committed
 * AvatarInfo, alongside the owned parts list, the edited and in-use group numbers, the sort
 * category and two help flags. Initialize or Clear rebuild empty groups, and then ParseAvatarInfos
 * and ParsePartsInfos fill them from JSON. Editing reads and writes the entry at EditGroup;
 * CommitAvatarInfo stores it as committed, IsNeedSaveAvatar compares the two, and
 * BackToCommitAvatarInfo restores the working entry. GetSortPartsInfoList filters owned parts for
 * a tab, rewriting weapon category and side, then orders them.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Torteza;
using Torteza.ea;

/// <summary>
/// EA向けアバター情報クラス.
/// </summary>
public class AvatarEquipData
{
    /// <summary>セットグループベース名</summary>
    public const string SET_GROUP_BASE_NAME = "コーデ";

    /// <summary>
    /// コンストラクタ .
    /// </summary>
    public AvatarEquipData()
    {
    }

    /// <summary>補助表示期間</summary>
    private const double HELP_VIEW_SPAN_DAYS = 7d;

    /// <summary>編集中アバター配列 .</summary>
    private static Dictionary<int, AvatarInfo> avatarEditDictionary = new Dictionary<int, AvatarInfo>();
    /// <summary>更新済アバター配列 .</summary>
    private static Dictionary<int, AvatarInfo> avatarCommitDictionary = new Dictionary<int, AvatarInfo>();
    
    /// <summary>パーツアイテムリスト .</summary>
    private static List<AvatarInfo.PartsInfo> partsInfoList = new List<AvatarInfo.PartsInfo>();
    /// <summary>編集中コーディネートグループ .</summary>
    private static int _editGroup = 1;
    /// <summary>利用中コーディネートグループ .</summary>
    private static int _useGroup = 1;
    /// <summary>所持アイテムソートカテゴリー.</summary>
    public static EaAvatarBaseUtility.SortCategoryType SortCategory = EaAvatarBaseUtility.SortCategoryType.New;

    /// <summary>作業用パーツアイテムリスト - ソート用 .</summary>
    private static List<AvatarInfo.PartsInfo> workPartsInfoList = new List<AvatarInfo.PartsInfo>();

    /// <summary>武器補助表示フラグ</summary>
    public static bool IsEnabledHelpWeapon = false;
    /// <summary>細部補助表示フラグ</summary>
    public static bool IsEnabledHelpPartsDetail = false;

    /// <summary>
    /// 編集中グループ取得/設定。
    /// </summary>
    public static int EditGroup
    {
        get
        {
            return _editGroup;
        }
        set
        {
            // No range check is done: any value is stored, but lookups keyed by EditGroup throw
            // KeyNotFoundException unless the value is a key created by ClearAvatarSetGroup or
            // ParseAvatarInfos, that is 1 to SET_GROUP_MAX.
            _editGroup = value;
        }
    }

    /// <summary>
    /// 利用中グループ取得/設定。
    /// </summary>
    public static int UseGroup
    {
        get
        {
            return _useGroup;
        }
        set
        {
            // UseGroup is only stored and returned; nothing in this class reads it to choose an
            // avatar.
            _useGroup = value;
        }
    }

    /// <summary>
    /// 現性別取得
    /// </summary>
    /// <returns>現性別</returns>
    public static CharInfo.Sexs GetCurrentSexs()
    {
        // Reads the working avatar of EditGroup, so this fails the same way GetEditAvatarInfo does
        // when the group has no entry.
        AvatarInfo info = GetEditAvatarInfo();
        return info.GetSex();
    }
    
    /// <summary>
    /// 初期化.
    /// </summary>
    /// <param name="isInfoNone">職種性別未設定か</param>
    public static void Initialize(bool isInfoNone = false)
    {
        // Clear runs first so that every group from 1 to SET_GROUP_MAX holds a new AvatarInfo
        // before the optional reset below touches them, and so both help flags start false.
        Clear();
        if ( isInfoNone )
        {// 職種，性別が未設定の場合は初期状態へ

            // Only the working entries get Sexs.None and Jobs.None; the committed entries keep
            // whatever a newly constructed AvatarInfo holds.
            foreach ( KeyValuePair<int, AvatarInfo> item in avatarEditDictionary )
            {
                item.Value.SetSex( CharInfo.Sexs.None );
                item.Value.SetJob( CharInfo.Jobs.None );
            }
        }

        // D-10 装備補助表示判定
        System.DateTime now
            = System.DateTime.Now;
        System.DateTime lastEquipWeapon
            = GameSetting.GetAvatarEquipTimeByType(GameSetting.AvatarEquipTimeType.Weapon);
        // A help flag turns on when at least seven days have passed since the last recorded equip
        // time of that kind: a weapon last equipped 8 days ago gives 8 >= 7 and sets the flag,
        // while 6.5 days leaves it false. A recorded time later than now gives a negative span and
        // also leaves it false.
        if ( ( ( now.Subtract(lastEquipWeapon) ).TotalDays ) >= HELP_VIEW_SPAN_DAYS )
        {
            IsEnabledHelpWeapon = true;
        }

        System.DateTime lastDetailParts
            = GameSetting.GetAvatarEquipTimeByType(GameSetting.AvatarEquipTimeType.DetailParts);
        // The same seven-day test, applied to detail parts against their own recorded time.
        if ( ( ( now.Subtract(lastDetailParts) ).TotalDays ) >= HELP_VIEW_SPAN_DAYS )
        {
            IsEnabledHelpPartsDetail = true;
        }
    }

    /// <summary>
    /// クリア.
    /// </summary>
    public static void Clear()
    {
        // Both groups go back to 1, the first key that ClearAvatarSetGroup creates.
        EditGroup = 1;
        UseGroup = 1;

        // D-10 補助制御
        IsEnabledHelpWeapon = false;
        IsEnabledHelpPartsDetail = false;

        // Drops every working and committed avatar and rebuilds each as a new AvatarInfo, so all
        // edits are lost; the owned parts list is emptied too and must be parsed again.
        ClearAvatarSetGroup();
        partsInfoList.Clear();
    }

    /// <summary>
    /// 編集中アバター設定.
    /// </summary>
    /// <param name="info">アバター情報</param>
    static public void SetEditAvatarInfo(AvatarInfo info)
    {
        // Stores the caller's reference itself as the working entry, so later changes the caller
        // makes to that object show up in the working state.
        avatarEditDictionary[EditGroup] = info;
    }

    /// <summary>
    /// 編集中アバター情報取得.
    /// </summary>
    /// <returns>編集中アバター情報</returns>
    static public AvatarInfo GetEditAvatarInfo()
    {
        // Throws KeyNotFoundException when EditGroup has no entry; the dictionary is filled for 1
        // to SET_GROUP_MAX by Clear, Initialize or ParseAvatarInfos, so one of them must run
        // first.
        return avatarEditDictionary[EditGroup];
    }

    /// <summary>
    /// 指定グループのアバター情報取得.
    /// </summary>
    /// <param name="group">取得するグループ</param>
    /// <returns>指定グループのアバター情報</returns>
    public static AvatarInfo GetAvatarInfoAt(int group)
    {
        // Reads the working entry, not the committed one, and follows the same key rule as
        // GetEditAvatarInfo.
        return avatarEditDictionary[group];
    }
     
    /// <summary>
    /// 編集中コーディネート名取得.
    /// </summary>
    /// <returns>編集中コーディネート名</returns>
    static public string GetEditAvatarName()
    {
        // Appends the group number to SET_GROUP_BASE_NAME: EditGroup 3 gives the base name
        // followed by "3".
        return SET_GROUP_BASE_NAME + EditGroup;
    }

    /// <summary>
    /// アバター保存必要性取得.
    /// </summary>
    /// <returns>比較結果</returns>
    static public bool IsNeedSaveAvatar()
    {
        AvatarInfo editInfo = avatarEditDictionary[EditGroup];
        AvatarInfo commitInfo = avatarCommitDictionary[EditGroup];

        // Only EditGroup is compared, other groups are not checked; true means working and
        // committed differ. Both dictionaries must hold the key.
        if (!editInfo.IsSameInfo(commitInfo, false))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// アバター保存.
    /// </summary>
    static public void CommitAvatarInfo()
    {
        AvatarInfo info = GetEditAvatarInfo();

        // The committed slot gets a separately constructed AvatarInfo built from the working
        // entry, not the working reference itself.
        avatarCommitDictionary[EditGroup] = new AvatarInfo(info);
    }

    /// <summary>
    /// アバター情報を指定グループに戻す.
    /// </summary>
    /// <param name="group">引き戻すグループ</param>
    static public void BackToCommitAvatarInfo(int group)
    {
        // The saved state is read from group itself, and a copy is made so the two
        // stay independent.
        avatarEditDictionary[group] = new AvatarInfo(avatarCommitDictionary[group]);
    }

    /// <summary>
    /// アバター情報リストパース.
    /// </summary>
    /// <param name="jObj">Json</param>
    static public void ParseAvatarInfos(JSONObject jObj)
    {
        // Every group is reset first, so groups the JSON does not provide keep fresh AvatarInfo
        // objects in both maps rather than data from an earlier parse.
        ClearAvatarSetGroup();
        partsInfoList.Clear();

        JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);

        // Defaults to 1 when absent and sets both the edited and the used group; the value is not
        // checked against the groups actually parsed.
        int selectGroupId = wrappedJson.GetInt("selectGroupId", 1);
        EditGroup = selectGroupId;
        UseGroup = selectGroupId;

        int count = 0;
        // JSON keys are zero-based while groups are one-based: count always equals i - 1 here, so
        // "avatar0" fills group 1 and "avatar2" fills group 3. Reading stops at the first missing
        // key or after SET_GROUP_MAX groups, so avatar0, avatar1 and avatar3 fill only groups 1
        // and 2.
        for (int i = 1; i <= EaAvatarBaseUtility.SET_GROUP_MAX; ++i)
        {
            string avatarName = "avatar" + count;
            if (wrappedJson.ContainsKey(avatarName))
            {
                JSONObject userAvatarInfo = wrappedJson.GetJsonObject(avatarName);

                // Two objects are built from the same JSON, so the working and committed entries
                // are distinct instances.
                AvatarInfo lastEquip = new AvatarInfo(userAvatarInfo, true);
                AvatarInfo lastBuy = new AvatarInfo(userAvatarInfo, true);
                
                if (avatarEditDictionary.ContainsKey(i))
                {
                    avatarEditDictionary.Remove(i);
                }
                avatarEditDictionary[i] = lastEquip;

                if (avatarCommitDictionary.ContainsKey(i))
                {
                    avatarCommitDictionary.Remove(i);
                }
                avatarCommitDictionary[i] = lastBuy;

                ++count;
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// 所持アイテムリストパース.
    /// </summary>
    /// <param name="jObj">Json</param>
    static public void ParsePartsInfos(JSONObject jObj)
    {
        // Only the parts list is cleared; avatar groups are left as they are.
        partsInfoList.Clear();
        
        int count = 0;
        // Reads "parts0", "parts1" and so on until the first missing index, with no upper bound,
        // so a gap ends the list: parts0, parts1 and parts3 yield two items.
        while(true)
        {
            string partsName = "parts" + count;
            JSONObjectWrapper wrappedJson = new JSONObjectWrapper(jObj);

            if (wrappedJson.ContainsKey(partsName))
            {
                JSONObject partsInfo = wrappedJson.GetJsonObject(partsName);

                AvatarInfo.PartsInfo parts = new AvatarInfo.PartsInfo();
                parts.Parse(partsInfo);
                
                partsInfoList.Add(parts);
            }
            else
            {
                break;
            }
            ++count;
        }
    }

    /// <summary>
    /// ソート済パーツーアイテムリスト取得.
    /// </summary>
    /// <param name="tabInfo">パーツの大カテゴリータブ情報</param>
    /// <returns>ソート済パーツアイテムリスト</returns>
    static public List<AvatarInfo.PartsInfo> GetSortPartsInfoList(EaAvatarBaseUtility.TabInfo tabInfo)
    {
        // Calls GetEditAvatarInfo, so EditGroup must be a valid key.
        AvatarInfo editCurrent = GetEditAvatarInfo();

        //　パーツアバターリスト作成
        workPartsInfoList.Clear();
        // Collects the matching parts that the working avatar already has, according to
        // HasSamePartsInfo; these may be moved to the front below.
        List<AvatarInfo.PartsInfo> allDisabled = new List<AvatarInfo.PartsInfo>();
        foreach (AvatarInfo.PartsInfo info in partsInfoList)
        {
            // ChangeWeaponCategory rewrites the shared entries of partsInfoList, so a weapon keeps
            // the category and attach position the last tab gave it, and IsMatchTab then tests the
            // rewritten category.
            ChangeWeaponCategory(tabInfo, info);
            if (IsMatchTab(tabInfo, info))
            {
                ChangeWeaponCategory(tabInfo, info);
                workPartsInfoList.Add(info);
                if (editCurrent.HasSamePartsInfo(info))
                {
                    allDisabled.Add(info);
                }
            }
        }


        // ソートの抽出処理
        IComparer<AvatarInfo.PartsInfo> comparer
            = EaAvatarBaseUtility.GetSortComparer(SortCategory);
        // A null comparer means no sort; unless SortCategory is None, the avatar's current parts
        // are brought to the front.
        if (comparer == null)
        {
            // ソートしない.
            // 指定カテゴリーのみ先頭に持ってくる.
            if (SortCategory != EaAvatarBaseUtility.SortCategoryType.None)
            {
                // Each part is removed and reinserted at index 0, which reverses their order:
                // current parts A then B in a list A, X, B end up as B, A, X.
                foreach (AvatarInfo.PartsInfo info in allDisabled)
                {
                    workPartsInfoList.Remove(info);
                    workPartsInfoList.Insert(0, info);
                }
            }
        }
        else
        {
            // List.Sort is not stable, so parts the comparer ranks equal may come out in any
            // order.
            workPartsInfoList.Sort(comparer);
        }

        // The returned list is the shared static work list; the next call clears and refills it,
        // so a caller that needs to keep it must copy it.
        return workPartsInfoList;
    }

    /// <summary>
    /// 対象のカテゴリーにおいて指定要素番目の情報を取得.
    /// </summary>
    /// <param name="category">対象カテゴリー</param>
    /// <param name="index">指定要素</param>
    /// <returns>指定情報</returns>
    static public AvatarInfo.PartsInfo GetPartsInfoByCategoryAt(
        AvatarInfo.PartsCategory category, int index)
    {
        // Filters by exact category; unlike the tab filter, weapon categories are neither merged
        // nor rewritten here.
        List<AvatarInfo.PartsInfo> categoryList = new List<AvatarInfo.PartsInfo>();
        foreach (AvatarInfo.PartsInfo info in partsInfoList)
        {
            if (info.Category == category)
            {
                categoryList.Add(info);
            }
        }

        // Returns null only when no part has the category; an index outside 0 to count - 1 still
        // throws ArgumentOutOfRangeException when at least one part matches.
        if (categoryList.Count > 0)
        {
            return categoryList[index];
        }

        return null;
    }

    /// <summary>
    /// 対象カテゴリーの情報からランダムで取得.
    /// </summary>
    /// <param name="category">対象カテゴリー</param>
    /// <returns>取得パーツアイテム情報</returns>
    static public AvatarInfo.PartsInfo GetRandomPartsInfoByCategory(
        AvatarInfo.PartsCategory category)
    {
        List<AvatarInfo.PartsInfo> categoryList = new List<AvatarInfo.PartsInfo>();
        foreach (AvatarInfo.PartsInfo info in partsInfoList)
        {
            if (info.Category == category)
            {
                categoryList.Add(info);
            }
        }

        if (categoryList.Count > 0)
        {
            // UnityEngine.Random.Range with int arguments excludes the upper bound, so with three
            // matches the index is 0, 1 or 2.
            int randomIndex = UnityEngine.Random.Range(0, categoryList.Count);

            return categoryList[randomIndex];
        }

        return null;
    }

    #region 内部処理

    /// <summary>
    /// 現在編集中のアバター情報クリア.
    /// </summary>
    static private void ClearAvatarSetGroup()
    {
        // Each group from 1 to SET_GROUP_MAX is removed and re-added with a new AvatarInfo, so
        // those keys exist afterward; any stored key above SET_GROUP_MAX is left untouched.
        for (int i = 1; i <= EaAvatarBaseUtility.SET_GROUP_MAX; ++i)
        {
            if (avatarEditDictionary.ContainsKey(i))
            {
                avatarEditDictionary.Remove(i);
            }

            AvatarInfo info = new AvatarInfo();
            avatarEditDictionary.Add(i, info);
        }

        // The committed map gets its own new objects, so after a reset no working and committed
        // entry is the same instance.
        for (int i = 1; i <= EaAvatarBaseUtility.SET_GROUP_MAX; ++i)
        {
            if (avatarCommitDictionary.ContainsKey(i))
            {
                avatarCommitDictionary.Remove(i);
            }

            AvatarInfo info = new AvatarInfo();
            avatarCommitDictionary.Add(i, info);
        }
    }

    /// <summary>
    /// タブカテゴリー判定
    /// </summary>
    /// <param name="tabInfo">タブインフォ</param>
    /// <param name="partsInfo">パーツインフォ</param>
    /// <returns>判定</returns>
    private static bool IsMatchTab(
        EaAvatarBaseUtility.TabInfo tabInfo, AvatarInfo.PartsInfo partsInfo)
    {
        // The main-weapon tab accepts every main or sub weapon, one-handed or two-handed.
        if (tabInfo.category == AvatarInfo.PartsCategory.WeaponMain)
        {
            if ((partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain)
                || (partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub))
            {
                return true;
            }

            return false;
        }
       
        // The sub-weapon tab accepts main or sub weapons except two-handed ones: a one-handed main
        // weapon matches, a two-handed one does not.
        if (tabInfo.category == AvatarInfo.PartsCategory.WeaponSub)
        {
            if ((partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain)
                || (partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub))
            {
                if (partsInfo.IsTwoHandedWeapon())
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        // All other tabs match on exact category.
        if (tabInfo.category == partsInfo.Category)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 武器左右判定.
    /// </summary>
    /// <param name="tabInfo">タブインフォ</param>
    /// <param name="partsInfo">パーツインフォ</param>
    private static void ChangeWeaponCategory(
        EaAvatarBaseUtility.TabInfo tabInfo, AvatarInfo.PartsInfo partsInfo)
    {
        // 武器カテゴリ左右変更.
        if (tabInfo.category == AvatarInfo.PartsCategory.WeaponMain)
        {
            // On the main-weapon tab every main or sub weapon becomes WeaponMain; only one-handed
            // ones move to the WeaponLeft attach position, while two-handed ones keep theirs.
            if ((partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain)
                || (partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub))
            {
                partsInfo.Category = AvatarInfo.PartsCategory.WeaponMain;
                if (!partsInfo.IsTwoHandedWeapon())
                {
                    partsInfo.ChangeAttachPosition(AvatarInfo.AttachPosition.WeaponLeft);
                }
            }
        }
        else if (tabInfo.category == AvatarInfo.PartsCategory.WeaponSub)
        {
            if ((partsInfo.Category == AvatarInfo.PartsCategory.WeaponMain)
                || (partsInfo.Category == AvatarInfo.PartsCategory.WeaponSub))
            {
                // On the sub-weapon tab, two-handed weapons keep their category and attach
                // position, in line with IsMatchTab excluding them.
                if (partsInfo.IsTwoHandedWeapon())
                {
                    return;
                }

                // One-handed weapons become WeaponSub and move to WeaponRight; the change stays in
                // partsInfoList until another tab rewrites it.
                partsInfo.Category = AvatarInfo.PartsCategory.WeaponSub;
                partsInfo.ChangeAttachPosition(AvatarInfo.AttachPosition.WeaponRight);
            }
        }
    }
    #endregion
}

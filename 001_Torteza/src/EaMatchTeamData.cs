/*
 * Holds one team's side of a match battle and builds it from a server JSON dictionary. Initialize
 * stores battle and boss data, member characters or avatars, member statuses, boss monsters, a map
 * and a boss question-mark model, and starts loading their assets. Callers then poll IsLoadDone:
 * each member and monster, once its assets report done, creates and parents its GameObjects and
 * starts hidden. Member objects are keyed "member0", "member1" and so on by server order, and
 * monsters by EaMatchBattleUtility.GetMonsterKey. Action controllers are attached later, on
 * demand, and SetBossData points them at the current boss model.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// One instance per team; teamNumber 0 selects that team's map model and question-mark colour, and
/// gives its members question marks, and the first member of team 0 is treated as the local player
/// when members are loaded.
/// </summary>
public class EaMatchTeamData {

  // メンバー用データ
  public class MemberData
  {
    //--------------------------------------
    // プロパティ
    //--------------------------------------
    public GameObject rootGameObj;
    private Torteza.ea.CharInfo charInfo;      // プレイヤーのキャラクター情報
    private Torteza.ea.CharObject charObject;    // プレイヤーのモデル情報
    private Torteza.ea.WeaponObject weaponObj;   // プレイヤーのウェポンモデル情報

    /// <summary>
    /// When non-null, these take priority over charInfo and charObject in GetPlayerInfo and
    /// GetPlayerObject, so the rest of the code treats avatar and plain-character members alike.
    /// </summary>
    public AvatarInfo avatarInfo;
    public AvatarObject avatarObject;
    public Torteza.ea.MonsterInfo questMarkInfo;        // はてな表示
    public Torteza.ea.MonsterObject questMarkObj;      // はてな表示モデル

    /// <summary>
    /// A false value means a load is pending. The Load methods clear a flag, and IsLoadDone sets it
    /// back once the matching object reports done, so a member that never started a load counts as
    /// loaded.
    /// </summary>
    private bool		isLoadedChar = true;
    private bool    isLoadedAvatar = true;
    private bool		isLoadedWeapon = true;
    private bool		isLoadedAll = true;
    /// <summary>
    /// True means the next assembly in IsLoadDone must call Create on that object; assembly clears
    /// them, and ClearCharacter or ClearWeapon set them again.
    /// </summary>
    private bool    isCreatedChar = true;
    private bool    isCreatedWeapon = true;

    /// <summary>
    /// A default CharInfo gives LoadMemberCharacter values to compare against; with clothId 0 and a
    /// server clothId of 1, the comparison differs and the first load builds a model.
    /// </summary>
    public MemberData()
    {
      charInfo = new Torteza.ea.CharInfo();
      charInfo.clothId = 0;
    }

    public Torteza.ea.CharInfo GetPlayerInfo()
    {
      if (avatarInfo != null) {
        return avatarInfo.PlayerInfo;
      }

      return charInfo;
    }

    public Torteza.ea.CharObject GetPlayerObject() {
      if (avatarObject != null) {
        return avatarObject.GetBaseBodyObject();
      }

      return charObject;
    }

    public void SetCharacterCreateFlag(bool flag)
    {
      isCreatedChar = flag;
    }

    public void SetWeaponCreateFlag(bool flag)
    {
      isCreatedWeapon = flag;
    }

    /// <summary>
    /// Load hands back an object whose IsLoadDone is polled later, so the model is not usable until
    /// IsLoadDone on this member returns true.
    /// </summary>
    public void LoadCharModel() {
      charObject = charInfo.Load();
      isLoadedChar = false;
      isLoadedAll = false;
    }

    /// <summary>
    /// The avatar is already loading through LoadFromInfo in LoadMemberAvatar; this only makes
    /// IsLoadDone wait for avatarObject.
    /// </summary>
    public void LoadAvatarModel() {
      // アバターを作る処理はまだない
      isLoadedAvatar = false;
      isLoadedAll = false;
    }

    public void LoadWeaponModel() {
      // Reads the weapon from charInfo, which LoadMemberWeapon fills in beforehand.
      weaponObj	= charInfo.Weapon.Load();
      isLoadedWeapon = false;
      isLoadedAll = false;
    }

    /// <summary>
    /// Builds the marker once per member; a non-null questMarkInfo is what makes IsLoadDone wait
    /// for it and attach it to the head bone.
    /// </summary>
    public void LoadQuestMarkModel() {
      if (questMarkObj == null)
      {
        questMarkInfo = new Torteza.ea.MonsterInfo();
        questMarkInfo.monsterModelId	= 6008;
        questMarkInfo.colorId = 0;
        questMarkObj	= questMarkInfo.Load();
      }
    }

    public void DetachWeapon()
    {
      if (charObject != null)
      {
        charObject.DetachWeapon();
      }
      if (weaponObj != null)
      {
        weaponObj.SetVisible(false);
      }
    }

    // キャラクターを削除
    public void ClearCharacter()
    {
      // Runs before a changed character is reloaded. Dropping rootGameObj and the question mark
      // makes the next assembly make a fresh root and re-attach a new marker, and resetting
      // isCreatedChar makes it call Create.
      if (charObject != null)
      {
        charObject.Clear();
        charObject	= null;
      }
      if (rootGameObj != null)
      {
        GameObject.Destroy(rootGameObj);
        rootGameObj = null;
      }
      if (questMarkObj != null)
      {
        questMarkObj.Clear();
        questMarkObj = null;
        questMarkInfo = null;
      }

      isCreatedChar = true;
    }

    // 武器を削除
    public void ClearWeapon()
    {
      // Resetting isCreatedWeapon makes the next assembly in IsLoadDone call Create on the
      // replacement weapon.
      if (weaponObj != null)
      {
        weaponObj.Clear();
        weaponObj	= null;
      }

      isCreatedWeapon = true;
    }

    // はてなを削除
    public void ClearQuestMark()
    {
      if (questMarkObj != null)
      {
        questMarkObj.Clear();
        questMarkObj = null;
      }
    }


    // 全体を破棄
    public void Destroy()
    {
      // Runs when InitializeMemberData drops a member whose index is no longer sent; the member is
      // removed from the dictionaries right after, and charInfo is nulled.
      ClearCharacter();
      ClearWeapon();
      ClearQuestMark();

      if (avatarObject != null) {
        avatarObject.Destroy();
        avatarObject = null;
      }
      else if (rootGameObj != null)
      {
        GameObject.Destroy(rootGameObj);
        rootGameObj = null;
      }

      charInfo		= null;
      isLoadedChar	= false;
      isLoadedWeapon	= false;
      isLoadedAll		= false;
    }

    // ロードを監視
    public bool IsLoadDone()
    {
      // Polled every time the caller checks loading. Each pending part counts as done when its
      // object is null or reports done, and any part still loading returns false at once. When all
      // are ready, the parts are assembled once and isLoadedAll short-circuits later calls until
      // another Load method clears it.
      if( isLoadedAll )
      {
        return true;
      }

      if( !isLoadedChar )
      {
        if( charObject != null && !charObject.IsLoadDone )
        {
          return false;
        }
        isLoadedChar = true;
      }

      if( !isLoadedAvatar )
      {
        // アバターのロードを監視
        if( avatarObject != null && !avatarObject.IsLoadDone() )
        {
          return false;
        }
        isLoadedAvatar = true;

      }

      if( !isLoadedWeapon )
      {
        if( weaponObj != null && !weaponObj.IsLoadDone )
        {
          return false;
        }
        isLoadedWeapon = true;
      }

      // The marker is ready when none was requested (questMarkInfo null) or its model has finished
      // loading.
      bool isLoadQuestMark = false;
      if (questMarkInfo == null)
      {
        isLoadQuestMark = true;
      }
      else if (questMarkObj.IsLoadDone)
      {
        isLoadQuestMark = true;
      }
      // ボディ貼り付け
      if (isLoadedChar && isLoadedAvatar && isLoadedWeapon && isLoadQuestMark)
      {
	      // An avatar supplies its own root. A plain character gets a new empty GameObject, which
	      // ClearCharacter destroys again when the character is rebuilt.
	      if (rootGameObj == null)
	      {
          if (avatarObject != null) {
            rootGameObj = avatarObject.GetRootGameObject();
          }
          else {
            rootGameObj = new GameObject();
          }
	      }

        Torteza.ea.CharObject charModel = null;
        if (avatarObject != null) {
          charModel = avatarObject.GetBaseBodyObject();
        }
        else {
          charModel = charObject;	

          // When LoadMemberCharacter found no change, it cleared the create flag, so the existing
          // model is kept instead of being created twice.
          if (isCreatedChar)
          {
            charObject.Create();
          }
          if (isCreatedWeapon)
          {
            weaponObj.Create();
          }
          // Setting transform.parent keeps the world scale and rewrites the local scale, so the
          // scales are reset to one both before and after attaching and parenting.
          weaponObj.transform.localScale = Vector3.one;
          charObject.transform.localScale = Vector3.one;
          charObject.AttachWeapon(weaponObj);

          charObject.transform.parent = rootGameObj.transform;  // キャラの親は操作用のオブジェクトになる

          charObject.transform.localScale = Vector3.one;
          weaponObj.transform.localScale = Vector3.one;

          // Parts start hidden; whatever shows the battle turns them on later.
          charObject.SetVisible( false );
          weaponObj.SetVisible( false );
        }

        // A null obj means the marker is not yet instantiated. It is created once, parented to the
        // head bone, raised 25 units on local y, given a billboard component and hidden, along
        // with its shadow.
        if (questMarkInfo != null && questMarkObj.obj == null)
        {
          GameObject questMarkModel = questMarkObj.Create();
          questMarkModel.transform.parent = charModel.GetBoneHeadObject().transform;  // はてなの親はキャラの頭になる
          questMarkModel.transform.localScale = Vector3.one;
          Vector3 pos = questMarkModel.transform.localPosition;
          pos.y += 25;
          questMarkModel.transform.localPosition = pos;
          questMarkModel.AddComponent<EaBillboardScript>();
          questMarkObj.SetVisibleShadow(false);
          questMarkObj.SetVisible(false);
        }

        // Clearing both create flags here stops a later assembly from creating the same objects
        // again.
        isCreatedChar = false;
        isCreatedWeapon = false;
        isLoadedAll = true;
      }

      return isLoadedAll;
    }

    // すべての表示を消す
    public void OffModel()
    {
      // Hides the parts without destroying them, so a later round can show them again without
      // reloading.
      if (charObject != null)
      {
        charObject.SetVisible( false );
      }
      if (weaponObj != null)
      {
        weaponObj.SetVisible( false );
      }
      if (questMarkObj != null)
      {
        questMarkObj.SetVisible( false );
      }

      if (rootGameObj == null)
      {
        return;
      }
      // Stops the player action controller attached to this root, if one exists.
      EaMatchBattlePlayerActionController ctrl = rootGameObj.GetComponent<EaMatchBattlePlayerActionController>();
      if (ctrl != null)
      {
        ctrl.StopAction();
      }
    }

    /// <summary>
    /// Counts only the character and weapon flags; the avatar and question-mark state are not
    /// considered here.
    /// </summary>
    private bool IsLoadedAll()
    {
      if (isLoadedChar
        && isLoadedWeapon)
      {
        return true;
      }

      return false;
    }
  }

  // メンバー用ステータスデータ
  public class MemberStatus
  {
    /// <summary>
    /// The values match the integer sent as "playerStatus".
    /// </summary>
    public enum PlayerStatus
    {
      Nonparticipation = 0,
      Participation = 1,
      Quest = 2,
    }

    public PlayerStatus playerStatus = PlayerStatus.Nonparticipation;

    // 表示用フラグ
    private bool isViewVisible = true;

    // パース
    public void Parse(IDictionary data)
    {
      // A missing key reads as 0, which is Nonparticipation. Enum.ToObject does not range-check,
      // so an unlisted value such as 5 falls to the default case in IsVisiblePlayer and counts as
      // visible.
      var playerStatusInt = Torteza.JsonAccessor.TryGetValueJ(data, "playerStatus", 0);
      playerStatus = (PlayerStatus)System.Enum.ToObject(typeof(PlayerStatus), playerStatusInt);
    }

    /// <summary>
    /// Turns the view off; SetEnabledView(true) is needed before IsVisiblePlayer can return true
    /// again.
    /// </summary>
    public void ResetEnabledView()
    {
      isViewVisible = false;
    }

    public void SetEnabledView(bool isView)
    {
      isViewVisible = isView;
    }

    public bool IsEnabledView()
    {
      return isViewVisible;
    }

    // プレイヤーの状態を判定して表示
    // 参加
    // 引退
    // ボス戦
    public bool IsVisiblePlayer()
    {
      // Visible only when the view flag is on and the status is not Nonparticipation. For example,
      // Quest (2) with the view on gives true, and Participation with the view off gives false.
      if (isViewVisible)
      {
        switch (playerStatus)
        {
          case PlayerStatus.Nonparticipation:
            return false;
          default:
            return true;
        }
      }
      return false;
    }
  }

  // ボスデータ
  public class MonsterData
  {
    /// <summary>
    /// A value of -1 means unset; HasBossType and HasBossID test for 0 or more, and LoadMonsterData
    /// also falls back to -1 when a key is missing.
    /// </summary>
    public int bossType = -1;
    public int bossId = -1;
    public Torteza.ea.MonsterInfo info;
    public Torteza.ea.MonsterObject modelObj;
    /// <summary>
    /// Starts true so a monster with no model counts as loaded; LoadModel clears it until
    /// IsLoadDone finishes building the GameObjects.
    /// </summary>
    private bool isDone = true;

    /// <summary>
    /// Passed to the boss action controller that IsLoadDone attaches.
    /// </summary>
    private int teamNumber;
    private GameObject	rootObj;
    private EaMatchBattleBossActionController ctrl;

    // コンストラクタ
    public MonsterData(int _teamNumber)
    {
      info = new Torteza.ea.MonsterInfo();
      teamNumber = _teamNumber;
    }

    /// <summary>
    /// Called from LoadMonsterData after info has been filled from JSON.
    /// </summary>
    public void LoadModel() {
      modelObj = info.Load();
      isDone = false;
    }

    // 破棄
    public void Destroy()
    {
      // The controller component is destroyed before its root object, and all three references are
      // nulled so a second call does nothing.
      if (modelObj != null)
      {
        Torteza.ea.ModelObject.safeClear<Torteza.ea.MonsterObject>( ref modelObj );
        modelObj = null;
      }
      if (ctrl != null)
      {
        GameObject.Destroy(ctrl);
        ctrl = null;
      }
      if (rootObj != null)
      {
        GameObject.Destroy( rootObj );
        rootObj = null;
      }
    }

    /// <summary>
    /// Only LoadMonsterData assigns bossType, so this is false until a monster entry has been
    /// parsed.
    /// </summary>
    public bool HasBossType()
    {
      if (0 <= bossType)
      {
        return true;
      }
      return false;
    }

    public bool HasBossID()
    {
      if (0 <= bossId)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// On the first poll after the model finishes loading, it builds a root GameObject named by
    /// GetKey. It creates the model hidden and inactive under that root and adds a boss action
    /// controller set to this team. A fresh root has no controller yet, so ctrl is set there; later
    /// polls just return isDone.
    /// </summary>
    public bool IsLoadDone()
    {
      if (!isDone && modelObj != null && modelObj.IsLoadDone)
      {
        if(modelObj.obj == null)
        {
          string key = GetKey();
          rootObj = new GameObject(key);
          modelObj.Create();
          modelObj.SetVisible( false );
          modelObj.obj.SetActive(false);
          modelObj.obj.transform.parent = rootObj.transform;
          var tmp = rootObj.GetComponent<EaMatchBattleBossActionController>();
          if (tmp == null) {
            tmp = rootObj.AddComponent<EaMatchBattleBossActionController>();
            tmp.SetTeamNumber(teamNumber);
            tmp.SetObjects(null, modelObj);
            ctrl = tmp;
          }
        }
        // The model stays hidden until something else shows it.
        OffModel();
        isDone = true;
      }
      return isDone;
    }

    // すべての表示を消す
    public void OffModel()
    {
      if (modelObj != null && modelObj.obj != null)
      {
        modelObj.SetVisible( false );
      }
    }

    /// <summary>
    /// Returns the root made in IsLoadDone, so it expects IsLoadDone to have created modelObj.obj.
    /// </summary>
    public GameObject GetGameObject()
    {
      if (modelObj != null)
      {
        return modelObj.obj.transform.parent.gameObject;
      }
      return null;
    }

    /// <summary>
    /// Uses the same function as GetMonsterKeyByBossData, so a BossData and a MonsterData with
    /// equal type and id map to the same dictionary key.
    /// </summary>
    public string GetKey()
    {
      return EaMatchBattleUtility.GetMonsterKey(bossType, bossId);
    }

    public EaMatchBattleBossActionController GetActionController()
    {
      return ctrl;
    }
  }

  //--------------------------------------
  // プロパティ
  //--------------------------------------
  public int teamNumber;
  /// <summary>
  /// The team-level root from GetRootGameObject. It is created inactive, hidden again by
  /// OffModelAll and destroyed in Destory.
  /// </summary>
  private GameObject rootGameObj;

  /// <summary>
  /// A team-wide marker model, separate from each member's marker; it is loaded once in Initialize
  /// and instantiated lazily in GetBossQuestMarkObject.
  /// </summary>
  private Torteza.ea.MonsterObject bossQuestMarkObj;
  private Torteza.ea.MonsterInfo bossQuestMarkInfo;
  private GameObject bossQuestMarkUi;

  /// <summary>
  /// Loaded once in Initialize and instantiated lazily in GetMapModel.
  /// </summary>
  private Torteza.ea.MapInfo mapInfo;
  private Torteza.ea.MapObject mapObject;

  /// <summary>
  /// bossData is the boss currently being fought; a null value makes the current-boss getters
  /// return null or -1.
  /// </summary>
  private EaMatchBattleData.BattleData battleData;
  private EaMatchBattleData.BossData bossData;

  //メンバーデータ
  private Dictionary<string, MemberData> memberDictionary = new Dictionary<string, MemberData>();
  //メンバー状態
  private Dictionary<string, MemberStatus> statusDictionary = new Dictionary<string, MemberStatus>();
  //メンバーのアクション用
  private Dictionary<string, EaMatchBattlePlayerActionController> memberActionCtrlDictionary = new Dictionary<string, EaMatchBattlePlayerActionController>();
  /// <summary>
  /// Keyed by GetKey (boss type plus id). Entries are added only in InitializeMonsterdata, skipped
  /// when the bossId already exists, and removed only by DestroyMonster or DestoryMonster.
  /// </summary>
  private Dictionary<string, MonsterData> monsterDataDictionary = new Dictionary<string, MonsterData>();
  //ボスのアクション用
  private Dictionary<string, EaMatchBattleBossActionController> monsterActionCtrlDictionary = new Dictionary<string, EaMatchBattleBossActionController>();
  //チーム配列部分担当スクリプト
  public EaMatchBattleTeamManager BattleManager {get; private set;}

  /// <summary>
  /// Can be called again with fresh data. Each optional section is processed only when present as a
  /// dictionary, and bossData becomes null when "bossInfo" is absent. Members are updated in place,
  /// while the map and the boss question mark are loaded only on the first call because of their
  /// null checks.
  /// </summary>
  public void Initialize( IDictionary data, int monsterModelId = 9023 ) {
    IDictionary battleInfoData = data["battleInfo"] as IDictionary;
    battleData = new EaMatchBattleData.BattleData( battleInfoData );

    IDictionary bossInfoData = data["bossInfo"] as IDictionary;
    if( bossInfoData != null)
    {
      bossData = new EaMatchBattleData.BossData(bossInfoData);
    }
    else
    {
      bossData = null;
    }

    IDictionary memberData = data["members"] as IDictionary;
    if( memberData != null )
    {
      InitializeMemberData( memberData );
    }

    IDictionary statusData = data["memberStatus"] as IDictionary;
    if( statusData != null ) {
      InitializeMemberStatus( statusData );
    }

    IDictionary monsterData = data["monsters"] as IDictionary;
    if( monsterData != null ) {
      InitializeMonsterdata( monsterData );
    }

    if (mapInfo == null)
    {
      mapInfo = new Torteza.ea.MapInfo();
      mapInfo.Type = Torteza.ea.MapInfo.Types.TypeBoss;   // 攻略時のマップはボスが出るタイプのマップを強制的に指定
      // The map model id is picked by team number.
      if (teamNumber == 0)
      {
        mapInfo.mapModelId = 9008;
      }
      else
      {
        mapInfo.mapModelId = 9009;
      }
      mapObject = mapInfo.Load();
    }

    if (bossQuestMarkInfo == null)
    {
      bossQuestMarkInfo = new Torteza.ea.MonsterInfo();
      // The marker colour is picked by team number, and the model id is the same for both teams.
      if (teamNumber == 0)
      {
        bossQuestMarkInfo.colorId = 1;
      }
      else
      {
        bossQuestMarkInfo.colorId = 0;
      }
      bossQuestMarkInfo.monsterModelId = 7063; 
      bossQuestMarkObj = bossQuestMarkInfo.Load();
    }
  }

  /// <summary>
  /// JSON entries are keyed "index0", "index1" and so on and stored as "member0", "member1" and so
  /// on, so the order decides identity. An existing MemberData is reused so LoadMemberData can
  /// compare against its current values. When a rebuild happens, the entry is re-added and its
  /// cached action controller dropped, so GetMemberModelAtIndex attaches a new one.
  /// </summary>
  private void InitializeMemberData( IDictionary memberDatas )
  {
    int count = memberDatas.Count;
    for( int i=0; i<count; i++ )
    {
      bool isMyself = (i == 0 && teamNumber == 0);
      string key = "index" + i;
      string memberKey = GetMemberKey( i );
      IDictionary mData = memberDatas[key] as IDictionary;
      MemberData data;
      if (memberDictionary.ContainsKey(memberKey)) {
        data = memberDictionary[memberKey];
      }
      else {
        data = new MemberData();
      }
      bool isCreate = LoadMemberData(data, mData, teamNumber, isMyself);
      if (isCreate)
      {
        if (memberDictionary.ContainsKey(memberKey))
        {
          memberDictionary.Remove(memberKey);
        }
        if (memberActionCtrlDictionary.ContainsKey(memberKey))
        {
          memberActionCtrlDictionary.Remove(memberKey);
        }

        memberDictionary.Add(memberKey, data);
      }
    }

    // 使わないメンバーはここで削除
    var removeDatas = new List<string>();
    // Members past the new count are destroyed, checking indices up to 9. For example, 3 members
    // sent where 5 existed destroys and removes member3 and member4.
    for (int i = count; i < 10; i++)
    {
      string memberKey = GetMemberKey( i );
      if (memberDictionary.ContainsKey( memberKey )) {
        memberDictionary[memberKey].Destroy();
        removeDatas.Add(memberKey);
      }
    }
    foreach (string key in removeDatas)
    {
      if (memberDictionary.ContainsKey(key))
      {
        memberDictionary.Remove(key);
      }
      if (memberActionCtrlDictionary.ContainsKey(key))
      {
        memberActionCtrlDictionary.Remove(key);
      }
    }
  }

  /// <summary>
  /// The statuses are rebuilt from scratch on each call. Keys come from the loop index, so Add
  /// cannot meet a duplicate.
  /// </summary>
  public void InitializeMemberStatus( IDictionary memberStatus ) {
    statusDictionary.Clear();

    int count = memberStatus.Count;
    for( int i=0; i<count; i++ )
    {
      string key = "index" + i;
      string memberKey = GetMemberKey( i );
      IDictionary mData = memberStatus[key] as IDictionary;
      MemberStatus status = new MemberStatus();
      status.Parse( mData );
      statusDictionary.Add( memberKey, status );
    }
  }

  /// <summary>
  /// Entries with no bossId, or a bossId already stored, are skipped, so a known monster keeps its
  /// loaded model across calls. The check is on id alone, while the dictionary key combines type
  /// and id.
  /// </summary>
  private void InitializeMonsterdata( IDictionary monsterDatas ) {
    int count = monsterDatas.Count;
    for( int i=0; i<count; i++ )
    {
      string key = "index" + i;
      IDictionary mBossData = monsterDatas[key] as IDictionary;

      // 登録済みのボスは登録しない
      int bossId = Torteza.JsonAccessor.TryGetValueJ( mBossData, "bossId", -1 );
      if( bossId != -1 && !HasBossID( bossId ) )
      {
        MonsterData monsterData = new MonsterData(teamNumber);
        LoadMonsterData( monsterData, mBossData );
        string bossKey = GetMonsterKeyByMonsterData( monsterData );
        monsterDataDictionary.Add( bossKey, monsterData );
      }
    }
  }

  //--------------------------------------
  // パブリックメソッド
  //--------------------------------------

  public void SetBattleTeamManager( EaMatchBattleTeamManager mgr )
  {
    BattleManager = mgr;
  }

  // ルートゲームオブジェクトを返す
  public GameObject GetRootGameObject( string name )
  {
    // The root is created inactive on first use and then reused; only its name changes on later
    // calls.
    if( rootGameObj == null )
    {
      rootGameObj = new GameObject();
      rootGameObj.SetActive(false);
    }
    rootGameObj.name = name;
    return rootGameObj;
  }

  /// <summary>
  /// Returns -1 when no boss is current.
  /// </summary>
  public long GetBossSerial()
  {
    if (bossData == null)
    {
      return -1;
    }
    return bossData.Serial;
  }

  public bool IsCurrentBoss(MonsterData monsterData)
  {
    if (bossData == null || monsterData == null)
    {
      return false;
    }
    return IsCurrentBossByTypeAndId(monsterData.bossType, monsterData.bossId);
  }

  public bool IsCurrentBossByTypeAndId(int bossType, int bossId)
  {
    if (bossData == null)
    {
      return false;
    }
    if (bossData.Type == bossType && bossData.BossId == bossId)
    {
      return true;
    }

    return false;
  }


  public bool SetBattleData( EaMatchBattleData.BattleData data )
  {
    battleData = data;
    return true;
  }

  public EaMatchBattleData.BattleData GetBattleData()
  {
    return battleData;
  }
  public EaMatchBattleData.BossData GetBossData()
  {
    return bossData;
  }

  /// <summary>
  /// bossData is replaced before any check. It returns false as soon as the current boss model, a
  /// member's controller or the boss controller is missing, and members handled before that point
  /// keep the new monster. Passing null returns true and leaves the controllers untouched.
  /// </summary>
  public bool SetBossData( EaMatchBattleData.BossData data )
  {
    bossData = data;

    if( bossData != null )
    {
      Torteza.ea.MonsterObject monsterObj = GetBossModelCurrent();
      if( monsterObj == null )
      {
        return false;
      }
      // Indices 0 to count-1 match the "member" keys because InitializeMemberData keeps them
      // contiguous from member0.
      int count = GetMemberMax();
      for( int i=0; i<count; i++ )
      {
        // メンバーのモンスター設定
        EaMatchBattlePlayerActionController ctrl = GetMemberActionControllerAtIndex( i );
        if( ctrl == null )
        {
          return false;
        }
        ctrl.SetMonsterObject( monsterObj );
      }

      // ボスのモンスター設定
      EaMatchBattleBossActionController bossCtrl = GetBossActionCurrent();
      if( bossCtrl == null )
      {
        return false;
      }
      bossCtrl.SetMonsterObject( monsterObj );
    }

    return true;
  }

  // ボスを消す
  public void ClearBossData()
  {
    // Only hides the current boss's GameObject. The MonsterData stays in the dictionary, so the
    // model can be reused if that boss becomes current again.
    if (bossData != null)
    {
      var monsterObj = GetBossModelCurrent();
      // 表示を消しておく
      if (monsterObj != null && monsterObj.obj != null)
      {
        monsterObj.obj.SetActive(false);
      }
    }

    bossData = null;
  }

  // メンバー数
  public int GetMemberMax()
  {
    return memberDictionary.Count;
  }

  public int GetBossMax()
  {
    return monsterDataDictionary.Count;
  }

  public Dictionary<string, MonsterData> GetMonsterDataAll()
  {
    return monsterDataDictionary;
  }

  /// <summary>
  /// Linear scan over the loaded monsters, matching bossId only.
  /// </summary>
  public bool HasBossID(int bossId)
  {
    foreach(var kv in monsterDataDictionary)
    {
      if(kv.Value.bossId == bossId)
      {
        return true;
      }
    }
    return false;
  }

  // ステータスデータをインデックスから取得
  public MemberStatus GetMemberStatusAtIndex( int index )
  {
    // Returns null when the index has no status entry; keys use the same "member" prefix as the
    // member data.
    string key = GetMemberKey( index );
    if( statusDictionary.ContainsKey( key ) )
    {
      return statusDictionary[key];
    }
    return null;
  }

  // 指定したキーのステータスを更新
  public void ReplaceMemberStatus( string key, MemberStatus status )
  {
    // ディクショナリに登録されているキーのデータを一度削除して、新しいデータに置き換える
    if( statusDictionary.ContainsKey( key ) )
    {
      statusDictionary.Remove( key );
    }
    statusDictionary.Add( key, status );
  }

  // 状態を更新
  public bool SetMemberStatusData( EaMatchTeamData data )
  {
    // nullが来た時、メンバー数が0人なら正常
    if( data == null )
    {
      // With no source team, the call counts as success only if this team has no members.
      if( GetMemberMax() == 0 )
      {
        return true;
      }
      return false;
    }

    // 全体を入れ替える場合はこの処理を使う
    Dictionary<string, MemberStatus> dic = data.GetMemberStatusData();
    // Merges by key: statuses in data replace or add entries here, and keys missing from data keep
    // their old status.
    foreach( KeyValuePair<string, MemberStatus> kv in dic )
    {
      ReplaceMemberStatus( kv.Key, kv.Value );
    }

    return true;
  }

  public Dictionary<string, MemberStatus> GetMemberStatusData() {
    return statusDictionary;
  }

  // プレイヤーモデルのGameObjectと、アクションコントロールを作成してデータ更新処理する
  public Torteza.ea.CharObject GetMemberModelAtIndex(int index)
  {
    string key = "member" + index;
    if( memberDictionary.ContainsKey( key ) )
    {
      // プレイヤーキャラ生成
      MemberData data = memberDictionary[key];
      Torteza.ea.CharObject obj = data.GetPlayerObject();
      GameObject questObj = null;
      if (data.questMarkObj != null)
      { 
        questObj = data.questMarkObj.obj;
      }
      Torteza.ea.CharInfo charInfo = memberDictionary[key].GetPlayerInfo();

      // アクションコントローラー
      EaMatchBattlePlayerActionController ctrl;
      if( !memberActionCtrlDictionary.ContainsKey( key ) )
      {
        GameObject memberGameObj = obj.obj.transform.parent.gameObject;   // 親ゲームオブジェクトにはコンポーネントを突っ込む

        ctrl = memberGameObj.AddComponent<EaMatchBattlePlayerActionController>();
        memberActionCtrlDictionary.Add( key, ctrl );
      }
      else
      {
        ctrl = memberActionCtrlDictionary[key];
      }

      // 何番目のキャラなのか設定
      ctrl.SetMemberIndex( index );
      // 何番チームなのか設定
      ctrl.SetTeamNumber( teamNumber );
      // コントロールオブジェクトの設定
      ctrl.SetObjects( obj, GetBossModelCurrent() );
      // はてなオブジェクトの設定
      ctrl.SetQuestMarkObject( questObj );
      // キャラクター情報の設定
      ctrl.SetCharInfo( charInfo );

      return obj;
    }

    return null;
  }

  public MemberData GetMemberDataAtIndex(int index)
  {
    string key = "member" + index;
    if( memberDictionary.ContainsKey( key ) )
    {
      return memberDictionary[key];
    }

    return null;
  }

  public GameObject GetMemberGameObjectAtIndex( int index )
  {
    Torteza.ea.CharObject model = GetMemberModelAtIndex( index );
    if( model != null && model.obj != null )
    {
      return model.obj.transform.parent.gameObject;
    }

    return null;
  }

  /// <summary>
  /// Also points the controller at the current boss model on each lookup, which can be null when no
  /// boss is set.
  /// </summary>
  public EaMatchBattlePlayerActionController GetMemberActionControllerAtIndex( int index )
  {
    string key = "member" + index;
    if( memberActionCtrlDictionary.ContainsKey( key ) )
    {
      EaMatchBattlePlayerActionController ctrl = memberActionCtrlDictionary[key];
      ctrl.SetMonsterObject( GetBossModelCurrent() );
      return memberActionCtrlDictionary[key];
    }

    return null;
  }

  /// <summary>
  /// Caches the controller on first success. It returns null until that monster's IsLoadDone has
  /// built its root and controller, or when the key is unknown.
  /// </summary>
  public EaMatchBattleBossActionController GetBossActionForKey( string key )
  {
    if( monsterActionCtrlDictionary.ContainsKey( key ) )
    {
      return monsterActionCtrlDictionary[ key ];
    }

    if( monsterDataDictionary.ContainsKey( key ) )
    {
      MonsterData data = monsterDataDictionary[ key ];
      EaMatchBattleBossActionController ctrl = data.GetActionController();
      if( ctrl != null )
      {
        monsterActionCtrlDictionary.Add( key, ctrl );
        return ctrl;
      }
    }

    return null;
  }

  public EaMatchBattleBossActionController GetBossActionByData( EaMatchBattleData.BossData _bossData )
  {
    string key = GetMonsterKeyByBossData( _bossData );
    return GetBossActionForKey( key );
  }

  /// <summary>
  /// Returns null when no boss is set or the current boss's key is not among the loaded monsters.
  /// </summary>
  public Torteza.ea.MonsterObject GetBossModelCurrent()
  {
    if( bossData == null )
    {
      return null;
    }

    string key = GetMonsterKeyByBossData( bossData );
    if( monsterDataDictionary.ContainsKey( key ) )
    {
      MonsterData monsterData = monsterDataDictionary[key];
      if( monsterData != null )
      {
        return monsterData.modelObj;
      }
    }

    return null;
  }

  // 現在のボスのタイプを取得
  public int GetBossCurrentType()
  {
    if( bossData == null )
    {
      return -1;
    }

    return bossData.Type;
  }


  // 現在のボスのIDを取得
  public int GetBossCurrentID()
  {
    if( bossData == null )
    {
      return -1;
    }
    return bossData.BossId;
  }

  public EaMatchBattleBossActionController GetBossActionCurrent()
  {
    if( bossData == null )
    {
      return null;
    }

    string key = GetMonsterKeyByBossData( bossData );
    return GetBossActionForKey( key );
  }

  /// <summary>
  /// Returns null when Initialize has not run.
  /// </summary>
  public Torteza.ea.MapObject GetMapModel()
  {
    // まだ生成していなかったらここで生成
    if (mapObject != null && mapObject.obj == null)
    {
      mapObject.Create();
    }
    return mapObject;
  }

  public Torteza.ea.MonsterObject GetBossQuestMarkObject()
  {
    // まだ生成していなかったらここで生成
    if (bossQuestMarkObj != null && bossQuestMarkObj.obj == null)
    {
      bossQuestMarkObj.Create();
    }
    return bossQuestMarkObj;
  }

  public GameObject GetBossQuestMarkSpriteObject()
  {
    // まだ生成していなかったらここで生成
    if( bossQuestMarkUi == null )
    {
      // ボスの上にマークを表示するため、NGUIのスプライトをマークの分だけ作る
      bossQuestMarkUi = EaNGUIManager.Create("match/MatchBossPlayingQuest", null);
    }

    return bossQuestMarkUi;
  }

  /// <summary>
  /// Ensures the UI object exists first; the result is null if that object has no
  /// EaNGUISpriteAttach component.
  /// </summary>
  public EaNGUISpriteAttach GetBossQuestMarkSpriteAttach()
  {
    bossQuestMarkUi = GetBossQuestMarkSpriteObject();
    EaNGUISpriteAttach attach = bossQuestMarkUi.GetComponent<EaNGUISpriteAttach>();

    return attach;
  }

  // memberからプレイヤーキャラ構築
  private bool LoadMemberData( MemberData _memberData, IDictionary _memberInfo, int _teamNumber, bool _isMyself )
  {
    // Avatar members are built on first load, and rebuilt only for the local player or when the global isUpdateAvatar flag
    // is on. Otherwise they return false and keep their current model.
    if (_memberInfo.Contains("avatarInfo")) {
      // アバター作成
      bool isUpdateAvatar = EaMatchBattleData.GetInstance().isUpdateAvatar;
      if (isUpdateAvatar || _isMyself || _memberData.avatarInfo == null) {
        return LoadMemberAvatar(_memberData, _memberInfo, _teamNumber);
      }

      return false;
    }

    // キャラクター作成
    return LoadMemberCharacter(_memberData, _memberInfo, _teamNumber);
  }

  // メンバーのキャラクターを作成
  private bool LoadMemberCharacter( MemberData memberData, IDictionary memberInfo, int _teamNumber )
  {
    // When "gender" is absent, sex, job and cloth keep their current values, so no rebuild is
    // triggered, but faceId is still reset to 0. For example, a cloth change from 1 to 2 clears
    // the character and reloads it, while the same values keep the model and clear its create
    // flag.
    bool isCreate = false;
    Torteza.ea.CharInfo info	= memberData.GetPlayerInfo();

    Torteza.ea.CharInfo.Sexs sex = info.Sex;
    Torteza.ea.CharInfo.Jobs job = info.Job;
    int clothId = info.clothId;
    int _faceId = 0;
    if (memberInfo.Contains("gender"))
    {
      sex			= Torteza.JsonAccessor.TryGetEnumJ<Torteza.ea.CharInfo.Sexs>( memberInfo, "gender", Torteza.ea.CharInfo.Sexs.Male );
      job			= Torteza.JsonAccessor.TryGetEnumJ<Torteza.ea.CharInfo.Jobs>( memberInfo, "jobId", Torteza.ea.CharInfo.Jobs.Fighter );
      clothId			= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "clothId", 1 );
      _faceId			= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "faceId", 0 );
    }

    // 性別、職業、服装に変更があったらモデルを再作成
    if (info.Sex != sex || info.Job != job || info.clothId != clothId)
    {
      memberData.DetachWeapon();
      memberData.ClearCharacter();
      isCreate = true;
    }
    else
    {
      memberData.SetCharacterCreateFlag(false);
      isCreate = false;
    }

    // The stored weapon values are read and then overwritten by the JSON values, where a missing
    // weaponModelId reads as -1 and a missing weaponType as Sword. The comparison below is between
    // the stored weapon and these JSON values.
    int weaponModelId		= info.Weapon.weaponModelId;
    Torteza.ea.WeaponObject.Types weaponType	= info.Weapon.weaponType;
    weaponModelId			= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "weaponModelId", -1 );
    weaponType				= Torteza.JsonAccessor.TryGetEnumJ<Torteza.ea.WeaponObject.Types>( memberInfo, "weaponType", Torteza.ea.WeaponObject.Types.Sword );

    // 武器に変更があったら再作成
    if (info.Weapon.weaponModelId != weaponModelId || info.Weapon.weaponType != weaponType)
    {
      memberData.ClearWeapon();
      LoadMemberWeapon(memberData, memberInfo);
    }

    // Assigned only after the comparisons above, so those compared the old values with the new
    // ones.
    info.Sex		= sex;
    info.Job		= job;
    info.clothId	= clothId;
    info.FaceId	    = _faceId;

    // 簡易装備情報取得
    info.Ability.effectId	= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "abilityEffectId", 0 );
    info.Ability.color		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "abilityColor", 0 );
    info.Ability.type		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "abilityType", 0 );
    info.Ability.rarity		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "abilityRarity", 1 );

    if( memberInfo.Contains( "hp" ) )
    {
      info.HP		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "hp", 0 );
      info.MaxHP	= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "maxHp", 0 );
      // The server sends a percentage, for example 75, which is stored as 0.75.
      info.HpPercent	= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "hpPercent", 0.0f ) / 100f;
    }

    if( memberInfo.Contains( "playerName" ) )
    {
      info.Name     = Torteza.JsonAccessor.TryGetValueJ( memberInfo, "playerName", string.Empty );
    }

    if( memberInfo.Contains( "userId" ) )
    {
      info.UserId	= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "userId", 0 );
    }

    // The model is reloaded only when sex, job or cloth changed; weapon changes were handled above
    // through LoadMemberWeapon.
    if (isCreate)
    {
      memberData.LoadCharModel();
    }

    // Only members of team 0 get a question-mark model.
    if (teamNumber == 0 && memberData.questMarkObj == null)
    {
      memberData.LoadQuestMarkModel();
    }

    // A true result makes InitializeMemberData re-register the member and drop its cached action
    // controller.
    return isCreate;
  }

  // メンバーのアバターに必要な情報をセットする
  private bool LoadMemberAvatar(MemberData memberData, IDictionary memberInfo, int _teamNumber)
  {
    // The MiniJSON dictionary is serialized to a string and re-parsed as a JSONObject because
    // AvatarInfo is built from that type. The model is rebuilt only when no avatar exists or
    // IsSameInfo reports a difference.
    bool isCreate = false;
    if (memberInfo.Contains("avatarInfo")){
      IDictionary avatarInfoData = memberInfo["avatarInfo"] as IDictionary;
      if (avatarInfoData == null) {
        return isCreate;
      }

      string jsonInfo = Json.Serialize(avatarInfoData);

      JSONObject inObject = new JSONObject(jsonInfo, -2);
      AvatarInfo newAvatarInfo = new AvatarInfo(inObject, true);
      // 変更があったらモデルを再作成
      if (memberData.avatarInfo == null || !memberData.avatarInfo.IsSameInfo(newAvatarInfo, false))
      {
        // 古いモデルを削除する
        if (memberData.avatarObject != null) {
          // The old avatar is destroyed before its replacement is assigned, so its objects are not
          // left in the scene.
          memberData.avatarObject.Destroy();
        }
        memberData.avatarObject = new AvatarObject();
        memberData.avatarObject.LoadFromInfo(newAvatarInfo, false, false, true);

        memberData.avatarInfo = newAvatarInfo;
        isCreate = true;
      }
    }

    // バイタルなどのパラメーターを更新
    if (memberData.avatarInfo != null) {
      // Extra parameters are re-parsed from the whole member entry on every call, even when the
      // model is kept, so values such as vitals stay current.
      string jsonInfo = Json.Serialize(memberInfo);
      JSONObject inObject = new JSONObject(jsonInfo, -2);

      memberData.avatarInfo.ParseExtraParam(inObject);
    }

    if (isCreate) {
      memberData.LoadAvatarModel();
    }

    // Only members of team 0 get a question mark, as in LoadMemberCharacter.
    if (teamNumber == 0 && memberData.questMarkObj == null)
    {
      memberData.LoadQuestMarkModel();
    }

    return isCreate;
  }

  // メンバーを削除
  private void DestoryMember()
  {
    // Destroys the members and then clears both member dictionaries, so GetMemberMax drops to 0
    // and controllers are attached anew later.
    foreach( KeyValuePair<string, MemberData> kv in memberDictionary )
    {
      kv.Value.Destroy();
    }
    memberDictionary.Clear();
    memberActionCtrlDictionary.Clear();
  }

  // キー作成（データの順番から明確に作れる）
  private string GetMemberKey( int index )
  {
    // Must match the literal "member" + index used directly in GetMemberModelAtIndex,
    // GetMemberDataAtIndex and GetMemberActionControllerAtIndex.
    return "member" + index;
  }

  private string GetMonsterKeyByMonsterData(MonsterData data)
  {
    return data.GetKey();
  }

  private string GetMonsterKeyByBossData(EaMatchBattleData.BossData data)
  {
    return EaMatchBattleUtility.GetMonsterKey(data.Type, data.BossId);
  }

  // メンバーの武器構築
  private void LoadMemberWeapon( MemberData memberData, IDictionary memberInfo )
  {
    // Missing keys fall back to their defaults. Setting the create flag makes the next assembly in
    // IsLoadDone call Create on the newly loaded weapon.
    Torteza.ea.CharInfo info	= memberData.GetPlayerInfo();

    int weaponModelId		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "weaponModelId", 10000 );
    int weaponColor			= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "weaponColor", 0 );
    Torteza.ea.WeaponObject.Types weaponType	= Torteza.JsonAccessor.TryGetEnumJ<Torteza.ea.WeaponObject.Types>( memberInfo, "weaponType", Torteza.ea.WeaponObject.Types.Sword );
    int weaponRarity		= Torteza.JsonAccessor.TryGetValueJ( memberInfo, "weaponRarity", 1 );

    info.Weapon.weaponModelId	= weaponModelId;
    info.Weapon.weaponColor	= weaponColor;
    info.Weapon.weaponType	= weaponType;
    info.Weapon.weaponRarity	= weaponRarity;

    memberData.SetWeaponCreateFlag(true);

    memberData.LoadWeaponModel();
  }

  /// <summary>
  /// Hides and stops everything without freeing it, so the team can be shown again without
  /// reloading; the team root is deactivated rather than destroyed.
  /// </summary>
  public void OffModelAll()
  {
    if (rootGameObj != null)
    {
      rootGameObj.SetActive(false);
    }
    
    // 表示を消しておく
    foreach( KeyValuePair<string, MemberData> kv in memberDictionary )
    {
      kv.Value.OffModel();
    }
    foreach( KeyValuePair<string, EaMatchBattlePlayerActionController> kv in memberActionCtrlDictionary )
    {
      kv.Value.StopAction();
    }

    foreach( KeyValuePair<string, MonsterData> kv in monsterDataDictionary )
    {
      kv.Value.OffModel();
    }
    foreach( KeyValuePair<string, EaMatchBattleBossActionController> kv in monsterActionCtrlDictionary )
    {
      kv.Value.StopAction();
    }

    if (mapObject != null)
    {
      mapObject.SetVisible(false);
    }
    if (bossQuestMarkObj != null)
    {
      bossQuestMarkObj.SetVisible(false);
    }
  }

  /// <summary>
  /// The team root goes first, then members and monsters, then the map, the boss marker and its UI
  /// object, each reference nulled so a repeat call skips them.
  /// </summary>
  public void Destory()
  {
    if( rootGameObj != null )
    {
      GameObject.Destroy( rootGameObj );
      rootGameObj = null;
    }

    DestoryMember();
    DestroyMonster();

    if (mapObject != null)
    {
      Torteza.ea.ModelObject.safeClear<Torteza.ea.MapObject>( ref mapObject );
      mapInfo = null;
    }
    if (bossQuestMarkObj != null)
    {
      Torteza.ea.ModelObject.safeClear<Torteza.ea.MonsterObject>( ref bossQuestMarkObj );
      bossQuestMarkInfo = null;
    }
    if (bossQuestMarkUi != null)
    {
      GameObject.Destroy(bossQuestMarkUi);
      bossQuestMarkUi = null;
    }
  }

  // モンスターを削除
  public void DestroyMonster()
  {
    // Clearing monsterActionCtrlDictionary as well stops GetBossActionForKey from returning
    // controllers whose objects were destroyed.
    foreach( KeyValuePair<string, MonsterData> kv in monsterDataDictionary )
    {
      kv.Value.Destroy();
    }
    monsterDataDictionary.Clear();
    monsterActionCtrlDictionary.Clear();
  }

  // monsterからモンスター構築
  private void LoadMonsterData( MonsterData monsterData, IDictionary monsterInfo )
  {
    // Missing keys fall back to defaults. HP percent arrives as 0 to 100, so 40 becomes 0.4.
    // bossType and bossId are set here before LoadModel, because GetKey and the registration in
    // InitializeMonsterdata depend on them.
    Torteza.ea.MonsterInfo info	= monsterData.info;

    info.monsterModelId	= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "monsterModelId", 1052 );
    info.scale		= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "monsterScale", 1.0f );
    info.colorId		= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "monsterColor", 0 );

    // 属性
    info.element = Torteza.JsonAccessor.TryGetValueJ(monsterInfo, "raidBossElement", 1);

    info.MaxHP		= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "raidBossMaxHp", 0 );
    info.HP			= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "raidBossHp", 0 );

    info.HpPercent	= Torteza.JsonAccessor.TryGetValueJ( monsterInfo, "raidBossHpPercent", 0.0f ) / 100f;
    monsterData.bossType = Torteza.JsonAccessor.TryGetValueJ(monsterInfo, "bossType", -1);
    monsterData.bossId = Torteza.JsonAccessor.TryGetValueJ(monsterInfo, "bossId", -1);

    monsterData.LoadModel();
  }

  // モンスターを削除
  private void DestoryMonster()
  {
    // Same steps as DestroyMonster.
    foreach( KeyValuePair<string, MonsterData> kv in monsterDataDictionary )
    {
      kv.Value.Destroy();
    }
    monsterDataDictionary.Clear();
    monsterActionCtrlDictionary.Clear();
  }

  /// <summary>
  /// Stops at the first part not yet ready. Since member and monster IsLoadDone calls also build
  /// GameObjects, polling this repeatedly is what drives the build forward.
  /// </summary>
  public bool IsLoadDone() 
  {
    foreach( KeyValuePair<string, MemberData> kv in memberDictionary )
    {
      bool isDone = kv.Value.IsLoadDone();
      if( !isDone )
      {
        return false;
      }
    }

    foreach( KeyValuePair<string, MonsterData> kv in monsterDataDictionary )
    {
      bool isDone = kv.Value.IsLoadDone();
      if (!isDone)
      {
        return false;
      }
    }

    if (mapObject != null && !mapObject.IsLoadDone)
    {
      return false;
    }
    if (bossQuestMarkObj != null && !bossQuestMarkObj.IsLoadDone)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// The map and the boss marker are counted even if they were never loaded. For example, 4 members
  /// and 1 monster give 4 + 1 + 2 = 7.
  /// </summary>
  public int getLoadMaxCount() 
  {
    int count = 0;

    count += memberDictionary.Count;
    count += monsterDataDictionary.Count;
    count++;  // map
    count++;  // boss quest mark

    return count;
  }

  /// <summary>
  /// Counts finished parts for progress against getLoadMaxCount. Unlike IsLoadDone, it visits every
  /// part, so each call also advances assembly for all of them.
  /// </summary>
  public int getLoadCurrentCount() 
  {
    int count = 0;
    foreach( KeyValuePair<string, MemberData> kv in memberDictionary )
    {
      bool isDone = kv.Value.IsLoadDone();
      if( isDone )
      {
        count++;
      }
    }

    foreach (KeyValuePair<string, MonsterData> kv in monsterDataDictionary)
    {
      bool isDone = kv.Value.IsLoadDone();
      if (isDone)
      {
        count++;
      }
    }

    if (mapObject != null && mapObject.IsLoadDone)
    {
      count++;
    }
    if (bossQuestMarkObj != null && bossQuestMarkObj.IsLoadDone)
    {
      count++;
    }

    return count;
  }

  // TaskManagerをすべてのアクションコントローラにセット
  public void SetTaskManagerToAction( Torteza.ea.TaskManager taskManager )
  {
    // メンバー
    for( int i=0; i<memberDictionary.Count; i++ )
    {
      // Members without a controller yet are skipped. Looking up a controller also points it at
      // the current boss model.
      EaMatchBattlePlayerActionController ctrl = GetMemberActionControllerAtIndex( i );
      if( ctrl != null )
      {
        ctrl.SetTaskManager( taskManager );
      }
    }

    // ボス
    foreach(KeyValuePair<string, MonsterData> kv in monsterDataDictionary)
    {
      var key = kv.Key;
      var data = kv.Value;
      // A monster whose model has not finished IsLoadDone has no controller yet, so it returns
      // null and is skipped.
      EaMatchBattleBossActionController ctrl = GetBossActionForKey(key);
      if (ctrl != null)
      {
        ctrl.SetTaskManager( taskManager );
      }
    }
  }

}

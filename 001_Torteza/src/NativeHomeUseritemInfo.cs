/*
 * Holds two separate pieces of client state. NativeHomeUserItemInfo reads a gold count and a run
 * of item entries keyed index0, index1, … from a JSON object. EaMatchBattleData is a lazily
 * created singleton for a daily match battle. It owns the two team records, the shared CommonData
 * timer and TP values, the UI atlases and prefabs, the effect bundle kept in GameVariables, and
 * skill icon info. SetUsed marks a battle active or schedules removal. While the battle is
 * inactive, the attack, skill and reload setters ignore their input. Destroy resets per-battle
 * state and tears down either everything or only what a replay rebuilds, depending on isKill.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.ea;
using Torteza.Scene;
using Torteza.Resource;
using UnityEngine;

/**
 * ホーム画面で表示するアイテム情報(jsonをパースした情報)を格納するクラス
 */
public class NativeHomeUserItemInfo {
	// アイテム情報
	public class ViewInfo {
		/**
		 * コンストラクタ
		 * 
		 * @param jItemInfo アイテム情報
		 */
		public ViewInfo(JSONObject jObj) {
			// Missing fields fall back to empty strings and zero, so a partial entry still
			// produces an item instead of failing.
			JSONObjectWrapper jItemInfo = new JSONObjectWrapper(jObj);
			this.name               = jItemInfo.GetUnicodeString("name", string.Empty);
			this.iconPattern        = jItemInfo.GetInt("iconPattern", 0);
			this.iconFileName       = jItemInfo.GetUnicodeString("iconFileName", string.Empty);
			this.count              = jItemInfo.GetInt("count", 0);
		}
		public string name;
		public int iconPattern;
		public string iconFileName;
		public int count;
	}
	
	public int gold;
	/**
	 * アイテムの情報を格納
	 */
	public List<ViewInfo> itemList = new List<ViewInfo>();

	/**
	 * Constructor
	 */
	public NativeHomeUserItemInfo() {
	}
	
	/**
	 * 解析
	 * 
	 * @param JSONObject jObj
	 * @return  void
	 */
	public void Parse(JSONObject jObj) {
		JSONObjectWrapper jContent = new JSONObjectWrapper(jObj);
		
		this.gold = jContent.GetInt("gold", 0);
		
		// Reads index0, index1, … and stops at the first missing key. With keys index0, index1 and
		// index3, only two items are added. Items are appended to itemList, which is never cleared
		// here.
		for(int i=0; ; i++) {
			string key = "index" + i;
			if (jContent.ContainsKey(key)) {
				JSONObject info = jContent.GetJsonObject(key);
				ViewInfo item = new ViewInfo(info);
				this.itemList.Add(item);
			} else {
				break;
			}
		}
	}
}

/// <summary>
/// デイリーマッチ戦闘データ
/// </summary>
public class EaMatchBattleData {
	
	/// チームの番号。「自分のチーム」を意味します
	public const int TEAM_MY_NUMBER = 0; 
	
	/// チームの番号。「相手のチーム」を意味します
	public const int TEAM_OTHER_NUMBER = 1;
	
	/// チームの総数
	public const int TEAM_MAX = 2;
	
	/// チームのメンバー(モンスター)上限
	public const int TEAM_MEMBER_MAX = 10;
	
	/// 攻撃番号:なし(無効値)
	public const int ATTAK_NUMBER_NONE = -1;
	
	/// 攻撃番号:通常攻撃
	public const int ATTAK_NUMBER_NORMAL = 1;
	
	/// 攻撃番号:姫と武器と防具装備で攻撃
	public const int ATTAK_NUMBER_BEST = 2;
	
	/// 戦闘での制限時間
	public const int LIMIT_MINUTES = 10;

	/// 生存フラグ。
	/// true: 生きている
	/// false:死んでいる
	private bool isUsed = false;
	
	/// 破棄フラグ
	/// true: オブジェクトなどを破棄するフラグ
	/// false:オブジェクト破棄しない
	private bool isKill = false;
	
	/// メイン画面のアトラス
	private EaNGUIManager.AtlasLoader mainAtlasLoader = null;
	
	/// メイン画面のGameObject
	private GameObject mainUiGameObj = null;
	
	/// スキル画面のアトラス
	private EaNGUIManager.AtlasLoader skillAtlasLoader = null;
	
	/// スキル画面のGameObject
	private GameObject skillUiGameObj = null;
	
	/// VS演出のアトラス使用フラグ
	private bool isUsedVersusCutInAtlas = false;
	
	/// VS演出のアトラス
	private EaNGUIManager.AtlasLoader versusAtlasCutInLoader = null;
	
	/// VS演出のGameObject
	private GameObject versusCutInGameObj = null;
	
	/// スキルアイコン
	private Dictionary<int, SkillInfo> skillIconInfoDic = new Dictionary<int, SkillInfo>();
	
	/// 共通データ
	private CommonData commonData = null;
	
	/// チームデータ
	private EaMatchTeamData[] teamData = null;
	
	/// ユーザ側で選択してアタックで使用した攻撃番号
	private int useAttackNumber = ATTAK_NUMBER_NONE;
	
	/// 使用した(している)スキルのID
	private string usedSkillId = string.Empty;
	
	/// 設定の一時格納
	private Dictionary<string, object> settingParamTable = new Dictionary<string, object>();

	/// リロード情報
	/// true: リロードした情報を再読込しなければならないフラグ
	/// false:リロードしない
	private bool isReloadInfo = false;
	
	/// シーン間で再読み込みが必要の場合true
	/// 1:フラグ。true:シーン間でリロードが必要です。
	/// 2:フラグ。false:シーン間でリロードは必要ありません。
	private bool isReloadScene = false;
	
	/// キャラクター達のアバターを更新しなければならない時true
	public bool isUpdateAvatar = true;
	
	/// 初戦バトルフラグ
	private bool isFirstBattleFlag = false;
	
	/// 戦闘開始前の歴史データ
	public EaMatchHistoryDataPack firstHistoryPack = null;

	/// EaMatchBattleData
	public EaMatchBattleData() {}
			
	/// インスタンス
	private static EaMatchBattleData instance = null;
	/// <summary>
	/// Creates the shared instance on first call and runs Initialize once, so team slots and
	/// CommonData exist before any getter uses them. The public constructor does not call
	/// Initialize, so an object built directly has null teamData and commonData.
	/// </summary>
	public static EaMatchBattleData GetInstance() {
		if (instance == null) {
			instance = new EaMatchBattleData();
			instance.Initialize();
		}
		return instance;
	}
	
	/// <summary>
	/// -1 means no history id yet; Initialize and Destroy both set it back to -1.
	/// </summary>
	public long LastHistoryId {
		get;
		set;
	}

	/// 初期化
	private void Initialize() {
		commonData = new CommonData();
		// Slot positions match TEAM_MY_NUMBER (0) and TEAM_OTHER_NUMBER (1), and each team stores
		// its own slot as teamNumber.
		teamData = new EaMatchTeamData[TEAM_MAX];
		for (int i = 0; i < teamData.Length; ++i) {
			teamData[i] = new EaMatchTeamData();
			teamData[i].teamNumber = i;
		}
		LastHistoryId = -1;
	}
	
	/// 使用中の設定。
	/// true:使"われ"てます（戦闘中を意味します）
	/// false:使われてないです（戦闘中ではないことを意味します）
	public void SetUsed(bool _used) {
		// Going active cancels any pending kill flag. Going inactive registers OnRemoveForTimer
		// with SceneManager under the key MatchBattleData, together with a time LIMIT_MINUTES (10)
		// minutes ahead of now.
		isUsed = _used;
		if (isUsed) {
			isKill = false;
		} else {
			// 制限時間後に削除処理を登録
			SceneManager.RegistOnChangeProcess("MatchBattleData", DateTime.Now.AddMinutes(LIMIT_MINUTES), OnRemoveForTimer);					
		}
	}
	
	/// 設定の一時格納
	public void PushSettingParam(string key, object param) {
		// Removing the old entry first lets a repeated key overwrite the earlier value instead of
		// making Dictionary.Add throw, so the last push wins.
		if (settingParamTable.ContainsKey(key)) {
			settingParamTable.Remove(key);
		}
		settingParamTable.Add(key, param);
	}

	public void StartSetting() {
		// Drops any values pushed earlier but never applied, so a new batch starts empty.
		settingParamTable.Clear();
	}

	public void FinishSetting() {
		// Applies each buffered setting and then empties the buffer. Values are parsed from their
		// ToString text, so an int or a numeric string both work, and a non-numeric value throws
		// FormatException. Unknown keys are skipped.
		foreach (KeyValuePair<string, object> info in settingParamTable) {
			switch (info.Key) {
			case "people":
				int people = int.Parse(info.Value.ToString());
				int peopleType = (int)GameSetting.DmPeopleType;
				// Only a changed people type during an active battle sets isReloadScene. An
				// unchanged value, or a change while inactive, leaves the flag as it was.
				if (people != peopleType) {
					GameSetting.DmPeopleType = (GameSetting.DailyMatchPeopleType)Enum.ToObject(typeof(GameSetting.DailyMatchPeopleType), people);
					// 生きているなら
					if (isUsed) {
						isReloadScene = true;
					}
				}
				break;
			case "playerEffect":
				int effect = int.Parse(info.Value.ToString());
				GameSetting.DmEnabledPlayerEffect = effect;
				break;
			default:
				break;
			}
		}
		settingParamTable.Clear();
	}

	/// シーン間で再読み込みが必要かどうか
	/// true:シーン間で再読みが必要の場合
	public bool IsReloadScene () {
		return this.isReloadScene;
	}
	
	/// 再読み込みフラグのリセット
	public void ResetReloadScene() {
		this.isReloadScene = false;
	}
	
	/// ユーザ側で選択してアタックで使用した攻撃番号を設定。
	public void SetUseAttackNumber(int attackNumber) {
		// Ignored while the battle is inactive, so the stored number keeps its last value, or
		// ATTAK_NUMBER_NONE after Destroy.
		if (isUsed) {
			this.useAttackNumber = attackNumber;
		}
	}
	
	///  ユーザ側で選択してアタックで使用した攻撃番号を取得
	/// return ユーザ側が選択してアタックで使用した攻撃番号
	public int GetUseAttackNumber() {
		return this.useAttackNumber;
	}
	
	/// スキルを使ったよ
	public void UsedSkill(string _usedSkillId) {
		// Recorded only while the battle is active. A null or empty id reads back as no skill
		// used.
		if (isUsed) {
			this.usedSkillId = _usedSkillId;
		}
	}
	
	/// スキルつかったか
	/// true:使用した
	/// false:使用してない
	public bool IsUsedSkill() {
		if (!string.IsNullOrEmpty(this.usedSkillId)) {
			return true;
		}
		return false;
	}
	
	/// 使用したスキルIDを取得
	/// return スキルID
	public string GetUsedSkillID() {
		return this.usedSkillId;
	}
	
	/// スキルのリセット
	public void ResetUsedSkill() {
		this.usedSkillId = string.Empty;
	}
	
	/// リロード情報を刷新を要求
	public void RequestReload() {
		// Dropped while the battle is inactive. Once set, the flag stays until ResetRequestReload
		// or Destroy clears it.
		if (isUsed) {
			isReloadInfo = true;
		}
	}
	
	/// 刷新リクエストされているかどうか
	public bool IsRequestedReload() {
		return isReloadInfo;
	}
	
	/// 刷新リクエストフラグを元に戻す
	public void ResetRequestReload() {
		isReloadInfo = false;
	}
	
	/// 制限時間経過時の削除処理
	public void OnRemoveForTimer() {
		// If the time limit passes during a battle, only isKill is set, so the next Destroy does
		// the full teardown. Otherwise the teardown happens right away.
		if (isUsed) {
			isKill = true;
		} else {
			Kill();
		}
	}

	/// 破棄フラグを立てて削除
	public void Kill() {
		// Setting isKill before Destroy makes it take the DestroyAll path, which includes the team
		// data.
		isKill = true;
		Destroy();
	}

	/// 技名を取得
	public string GetSkillName(int skillNumber) {
		if (skillIconInfoDic.ContainsKey(skillNumber)) {
			SkillInfo skill = skillIconInfoDic[skillNumber];
			return skill.Name;
		}
		return string.Empty;
	}

	/// 技アイコンがあるかどうか
	/// true:アイコンあります
	/// false:アイコンありません
	public bool HasSkillIcon(int skillNumber) {
		// Skill entries parsed without a number get IconNumber -1, and an icon number of 0 also
		// counts as no icon. BattleData.Parse relies on this check to filter skills.
		if (skillIconInfoDic.ContainsKey(skillNumber)) {
			SkillInfo skill = skillIconInfoDic[skillNumber];
			if(skill.IconNumber > 0) {
				return true;
			}
		}
		return false;
	}
	
	/// プレイヤーのCharObjectを取得
	/// return プレイヤーのCharObject.
	public CharObject GetPlayerCharObject() {
		EaMatchTeamData myTeamData = GetMyTeamData();
		// The player is member 0 of the player's own team.
		return myTeamData.GetMemberModelAtIndex(0);
	}

	/// プレイヤーのGameObjectを取得
	/// return プレイヤーのGameObject.
	public GameObject GetPlayerGameObject() {
		EaMatchTeamData myTeamData = GetMyTeamData();
		return myTeamData.GetMemberGameObjectAtIndex(0);
	}

	/// 戦闘開始前の歴史データ取得
	/// return 戦闘開始前の歴史データ
	public EaMatchHistoryDataPack GetFirstHistoryPack () {
		return this.firstHistoryPack;
	}
	
	/// 戦闘開始前の歴史データ解放
	public void ClearFirstHistoryPack() {
		this.firstHistoryPack = null;
	}

	/// 削除
	public void Destroy() {
		// isKill chooses how deep the teardown goes. The scalar resets below run either way, and
		// commonData.Clear restores its 30-minute default timer.
		if( isKill ) {
			DestroyAll();
		} else {
			DestroyForContinue();
		}
		
		LastHistoryId = -1;
		useAttackNumber = ATTAK_NUMBER_NONE;
		usedSkillId = string.Empty;
		isReloadInfo = false;
		isReloadScene = false;
		isFirstBattleFlag = false;
		commonData.Clear();
	}
	
	/// すべて削除(コモン含めて)
	private void DestroyAll() {
		// Team data is destroyed first, and then the same UI, effect and monster cleanup as the
		// continue path runs.
		isUpdateAvatar = true;
		for (int i = 0; i < teamData.Length; ++i) {
			teamData[i].Destory();
		}
		DestroyForContinue();
	}
	
	/// リプレイのために必要なものだけ削除 
	private void DestroyForContinue() {
		DestroyUI();

		DestroyEffect();
		
		for (int i=0; i<teamData.Length; ++i) {
			teamData[i].DestroyMonster();
		}
		// Runs after the UI, effect and monster objects are released, so assets they referenced
		// are no longer in use when Unity unloads unused assets.
		Resources.UnloadUnusedAssets();
	}
	
	/// UIを削除
	private void DestroyUI() {
		if (mainUiGameObj != null) {
			GameObject.Destroy(mainUiGameObj);
			mainUiGameObj = null;
		}
		if (mainAtlasLoader != null) {
			mainAtlasLoader.Release();
			mainAtlasLoader = null;
		}
		if (skillUiGameObj != null) {
			GameObject.Destroy(skillUiGameObj);
			skillUiGameObj = null;
		}
		if (skillAtlasLoader != null) {
			skillAtlasLoader.Release();
			skillAtlasLoader = null;
		}
		DestroyVersusCutIn();
	}
	
	/// effectAssetを破棄
	private void DestroyEffect() {
		// The effect bundle is held in the static GameVariables, so clearing it here affects every
		// reader of effectAsset. It is set to null so LoadEffect creates a new one.
		if (GameVariables.effectAsset != null) {
			NullObject._(GameVariables.effectAsset, delegate(EffectAsset o) {
				o.Clear();
			});
			GameVariables.effectAsset = null;
		}
	}

	
	/// 追加
	public void ParseCommonData(IDictionary data) {
		// Merges the payload into the current CommonData. SetCommonData can replace that object,
		// and when it is null this call does nothing.
		if (commonData != null) {
			commonData.Parse(data);
		}
	}

	/// セット
	public void SetCommonData(CommonData data) {
		commonData = data;
	}
	
	/// 共通データを取得
	public CommonData GetCommonData() {
		return commonData;
	}
	
	/// 自チームのデータを取得
	/// return 自チームのデータ
	public EaMatchTeamData GetMyTeamData() {
		return GetTeamDataAtIndex(TEAM_MY_NUMBER);
	}

	/// 相手チームのデータを取得
	/// return 相手チームのデータ
	public EaMatchTeamData GetOtherTeamData() {
		return GetTeamDataAtIndex(TEAM_OTHER_NUMBER);
	}
	
	/// 指定したインデックスに対応するチームデータを取得
	/// param index 取得したいインデックス
	/// return 指定したインデックスに対応するチームデータ
	public EaMatchTeamData GetTeamDataAtIndex(int index) {
		// index must be 0 or 1, since TEAM_MAX is 2; any other value throws
		// IndexOutOfRangeException.
		return teamData[index];
	}
	
	/// メイン画面のアトラス読み込みを要求
	/// param isFirstBattle true:初戦闘のときtrueを入力してください。
	public void LoadAtlasUI(bool isFirstBattle) {
		// Each loader is requested once and reused until DestroyUI or DestroyVersusCutIn releases
		// it. The VS atlas loads only for a first battle, and isUsedVersusCutInAtlas then adds it
		// to the progress counts.
		if (mainAtlasLoader == null) {
			mainAtlasLoader = EaNGUIManager.LoadAtlas("match/Match", "match-main");
		}
		if (skillAtlasLoader == null) {
			skillAtlasLoader = EaNGUIManager.LoadAtlas("match/MatchSkill", "match-skill");
		}
		if (isFirstBattle && versusAtlasCutInLoader == null) {
			versusAtlasCutInLoader = EaNGUIManager.LoadAtlas("match/MatchVersus", "match-vs");
			isUsedVersusCutInAtlas = true;
		}
	}
	
	/// UIアトラス読み込みの有無
	/// return true:ロード出来てる
	public bool IsLoadAtlasUIDone() {
		// Returns false whenever all three UI objects already exist. Otherwise a loader counts as
		// finished when it is done or has failed, and a null loader does not hold up the result,
		// so with no loaders requested the result is true.
		if (mainUiGameObj != null && skillUiGameObj != null && versusCutInGameObj != null) {
			return false;
		}
		
		// 読み込み中のとき
		if (mainAtlasLoader != null && !mainAtlasLoader.IsDone() && !mainAtlasLoader.IsError()) {
			return false;
		}
		if (skillAtlasLoader != null && !skillAtlasLoader.IsDone() && !skillAtlasLoader.IsError()) {
			return false;
		}
		if (isUsedVersusCutInAtlas && versusAtlasCutInLoader != null && !versusAtlasCutInLoader.IsDone() && !versusAtlasCutInLoader.IsError()) {
			return false;
		}
		return true;
	}

	/// 現在読み込みしているアトラスの読み込み数.
	/// return 現在読み込みしているアトラスの読み込み数
	public int getLoadAtlasCurrent() {
		// Counts only completed loaders, not failed ones. With the main and skill atlases done and
		// the VS atlas still loading, this returns 2 against a getLoadAtlasMax of 3.
		int atlasLoadCurrentCount = 0;
		if (mainAtlasLoader != null && mainAtlasLoader.IsDone()) {
			atlasLoadCurrentCount++;
		}
		if (skillAtlasLoader != null && skillAtlasLoader.IsDone()) {
			atlasLoadCurrentCount++;
		}
		if (isUsedVersusCutInAtlas && versusAtlasCutInLoader != null && versusAtlasCutInLoader.IsDone()) {
			atlasLoadCurrentCount++;
		}
		return atlasLoadCurrentCount;
	}
	
	/// 合計読み込みするアトラスの読み込み数
	/// return 合計読み込みするアトラスの読み込み数
	public int getLoadAtlasMax() {
		// The main and skill atlases always count. The VS atlas adds one only after LoadAtlasUI
		// requested it for a first battle.
		int atlasLoadMaxCount = 2;
		if (isUsedVersusCutInAtlas) {
			atlasLoadMaxCount ++;
		}
		return atlasLoadMaxCount;
	}
	
	
	/// 現在読み込みしているバンドルの読み込み数.
	/// return 現在読み込みしているバンドルの読み込み数
	public int getLoadEffectCount() {
		// Returns 0 or 1, because there is a single effect bundle.
		int effectLoadCurrentCount = 0;
		if (GameVariables.effectAsset != null && GameVariables.effectAsset.IsLoadDone) {
			effectLoadCurrentCount++;
		}
		return effectLoadCurrentCount;
	}
	
	/// メイン画面用UIのプレハブ生成
	/// return メイン画面用UIのプレハブ
	public GameObject CreateMainUI() {
		// Reuses the existing instance and only reactivates it. A new prefab is created only after
		// DestroyUI has set the field to null.
		if (mainUiGameObj == null) {
			mainUiGameObj = EaNGUIManager.Create("match/MatchBattleUI", null);
		}
		mainUiGameObj.SetActive(true);
		return mainUiGameObj;
	}

	/// スキル画面用UIのプレハブ生成
	/// return スキル画面用UIのプレハブ
	public GameObject CreateSkillUI() {
		if (skillUiGameObj == null) {
			skillUiGameObj = EaNGUIManager.Create("match/MatchSkillUI", null);
		}
		skillUiGameObj.SetActive(true);
		return skillUiGameObj;
	}

	/// VS画面用UIのプレハブ生成
	/// return VS画面用UIのプレハブ
	public GameObject CreateVersusCutIn() {
		if (versusCutInGameObj == null) {
			versusCutInGameObj = EaNGUIManager.Create("match/MatchVersusCutIn", null);
		}
		versusCutInGameObj.SetActive(true);
		return versusCutInGameObj;
	}

	/// VS画面削除
	/// param isWithAtlas trueでアトラスもリソースから削除します。falseで削除しません
	public void DestroyVersusCutIn(bool isWithAtlas = true) {
		// With isWithAtlas false, the loader is kept, but isUsedVersusCutInAtlas still becomes
		// false. The kept loader then drops out of the progress counts, and LoadAtlasUI will not
		// request it again while the field is non-null.
		if (versusCutInGameObj != null) {
			GameObject.Destroy(versusCutInGameObj);
			versusCutInGameObj = null;
		}
		if (isWithAtlas && versusAtlasCutInLoader != null) {
			versusAtlasCutInLoader.Release();
			versusAtlasCutInLoader = null;
		}
		isUsedVersusCutInAtlas = false;	// VS画面は使ってない
	}

	/// エフェクトバンドルのダウンロードを要求
	public void LoadEffect() {
		// Starts a load only when no bundle exists. Completion is then polled through
		// IsLoadEffectDone or getLoadEffectCount.
		if (GameVariables.effectAsset == null) {
			GameVariables.effectAsset = new EffectAsset(ResourceManager.LoadAssetCacheOrDownload(EffectAsset.Path));
		}
	}

	/// エフェクトバンドルが読み込み完了しているか
	/// return true：読み込み完了している
	/// return false:読み込み完了はしていない
	public bool IsLoadEffectDone() {
		if (GameVariables.effectAsset != null) {
			return GameVariables.effectAsset.IsLoadDone ;
		}
		return false;
	}
	
	/// 指定したチームにボスデータをセット
	/// return true:指定したチームにボスがいます
	/// return false:指定したチームにボスがいません。
	public bool SetBossDataByTeamIndex(int index, BossData data) {
		EaMatchTeamData matchTeamData = GetTeamDataAtIndex(index);
		return matchTeamData.SetBossData(data);
	}
	
	/// いたらクリア
	public void ClearBossDataByTeamIndex(int index) {
		EaMatchTeamData matchTeamData = GetTeamDataAtIndex(index);
		matchTeamData.ClearBossData();
	}

	/// 戦闘開始前の履歴データのセット
	/// バトル開始前からデーモンボスが攻撃しているケースがあったので、
	/// setupBattleでは処理しないで、先に履歴データだけは処理する
	public void SetFirstHistoryData(IDictionary data) {
		// A null payload leaves any earlier firstHistoryPack in place.
		if (data != null) {
			firstHistoryPack = new EaMatchHistoryDataPack();
			firstHistoryPack.Parse(data);
		}
	}
	
	/// 初戦フラグをセット
	public void SetFirstBattleFlag(bool flag) {
		isFirstBattleFlag = flag;
	}
	
	/// 初戦かどうか
	public bool IsFirstBattle () {
		return isFirstBattleFlag;
	}

	/// スキルアイコン情報ロード
	public void LoadSkillIconNumberData() {
		string cachePath = "json/daily-match-skill-icon.json";
		string fallbackPath = "text/daily-match-skill-icon";
		string json;
		// Prefers the cached JSON and falls back to the text asset shipped in Resources.
		if (ResourceManager.ExitsCache(cachePath)) {
			byte[] bin = ResourceManager.LoadCache(cachePath);
			json = Encoding.UTF8.GetString(bin);
		} else {
			TextAsset t = Resources.Load(fallbackPath) as TextAsset;
			json = t.text;
		}
		IDictionary data = MiniJSON.Json.Deserialize(json) as IDictionary;

		skillIconInfoDic.Clear();
		// Reads the keys skill1, skill2, … until the first one that is missing. The map key is
		// that number, so GetSkillName(3) returns the name from the skill3 entry.
		int index = 1;
		while (true) {
			if (skillIconInfoDic.ContainsKey(index)) {
				skillIconInfoDic.Remove(index);
			}
			string indexKey = "skill" + index;
			IDictionary skillInfo = data[indexKey] as IDictionary;
			if (skillInfo != null) {
				SkillInfo skill = new SkillInfo(skillInfo);
				skillIconInfoDic.Add(index, skill);
			} else {
				break;
			}
			index ++;
		}	
 	}
	
	public class CommonData {
		
		/// 共通データのクリア
		public void Clear() {
			identifier = string.Empty;
			// Restores the same values as the field initializers: no end time (DateTime.MaxValue),
			// 30 minutes remaining, and zero TP.
			endTime = DateTime.MaxValue;
			remainingTimeSpan = new TimeSpan(0, 30, 0);
			currentTp = 0;
			maxTp = 0;
			subTpTime = TimeSpan.Zero;
			subAttackTp = 0;
			newBbsCount = 0;
		}
		
		
		/// 解析
		public void Parse(IDictionary data) {
			identifier = JsonAccessor.TryGetValueJ(data, "identifier", string.Empty);
			string JsonToDateTime = JsonAccessor.TryGetValueJ(data, "endDateTime", string.Empty);
			// A missing endDateTime sets the end to 30 minutes from the local clock. Otherwise the
			// text must match yyyy-MM-dd HH:mm:ss exactly, or ParseExact throws FormatException.
			if (string.IsNullOrEmpty(JsonToDateTime)) {
				endTime = DateTime.Now.AddMinutes(30);
			} else {
				endTime = DateTime.ParseExact(JsonToDateTime, "yyyy-MM-dd HH:mm:ss", null);
			}
			JsonToDateTime = JsonAccessor.TryGetValueJ(data, "remainingTime", "003000");
			remainingTimeSpan = EaMatchBattleUtility.ConvertTimeSpanHHMMSS(JsonToDateTime);
			currentTp = JsonAccessor.TryGetValueJ(data, "currentTp", 0);
			// maxTp falls back to 100 when missing, while Clear sets it to 0.
			maxTp = JsonAccessor.TryGetValueJ(data, "maxTp", 100);
			string sub = JsonAccessor.TryGetValueJ(data, "subTpTime", "000000");
			subTpTime = EaMatchBattleUtility.ConvertTimeSpanHHMMSS(sub);
			subAttackTp = JsonAccessor.TryGetValueJ(data, "subAttackTp", 0);
			newBbsCount = JsonAccessor.TryGetValueJ(data, "newBbsCount", 0);
		}
		
		/// 残り時間の文字列(mm:ss)
		public string GetRemainingTimeString() {
			int min;
			int sec;
			// A negative span shows as 00:00. Minutes are the floored total and are not wrapped at
			// an hour: a span of 75 min 30.9 s gives min 75 and sec floor(4530.9) - 4500 = 30,
			// shown as 75:30.
			if (remainingTimeSpan.TotalSeconds < 0d) {
				min = 0;
				sec = 0;
			} else {
				min = (int)Math.Floor(remainingTimeSpan.TotalMinutes);
				sec = (int)(Math.Floor(remainingTimeSpan.TotalSeconds) - min * 60);
			}
			return string.Format("{0:D2}:{1:D2}", min, sec);
		}
		
		/// 残り時間を減らす
		public void SubRemainingTimeSecond(double sec) {
			// Does nothing once the time is at or below zero, and clamps an overshoot to zero: 5 s
			// left minus 8 s leaves 00:00.
			if (remainingTimeSpan.TotalSeconds > 0d) {
				TimeSpan spStartupTime = TimeSpan.FromSeconds(sec);
				remainingTimeSpan = remainingTimeSpan.Subtract(spStartupTime);
				if (remainingTimeSpan.TotalSeconds < 0d) {
					remainingTimeSpan = TimeSpan.Zero;
				}
			}
		}

		/// 識別子
		public string identifier = string.Empty;
		
		/// ばとる終わる日にち
		public DateTime endTime = DateTime.MaxValue;
		
		/// 残り時間
		public TimeSpan remainingTimeSpan = new TimeSpan(0, 30, 0);
		
		/// げんざいTP
		public int currentTp = 0;
		
		/// 最大TP
		public int maxTp = 0;
		
		/// TP回復時間
		public TimeSpan subTpTime = TimeSpan.Zero;
		
		/// 減少させる数
		public int subAttackTp = 0;
		
		/// 新着掲示板数
		public int newBbsCount = 0;
		
	}
	
	public class BattleData {
		/// コンストラクタ
		public BattleData() {
			Clear();
		}

		/// コンストラクタ
		/// param info 解析する情報
		public BattleData(IDictionary info) {
			Clear();
			Parse(info);
		}
		
		/// チームの名前
		public string TeamName {
			get;
			private set;
		}
		
		/// チームのランク
		public int TeamRank {
			get;
			private set;
		}
		
		/// ハートの数
		public int HeartsCount {
			get;
			private set;
		}
		
		/// コンボ数
		public int Combo {
			get;
			private set;
		}

		// 通常状態に戻るまでの時刻
		public TimeSpan ComboTimeSpan {
			get;
			private set;
		}

		// 味方ATK増強効果
		public float AtkUp {
			get;
			private set;
		}

		// 使用したスキル
		public SkillData[] SkillDatas {
			get;
			private set;
		}

		// クリア
		public void Clear() {
			TeamName = string.Empty;
			TeamRank = 1;
			HeartsCount = 0;
			Combo = 0;
			AtkUp = 0;
			SkillDatas = null;
		}
		
		/// 解析
		public void Parse(IDictionary info) {
			EaMatchBattleData instance = GetInstance();
			TeamName = JsonAccessor.TryGetValueJ(info, "teamName", string.Empty);
			TeamRank = JsonAccessor.TryGetValueJ(info, "teamRank", 1);
			HeartsCount = JsonAccessor.TryGetValueJ(info, "heartsCount", 0);
			Combo = JsonAccessor.TryGetValueJ(info, "combo", 0);
			string comboTimeStr = JsonAccessor.TryGetValueJ(info, "comboTime", "0300");
			ComboTimeSpan = EaMatchBattleUtility.ConvertTimeSpanMMSS(comboTimeStr);
			// AtkUp falls back to -1 when missing, unlike the 0 that Clear sets.
			AtkUp = JsonAccessor.TryGetValueJ(info, "atkUp", -1f);
			SkillDatas = null;
			IDictionary jsonSkillData = info["skills"] as IDictionary;
			if (jsonSkillData != null) {
				List<SkillData> addList = new List<SkillData>();
				// Reads index0 through index(Count-1) of the skills object. Skills whose number
				// has no icon in the singleton's table are dropped, and SkillDatas stays null if
				// none remain. The table must already be loaded by LoadSkillIconNumberData, or
				// every skill is dropped.
				for (int j = 0; j < jsonSkillData.Count; j++) {
					string indexKey = "index" + j;
					IDictionary jsonSkillData0 = jsonSkillData[indexKey] as IDictionary;
					if (jsonSkillData0 != null) {
						SkillData skillData = new SkillData(jsonSkillData0);
						if (instance.HasSkillIcon(skillData.Number)) {
							SkillData add = new SkillData(jsonSkillData0);
							addList.Add(add);
						}
					}
				}
				if (addList.Count > 0) {
					SkillDatas = addList.ToArray();
				}
			}
		}
	}

	/// スキルデータ.
	public class SkillData {
		public SkillData(IDictionary info) {
			Number = JsonAccessor.TryGetValueJ(info, "skillNumber", 0);
			UseCount = JsonAccessor.TryGetValueJ(info, "skillCount", 0);
		}

		// スキル番号
		public int Number {
			get;
			private set;
		}

		// スキル発動回数
		public int UseCount {
			get;
			private set;
		}
	}
	
	/// スキル画面のボタンにセットする情報を格納しております。
	public class SkillInfo {
		public SkillInfo(IDictionary data) {
			// A missing number gives -1, which HasSkillIcon treats as no icon.
			IconNumber = JsonAccessor.TryGetValueJ(data, "number", -1);
			Name = JsonAccessor.TryGetValueJ(data, "name", string.Empty);
		}		

		/// アイコン番号
		public int IconNumber {
			get;
			private set;
		}
		
		/// 項目の名前
		public string Name {
			get;
			private set;
		}

	}
	
	/// ボス情報
	public class BossData {
		
		public BossData() {}
		public BossData(IDictionary info) {
			Parse(info);
		}
		
		/// ボスタイプ
		public int Type {
			get;
			private set;
		}
		
		/// ボス名
		public string Name {
			get;
			private set;
		}
		
		/// 個体識別子
		public long Serial {
			get;
			private set;
		}
		
		/// 現在HP
		public long CurrentHp {
			get;
			set;
		}
		
		/// 最大HP
		public long MaxHp {
			get;
			private set;
		}
		
		/// レベル
		public int Level {
			get;
			private set;
		}
		
		/// 属性ID
		public int Attribute {
			get;
			private set;
		}
		
		/// ボスID
		public int BossId {
			get;
			private set;
		}

		/// 情報取得
		public void Parse(IDictionary info)
		{
			// Each field falls back to 0, or to an empty name, when its key is missing.
			Type = JsonAccessor.TryGetValueJ(info, "bossType", 0);
			Name = JsonAccessor.TryGetValueJ(info, "bossName", string.Empty);
			Serial = JsonAccessor.TryGetValueJ(info, "bossSerial", 0);
			CurrentHp = JsonAccessor.TryGetValueJ(info, "bossCurrentHp", 0);
			MaxHp = JsonAccessor.TryGetValueJ(info, "bossMaxHp", 0);
			Level = JsonAccessor.TryGetValueJ(info, "bossLevel", 0);
			Attribute = JsonAccessor.TryGetValueJ(info, "bossAttribute", 0);
			// BOSSならボスID有
			BossId = JsonAccessor.TryGetValueJ(info, "bossId", 0);
		}
		
		/// ダミー用
		public void SetupDummy(int teamNumber) {
			// Team 0 gets the own-team dummy boss; any other number gets the opponent's dummy.
			switch (teamNumber) {
			case EaMatchBattleData.TEAM_MY_NUMBER:
				SetupDummyMyTeam();
				break;
			default:
				SetupDummyOtherTeam();
				break;
			}
		}
		
		/// ダミー用 自チームボスのセットアップ
		private void SetupDummyMyTeam() {
			Type = 1;
			Name = "まいちーむボス";
			Serial = 100;
			CurrentHp = 10000000;
			MaxHp = 10000000;
			Level = 2;
			Attribute = 1;		// デバッグは水属性で
			BossId = 1;
		}
		
		/// ダミー用 相手チームボスのセットアップ
		private void SetupDummyOtherTeam() {
			Type = 2;
			Name = "あいてボス";
			Serial = 100;
			CurrentHp = 10000000;
			MaxHp = 10000000;
			Level = 2;
			Attribute = 1;		// デバッグは水属性で
			BossId = 2;
		}
	}
}

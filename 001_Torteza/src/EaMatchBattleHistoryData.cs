/*
 * Turns a match's battle history dictionary into an ordered list of typed action objects for
 * display. Parse clears the list, then reads entries keyed history0, history1 and so on. It picks
 * a subclass from each entry's actionType and calls that subclass's SetData override, which reads
 * the shared base fields first and then its own. Callers read the result through GetData, which
 * returns the same list object that the next Parse clears and refills.
 */
using System.Collections;
using System.Collections.Generic;
using Torteza;

public class EaMatchBattleHistoryData {
	/**
	 * Action Type
	 */
	public const int ACTION_TYPE_NORMAL_ATTACK = 0;
	public const int ACTION_TYPE_BEST_ATTACK = 1;
	public const int ACTION_TYPE_USE_SKILL = 10;
	public const int ACTION_TYPE_ENEMY_POP = 20;
	public const int ACTION_TYPE_TALK = 30;

	/**
	 * 自分のチーム判定用定数
	 */
	public const int MY_TEAM_NUMBER = 0;

	/**
	 * 相手チーム判定用定数
	 */
	public const int OTHER_TEAM_NUMBER = 1;

	/// <summary>
	/// This one instance is emptied and refilled in place by each Parse, so a list a caller got
	/// from GetData changes along with it.
	/// </summary>
	private List<BaseAction> historyList = new List<BaseAction>();

	/**
	 * コンストラクタ
	 */
	public EaMatchBattleHistoryData() {
		
	}

	/*
	 * 表示用データ取得
	 */
	public List<BaseAction> GetData() {
		return historyList;
	}

	/**
	 * json->データ解析
	 */
	public void Parse(IDictionary data) {
		historyList.Clear();
		// When this key holds no dictionary, parsing stops here and the list stays empty.
		var battleHistoryListData = data["battleHistorys"] as IDictionary;
		if (battleHistoryListData == null) {
			return;
		}

		// Entries are looked up by position, not enumerated: with 3 entries the keys tried are
		// history0, history1 and history2, so an entry under any other key name is never read.
		var count = battleHistoryListData.Count;
		for (int i = 0; i < count; ++i) {
			var key = string.Concat("history", i);

			var historyData = battleHistoryListData[key] as IDictionary;
			int actionType;
			// Entries that are not dictionaries, or whose actionType text does not parse as an
			// integer, are skipped.
			if (historyData != null && int.TryParse(historyData["actionType"].ToString(), out actionType)) {
				BaseAction action = null;
				switch (actionType) {
				case ACTION_TYPE_NORMAL_ATTACK:
					action = new BaseAttackAction();
					break;
				case ACTION_TYPE_BEST_ATTACK:
					action = new BestAttackAction();
					break;
				case ACTION_TYPE_USE_SKILL:
					action = new UseSkillAction();
					break;
				case ACTION_TYPE_ENEMY_POP:
					action = new EnemyPopAction();
					break;
				// ACTION_TYPE_TALK and any unknown type create no action, so such entries are
				// dropped from the list.
				default:
					break;
				}

				if (action != null) {
					action.SetData(historyData);
					historyList.Add(action);
				}
			}
		}
	}

	/// <summary>
	/// Holds the fields common to all action types; each subclass override calls base.SetData
	/// before reading its own keys.
	/// </summary>
	public class BaseAction {
		public long historyId;	// ID
		public int actionType;	// actionの種別
		public int teamNumber;	// 自分のチームか相手のチームか MY_TEAM_NUMBER, OTHER_TEAM_NUMBER
		public int actionMember;// 行わせた人物
		/// <summary>
		/// Stays false unless a subclass sets it; among the classes here only BaseAttackAction
		/// does.
		/// </summary>
		public bool isFinal;	// 対戦終了フラグ(ボスを倒したなどの場合true)

		private EaMatchTeamData.MemberStatus startMemberStatus;	// このアクション開始時点の選手状態

		/**
		 * コンストラクタ
		 */
		public BaseAction() {

		}


		/**
		 * 解析した結果をオブジェクトに反映させるための機構
		 */
		public virtual void SetData(IDictionary data) {
			// Missing keys fall back to the given defaults, so an entry without teamNumber is
			// treated as MY_TEAM_NUMBER.
			historyId = JsonAccessor.TryGetValueLong(data, "historyId", 0);
			actionType = JsonAccessor.TryGetValueJ(data, "actionType", ACTION_TYPE_NORMAL_ATTACK);
			teamNumber = JsonAccessor.TryGetValueJ(data, "teamNumber", MY_TEAM_NUMBER);
			actionMember = JsonAccessor.TryGetValueJ(data, "actionMember", 0);
		}

	
		// 開始時点の選手情報をセットする
		public void SetStartMemberStatus(EaMatchTeamData.MemberStatus status) {
			// The snapshot object is created on the first call and reused afterwards, so each
			// later call overwrites the same snapshot instead of replacing the reference.
			if (startMemberStatus == null) {
				// 初生成
				startMemberStatus = new EaMatchTeamData.MemberStatus();
			}
			// 有効フラグを退避しておく
			startMemberStatus.SetEnabledView(status.IsEnabledView());
			startMemberStatus.playerStatus = status.playerStatus;
		}

		// 開始時点の選手情報を取得する
		public EaMatchTeamData.MemberStatus GetStartMemberStatus() {
			// Returns null until SetStartMemberStatus has been called at least once.
			return startMemberStatus;
		}


	}

	/**
	 * 通常攻撃・ベスト攻撃の基底クラス
	 */
	public class BaseAttackAction : BaseAction {
		public long damage;          	// 攻撃力
		public int combo;			   	// combo数
		public float atkUp;			   	// 攻撃力UPによる上昇分
		public long bossBeforeHp;		// ボスに与える前のHP
		public long bossAfterHp;		// ボスに与えたあとのHP
		public int bossHearts;			// ボスの残りハート数
		/// <summary>
		/// The -1 default marks an attack that carries no boss identifier.
		/// </summary>
		public long bossSerial = -1;	// ボスの固有値
		public int usedTp;			   	// 消費TP

		/**
		 * コンストラクタ
		 */
		public BaseAttackAction() {

		}

		public override void SetData(IDictionary data) {
			base.SetData(data);
			// 解析
			damage = JsonAccessor.TryGetValueJ(data, "damage", 0);
			combo = JsonAccessor.TryGetValueJ(data, "combo", 0);
			atkUp = JsonAccessor.TryGetValueJ(data, "atkUp", 0f);
			bossBeforeHp = JsonAccessor.TryGetValueJ(data, "bossBeforeHp", 0);
			bossAfterHp = JsonAccessor.TryGetValueJ(data, "bossAfterHp", 0);
			bossSerial = JsonAccessor.TryGetValueLong(data, "bossSerial", -1);
			// Defaults to -1 when absent, which IsDeadBoss reads as no boss defeated.
			bossHearts = JsonAccessor.TryGetValueJ(data, "bossHearts", -1);
			usedTp = JsonAccessor.TryGetValueJ(data, "usedTp", 0);

			// 最終ヒットの判定
			if (IsDeadBoss()) {
				this.isFinal = true;
			}
		}

		/**
		 * ボスを倒した時のデータかどうかを返す
		 */
		public bool IsDeadBoss() {
			// Any non-negative heart count counts as a kill: bossHearts 0 or 2 returns true, and
			// only -1 or another negative value returns false.
			if (0 <= bossHearts) {
				return true;
			}
			return false;
		}

	}

	/**
	 * ベスト攻撃
	 */
	public class BestAttackAction : BaseAttackAction {
		/**
		 * コンストラクタ
		 */
		public BestAttackAction() {

		}

	}

	/**
	 * スキル発動
	 */
	public class UseSkillAction : BaseAction {
		public int skillNumber;			// スキルの種類
		public int skillLevel = 1;		// スキルのレベル
		public int skillRarity = 1;		// スキルのレアリティ
		public bool isCritical;     	// クリティカル時かどうか
		public int usedTp;				// 使用TP
		public string skillUseMessage = string.Empty;		// スキル発動時メッセージ
		public string skillResultMessage = string.Empty;	// スキル発動結果のメッセージ。
		/// <summary>
		/// The value -1 in these four fields means the entry did not supply that value.
		/// </summary>
		public int beforeHearts = -1;	// 実行前のボスのハート数
		public int afterHearts = -1;	// 実行後のボスのハート数
		public int beforeBossHp = -1;	// 実行前のボスのHP
		public int afterBossHp = -1;	// 実行後のボスのHP
		public EaMatchBattleData.SkillData[] currentSkillDatas {
			get;
			private set;
		}

		/**
		 * コンストラクタ
		 */
		public UseSkillAction() {

		}

		public override void SetData(IDictionary data) {
			base.SetData(data);
			// スキル解析
			skillNumber = JsonAccessor.TryGetValueJ(data, "skillNumber", 0);
			skillLevel = JsonAccessor.TryGetValueJ(data, "skillLevel", 1);
			skillRarity = JsonAccessor.TryGetValueJ(data, "skillRarity", 1);
			var criticalValue = JsonAccessor.TryGetValueJ(data, "isCritical", 0);
			// Only an integer value of exactly 1 counts as critical; 0, 2 or a missing key all
			// give false.
			isCritical = (criticalValue == 1) ? true : false;
			usedTp = JsonAccessor.TryGetValueJ(data, "usedTp", 0);
			skillUseMessage = JsonAccessor.TryGetValueJ(data, "skillUseMessage", string.Empty);
			skillResultMessage = JsonAccessor.TryGetValueJ(data, "skillResultMessage", string.Empty);
			beforeHearts = JsonAccessor.TryGetValueJ(data, "beforeHearts", -1);
			afterHearts = JsonAccessor.TryGetValueJ(data, "afterHearts", -1);
			beforeBossHp = JsonAccessor.TryGetValueJ(data, "beforeBossHp", -1);
			afterBossHp = JsonAccessor.TryGetValueJ(data, "afterBossHp", -1);

			// Reset first so that re-parsing into this object without skills does not keep an
			// earlier array.
			currentSkillDatas = null;
			var skillListData = data["skills"] as IDictionary;
			if (skillListData != null) {
				List<EaMatchBattleData.SkillData> skillList = new List<EaMatchBattleData.SkillData>();
				for (int i = 0; i < skillListData.Count; ++i) {
					// Skill entries are keyed index0, index1 and so on up to the dictionary's
					// count, and entries that are not dictionaries are skipped.
					var skillData = skillListData["index" + i] as IDictionary;
					if (skillData != null) {
						var skill = new EaMatchBattleData.SkillData(skillData);
						skillList.Add(skill);
					}
				}
				// When no skill entry was usable the property stays null rather than holding an
				// empty array, so readers must check for null.
				if (0 < skillList.Count) {
					currentSkillDatas = skillList.ToArray();
				}
			}
		}
	}

	/**
	 * ボスポップ
	 */
	public class EnemyPopAction : BaseAction {
		public const int ENEMY_TYPE_NOARMAL = 0;			// 通常の敵
		public const int ENEMY_TYPE_RARE = 1;				// レアな敵
		public const int ENEMY_TYPE_SUPER_RARE = 2;			// スーパーレアな敵
		public const int ENEMY_TYPE_OBSTRUCTIVE_ENEMY = 3;	// 障害物みたいに 出る敵

		public EaMatchBattleData.BossData bossData;

		/**
		 * コンストラクタ
		 */
		public EnemyPopAction() {

		}

		public override void SetData(IDictionary data) {
			base.SetData(data);
			// ボスデータ
			this.bossData = null;
			// bossData stays null when bossInfo is absent or is not a dictionary.
			var wkd = data.Contains("bossInfo") ? data["bossInfo"] as IDictionary : null;
			if (wkd != null) {
				// ボス情報がある場合設定
				bossData = new EaMatchBattleData.BossData(wkd);
			}
		}

		// 動作確認用ダミーデータ
		public void SetupDummyData(int _teamNumber) {
			// Builds a pop action without parsing, so historyId and actionMember keep their zero
			// defaults.
			this.actionType = ACTION_TYPE_ENEMY_POP;
			this.teamNumber = _teamNumber;
			bossData = new EaMatchBattleData.BossData();
			bossData.SetupDummy(teamNumber);
		}
	}

}

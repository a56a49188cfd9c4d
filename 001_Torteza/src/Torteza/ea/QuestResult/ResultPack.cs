/*
 * Holds the data decoded from one quest response. ResultPack gathers quest-wide values and the
 * display models for the map, enemies, treasure, pot, gate and area boss, and its result array
 * keeps one Result per event step, in order. QuestScenario.parse fills both. Each Result picks the
 * layout URL and script to show through GetUrlWithJavaScript, taking a client-side value first,
 * then a server value, then the subclass default. RaidBossItem supplies defaults that depend on
 * its item type and on whether the layout manager reports a tutorial.
 */
using System.Collections;
using UnityEngine;

namespace Torteza.ea.QuestResult
{
	public class ResultPack {
		public ResultPack()
		{
			// null に設定しないとInOut削除でJS側がおかしくなる
			this.magicPotInfo = null;
			this.partyMemberInfo = null;

			this.hasQuestClearEvent = false;	// 初期化
		}

		// リザルト毎の情報
		public string questId;
		public MapInfo mapInfo { get; set; }
		public MonsterInfo[] monsterInfo { get; set; }
		public MonsterInfo treasureInfo { get; set; }
		public MonsterInfo magicPotInfo { get; set; }
		public MonsterInfo raidGateInfo { get; set; }
		public IDictionary partyMemberInfo {get;set;}
		public MonsterInfo areaBossInfo { get; set; }
		public int treasureNum { get; set; }
		public int cursor{ get; set; }
		public int questPointCount{ get; set; }
		public long questEtherCount{ get; set; }
		public bool isHintEtherBoss;
		public int questEtherAdd { get; set; }
		public bool isApperanceBoss { get; set; }
		public bool hasQuestClearEvent { get; set; }	// イベントでクリアでもクエストクリアにするためのフラグ
		
		// リザルト
		public Result[] result { get; set; }

		/// <summary>
		/// Needs magicPotInfo to be set first, and only a boss item or a seamless ore or fairy
		/// stone result sets it. The constructor leaves it null, so calling this earlier throws.
		/// With colorId 2 and element 3 the result is setParams(2,3).
		/// </summary>
		public string GetFeverJS(int element)
		{
			return "setParams(" + this.magicPotInfo.colorId + "," + element + ")";
		}
		/// <summary>
		/// questEtherAdd is filled only for ether boss items, so on other quests this yields
		/// setParams(0).
		/// </summary>
		public string GetPotEtherJS()
		{
			string js = "setParams(" + this.questEtherAdd + ")";
			return js;
		}
	}

	/// <summary>
	/// Base for one event step. Parse fills the first four properties only when addProgress is
	/// present, and fills the rest for every step.
	/// </summary>
	public abstract class Result {
		// 以下、シナリオから拝借したもの
		public int addProgress { get; set; }
		public int subHp { get; set; }
		public int addExp { get; set; }
		public int addGameMoney { get; set; }
		// ここまで
		

		public int addPoint { get; set; }
		public int pointType { get; set; }
		public int eventType { get; set; }
		public string localUrl { get; set; }
		public string localJs { get; set; }
		public string serverUrl { get; set; }
		public string serverJs { get; set; }

		public const int EVENT_TYPE_MOB = 1;
		public const int EVENT_TYPE_NORMAL_TREASURE = 2;
		public const int EVENT_TYPE_ABILITY_TREASURE = 3;
		public const int EVENT_TYPE_POP_NORMAL_BOSS = 4;
		public const int EVENT_TYPE_GET_BOSS_ITEM = 5;
		public const int EVENT_TYPE_PARTY_MEMBER = 6;
		public const int EVENT_TYPE_AERA_BOSS = 7;	// エリアボス 

		// イベントによるイベントタイプ
		public const int EVENT_TYPE_SEAMLESS_ABILITY = 1000;
		public const int EVENT_TYPE_SEAMLESS_ORE = 1001;
		public const int EVENT_TYPE_SEAMLESS_FAIRY_STONE = 1002;
		
		// finishEvents
		public const int FINISH_EVENT_ID_LEVEL_UP = 1;
		public const int FINISH_EVENT_ID_QUEST_CLEAR = 2;
		public const int FINISH_EVENT_ID_AREA_CLEAR = 3;
		public const int FINISH_EVENT_ID_HP_SHORTAGE = 4;
		public const int FINISH_EVENT_ID_AREA_BOSS = 5;
		public const int FINISH_EVENT_ID_LEVEL_UP_MAX = 6;
		
		/// <summary>
		/// The URL and the script are chosen independently, each from local, then server, then
		/// default, and an empty string counts as unset. A local URL is unescaped and resolved
		/// through the local URL table, while a server URL goes to the layout lookup as it stands;
		/// both script strings are unescaped. The incoming ref values are never read.
		/// </summary>
		public void GetUrlWithJavaScript(ref string url, ref string js)
		{
			// 未使用な変数にはからであることを保証する
			url = string.Empty;
			js = string.Empty;
			
			if(!string.IsNullOrEmpty(localUrl))
			{
				string local_url = WWW.UnEscapeURL(localUrl);	// クライアント側で指定されていればそちらを優先
				url = Web.LocalUrl.GetLocalUrlByString(local_url);
			}
			else if(!string.IsNullOrEmpty(serverUrl))
			{
				url = Web.LayoutUrl.GetUrl(serverUrl);	// サーバー側で指定されていればそちらを優先
			}
			else
			{
				url = this.GetDefaultUrl();		// クライアント、サーバーで未指定ならデフォルト
			}

			if(!string.IsNullOrEmpty(this.localJs))
			{
				js = WWW.UnEscapeURL(localJs);					// クライアント側で指定されていればそちらを優先
			}
			else if(!string.IsNullOrEmpty(this.serverJs))
			{
				js = WWW.UnEscapeURL(serverJs);					// サーバー側で指定されていればそちらを優先
			}
			else
			{
				js = this.GetDefaultJs();						// クライアント、サーバーで未指定ならデフォルト
			}
		}
		
		/// <summary>
		/// Both defaults return empty here, so a result with neither local nor server values shows
		/// nothing unless a subclass overrides them.
		/// </summary>
		protected virtual string GetDefaultUrl()
		{
			return string.Empty;
		}

		protected virtual string GetDefaultJs()
		{
			return string.Empty;
		}
	}
	
	abstract class EnemyBase : Result
	{
		/// <summary>
		/// A model id of 0 tells QuestScenario.parse to give this step no MonsterInfo, so a
		/// subclass that never sets it, such as AreaBoss, stays without a model.
		/// </summary>
		public EnemyBase()
		{
			this.monsterModelId = 0;
			this.monsterScale = 1.0f;
			this.monsterColor = 0;
		}
		
		// 敵共通の情報
		public int monsterModelId { get; set; }
		public float monsterScale { get; set; }
		public int monsterColor { get; set; }
		public string monsterName { get; set; }
	}

	class Enemy : EnemyBase
	{
		// 通常の敵情報
		public int[] finishEvents { get; set; }		// 終了判定に使われるイベント一覧が配列で返ってくる
		public Potion[] potions { get; set; }			// イベントによって、魔法ポットの情報が送られることがある
	}

	class Treasure : EnemyBase
	{
		// 宝箱
		public int treasureType { get; set; }
		public int cnt { get; set; }
		public int keyCnt { get; set; }
		public bool isSeamless { get; set; }			// イベント継ぎ目なしで取得したかのフラグ

	}

	public class RaidBoss : Result
	{
		public const int BOSS_TYPE_TEAM_BOSS = 0;
		public const int BOSS_TYPE_DAILY_MATCH_BOSS = 1;
		public const int BOSS_TYPE_EVENT = 2;
		public const int BOSS_TYPE_EVENT_PET = 3;
		public const int BOSS_TYPE_EVENT_TOWER = 4;
		public const int BOSS_TYPE_EVENT_TOWER_BOSS = 5;
		
		// レイドボスの情報
		public int bossType { get; set; }
		
		public int gateModelId { get; set; }

		/// <summary>
		/// Starts true; parse overwrites it from enableNextQuest, using the same default.
		/// </summary>
		public bool enableNextQuest = true;
	}
	
	/// <summary>
	/// One item picked up during a raid boss step. The ITEM_ constants are the bossItemType values
	/// that its default URL and script switches test.
	/// </summary>
	public class RaidBossItem : Result
	{
		// レイドボスの情報
		public const int ITEM_AP = 1;
		public const int ITEM_FEVER_START = 2;
		public const int ITEM_FEVER_EXTENSION = 3;
		public const int ITEM_JOB_HEART = 4;		// ジョブスロットオープンはジョブ解放
		public const int ITEM_ETHER = 5;
		public const int ITEM_TP = 6;
		public const int ITEM_BOSS_DROP_UP = 7;
		
		public int bossItemType { get; set; }
		public string bossItemName { get; set; }
		public int bossItemModelColor { get; set; }
		
		// APポット関連
		public int addAp { get; set; }
		
		// フィーバーエクステンド/フィーバー開始薬関連
		public int rate { get; set; }
		public int duration { get; set; }
		
		// ジョブスロットオープン
		public int jobId;
		
		// ボスイベント時のエーテル
		public int addEther;
		
		/// <summary>
		/// GetUrlWithJavaScript treats empty like null, so these empty strings let the type
		/// defaults apply unless the parser stores a local URL or script.
		/// </summary>
		public RaidBossItem()
		{
			// 文字列はすべてスーツ化を確認するため、空文字列を設定しておく
			this.localUrl = string.Empty;
			this.localJs = string.Empty;
			this.serverUrl = string.Empty;
			this.serverJs = string.Empty;
			
		}
		
		/// <summary>
		/// Types 1, 2, 3 and 7 get a layout URL; 4 and 5 give empty, and 6 or any unlisted type
		/// also ends empty. For type 3, a fever extension, the tutorial check picks either the
		/// tutorial fever layout or the normal one.
		/// </summary>
		protected override string GetDefaultUrl()
		{
			string url = string.Empty;
			
			// デフォルトの演出
			switch(this.bossItemType)
			{
			case 1:
				url = this.GetApUrl();
				break;
			case 2:
			case 3:
				url = this.GetFerverUrl();
				break;
			case 4:
			case 5:
				url = string.Empty;		// ジョブスロットOPENは演出を表示せずサーバーの土台まで無音進行
				break;
			case 7:
				 url = Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.QUEST_BOSS_DROP_UP);
				break;
			}
			return url;
		}

		/// <summary>
		/// Only AP and the two fever types produce a script, so type 7 has a default URL but an
		/// empty script.
		/// </summary>
		protected override string GetDefaultJs()
		{
			string js = string.Empty;

			// デフォルトの演出
			switch(this.bossItemType)
			{
			case 1:
				js = this.GetApJs();
				break;
			case 2:
			case 3:
				js = this.GetFerverJs();
				break;
			case 4:
			case 5:
				return string.Empty;	// ちゃんと入れることで二重の初期化をなくす
			}
			return js;
		}
		
		private string GetApUrl()
		{
			Gui.LayoutManager layout_manager = Gui.LayoutManager.GetInstance();
			if (layout_manager.IsTutorial())
			{
				return Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.QUEST_POT_TUTORIAL );
				
			}
			return Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.QUEST_POT );
		}
		
		private string GetFerverUrl()
		{
			Gui.LayoutManager layout_manager = Gui.LayoutManager.GetInstance();
			if (layout_manager.IsTutorial())
			{
				return Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.QUEST_FEVER_TUTORIAL );				
			}

			return Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.QUEST_FEVER );
		}
		
		/// <summary>
		/// Returns empty whether or not a tutorial is running.
		/// </summary>
		private string GetApJs()
		{
			Gui.LayoutManager layout_manager = Gui.LayoutManager.GetInstance();

			return string.Empty;
		}
		
		/// <summary>
		/// During a tutorial no script is sent; otherwise a model color of 2 gives setFeverType(2).
		/// </summary>
		private string GetFerverJs()
		{
			Gui.LayoutManager layout_manager = Gui.LayoutManager.GetInstance();
			if (layout_manager.IsTutorial())
			{
				return string.Empty;
			}

			return "setFeverType("+this.bossItemModelColor+")";
		}
		
	}
	
	class PartyMember : Result {
		public PartyMember()
		{
		}
	}
	
	/*
	 * エリアボス対応 
	 */
	class AreaBoss : EnemyBase {
	}

	/// <summary>
	/// One potion offer, filled only when an enemy step's finish events include HP shortage.
	/// </summary>
	class Potion {
		public int id { get; set; }
		public string name { get; set; }
		public int cnt { get; set; }
		public int availableCnt { get; set; }
	}
}

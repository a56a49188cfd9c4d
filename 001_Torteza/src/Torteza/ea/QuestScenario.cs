/*
 * Turns one decoded quest response, a dictionary of nested dictionaries, into a ResultPack. parse
 * reads quest-wide values from questInfo, then walks questResults by the keys index0, index1 and
 * so on. It sends event types 0–999 to parseNormalResult and other values below 2000 to
 * parseEventResult; these build the matching Result subclass and may also set the pack's treasure,
 * gate, pot, party or area boss info. After each step, parse fills the common fields. It then
 * derives a MonsterInfo for each enemy-like step and checks the last step for a quest-clear finish
 * event.
 */
using System;
using System.Collections;

namespace Torteza.ea
{
	class QuestScenario {
		public QuestScenario()
		{
		}

		/// <summary>
		/// questData must hold a questInfo dictionary and a non-empty questResults dictionary; a
		/// missing questInfo or an empty results set makes the calls below throw.
		/// </summary>
		public QuestResult.ResultPack parse(IDictionary questData) 
		{
			QuestResult.ResultPack ret = new QuestResult.ResultPack();

			IDictionary questInfo = (IDictionary) questData["questInfo"];
			if( questInfo.Contains("questId") )
			{
				ret.questId = questInfo["questId"].ToString();
			}
			else
			{
				ret.questId = string.Empty;		// チュートリアルとかはっクエストではない
			}

			if( questInfo.Contains("questPointCount") )
			{
				// The value is read through its string form, so 12 and "12" both parse, while a
				// non-numeric value throws FormatException.
				ret.questPointCount = int.Parse( questInfo["questPointCount"].ToString() );
			}
			else
			{
				ret.questPointCount = -1;		// 連戦ボーナスのないクエスト
			}

			if( questInfo.Contains("questEtherCount") )
			{
				ret.questEtherCount = long.Parse( questInfo["questEtherCount"].ToString() );
			}
			else
			{
				ret.questEtherCount = -1;		// 連戦ボーナスのないクエスト
			}
			
			
			if( questInfo.Contains("isHintEtherBoss") )
			{
				// bool.Parse accepts true in any letter case and false likewise; anything else
				// throws.
				ret.isHintEtherBoss = bool.Parse( questInfo["isHintEtherBoss"].ToString() );
			}
			else
			{
				ret.isHintEtherBoss = false;
			}
			
			ret.isApperanceBoss = false;
			if( questInfo.Contains("isApperanceBoss") )
			{
				// Only the exact value 1 sets the flag, so 0, 2 or any other integer leaves it
				// false.
				int is_apperance_boss = int.Parse( questInfo["isApperanceBoss"].ToString() );
				
				if( is_apperance_boss == 1 )
				{
					ret.isApperanceBoss = true;
				}
				
			}

			ret.mapInfo = new MapInfo();
			ret.mapInfo.Type = MapInfo.Types.TypeQuest;
			// A response without mapModelId falls back to map model 9001.
			ret.mapInfo.mapModelId = JsonAccessor.TryGetValueJ( questInfo , "mapModelId", 9001 );

			IDictionary questResults = questData["questResults"] as IDictionary;
			// The array is sized by the number of entries, and entries are fetched as index0 up to
			// indexN-1, so the keys must run without gaps from 0.
			ret.result = new QuestResult.Result[questResults.Count];

			// ポリモーフィズムを使用せず無理やりパース
			for(int i = 0; i < questResults.Count; i++)
			{
				IDictionary result = questResults["index"+i] as IDictionary;
				// Routing: 0–999 goes to the normal parser, and any other value below 2000,
				// negatives included, goes to the event parser; 2000 and above reaches neither.
				// Each step must get a Result from them, because the lines below write through
				// ret.result[i].
				int event_type = JsonAccessor.TryGetValueJ( result, "eventType", 0);
				
				// サーバー側で完全にコントロールされたイベントタイプのみ無理やりやる
				if(event_type >= 0 && event_type < 1000)
				{
					parseNormalResult(ref ret, result, i);
				}
				else if(event_type < 2000)			// シームレスイベント
				{
					parseEventResult(ref ret, result, i);
				}
				
				// The four progress fields are read only together, when addProgress is present;
				// otherwise they keep their default of 0.
				if(result.Contains("addProgress")) {
					// 進行管理
					ret.result[i].addProgress = JsonAccessor.TryGetValueJ( result, "addProgress", 0);
					ret.result[i].subHp = JsonAccessor.TryGetValueJ( result, "subHp", 0);
					ret.result[i].addExp = JsonAccessor.TryGetValueJ( result, "addExp", 0);
					ret.result[i].addGameMoney = JsonAccessor.TryGetValueJ( result, "addGameMoney", 0);
				}
					
				// 敵増減を共通で取得
				ret.result[i].addPoint = JsonAccessor.TryGetValueJ( result, "addPoint", 0);
				ret.result[i].pointType = JsonAccessor.TryGetValueJ( result, "pointType", 0);
				// The parsers set the subclass fields, and parse sets eventType and the other
				// common fields afterwards.
				ret.result[i].eventType = event_type;
			}
			
			// モンスターの形を取得
			ret.monsterInfo = new MonsterInfo[ ret.result.Length ];
			// Only EnemyBase steps with a nonzero model id get a MonsterInfo, and raid bosses,
			// boss items and party members get null. An Enemy defaults to model 1000 and so always
			// gets one. A Treasure without monsterModelId, or any AreaBoss, keeps 0 and gets null.
			for(int i = 0;i < ret.result.Length;i++)
			{
				QuestResult.EnemyBase eb = ret.result[i] as QuestResult.EnemyBase;
				if(eb != null)
				{
					if(eb.monsterModelId != 0)
					{
						ret.monsterInfo[i] = new MonsterInfo();
						ret.monsterInfo[i].monsterModelId = eb.monsterModelId;
						ret.monsterInfo[i].scale = eb.monsterScale;
						ret.monsterInfo[i].colorId = eb.monsterColor;
					}
					else
					{
						ret.monsterInfo[i] = null;
					}
				}
				else
				{
					ret.monsterInfo[i] = null;
				}
			}

			ret.hasQuestClearEvent = false;

			// 討伐演出にクリアイベントが含まれているか
			var broen = ret.result[ret.result.Length - 1] as QuestResult.Enemy;
			// Only the last step is checked, and a finish event of 2 anywhere in its list sets the
			// flag, so [1, 2] marks the quest as cleared.
			if(broen != null && broen.finishEvents != null)
			{
				for(int i = 0; i < broen.finishEvents.Length; ++i)
				{
					if(broen.finishEvents[i] == QuestResult.Result.FINISH_EVENT_ID_QUEST_CLEAR)
					{
						ret.hasQuestClearEvent = true;
					}
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Reads eventType again from the dictionary, builds the Result for that type and stores it
		/// at ret.result[index]. Types 0, 2 and 8–999 match no case and leave the slot unset.
		/// </summary>
		private static void parseNormalResult(ref QuestResult.ResultPack ret, IDictionary result0, int index)
		{
			int eventType = JsonAccessor.TryGetValueJ( result0, "eventType", 0);
				
			switch( eventType )
			{
			case 1:
				{
					QuestResult.Enemy enemy = new QuestResult.Enemy();
					ret.result[index] = enemy;
					enemy.monsterModelId = JsonAccessor.TryGetValueJ( result0, "monsterModelId", 1000);
					enemy.monsterName = JsonAccessor.TryGetValueJ( result0, "monsterName", string.Empty);
					enemy.monsterScale = JsonAccessor.TryGetValueJ( result0, "monsterScale", 1.0f);
					enemy.monsterColor = JsonAccessor.TryGetValueJ( result0, "monsterColor", 0);
					
					// Potions and area boss info are read only inside this block, so an enemy step
					// without finishEvents carries neither.
					if(result0.Contains("finishEvents")) 
					{
						IDictionary events = result0["finishEvents"] as IDictionary;
						enemy.finishEvents = new int[events.Count];
						int[] finish_events = enemy.finishEvents;
						bool reach_hp_shortage = false;
						for(int i = 0;i < finish_events.Length;i++)
						{
							// finishEvents uses index0-style keys, while the potions below use
							// one-based keys, so two potions are read from the keys 1 and 2.
							finish_events[i] = int.Parse( events["index"+i].ToString() );
							
							if(finish_events[i] == QuestResult.Result.FINISH_EVENT_ID_HP_SHORTAGE)
							{
								reach_hp_shortage = true;
							}
						}
						
						// Potions are parsed only when the finish events include HP shortage (4).
						if(reach_hp_shortage && result0.Contains("potions"))
						{
							IDictionary potions = result0["potions"] as IDictionary;
							enemy.potions = new QuestResult.Potion[potions.Count];
							for(int i = 0;i < enemy.potions.Length;i++)
							{
								IDictionary potion = potions[ (i + 1).ToString() ] as IDictionary;
								enemy.potions[i] = new QuestResult.Potion();
								enemy.potions[i].id = JsonAccessor.TryGetValueJ( potion, "id", 0);
								enemy.potions[i].name = JsonAccessor.TryGetValueJ( potion, "name", string.Empty);
								enemy.potions[i].cnt = JsonAccessor.TryGetValueJ( potion, "cnt", 0);
								enemy.potions[i].availableCnt = JsonAccessor.TryGetValueJ( potion, "availableCnt", 0);
							}
						}
					
						if(result0.Contains("areaBossInfo")) 
						{
							IDictionary areaBossInfo = result0["areaBossInfo"] as IDictionary;
							ret.areaBossInfo = new MonsterInfo();
							ret.areaBossInfo.monsterModelId = JsonAccessor.TryGetValueJ( areaBossInfo, "monsterModelId", 1000);
							ret.areaBossInfo.scale = JsonAccessor.TryGetValueJ( areaBossInfo, "monsterScale", 1.0f);
							ret.areaBossInfo.colorId = JsonAccessor.TryGetValueJ( areaBossInfo, "monsterColor", 0);
						}
					}
				}
				break;

			case 3:
				QuestResult.Treasure treasure = new QuestResult.Treasure();
				ret.result[index] = treasure;
				// treasureType and cnt default to 1 here, but treasureNum below reads cnt with a
				// default of 0. A missing cnt therefore gives a count of 1 on the step and 0 on
				// the pack.
				treasure.treasureType = JsonAccessor.TryGetValueJ( result0, "treasureType", 1);
				treasure.cnt = JsonAccessor.TryGetValueJ( result0, "cnt", 1);
				treasure.keyCnt = JsonAccessor.TryGetValueJ( result0, "keyCnt", 0);
				treasure.isSeamless = false;

				if(result0.Contains("monsterModelId"))
				{
					treasure.monsterModelId = JsonAccessor.TryGetValueJ( result0, "monsterModelId", 1000);
					treasure.monsterName = JsonAccessor.TryGetValueJ( result0, "monsterName", string.Empty);
					treasure.monsterScale = JsonAccessor.TryGetValueJ( result0, "monsterScale", 1.0f);
					treasure.monsterColor = JsonAccessor.TryGetValueJ( result0, "monsterColor", 0);
				}

				ret.treasureInfo = new MonsterInfo();

				ret.treasureInfo.monsterModelId = 6000;		// 宝箱
				// Color is the type minus one, so treasure type 1 uses color 0 and type 3 uses
				// color 2.
				ret.treasureInfo.colorId = treasure.treasureType - 1;
				ret.treasureNum = JsonAccessor.TryGetValueJ(result0, "cnt", 0);
				break;

			case 4:
				// The gate model and color are read before the RaidBoss is created and go into
				// raidGateInfo; a missing gateModelId uses 6001.
				int boss_model_id = JsonAccessor.TryGetValueJ(result0, "gateModelId", 6001);		// ゲートモデルId
				int boss_model_color = JsonAccessor.TryGetValueJ(result0, "gateModelColor", 0);		// ゲートモデル色Id
				QuestResult.RaidBoss raid_boss = new QuestResult.RaidBoss();
				ret.result[index] = raid_boss;
				raid_boss.bossType = JsonAccessor.TryGetValueJ( result0, "bossType", 1);
				raid_boss.gateModelId = boss_model_id;

				raid_boss.enableNextQuest = JsonAccessor.TryGetValueJ(result0, "enableNextQuest", true);

				ret.raidGateInfo = new MonsterInfo();
				ret.raidGateInfo.monsterModelId = boss_model_id;
				ret.raidGateInfo.colorId = boss_model_color;
				break;
			
			case 5:
				GenereateResultBossItem(ret, result0, index);
				break;
			case 6:
				ret.result[index] = new QuestResult.PartyMember();
				// The party member data is kept as the raw dictionary, or null when that entry is
				// not a dictionary.
				ret.partyMemberInfo = result0["partyMemberInfo"] as IDictionary;
				break;
			case 7://エリアボス
				// The AreaBoss step itself keeps model id 0, so parse gives it no MonsterInfo, and
				// its model goes only into areaBossInfo.
				ret.result[index] = new QuestResult.AreaBoss();
				
				ret.areaBossInfo = new MonsterInfo();
				ret.areaBossInfo.monsterModelId = JsonAccessor.TryGetValueJ( result0, "monsterModelId", 1000);
				ret.areaBossInfo.scale = JsonAccessor.TryGetValueJ( result0, "monsterScale", 1.0f);
				ret.areaBossInfo.colorId = JsonAccessor.TryGetValueJ( result0, "monsterColor", 0);
				break;
			}
		}

		/// <summary>
		/// Fills a RaidBossItem and the pack's magicPotInfo for a boss item step. ret is a class
		/// instance, so the changes reach the caller without ref. Only the local URL and script are
		/// read, so the server values stay empty and GetUrlWithJavaScript uses the local value, or
		/// else the type default.
		/// </summary>
		private static void GenereateResultBossItem(QuestResult.ResultPack ret, IDictionary result0, int index)
		{
			QuestResult.RaidBossItem bossItem = new QuestResult.RaidBossItem ();
			bossItem.bossItemType = JsonAccessor.TryGetValueJ( result0, "bossItemType", 1);
			bossItem.bossItemName = JsonAccessor.TryGetValueJ( result0, "bossItemName", string.Empty);
			bossItem.localUrl = JsonAccessor.TryGetValueJ( result0, "localUrl", string.Empty);
			bossItem.localJs = JsonAccessor.TryGetValueJ( result0, "localJs", string.Empty);

			// 以下二つがJSとして有用かどうかはわからない
			int item_model_id = 1078;	//魔法ポット
			// The pot defaults to model 1078 with color bossItemType minus one, so type 3 gives
			// color 2. Either value is replaced when the response carries bossItemModelId or
			// bossItemModelColor.
			int item_model_color = bossItem.bossItemType - 1;
			
			// サーバーから飛んできたらそっちに変更
			item_model_id = JsonAccessor.TryGetValueJ(result0, "bossItemModelId", item_model_id);
			item_model_color = JsonAccessor.TryGetValueJ(result0, "bossItemModelColor", item_model_color);
			
			switch( bossItem.bossItemType )
			{
				case QuestResult.RaidBossItem.ITEM_AP:
					bossItem.addAp = JsonAccessor.TryGetValueJ( result0, "addAp", 0);
					break;
				case QuestResult.RaidBossItem.ITEM_FEVER_START:
				case QuestResult.RaidBossItem.ITEM_FEVER_EXTENSION:
					bossItem.rate = JsonAccessor.TryGetValueJ( result0, "rate", 1);
					bossItem.duration = JsonAccessor.TryGetValueJ( result0, "duration", 0);
					break;
				case QuestResult.RaidBossItem.ITEM_JOB_HEART:
					bossItem.jobId = JsonAccessor.TryGetValueJ( result0, "jobId", 1);
					break;
				case QuestResult.RaidBossItem.ITEM_ETHER:
					bossItem.addEther = JsonAccessor.TryGetValueJ( result0, "addEther", 0);
					// Copying the amount to the pack lets GetPotEtherJS build its script from it.
					ret.questEtherAdd = bossItem.addEther;
					break;
				default:
					break;
			}
					
			
			// The same color goes to the item, which GetFerverJs sends as setFeverType, and to the
			// pot model.
			bossItem.bossItemModelColor = item_model_color;	// 設定はいるか?
			ret.magicPotInfo = new MonsterInfo();		// 魔法ポット
			ret.magicPotInfo.monsterModelId = item_model_id;	//魔法ポット
			ret.magicPotInfo.colorId = item_model_color;

			ret.result[index] = bossItem;
		}

		// イベント経由で拾ったドロップ
		private static void parseEventResult(ref QuestResult.ResultPack ret, IDictionary result0, int index)
		{
			// Handles seamless drops. Ability treasure becomes a Treasure flagged as seamless, ore
			// and fairy stone become a RaidBossItem, and any other value leaves the slot unset.
			int eventType = JsonAccessor.TryGetValueJ( result0, "eventType", 0);
				
			switch( eventType )
			{
			case QuestResult.Result.EVENT_TYPE_SEAMLESS_ABILITY:
				// 宝箱
				QuestResult.Treasure treasure = new QuestResult.Treasure();
				ret.result[index] = treasure;
				treasure.treasureType = JsonAccessor.TryGetValueJ( result0, "treasureType", 1);
				treasure.cnt = JsonAccessor.TryGetValueJ( result0, "cnt", 1);
				treasure.keyCnt = JsonAccessor.TryGetValueJ( result0, "keyCnt", 0);
				treasure.isSeamless = true;

				ret.treasureInfo = new MonsterInfo();

				ret.treasureInfo.monsterModelId = 6000;		// 宝箱
				ret.treasureInfo.colorId = treasure.treasureType - 1;
				ret.treasureNum = JsonAccessor.TryGetValueJ(result0, "cnt", 0);
				break;
			case  QuestResult.Result.EVENT_TYPE_SEAMLESS_ORE:
			case  QuestResult.Result.EVENT_TYPE_SEAMLESS_FAIRY_STONE:
				// 各種アイテム
				QuestResult.RaidBossItem bossItem = new QuestResult.RaidBossItem ();
				ret.result[index] = bossItem;
				// No local URL or script is read here, so this item's display comes from the
				// bossItemType defaults.
				bossItem.bossItemType = JsonAccessor.TryGetValueJ( result0, "bossItemType", 1);
				bossItem.bossItemName = JsonAccessor.TryGetValueJ( result0, "bossItemName", string.Empty);
				
				ret.magicPotInfo = new MonsterInfo();		// 魔法ポット
				ret.magicPotInfo.monsterModelId = 1078;	//魔法ポット
				// Color is the offset from the ore type, so ore (1001) gives 0 and fairy stone
				// (1002) gives 1.
				ret.magicPotInfo.colorId = eventType - QuestResult.Result.EVENT_TYPE_SEAMLESS_ORE;
				break;
			}
		}
	}
}

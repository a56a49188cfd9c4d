/*
 * Runs the loading phase before a battle as a state machine: it shows a loading screen, starts
 * music, waits for layout 7 to load, then posts a prepare request and, on a success result code,
 * hands the parsed response to a battle scene object for setup. Progress goes to the web layout as
 * progressIndicator calls: 10 after the request, then up to 90 more while the battle scene loads
 * its data. When creation is done it switches to that scene by class name. On a failed request it
 * shows an alert and, once that closes, idles in End.
 */
using UnityEngine;
using Torteza.Scene;

namespace Torteza.ea
{
    public class SceneInitBaseBattle : SceneEaBase
    {
        protected Loading.Type loadingType = Loading.Type.Raid;

        protected CntlAudio.BGM_ID bgmId = CntlAudio.BGM_ID.RAID;

        protected Web.ApiUrl.API_ID prepareApiId = Web.ApiUrl.API_ID.RAID_PREPARE;

        /// <summary>
        /// Each mode is registered with a start handler and a per-frame handler, and OnProcess
        /// advances whichever mode is current.
        /// </summary>
        private ProcessStateTransition<Modes> processes;

        protected Gui.LayoutManager lm;

        /// <summary>
        /// Holds the load count last reported, so each progress call sends only the increase since
        /// then.
        /// </summary>
        private int LoadingCount;

        protected SceneBaseBattle battleScene;

        protected Torteza.Net.ApiConnect bossBattleRequest;

        protected System.Collections.Generic.Dictionary<string, object> prepareApiParams;

        private enum Modes
        {
            Init,
            LoadScenario,
            CreateBossBattle,
            PrepareError,
            LoadData,
            ToBattle,
            End
        }
            
        private void Init()
        {
            this.lm = Gui.LayoutManager.GetInstance();

            // Runs before the modes are registered and Init starts, so a subclass's loadingType,
            // bgmId, prepareApiId, prepareApiParams and battleScene are set before ModeInitStart
            // and ModeLoadScenarioStart read them.
            StartSetup();

            this.processes	= new ProcessStateTransition<Modes>();
            this.processes.Add(Modes.Init,			    ModeInitStart,			   ModeInitProcess);
            this.processes.Add(Modes.LoadScenario,	    ModeLoadScenarioStart,	   ModeLoadScenarioProcess);
            this.processes.Add(Modes.CreateBossBattle,  ModeCreateBossBattle);
            this.processes.Add(Modes.PrepareError,      ModeApiErrorStart,         ModeApiErrorProcess);
            this.processes.Add(Modes.LoadData,          ModeLoadData);
            this.processes.Add(Modes.ToBattle,		    ModeToBattleStart,         null, null);
            this.processes.Add(Modes.End,			    ModeEndStart,		        ModeEndProcess);
            this.processes.Change(Modes.Init, 0.0f);
        }

        protected virtual void StartSetup()
        {
        }


        // ----------------------------------------
        // override
        // ----------------------------------------
        public override void OnStart()
        {
            Init();
        }
        public override void OnResume()
        {
            // Resuming rebuilds the state machine and restarts from Init, which sends a new
            // prepare request.
            Init();
        }
        public override void OnSuspend()
        {
        }
        public override void OnEnd()
        { 
            Loading.end();
        }

        public override void OnProcess()
        {
            this.processes.Process();
        }

        public override void OnDraw()
        {
        }


        // ----------------------------------------
        // 初期化
        // ----------------------------------------
        void ModeInitStart ()
        {
            this.lm.SetBgGUITextureActive(false);

            Loading.beginWithType(this.loadingType, false);
            this.LoadingCount = 0;

            Loading.SetMessage();

            var audio = CntlAudio.GetInstance();
            audio.setBgmNo(this.bgmId);
            audio.playBgm(true);
        }
        void ModeInitProcess ()
        {
            // Waits while layout 7 is loading; the same layout receives the progress calls.
            if(this.lm.IsLoading(7))
            {
                return;
            }
            this.processes.Change(Modes.LoadScenario, 0.0f) ;
        }




        void ModeLoadScenarioStart()
        {
            this.bossBattleRequest = new Torteza.Net.ApiConnect();
            this.bossBattleRequest.Init(this.prepareApiId, true, true, false);
            if(this.prepareApiParams != null)
            {
                foreach(var data in this.prepareApiParams)
                {
                    this.bossBattleRequest.AddPostParam(data.Key,data.Value);
                }
            }
            this.bossBattleRequest.Start() ;
        }
        void ModeLoadScenarioProcess ()
        {
            this.bossBattleRequest.Process() ;
			// The request is polled once per frame until it finishes.
			if(!this.bossBattleRequest.IsDone) return ;

            var isError 	= false ;
			if(this.bossBattleRequest.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
            {
            	var text 		= this.bossBattleRequest.ResponseJson ;
	            var dictionary 	= (System.Collections.IDictionary)MiniJSON.Json.Deserialize(text);
                var ret = JsonAccessor.TryGetValueJ(dictionary, "resultCode", 0);
                // Only resultCode 1 counts as success; a missing key yields the default 0 and is
                // treated as an error.
                isError = ret != 1;
			}
			else
            {
                isError = true;
            }

            if(!isError) 
            {
                var js = "progressIndicator(10)";
                this.lm.CallWebPartsJavaScript(7, js);
                this.processes.Change(Modes.CreateBossBattle, 0.0f) ;
            }
            else
            {
                // The loading screen is closed before the error mode opens its alert.
                Loading.end();
                this.processes.Change(Modes.PrepareError, 0.0f) ;
            }
        }

        /// <summary>
        /// The stored response is parsed again here; if battleScene is null the mode never changes
        /// and repeats this every frame.
        /// </summary>
        void ModeCreateBossBattle()
        {
            var text = this.bossBattleRequest.ResponseJson ;
            var dictionary 	= (System.Collections.IDictionary)MiniJSON.Json.Deserialize(text);

            if(this.battleScene != null)
            {
                this.battleScene.StartSetupObject(dictionary);
                this.processes.Change(Modes.LoadData, 0.0f) ;
            }
        }

        void ModeLoadData()
        {
            var isDone = this.battleScene.IsCreateDone();

            var max = this.battleScene.getLoadDataMaxCount();
            var count = this.battleScene.getLoadDataCurrentCount();
            // Integer division drops small steps, and LoadingCount is only updated when a point is
            // sent, so they add up. With max 200, count 1 gives 90/200 = 0 and nothing is sent; at
            // count 3, 270/200 = 1 is sent and LoadingCount becomes 3.
            var point = (count - this.LoadingCount) * 90 / max;
            if(point > 0)
            {
                var js = "progressIndicator(" + point + ")";
                this.lm.CallWebPartsJavaScript(7, js);
                this.LoadingCount = count;
            }

            if(isDone)
            {
                this.processes.Change(Modes.ToBattle, 0.0f) ;
            }
        }

        void ModeToBattleStart ()
        {
            // The target scene is named by the runtime class of the battle scene instance that the
            // subclass chose.
            var className = this.battleScene.GetType().Name;
            SceneManager.Change(className, TransitionEffectTypes.TYPE_FADEOUT, TransitionEffectTypes.TYPE_FADEIN);
        }

        void ModeEndStart()
        {
        }
        void ModeEndProcess ()
        {
        }


        void ModeApiErrorStart ()
        {
            if(this.bossBattleRequest != null)
            {
                var text = this.bossBattleRequest.ResponseJson;
                var dictionary = (System.Collections.IDictionary)MiniJSON.Json.Deserialize(text);
                // A parsed errorCode opens the data error alert with that code; no request, an
                // unparsable response or no errorCode opens the generic connect alert.
                if(dictionary != null &&  dictionary.Contains("errorCode"))
                {
                    var result = JsonAccessor.TryGetValueJ(dictionary, "errorCode", 0);
                    this.lm.OpenDataErrorAlert(result);
                    return ;
                }
            }

            this.lm.OpenAlert(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS), null, null);
        }

        void ModeApiErrorProcess ()
        {
            // Stays here until the alert closes, then moves to End, whose handlers do nothing.
            if(this.lm.IsAlertVisibility())
            {
                return ;
            }
        
            this.processes.Change(Modes.End, 0.0f) ;
        }

        /// <summary>
        /// Player slots are numbered by position in the key list, so a missing player2 still leaves
        /// player3 at index 2. The count rises for every key, so the result is always 3. Missing
        /// monster and map fields take the defaults given here.
        /// </summary>
        protected virtual int ParseBossBattleInfo(System.Collections.IDictionary data, ref MonsterInfo monster, ref MapInfo map)
        {
            var playerNum = 0;
            var players = (System.Collections.IDictionary)data["players"];
            var keys = new string[]{ "player1", "player2", "player3" };
            foreach(var key in keys)
            {
                if(players.Contains(key))
                {
                    GameVariables.updateSharedPlayer((System.Collections.IDictionary)players[key], playerNum);
                }
                playerNum++;
            }
            monster.monsterModelId      = JsonAccessor.TryGetValueJ(data, "monsterModelId", 1052);
            monster.scale               = JsonAccessor.TryGetValueJ(data, "monsterScale", 1f);
            monster.colorId             = JsonAccessor.TryGetValueJ(data, "monsterColor", 0);
            monster.element             = JsonAccessor.TryGetValueJ(data, "raidBossElement", 1);
            monster.MaxHP               = JsonAccessor.TryGetValueJ(data, "raidBossMaxHp", 0);
            monster.HP                  = JsonAccessor.TryGetValueJ(data, "raidBossHp", 0);
            // The percent is turned into a fraction: 75 becomes 0.75.
            monster.HpPercent           = JsonAccessor.TryGetValueJ(data, "raidBossHpPercent", 0f) / 100.0f;

            map.Type                    = MapInfo.Types.TypeBoss;
            map.mapModelId              = JsonAccessor.TryGetValueJ(data, "mapModelId", 9001);
            return playerNum;
        }
    }
}

/*
 * Plays background music and sound effects chosen by enum id, mapping each id to an asset name
 * through bgmTable or seTable and loading its asset bundle through ResourceManager. Callers select
 * an id with setBgmNo or setSeNo and then call playBgm or playSe. playBgm only starts a loader;
 * Update polls it every frame, assigns the clip to bgmSource and starts playback when it finishes.
 * An effect plays at once if its bundle is already in the static seAssetTable. Otherwise a loader
 * is queued in seLoaderTable, and the effect plays and its bundle is cached when Update finds the
 * load done.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

/// <summary>
/// コントローラ - 音楽の再生
/// </summary>
public class CntlAudio : MonoBehaviour
{
    /// <summary>
    /// BGM_ID
    /// </summary>
    public enum BGM_ID
    {
        /// <summary>
        /// Values are used as indexes: setBgmNo accepts 0 up to bgmTable.Count - 1, so the members
        /// before end must match the bgmTable entries one for one.
        /// </summary>
        BA000020,
        TYRANT,
        TEAM,
        JGL_LEVELUP,
        SJ000020,
        SN000030,
        SN000040,
        SN000060,
        MYPAGE,
        QUEST,
        SN000090,
        RAID,
        GACHA,
        AVATAR_MAKE,

        /// <summary>
        /// Not playable: it equals bgmTable.Count (14), so setBgmNo replaces it with BA000020.
        /// </summary>
        end,

        /// <summary>
        /// Marks no selection or nothing playing; getBgmName returns an empty string for it and
        /// playBgm returns early.
        /// </summary>
        none = -1,
    }
    /// <summary>
    /// Last clip given to bgmSource; playBgm clears it before a new load, and UpdateBgmLoader sets
    /// it when the load finishes.
    /// </summary>
    public static AudioClip bgmClip = null;
    public static AudioClip aclip = null;

    /// <summary>
    /// SE_ID
    /// </summary>
    public enum SE_ID
    {
        /// <summary>
        /// The trailing numbers match the enum values, which setSeNo checks against seTable.Count
        /// (33 entries, 0 to 32).
        /// </summary>
        Encount24_2,    //0
        NEW_LOSE24,     //1
        WIN_RAID,    //2

        HIT_SLASH,  //3
        HIT_KNOCK,  //4
        HIT_SHOOT,  //5
        HIT_PUNCH,  //6
        HIT_PIERCE, //7
        HIT_SLASH_R,  //8
        HIT_KNOCK_R,  //9
        HIT_SHOOT_R,  //10
        HIT_PUNCH_R,  //11
        HIT_PIERCE_R, //12

        CLEAR_IN_QUEST, //13   クリア時
        GET_EXP, //14        リザルト上の経験値ゲージ
        s002, //15          ガチャ結果でオーブの叫び
        s003, //16        カッコイイダブンギュン音のガチャ結果
        se_ex001, //17        演出で花の落下（葉っぱワサワサ）
        se_lvup01, //18      レベルアップ（畳み掛け2回？
        GAMESTART, //19      s013
        BOX_ON, //20         箱オープン
        BOX_KEY, //21         箱オープン（鍵ver)
        BOX_CRASH, //22         箱が壊れる
        RAIDGATE_ON, //23         レイドフェイズ開始？ゲートなんとか
        RAIDGATE_OFF, //24         レイドフェイズクリア
        PET_EFFECT, //25         ペットの固有効果発動？ s011（なんか喋ってる音）
        HIT_ABILITY_FIRE,   //26
        HIT_ABILITY_WATER,  //27
        HIT_ABILITY_THUNDER, //28
        HIT_ABILITY_LIGHT,  //29
        HIT_ABILITY_DARK,   //30

        BASIC_ON, //31 ボタン押したとき

        GACHA_WEAPON_POP, //32     武器ガチャ演出の登場時

        end,

        none = -1,
    }

    /// <summary>
    /// ベースのサウンドスピーカー
    /// </summary>
    public AudioSource bgmSource;
    /// <summary>
    /// ベースのサウンドスピーカー
    /// </summary>
    public AudioSource seSource;
    /// <summary>
    /// BGMローダー
    /// </summary>
    private IAssetLoader bgmLoader = null;
    /// <summary>
    /// BGMアセットバンドル
    /// </summary>
    private AssetBundle bgmAssetBundle = null;
    /// <summary>
    /// SEアセットバンドルのハッシュテーブル
    /// </summary>
    private static Hashtable seAssetTable = new Hashtable();
    /// <summary>
    /// SEローダーハッシュテーブル
    /// </summary>
    private static Hashtable seLoaderTable = new Hashtable();
    /// <summary>
    /// BGMリストテーブル
    /// </summary>
    private static Dictionary<BGM_ID, string> bgmTable = new Dictionary<BGM_ID, string>
    {
        { BGM_ID.BA000020, "BA000020" },
        { BGM_ID.TYRANT, "BA000024" },
        { BGM_ID.TEAM, "BA000050" },
        { BGM_ID.JGL_LEVELUP, "SJ000010" },
        { BGM_ID.SJ000020, "SJ000020" },
        { BGM_ID.SN000030, "SN000030" },
        { BGM_ID.SN000040, "SN000040" },
        { BGM_ID.SN000060, "SN000060" },
        { BGM_ID.MYPAGE, "SN000070" },
        { BGM_ID.QUEST, "SN000080" },
        { BGM_ID.SN000090, "SN000090" },
        { BGM_ID.RAID, "SN000110" },
        { BGM_ID.GACHA, "GC000001" },
        { BGM_ID.AVATAR_MAKE, "ME000030" },
    };
    /// <summary>
    /// SEリストテーブル
    /// </summary>
    private static Dictionary<SE_ID, string> seTable = new Dictionary<SE_ID, string>
    {
        { SE_ID.Encount24_2, "Encount24_2" },
        { SE_ID.NEW_LOSE24, "NEW_LOSE24" },
        { SE_ID.WIN_RAID, "NEW_WIN24" },
        { SE_ID.HIT_SLASH, "s001" },
        { SE_ID.HIT_KNOCK, "mace_normal" },
        { SE_ID.HIT_SHOOT, "s004" },
        { SE_ID.HIT_PUNCH, "s023" },
        { SE_ID.HIT_PIERCE, "s020" },
        { SE_ID.HIT_SLASH_R, "s005" },
        { SE_ID.HIT_KNOCK_R, "mace_rare" },
        { SE_ID.HIT_SHOOT_R, "s006" },
        { SE_ID.HIT_PUNCH_R, "s024"  },
        { SE_ID.HIT_PIERCE_R, "s021" },
        { SE_ID.CLEAR_IN_QUEST, "s015" },
        { SE_ID.GET_EXP, "s022" },
        { SE_ID.s002, "s002" },
        { SE_ID.s003, "s003" },
        { SE_ID.se_ex001, "se_ex001" },
        { SE_ID.se_lvup01, "se_lvup01" },
        { SE_ID.GAMESTART, "s013" },
        { SE_ID.BOX_ON, "box_on" },
        { SE_ID.BOX_KEY, "BOX_KEY" },
        { SE_ID.BOX_CRASH, "BOX_CRASH" },
        { SE_ID.RAIDGATE_ON, "raidgate_on" },
        { SE_ID.RAIDGATE_OFF, "raidgate_off" },
        { SE_ID.PET_EFFECT, "PET_EFFECT" },
        { SE_ID.HIT_ABILITY_FIRE, "s007" },
        { SE_ID.HIT_ABILITY_WATER, "s008" },
        { SE_ID.HIT_ABILITY_THUNDER, "s009" },
        { SE_ID.HIT_ABILITY_LIGHT, "s012" },
        { SE_ID.HIT_ABILITY_DARK, "s010" },
        { SE_ID.BASIC_ON, "s100" },
        { SE_ID.GACHA_WEAPON_POP, "s025" },
    };

    /// <summary>
    /// BGMの鳴りラグループ
    /// </summary>
    private bool bgmLoopFlag = true;
    /// <summary>
    /// 選ばれてるID
    /// </summary>
    public static BGM_ID selectBgmNo = BGM_ID.none;
    /// <summary>
    /// 選ばれてる効果音
    /// </summary>
    public static SE_ID selectSeNo = SE_ID.none;
    /// <summary>
    /// 再生している音楽ID
    /// </summary>
    public static BGM_ID playingBgmNo = BGM_ID.none;
    /// <summary>
    /// 次に流したいBGMID
    /// </summary>
    public static BGM_ID pendingBgmNo = BGM_ID.none;

    /// <summary>
    /// BGM のデフォルトのボリューム
    /// </summary>
    private float defaultBgmVolume = 1.0f;
    /// <summary>
    /// シングルトン
    /// </summary>
    private static CntlAudio Instance = null;
    /// <summary>
    /// SE ロード管理クラス
    /// </summary>
    private class SeLoader
    {
        /// <summary>
        /// ロードオブジェクト
        /// </summary>
        public IAssetLoader loader = null;
        /// <summary>
        /// 再生ボリューム
        /// </summary>
        public float volumeScale = 1.0f;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SeLoader(IAssetLoader _loader, float _volumeScale)
        {
            loader = _loader;
            volumeScale = _volumeScale;
        }
        /// <summary>
        /// 破棄
        /// </summary>
        public void Destory()
        {
            if (loader != null)
            {
                // Handing the loader back to ResourceManager and then nulling it makes a second
                // Destory call do nothing.
                ResourceManager.RemoveActiveAssetLoader(loader, false);
                loader = null;
            }
        }
    }

    /// <summary>
    /// シングルトンインスタンスを取得
    /// </summary>
    public static CntlAudio GetInstance()
    {
        // Null until Start has run on a CntlAudio; the last instance to run Start is the one
        // returned.
        return Instance;
    }

    /// <summary>
    /// アセットを解除
    /// </summary>
    public void ClearAsset()
    {
        //BGMを止める
        stopBgm();

        //SEアセットを解放する
        foreach (string key in seAssetTable.Keys)
        {
            // Releases each bundle that UpdateSeLoader registered with UseAssetBundle, so later
            // effects have to load again.
            AssetBundle assetBundle = seAssetTable[key] as AssetBundle;
            if (assetBundle != null)
            {
                ResourceManager.UnuseAssetBundleWithUnload(assetBundle);
            }
        }
        // The tables are cleared after their loops because changing a Hashtable inside a foreach
        // over it throws.
        seAssetTable.Clear();

        //SEローダーの解除
        foreach (string name in seLoaderTable.Keys)
        {
            SeLoader seLoader = seLoaderTable[name] as SeLoader;
            if (seLoader != null)
            {
                // Effects that are still loading are dropped and never play.
                seLoader.Destory();
            }
        }
        seLoaderTable.Clear();
    }


	/// <summary>
	/// 再生しているBGMの名前を返す
	/// </summary>
	public string getBgmName()
	{
		// Relies on setBgmNo having kept selectBgmNo in range; none gives an empty string.
		if(0 <= (int)selectBgmNo)
		{
			return bgmTable[selectBgmNo] as String;
		}
		return string.Empty;
	}

	/// <summary>
	/// 再生するBGMのナンバーをセットする
	/// </summary>
	public void setBgmNo(BGM_ID no)
	{
		selectBgmNo = no;
		// Out-of-range ids fall back to BA000020: none is -1 and end is 14, equal to
		// bgmTable.Count, so both are replaced.
		if( ((int)selectBgmNo < 0) || (bgmTable.Count <= (int)selectBgmNo) )
		{
			selectBgmNo = BGM_ID.BA000020;
		}
	}


	/// <summary>
	/// 再生するSEのナンバーをセットする
	/// </summary>
	public void setSeNo(SE_ID no)
	{
		selectSeNo = no;
		// Same fallback for effects: none (-1) or end (33) becomes Encount24_2.
		if( ((int)selectSeNo < 0) || (seTable.Count <= (int)selectSeNo) )
		{
			selectSeNo = SE_ID.Encount24_2;
		}
	}

    /// <summary>
    /// BGMを止める：
    /// </summary>
    public void stopBgm()
    {
        bgmSource.Stop();
        if (bgmLoader != null)
        {
            // Drops a pending load so UpdateBgmLoader cannot start the old track later.
            ResourceManager.RemoveActiveAssetLoader(bgmLoader, false);
            bgmLoader = null;
        }
        if(bgmAssetBundle != null)
        {
            ResourceManager.UnuseAssetBundleWithUnload(bgmAssetBundle);
            bgmAssetBundle = null;
        }

        Resources.UnloadUnusedAssets();
        // Cleared so a later playBgm for the same id is not treated as already playing.
        playingBgmNo = BGM_ID.none;
    }


	/// <summary>
	/// BGMの再生：
	/// </summary>
    public void playBgm(bool flagLoop = true)
    {
        // When BGM is off, the current track is left untouched; setting EnabledBgm back to true
        // calls playBgm again.
        if (!SoundSetting.EnabledBgm)
        {
            return;
        }

        if(selectBgmNo < 0)
        {
            return;
        }

        //選択されてるBGMが再生中のBGMと同じ場合は再生しない
        if (playingBgmNo == selectBgmNo)
        {
            // playingBgmNo is set only when a load finishes. A second call for the same id during
            // a load gets past this check and restarts the load.
            return;
        }

        //BGMを止める
        pendingBgmNo = BGM_ID.none;
        if (!flagLoop)
        {
            // Captured before stopBgm resets playingBgmNo. For example, if MYPAGE is playing and
            // JGL_LEVELUP is requested with flagLoop false, pendingBgmNo becomes MYPAGE, which
            // Update resumes once the jingle stops. If nothing was playing, it stays none.
            pendingBgmNo = playingBgmNo;
        }

        stopBgm();
        
        //まっさらにする
        bgmClip = null;

        //ローダー読み込み
        bgmLoader = ResourceManager.LoadAssetCacheOrDownload(
            "sound/" + getBgmName()
            );
        // Playback does not start here; UpdateBgmLoader applies this loop flag when the clip
        // arrives.
        bgmLoopFlag = flagLoop;
    }


	/// <summary>
	/// BGMの再生：
	/// </summary>
	public void playBgmOld(bool flagLoop = true)
	{
        // Synchronous variant: loads the clip from Resources under Audio/ and starts playback in
        // the same call, without a loader.
        if (!SoundSetting.EnabledBgm)
        {
            return;
        }

		if(selectBgmNo < 0)
		{
			return;
		}

		//選択されてるBGMが再生中のBGMと同じ場合は再生しない
		if (playingBgmNo == selectBgmNo)
		{
			return;
		}
        
        //BGMを止める
        pendingBgmNo = BGM_ID.none;
        if(!flagLoop)
        {
            pendingBgmNo = playingBgmNo;
        }

		stopBgm();

		string path = "Audio/" + getBgmName();
		bgmClip = (AudioClip)Resources.Load(path);

		bgmSource.clip = bgmClip;

		if(flagLoop)
		{
			bgmSource.loop = true;
		}
		else
		{
			bgmSource.loop = false;
		}
        // For example, an inspector volume of 0.8 with SoundSetting.Volume 3 gives 0.8 × 0.6 =
        // 0.48.
        bgmSource.volume = defaultBgmVolume * SoundSetting.VolumeDecimal;
		bgmSource.Play();
		playingBgmNo = selectBgmNo;
	}

	/// <summary>
	/// 再生しているSEの名前を返す
	/// </summary>
	public string getSeName()
	{
		if (0 <= (int)selectSeNo)
		{
			return seTable[selectSeNo] as String;
		}
		return string.Empty;
	}

    /// <summary>
    /// SEの再生：
    /// </summary>
    private void _playSe(float volumeScale = 1.5f)
    {
        if (!SoundSetting.EnabledSe)
        {
            return;
        }

        // Scales the per-call factor by the global volume: the default 1.5 with Volume 2 gives 1.5
        // × 0.4 = 0.6 for PlayOneShot.
        volumeScale *= Torteza.SoundSetting.VolumeDecimal;

        string soundFile = "sound/SE000010/" + getSeName();

        // Keys are the full bundle paths, so a cached effect plays immediately.
        if (seAssetTable.Contains(soundFile))
        {
            AssetBundle ab = seAssetTable[soundFile] as AssetBundle;
            aclip = ab.mainAsset as AudioClip;
            seSource.PlayOneShot(aclip, volumeScale);
        }
        else if(!seLoaderTable.Contains(soundFile))
        {
            // Reached only when no load is pending for this path. A request made while one is
            // pending is dropped, so the effect plays once, at the volume of the first request.
            IAssetLoader loader = ResourceManager.LoadAssetCacheOrDownload(soundFile);
            // A null loader queues nothing; the next request for this effect tries again.
            if (loader != null)
            {
                SeLoader seLoader = new SeLoader(loader, volumeScale);
                seLoaderTable.Add(soundFile, seLoader);
            }
        }
    }

    private void _playSeOld(float volumeScale = 1.5f)
    {
        if (!SoundSetting.EnabledSe)
        {
            return;
        }

        volumeScale *= Torteza.SoundSetting.VolumeDecimal;

        string path = "Audio/SE000010/" + getSeName();
        aclip = (AudioClip)Resources.Load(path);
        seSource.PlayOneShot(aclip, volumeScale);
    }

    public void playSe(float volumeScale = 1.5f)
    {
        _playSe(volumeScale);
    }
	
	/// <summary>
	/// Selects, then plays; an out-of-range id plays Encount24_2.
	/// </summary>
	public void playSe(SE_ID id, float volumeScale = 1.5f)
	{
		setSeNo(id);
		playSe(volumeScale);
    }

    public void PlaySeBasicOn()
    {
        playSe(SE_ID.BASIC_ON);
    }
    
    /// <summary>
    /// Reports bgmSource only, so it is false while a BGM load is pending.
    /// </summary>
    public bool isPlaying()
    {
        return bgmSource.isPlaying;
    }

    public void setBgmVolume(float volume)
    {
        // volume multiplies the inspector volume captured in Start; SoundSetting passes
        // VolumeDecimal.
        bgmSource.volume = defaultBgmVolume * volume;
    }

    /// <summary>
    /// Startメソッド
    /// </summary>
    void Start ()
    {
        Instance = this;

        if(bgmSource)
        {
            // Takes the inspector volume as the base that later volume settings multiply.
            defaultBgmVolume = bgmSource.volume;
        }
	}
	
	
	/// <summary>
	/// Update 
	/// </summary>
	void Update ()
    {
        //ローダーの読み込み後は流す
        if ( isPlaying() == false && bgmLoader == null ) 
        {
            // Resumes a remembered track only when nothing is playing and no load is pending; the
            // bgmLoader check keeps this from firing while the non-looping track is still loading.
            if ((int)pendingBgmNo >= 0)
            {
                setBgmNo(pendingBgmNo);
                playBgm(true);
                pendingBgmNo = BGM_ID.none;
            }
        }

        // BGM and effect loaders are polled every frame, and each starts playback on the frame its
        // load completes.
        UpdateBgmLoader();
        UpdateSeLoader();
    }
    private void UpdateBgmLoader()
    {
        if (bgmLoader != null)
        {
            if (bgmLoader.IsDone)
            {
                // On error nothing plays and playingBgmNo stays none, but the loader is still
                // released below.
                if (!bgmLoader.IsError)
                {
                    bgmAssetBundle = bgmLoader.GetAsset as AssetBundle;
                    // Registered so that stopBgm's UnuseAssetBundleWithUnload has a matching
                    // release.
                    ResourceManager.UseAssetBundle(bgmLoader.Name, bgmAssetBundle);

                    bgmClip = bgmAssetBundle.mainAsset as AudioClip;

                    bgmSource.clip = bgmClip;

                    if (bgmLoopFlag)
                    {
                        bgmSource.loop = true;
                    }
                    else
                    {
                        bgmSource.loop = false;
                    }
                    bgmSource.volume = defaultBgmVolume * SoundSetting.VolumeDecimal;
                    bgmSource.Play();
                    // The track is marked playing only at this point; playBgm compares against
                    // this value.
                    playingBgmNo = selectBgmNo;
                }
                ResourceManager.RemoveActiveAssetLoader(bgmLoader, false);
                // Nulling the loader marks no load as pending, which lets Update's resume check
                // proceed.
                bgmLoader = null;
            }
        }
    }

    private void UpdateSeLoader()
    {
        // Finished keys are collected and removed after the loop, because removing from a
        // Hashtable during a foreach throws.
        ArrayList removeKeyList = new ArrayList();

        //SEローダーの読み込み
        foreach (string name in seLoaderTable.Keys)
        {
            SeLoader seLoader = seLoaderTable[name] as SeLoader;
            if (seLoader != null)
            {
                if (seLoader.loader.IsDone)
                {
                    AssetBundle assetBundle = seLoader.loader.GetAsset as AssetBundle;
                    if (assetBundle != null)
                    {
                        AudioClip clip = assetBundle.mainAsset as AudioClip;
                        if (clip != null)
                        {
                            // Plays at the volume captured when the effect was requested, not at
                            // the current setting.
                            seSource.PlayOneShot(clip, seLoader.volumeScale);

                            // Only the first bundle for a path is registered and cached; later
                            // requests for that path then play from seAssetTable.
                            if (!seAssetTable.Contains(name))
                            {
                                ResourceManager.UseAssetBundle(seLoader.loader.Name, assetBundle);
                                seAssetTable.Add(name, assetBundle);
                            }
                        }
                    }

                    // A finished loader is removed whether or not a clip was found, so a failed
                    // effect is not retried until it is requested again.
                    if(!removeKeyList.Contains(name))
                    {
                        removeKeyList.Add(name);
                    }
                }
            }
        }

        foreach(string name in removeKeyList)
        {
            SeLoader seLoader = seLoaderTable[name] as SeLoader;
            if (seLoader != null)
            {
                ResourceManager.RemoveActiveAssetLoader(seLoader.loader, false);
                seLoaderTable.Remove(name);
            }
        }
    }
}

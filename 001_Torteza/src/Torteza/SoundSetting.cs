/*
 * Holds the global volume and the BGM and SE on/off flags as static state. They are saved to a
 * file through Storage in a fixed order: the volume as an int, then the BGM flag, then the SE
 * flag. Initialize sets defaults of volume 5 with both enabled, then loads, and writes the
 * defaults out when no file loads. Every property setter saves at once. Volume and EnabledBgm also
 * act on CntlAudio.GetInstance(), so they need a CntlAudio whose Start has run.
 */
namespace Torteza
{
    using System;
    using System.IO;
    using UnityEngine;
    using Torteza.Utility;

    /// <summary>
    /// サウンドの設定クラス
    /// </summary>
    public class SoundSetting
    {
        /// <summary>
        /// データのファイル名
        /// </summary>
        private const String FILE_NAME = "sound_setting.dat";

        /// <summary>
        /// デバッグモードのフラグ
        /// </summary>
        public static bool IsDebugMode { get; set; }

        #region メンバ変数

        /// <summary>
        /// 音量
        /// </summary>
        private static int volume;

        /// <summary>
        /// Bgm 有効フラグ
        /// </summary>
        private static bool enabledBgm;

        /// <summary>
        /// Se 有効フラグ
        /// </summary>
        private static bool enabledSe;

        #endregion

        #region プロパティ

        /// <summary>
        /// ゲーム全体の音量を取得・設定
        /// </summary>
        public static int Volume
        {
            get { return SoundSetting.volume; }
            set
            {
                // Stores the raw integer with no range check, saves it, then reapplies the BGM
                // volume through CntlAudio.
                SoundSetting.volume = value;
                SoundSetting.Save();

                //上書き
                CntlAudio.GetInstance().setBgmVolume(VolumeDecimal);
            }
        }

        /// <summary>
        /// ゲーム全体の音量(小数)を取得
        /// </summary>
        public static float VolumeDecimal
        {
            get
            {
                // Float division turns the integer into a factor: 5 gives 1.0, 3 gives 0.6 and 0
                // gives silence, while values above 5 give factors above 1.
                return Volume / 5.0f;
            }
        }

        /// <summary>
        /// Bgm再生の有効・無効の状態を取得・設定
        /// </summary>
        public static bool EnabledBgm
        {
            get { return SoundSetting.enabledBgm; }
            set
            {
                SoundSetting.enabledBgm = value;
                SoundSetting.Save();

                // Turning BGM on plays the selected track, which playBgm skips if it is already
                // playing. Turning it off stops and releases the current track, so re-enabling
                // loads it again and plays it from the start.
                if(SoundSetting.enabledBgm)
                {
                    CntlAudio.GetInstance().playBgm();
                }
                else
                {
                    CntlAudio.GetInstance().stopBgm();
                }
            }
        }

        /// <summary>
        /// Se再生の有効・無効の状態を取得・設定
        /// </summary>
        public static bool EnabledSe
        {
            get { return SoundSetting.enabledSe; }
            set
            {
                // Stored only; _playSe reads the flag on each request, so effects already queued
                // still play when their loads finish.
                SoundSetting.enabledSe = value;
                SoundSetting.Save();
            }
        }
        #endregion

        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            // Defaults are set before Load so they remain when no file exists or loading fails.
            SoundSetting.enabledBgm = true;
            SoundSetting.enabledSe = true;

            //このファイルがなかったらセーブする
            SoundSetting.volume = 5;
            bool ret =  SoundSetting.Load();
            if(ret == false)
            {
                SoundSetting.Save();
            }
        }


        /// <summary>
        /// セーブ
        /// </summary>
        public static bool Save()
        {
            String filePath = GetSettingFilePath();

            Storage storage = new Storage(512);
            storage.init(filePath);
            // The push order must match the pop order in Load.
            storage.pushInt(volume);
            storage.pushBoolean(enabledBgm);
            storage.pushBoolean(enabledSe);

            bool ret = storage.save();

            return ret;
        }

        /// <summary>
        /// ロード
        /// </summary>
        public static bool Load()
        {
            String filePath = GetSettingFilePath();

            // Returns false when there is no readable file, leaving the fields unchanged.
            if (File.Exists(filePath))
            {
                Storage storage = new Storage(512);
                storage.init(filePath);

                if (storage.load() == true)
                {
                    volume = storage.popInt();
                    enabledBgm  = storage.popBoolean();
                    enabledSe   = storage.popBoolean();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// データを削除する
        /// </summary>
        public static void Delete()
        {
            // Removes only the file; the static fields keep their values.
            String filePath = GetSettingFilePath();
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// コンフィグファイルへのフルパスを取得する
        /// </summary>
        private static String GetSettingFilePath()
        {
            string path = null;
            // Same location scheme as AppDebug.Setting with its own file name, so both files sit
            // in one folder.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return NativeSystemInfo.DocumentsPath + "/" + FILE_NAME;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                path = NativeSystemInfo.GetInstance(AppConfig.BuildTarget).GetAndroidDataPath();
                if (path == null)
                {
                    return Application.persistentDataPath + "/" + FILE_NAME;
                }
                else
                {
                    return path + "/" + FILE_NAME;
                }
            }
            else
            {
                return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + FILE_NAME;
            }
        }

        /// <summary>
        /// コンフィグの情報を文字列に変換して返す(デバッグ用)
        /// </summary>
        private static String GetSettingInfoString()
        {
            String str = String.Empty;
            // Single-line debug summary of the three stored values.
            str += " Volume : " + volume.ToString();
            str += " Enabled BGM : " + enabledBgm.ToString();
            str += " Enabled SE : " + enabledSe.ToString();

            return str;
        }
    }
}

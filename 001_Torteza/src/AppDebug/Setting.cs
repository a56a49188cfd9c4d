/*
 * Keeps debug settings as string pairs in a static Hashtable and mirrors them to a file through
 * Storage. Initialize loads the file, and if that fails it writes the current table out. Set
 * rewrites the whole file after every change, while Get and Contains read memory only. Each pair
 * is stored as one "key,value" string, and Load rebuilds the table from those strings until one
 * fails to split into exactly two parts.
 */
namespace AppDebug
{
    using global::System;
    using global::System.IO;
    using global::System.Collections;
    using UnityEngine;
    using Torteza.Utility;

    public static class Setting
    {
        private const String FILE_NAME = "debug_setting.dat";

        /// <summary>
        /// コンフィグデータ管理ハッシュテーブル
        /// </summary>
        private static Hashtable dataTable = new Hashtable();


        /// <summary>
        /// 初期化
        /// </summary>
        public static void Initialize()
        {
            bool ret = Load();
            if (ret == false)
            {
                Save();
            }
        }


        /// <summary>
        /// Remove comes before Add because Hashtable.Add throws on a key already present; the
        /// result of Save is not checked here.
        /// </summary>
        public static void Set(String key, String value)
        {
            if (dataTable.ContainsKey(key))
            {
                dataTable.Remove(key);
            }
            dataTable.Add(key, value);

            Save();
        }

        public static String Get(String key)
        {

            if (dataTable.ContainsKey(key))
            {
                return dataTable[key].ToString();
            }

            // Null means the key is absent; Contains tells that case apart without reading a
            // value.
            return null;
        }

        public static bool Contains(String key)
        {
            return dataTable.ContainsKey(key);
        }


        /// <summary>
        /// セーブ
        /// </summary>
        public static bool Save()
        {
            String filePath = GetSettingFilePath();

            Storage storage = new Storage(512);
            storage.init(filePath);

            foreach (String key in dataTable.Keys)
            {
                String value = dataTable[key].ToString();
                // Neither part may contain a comma: key "a" with value "x,y" becomes "a,x,y",
                // which splits into three parts and ends Load at that entry, dropping it and every
                // entry popped after it.
                String tmp = key + "," + value;
                storage.pushString(tmp);
            }
            
            bool ret = storage.save();

            return ret;
        }

        /// <summary>
        /// ロード
        /// </summary>
        public static bool Load()
        {
            String filePath = GetSettingFilePath();

            // With no file the table is left as it is and false is returned, which makes
            // Initialize write a new file.
            if (File.Exists(filePath))
            {
                Storage storage = new Storage(512);
                storage.init(filePath);

                if (storage.load() == true)
                {
                    // Cleared only after a successful load, so a failed load keeps the current
                    // entries.
                    dataTable.Clear();
                    // Stops at the first popped string that does not split into exactly two parts;
                    // for example "level,3" yields ["level","3"] and is added.
                    while (true)
                    {
                        String tmp = storage.popString();
                        String[] param = tmp.Split(',');
                        if (param.Length == 2)
                        {
                            dataTable.Add(param[0], param[1]);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // True even when no pair was read.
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
            // Only the file is removed; the in-memory table keeps its entries until the next Load.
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
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return NativeSystemInfo.DocumentsPath + "/" + FILE_NAME;
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                path = NativeSystemInfo.GetInstance(Torteza.AppConfig.BuildTarget).GetAndroidDataPath();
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
                // Editor and desktop strip the trailing "Assets" from dataPath, so "/proj/Assets"
                // becomes "/proj/Save/debug_setting.dat".
                return Application.dataPath.Substring(0, Application.dataPath.Length - "Assets".Length) + "Save/" + FILE_NAME;
            }
        }

        /// <summary>
        /// コンフィグの情報を文字列に変換して返す(デバッグ用)
        /// </summary>
        private static String GetSettingInfoString()
        {
            String str = String.Empty;
            foreach (String key in dataTable.Keys)
            {
                // One line per entry, in the Hashtable's unspecified key order.
                str += "key - " + key + " param - " + dataTable[key].ToString() + "\n";
            }

            return str;
        }


    }
}

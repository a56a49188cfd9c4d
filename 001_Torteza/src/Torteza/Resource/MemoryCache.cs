/*
 * Implements a size-bounded file cache. FileCache keeps a list of FileInfo entries (name,
 * timestamp, size, CRC32, priority, version, last access) and passes the bytes themselves to an
 * ICacheAccess; CacheAccessStorage maps those calls onto ResourceManager's on-disk cache. SaveList
 * persists the entry list and LoadList restores it, dropping entries whose files are gone, that
 * were last accessed more than VALIDITY_PERIOD_DAY ago, or that carry another file version.
 * cacheUse tracks the summed entry sizes, and SetCacheSize trims entries by priority and size.
 * MemoryCache holds a FileCache built on CacheAccessMemory.
 */
using Torteza;
using System;
using System.Collections.Generic;
using Torteza.Net;
using UnityEngine;
using Torteza.Utility;

namespace Torteza.Resource {
    //
    // ファイルキャッシュへのアクセス
    //
    public class CacheAccessStorage : ICacheAccess {
        public CacheAccessStorage() {
        }

        public bool Regist(string name, byte[] data) {
            return ResourceManager.SaveCache(name, data);
        }

        public byte[] Get(string name) {
            return ResourceManager.LoadCache(name);
        }

        public bool Exists(string name) {
            // Checks the cache directory path joined with the name directly, not through
            // ResourceManager.
            return System.IO.File.Exists(ResourceManager.GetCachePath() + name);
        }

        public void Delete(string name) {
            ResourceManager.DeleteCache(name);
        }

        public void DeleteAll() {
            // Removes every subdirectory with its contents, then every file directly in the cache
            // root.
            string[] deleteDirectories = System.IO.Directory.GetDirectories(ResourceManager.GetCachePath());
            foreach (var directoryInfo in deleteDirectories) {
                System.IO.Directory.Delete(directoryInfo, true);
            }

            string[] dueteFiles = System.IO.Directory.GetFiles(ResourceManager.GetCachePath());
            foreach (var fileInfo in dueteFiles) {
                System.IO.File.Delete(fileInfo);
            }
        }

        public bool IsNoVolatile() {
            return true;
        }
    }

    //
    // ファイルキャッシュマネージャー
    // ハッシュ参照で終了するがリストの履歴が残る
    //
    public class FileCache {
        // リストバージョン
        public const int CURRENT_LIST_VERSION = 2;

        // ファイルバージョン
        public const int CURRENT_FILE_VERSION = 4;

        // キャッシュの有効期限(日)
        public const int VALIDITY_PERIOD_DAY = 14;

        //
        // 内部クラスオブジェクト
        //
        [Serializable]
        public class FileInfo {
            public enum Types {
                TypeNone = 0,
                TypeStandard,
                TypePack,
            }

            public FileInfo() {
                Name = string.Empty;
                Modified = string.Empty;
                Size = 0;
                Hash = 0;
                Type = FileInfo.Types.TypeNone;
                FileVersion = 0;
                AccessDate = DateTime.MinValue;
            }

            public FileInfo(FileInfo Info) {
                Name = Info.Name;
                Modified = Info.Modified;
                Size = Info.Size;
                Hash = Info.Hash;
                Type = Info.Type;
                FileVersion = Info.FileVersion;
                AccessDate = Info.AccessDate;
            }

            // リソースのパス
            public string Name {
                get;
                set;
            }

            // リソースのタイムスタンプ
            public string Modified {
                get;
                set;
            }

            // データまでのディレクトリパス
            public string Directory {
                // Derived from Name; e.g. "chr/a/b.bytes" gives "chr/a", using the platform's
                // directory separator.
                get {
                    return System.IO.Path.GetDirectoryName(Name);
                }
            }

            // サイズ
            public int Size {
                get;
                set;
            }

            // キャッシュ内で利用されるハッシュ値
            public long Hash {
                get;
                set;
            }

            public FileInfo.Types Type {
                get;
                set;
            }

            public int Priority {
                get;
                set;
            }

            // ファイルのバージョン
            public int FileVersion {
                get;
                set;
            }

            // ファイルにアクセスした時間
            public DateTime AccessDate {
                get;
                set;
            }
        }

        // キャッシュへのアクセスオブジェクト
        private ICacheAccess cacheAccessObject;

        // FileCache内のテーブル
        private List<FileInfo> fileList = new List<FileInfo>();

        // キャッシュアイテムの名称(ファイル名に利用される)
        private string cacheName = string.Empty;

        // キャッシュの最大値
        private int cacheSize = 10 * 1024;

        // 現在のキャッシュ使用量
        private int cacheUse;
        /// <summary>
        /// cacheSize stays at its 10 * 1024 default until SetCacheSize is called.
        /// </summary>
        public FileCache(ICacheAccess cacheAccess, string name) {
            cacheAccessObject = cacheAccess;
            cacheName = name;
        }

        /// <summary>
        /// A zero cacheSize makes Regist refuse every write, and list file names start with "null".
        /// </summary>
        public FileCache() {
            cacheAccessObject = null;
            cacheName = "null";
            cacheSize = 0;
        }

        // ファイルのリストを保存するファイル名(VER1)
        private static readonly string FileListSaveNameVer1 = "filelist.txt";

        // ファイルのリストを保存するファイル名(VER2)
        private static readonly string FileListSaveNameVer2 = "filelist_2.txt";


        // 初期化
        public void SetCacheSize(int size) {
            // Shrink runs with immediate deletion, so trimmed entries lose their stored data, not
            // just their list entry.
            cacheSize = size;

            // リサイズ
            Shrink(size, true);
        }

        // キャッシュ登録
        public bool Regist(string name, string modfied, byte[] data, int priority = 1) {
            // Entries are matched by name among TypeStandard entries only. The data is written
            // through cacheAccessObject before the list changes; if that call returns false, the
            // list is left as it was.
            if(cacheSize == 0)
                return false;

            // キャッシュ保存
            if (!cacheAccessObject.@_<ICacheAccess, bool>((c) => { return c.Regist(name, data); })) {
                return false;
            }

            // リストに登録する                

            // 既に存在するか
            FileCache.FileInfo info = fileList.Find((f) => { return f.Type == FileInfo.Types.TypeStandard && f.Name == name; });
            if (info == null) {
                // 新規作成
                FileCache.FileInfo newInfo = new FileCache.FileInfo();

                newInfo.Name = name;
                newInfo.Modified = modfied;
                newInfo.Size = data.Length;
                // The CRC32 of the data is stored as Hash and written to the list file.
                newInfo.Hash = new Torteza.Utility.CRC32().Update(data).GetValue();
                newInfo.Priority = priority;

                newInfo.Type = FileInfo.Types.TypeStandard;

                newInfo.FileVersion = CURRENT_FILE_VERSION;
                newInfo.AccessDate = DateTime.Now;

                // Only a new entry adds its size to cacheUse.
                fileList.Add(newInfo);

                // キャッシュ容量更新
                cacheUse += data.Length;
            } else {
                // 更新
                info.Size = data.Length;
                info.Modified = modfied;
                info.Hash = new Torteza.Utility.CRC32().Update(data).GetValue();
                info.Priority = priority;
                info.FileVersion = CURRENT_FILE_VERSION;
                info.AccessDate = DateTime.Now;
            }
            return true;
        }

        // キャッシュバッファ取得
        public byte[] Get(string name) {
            FileCache.FileInfo info = Find(name);
            if (info == null) {
                return null;
            }
            return Get(name, info);
        }

        // キャッシュバッファ取得
        public byte[] Get(string name, FileCache.FileInfo info) {
            if (info == null) {
                return null;
            }
            // Reading refreshes AccessDate in memory, which restarts the validity countdown once
            // the list is saved.
            UpdateAccessDate(info);
            return cacheAccessObject.@_<ICacheAccess, byte[]>((c) => { return c.Get(name); });
        }

        // キャッシュに存在するか
        public bool Exists(string name) {
            return Find(name) != null;
        }

        // Information検索
        public FileInfo Find(string name) {
            FileCache.FileInfo info = fileList.Find((f) => { return f.Type == FileInfo.Types.TypeStandard && f.Name == name; });

            return info;
        }

        // キャッシュ削除
        public void Delete(string name) {
            FileCache.FileInfo info = Find(name);
            if (info != null) {
                cacheUse -= info.Size;
                // Removes every list entry with this name, whatever its Type, after subtracting
                // the size of the TypeStandard entry that Find returned.
                fileList.RemoveAll((FileCache.FileInfo i) => { return (i.Name == name); });
                cacheAccessObject.@_<ICacheAccess>((c) => { c.Delete(name); });
            }
        }

        // 全キャッシュ削除
        public void DeleteAll() {
            foreach (var info in fileList) {
                cacheAccessObject.@_<ICacheAccess>((c) => { c.Delete(info.Name); });
            }

            // The saved list file is untouched until SaveList runs again.
            fileList = new List<FileInfo>();

            // キャッシュ容量更新
            cacheUse = 0;
        }

        // キャッシュリストの取得
        public List<FileInfo> GetFileList() {
            return fileList;
        }

        private List<FileInfo> workFileList = new List<FileInfo>();

        public List<FileInfo> GetWebFileList() {
            List<FileInfo> list = GetFileList();

            // The same workFileList instance is cleared and refilled on every call, so a list
            // returned earlier changes on the next call. Names containing the asset bundle
            // extension are left out.
            workFileList.Clear();

            foreach (var info in list) {
                if(info.Name.IndexOf(AppConfig.AssetBundleExtension) == -1)
                    workFileList.Add(info);
            }

            return workFileList;
        }

        // キャッシュリストを保存する
        public bool SaveList() {
            bool result;

            // カレントバージョンのファイル形式で保存
            result = SaveListVersion(CURRENT_LIST_VERSION);

            // 残っているすべての旧バージョンファイルを削除する
            for (int version = 1; version < CURRENT_LIST_VERSION; version++) {
                // After the current format is written, every older list file (version 1 here) is
                // removed, so LoadList, which tries the newest version first, finds only current
                // data.
                string filename = GetListFileName(version);
                if (ResourceManager.ExitsCache(filename)) {
                    ResourceManager.DeleteCache(filename);
                }
            }

            return result;
        }

        // リストバージョンを指定して、キャッシュリストを保存する
        private bool SaveListVersion(int version) {
            string filename = GetListFileName(version);

            // データを作成する
            Torteza.Utility.Storage s = new Torteza.Utility.Storage(44 + 104 * fileList.Count);
            // The Storage is sized from the entry count. The layout is the entry count and the web
            // and Unity last-modified strings from AppConfig. Each entry then adds name, modified,
            // size, hash, type and priority.
            s.init();
            s.pushInt(fileList.Count);
            s.pushString(AppConfig.WebResourceLastModified);
            s.pushString(AppConfig.UnityResourceLastModified);
            foreach (var info in fileList) {
                s.pushString(info.Name);
                s.pushString(info.Modified);
                s.pushInt(info.Size);
                s.pushLong(info.Hash);
                s.pushInt((int)info.Type);
                s.pushInt((int)info.Priority);
                // Version 2 adds file version and access date; the date round-trips as text
                // through ToString and DateTime.Parse.
                if (version >= 2) {
                    // ファイルバージョン
                    int hashVersion = 4;
                    // A fixed 4 is written, equal to CURRENT_FILE_VERSION, so entries saved now
                    // pass the version check in LoadData.
                    s.pushInt(hashVersion);
                    // 最終アクセス日
                    s.pushString(info.AccessDate.ToString());
                }
            }

            if (!ResourceManager.SaveCache(filename, s.getBuff())) {
                return false;
            }

            return true;
        }

        // キャッシュリストをロードする
        public bool LoadList() {
            // Tries version 2, then 1, then 0; versions 1 and 0 map to the same version 1 file
            // name. Only the first existing file is loaded, and false means none was found or
            // loading failed.
            for (int version = CURRENT_LIST_VERSION; version >= 0; version--) {
                string filename = GetListFileName(version);
                if (ResourceManager.ExitsCache(filename)) {
                    return LoadListVersion(version);
                }
            }

            return false;
        }

        // 指定したファイルバージョンでリストファイルをロードする
        private bool LoadListVersion(int version) {
            string filename = GetListFileName(version);

            return LoadData(version, filename);
        }

        // キャッシュリストデータをロードする
        private bool LoadData(int version, string fileName) {
            byte[] Data = ResourceManager.LoadCache(fileName);
            if (Data == null) {
                return false;
            }
            try {
                // キャッシュ容量初期化
                cacheUse = 0;

                Torteza.Utility.Storage s = new Torteza.Utility.Storage();
                s.init();
                s.setBuff(Data);
                // Reading restores AppConfig's two last-modified values as a side effect, before
                // any entry is read.
                int size = s.popInt();
                AppConfig.WebResourceLastModified = s.popString();
                AppConfig.UnityResourceLastModified = s.popString();

                List<FileInfo> deleteList = new List<FileInfo>();
                // With a count of 0 the previous fileList is kept. Entries from a version 1 file
                // keep FileVersion 0 and AccessDate DateTime.MinValue, so all of them land in
                // deleteList.
                if (size > 0) {
                    fileList = new List<FileInfo>();
                    for (int i = 0;i < size;i++) {
                        FileInfo info = new FileInfo();
                        info.Name = s.popString();
                        info.Modified = s.popString();
                        info.Size = s.popInt();
                        info.Hash = s.popLong();
                        info.Type = (FileInfo.Types)Enum.Parse(typeof(FileInfo.Types), s.popInt().ToString());
                        info.Priority = s.popInt();

                        if (version >= 2) {
                            info.FileVersion = s.popInt();
                            string dataStr = s.popString();
                            info.AccessDate = DateTime.Parse(dataStr);
                        }

                        fileList.Add(info);
                        
                        DateTime now = DateTime.Now;
                        TimeSpan span = now.Subtract(info.AccessDate);
                        // 期限切れ
                        if ((span.TotalDays > VALIDITY_PERIOD_DAY)||(info.FileVersion != CURRENT_FILE_VERSION)) {
                            // Example: an entry last accessed 15 days ago exceeds the 14-day limit
                            // and is queued; so is any entry whose FileVersion is not 4.
                            deleteList.Add(info);
                        }
                    }
                }

                if (fileList == null) {
                    fileList = new List<FileInfo>();
                    return false;
                }

                // Entries whose data file no longer exists get an empty name and are removed
                // below; only present entries count toward cacheUse.
                foreach (FileInfo file in fileList) {
                    if (!cacheAccessObject.@_<ICacheAccess, bool>((c) => { return c.Exists(file.Name); })) {
                        file.Name = string.Empty;
                    }
                    else {
                        // キャッシュ容量更新
                        cacheUse += file.Size;
                    }
                }

                // リストのクリーニング
                fileList.RemoveAll((FileInfo info) => { return info.Name == String.Empty; });

                // Expired entries are deleted after the cleanup through Delete, which also removes
                // their stored data and subtracts their size.
                foreach (FileInfo info in deleteList) {
                    Delete(info.Name);
                }
            }
            catch (Exception) {
                // Any read or parse error makes the load report false, keeping whatever partial
                // state it had reached.
                return false;
            }

            return true;
        }

        // ファイル名取得
        private string GetListFileName(int version) {
            string filename;
            // Unknown versions fall back to the version 1 name; names get the cacheName prefix,
            // e.g. "storage_filelist_2.txt".
            switch (version) {
                case 1:
                filename = cacheName + "_" + FileListSaveNameVer1;
                break;
                case 2:
                filename = cacheName + "_" + FileListSaveNameVer2;
                break;
                default:
                filename = cacheName + "_" + FileListSaveNameVer1;
                break;
            }

            return filename;
        }

        // ListingされたStringを取得する(DEBUG用)
        public string GetListString() {
            string data = string.Empty;

            foreach (var info in fileList) {
                data += info.Name + "\n";
            }

            return data;
        }

        // 指定したサイズまで縮小要求する
        private int Shrink(int targetSize, bool isDeleteImmediately = false) {
            // Nothing is removed when the kept size, half of targetSize, is not positive or
            // current use is below it. Example: targetSize 10240 gives 5120, and with cacheUse
            // 4000 nothing changes.
            int shrinkSize = GetShrinkSize(targetSize);
            if (shrinkSize <= 0) {
                return cacheUse;
            }

            if (cacheUse < shrinkSize) {
                // まだまだ余裕あり
                return cacheUse;
            }

            // プライオリティの小さい(優先順位が高い)順、サイズの小さい順に並び替え
            List<FileCache.FileInfo> sortedList = new List<FileInfo>(fileList);

            // Lower priority first, then smaller size. With a 5120 budget and entries (priority 0,
            // 3000), (1, 1000) and (1, 2500), the first two fit for 4000, and the third would
            // reach 6500.
            sortedList.Sort(
                (l, r) => {
                    if (l.Priority == r.Priority)
                        return l.Size - r.Size;

                    return l.Priority - r.Priority;
                }
            );

            // 削除
            int size = 0;
            bool cache = true;
            // Once one entry does not fit, it and every later entry are removed, even smaller ones
            // that would still fit. Immediate deletion also removes stored data; otherwise only
            // list entries are dropped.
            foreach (var info in sortedList) {
                if (cache) {
                    int current = size + info.Size;
                    if (current > shrinkSize) {
                        cache = false;
                    } else {
                        size = current;
                    }
                }
                if (!cache) {
                    if (isDeleteImmediately) {
                        Delete(info.Name);
                    }
                    else {
                        fileList.Remove(info);
                    }
                }
            }

            // cacheUse becomes the sum of the kept entries, overriding the subtractions made by
            // Delete.
            cacheUse = size;

            return cacheUse;
        }

        // 目標サイズが指定された場合、縮小後に残す合計サイズ
        private int GetShrinkSize(int targetSize) {
            int shrinkSize = (int)((float)targetSize * SHRINK_SIZE_SCALE);

            return shrinkSize;
        }

        // アクセス日をOSの日付で更新する
        private void UpdateAccessDate(FileInfo info) {
            info.AccessDate = DateTime.Now;
        }

        private const float SHRINK_SIZE_SCALE = 0.5f;
    }

    //
    // メモリキャッシュマネージャー
    //
    public static class MemoryCache {
        /// <summary>
        /// Replaced by Init; until then it has no access object and an empty name.
        /// </summary>
        public static FileCache cache = new FileCache(null, string.Empty);

        // キャッシュマネージャーの初期化時に呼ばれる
        public static void Init(int size) {
            // The size is set before LoadList here, so the shrink runs against an empty list and
            // loaded entries are not trimmed by it.
            cache = new FileCache(new CacheAccessMemory(), "memory");
            cache.SetCacheSize(size);
            cache.LoadList();
        }
    }
}

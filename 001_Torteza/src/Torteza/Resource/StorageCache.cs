/*
 * Holds the storage-backed FileCache and the rules for clearing it by resource category. Init
 * loads the saved list and applies the size limit. It then compares the resource version saved in
 * the cache with AppConfig.ResourceVersion and drops Unity resources when they differ. Categories
 * are name prefixes, matched in DeleteByType.
 */
using Torteza;
using Torteza.Utility;
using Torteza.Net;
using UnityEngine;
using System.Collections.Generic;
using Torteza.Resource;

namespace Torteza.Resource {
    public static class StorageCache {
        // 通信で取得したデータ
        public const int TYPE_WEB = 0;
        //Streaming_Assetのデータ
        public const int TYPE_UNITY = 1;
        //json
        public const int TYPE_JSON = 2;
        //テクスチャーパッカー
        public const int TYPE_TEXTURE_PACKER = 3;
        //3DAvatar
        public const int TYPE_AVATAR_3D = 4;

        /// <summary>
        /// Replaced by Init with a cache backed by CacheAccessStorage and named "storage".
        /// </summary>
        public static FileCache cache = new FileCache(null, string.Empty);

        // キャッシュマネージャーの初期化時に呼ばれる
        public static void Init(int size) {
            cache = new FileCache(new Torteza.Resource.CacheAccessStorage(), "storage");
            cache.LoadList();

            // The list is loaded before the size is applied, so the shrink in SetCacheSize can
            // trim loaded entries.
            cache.SetCacheSize(size);

            // バージョンをチェックし、異なる場合はキャッシュを削除する
            StorageCache.CheckResourceVersion();

        }

        // バージョン確認
        // cacheに保存したリソースVersionと、AppConfig.ResourceVersionが異なる時にキャッシュを削除
        // Gui_resource取得時に、正しいAppConfig.ResourceVersionが取得できることが条件
        public static void CheckResourceVersion() {
            string cacheResourceVersion = LoadResourceVersion();
            string appResourceVersion = AppConfig.ResourceVersion;
            // A missing version file, or one LoadCache returns null for, counts as a mismatch. The
            // current version is then saved whenever AppConfig has one, so the next start compares
            // against it.
            if (cacheResourceVersion == null || string.Compare(cacheResourceVersion, appResourceVersion) != 0) {
                // バージョンが異なる時にキャッシュを削除
                DeleteByType(TYPE_UNITY);
            }
            if (appResourceVersion != null) {
                SaveResourceVersion();
            }
        }

        // 全キャッシュ削除
        public static void DeleteAll() {
            // JSON, texture pack and avatar entries are covered too, since their prefixes fall
            // under the web or Unity prefixes.
            DeleteByType(TYPE_UNITY);
            DeleteByType(TYPE_WEB);
        }

        // キャッシュを指定のタイプで削除
        public static void DeleteByType(int type) {
            if (cache != null) {
                List<FileCache.FileInfo> list = cache.GetFileList();
                // Names are collected first and deleted after the loop, because cache.Delete
                // removes items from the very list being enumerated.
                List<string> deleteList = new List<string>();
                foreach (var info in list) {
                    // typeで分岐
                    switch (type) {
                        // 通信によるキャッシュ
                        case TYPE_WEB: {
                            // Matching is by path prefix only; a name outside every listed prefix
                            // is never deleted by type.
                            if ((info.Name.StartsWith("css/")) ||( info.Name.StartsWith("csv/")) || (info.Name.StartsWith("html/")) || (info.Name.StartsWith("images/")) ||
                                (info.Name.StartsWith("js/")) || (info.Name.StartsWith("json/")) || (info.Name.StartsWith("server/images/"))) {
                                deleteList.Add(info.Name);
                            }
                        }
                        break;
                        // UnityResourceによるキャッシュ
                        case TYPE_UNITY: {
                            if ((info.Name.StartsWith("chr/")) || (info.Name.StartsWith("effect/")) || (info.Name.StartsWith("map/")) || (info.Name.StartsWith("monster/")) ||
                                (info.Name.StartsWith("weapons/")) || (info.Name.StartsWith("textures/")) || (info.Name.StartsWith("texturepack/")) || (info.Name.StartsWith("sound/"))) {
                                deleteList.Add(info.Name);
                            }
                        }
                        break;
                        case TYPE_JSON: {
                            if ((info.Name.StartsWith("json/"))) {
                                deleteList.Add(info.Name);
                            }
                        }
                        break;
                        case TYPE_TEXTURE_PACKER: {
                            if ((info.Name.StartsWith("texturepack/"))) {
                                deleteList.Add(info.Name);
                            }
                        }
                        break;
                        case TYPE_AVATAR_3D:
                            // The prefix has no trailing slash, so any name starting with
                            // "chr/avatar" matches, e.g. "chr/avatar2/x".
                            if ((info.Name.StartsWith("chr/avatar"))) {
                                deleteList.Add(info.Name);
                            }
                            break;
                        default:
                        break;
                    }
                }

                foreach(string name in deleteList) {
                    cache.Delete(name);
                }
            }
        }

        // バージョンの保存とロード
        private const string VERSION_FILE_NAME = "storage_version.dat";

        private static bool SaveResourceVersion() {
            Storage stg = new Storage();
            stg.init();
            stg.pushString(AppConfig.ResourceVersion);
            // The version file holds a single Storage-encoded string.
            bool res = ResourceManager.SaveCache(VERSION_FILE_NAME, stg.getBuff());
            return res;
        }
        private static string LoadResourceVersion() {
            // Returns null when the file is missing or LoadCache yields null.
            if(ResourceManager.ExitsCache(VERSION_FILE_NAME)) {
                var buff = ResourceManager.LoadCache(VERSION_FILE_NAME);
                if (buff == null) {
                    return null;
                }
                Storage stg = new Storage();
                stg.init();
                stg.setBuff(buff);
                string res = stg.popString();
                return res;
            }
            return null;
        }
    }
}

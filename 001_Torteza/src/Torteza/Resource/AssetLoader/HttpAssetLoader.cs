/*
 * Downloads one resource from baseURL plus Name through Http.Request and exposes the result
 * through the IAssetLoader members. Request treats the response as an asset bundle. It builds an
 * ObjectAssetLoader from the bytes and registers it with ResourceManager. When that loader reports
 * back, OnAssetLoadDone stores the bytes in StorageCache under this loader's priority and exposes
 * the bundle. RequestNoAssetResource instead keeps the raw bytes, image and text, and can cache
 * the bytes with priority 0. Failures other than cancellation go through handleError, which shows
 * an error scene and may cancel every pending request.
 */
using Torteza;
using Gui;
using System;
using Torteza.Net;
using UnityEngine;
using Torteza.Resource;

namespace Torteza.Resource.AssetLoader {
    //
    // HttpAssetからの読み込み処理を行うクラス
    //
    // えくすてんしょんとかで利用するので、publicにしてあります
    public class HttpAssetLoader : IAssetLoader {
        //
        // メンバ
        //

        // HTTPGETを行うオブジェクト
        public IHttpData HttpObj {
            get;
            set;
        }

        // 読み込みが終了したかどうか
        public bool IsDone {
            get;
            private set;
        }

        // 通信エラー時にtrue
        public bool IsError {
            get;
            private set;
        }

        // ファイル名
        public string Name {
            get;
            private set;
        }
        public string Modified {
            get;
            private set;
        }

        private ObjectAssetLoader LoadObj {
            get;
            set;
        }

        private System.Type Type {
            get;
            set;
        }

        private Texture2D texture;
        private string SaveDirectoryPath;
        /// <summary>
        /// Set by RequestNoAssetResource; when false, storage caching is skipped. A non-empty
        /// SaveDirectoryPath is prefixed to Name to form the cache key.
        /// </summary>
        private bool IsSavedStorage = true;
        private int priority = 1;

        private bool isNotFound;
        private object asset;
        private string text = string.Empty;

        // メモリ解放
        public void Destroy() {
            if (LoadObj != null) {
                LoadObj.Destroy();
                LoadObj = null;
            }
            asset = null;
            texture = null;
        }

        public bool RequestNoAssetResource(string baseURL, string savePath = null, bool save = true)
        {
            // Always returns true; the outcome arrives later through the callbacks. The directory
            // and save flag are read only by OnHttpDoneNoneCreateAssetBundle.
            HttpObj = Http.Request(baseURL + Name,
                OnHttpDoneNoneCreateAssetBundle,
                OnHttpProgress,
                OnHttpError);
            SaveDirectoryPath = savePath;
            IsSavedStorage = save;

            return true;
        }

        // URLからAssetを読み込む
        public bool Request(string baseURL) {
            // In this path HttpObj is kept after success, because OnAssetLoadDone rereads
            // HttpObj.Bytes to write them to the storage cache.
            HttpObj = Http.Request(baseURL + Name,
                 OnHttpDoneCreateAssetBundle,
                 OnHttpProgress,
                 OnHttpError);
            return true;
        }

        // エラー時に呼ばれる共通エラーハンドラ
        private void handleError()
        {
            // Needs HttpObj to still hold the failed request, since its Url and ErrorString choose
            // the message. A URL ending with the asset bundle extension is always fatal and is
            // shown as a file error with the scheme and resource domain removed. For any other
            // URL, the network-error call decides whether it is fatal.
            LayoutManager layoutManager = LayoutManager.GetInstance();

            bool isFatal = true;
            if (HttpObj.Url.EndsWith(AppConfig.AssetBundleExtension)) {
                string urlBase = HttpObj.Url.Replace("http://" + AppConfig.GetResourceDomain(), string.Empty);

                layoutManager.ChangeSceneFileError(urlBase, HttpObj.ErrorString);
            } else {
                isFatal = layoutManager.ChangeSceneNetworkError(string.Empty, null);
            }

            // On a fatal error during boot download, both last-modified values are cleared so the
            // next attempt does not treat resources as current, then every pending request is
            // cancelled. The loader is removed from the active set in every case.
            if (isFatal) {
                if (ResourceManager.IsBootDownloading) {
                    ResourceManager.IsBootDownloading = false;

                    // 次回再試行のためにlastModifiedをクリア
                    AppConfig.WebResourceLastModified = string.Empty;
                    AppConfig.UnityResourceLastModified = string.Empty;
                }

                Http.CancelAllRequest();
            }

            ResourceManager.RemoveActiveAssetLoader(this, true);
        }

        //
        // イベントハンドラ
        //

        // 通信エラー時に呼ばれる
        private void OnHttpError(IHttpData httpObj) {
            // The flags are set before dispatch so anything polling this loader sees a finished,
            // failed load; a cancelled request is only removed, with no error scene.
            IsDone = true;
            IsError = true;
            asset = null;

            if (httpObj.Status == HttpStatus.CANCEL) {
                ResourceManager.RemoveActiveAssetLoader(this, true);
            } else {
                handleError();
            }
        }

        // AssetBundleの読み込みが終わったら呼ばれる
        private void OnHttpDoneCreateAssetBundle(IHttpData httpObj) {
            // An exception while creating the bundle request or registering the loader becomes a
            // finished, failed load.
            try {
                AssetBundleCreateRequest req = null;
                req = AssetBundle.CreateFromMemory(httpObj.Bytes);
                LoadObj = new ObjectAssetLoader(Name, req)
                .SetDoneDelegate(OnAssetLoadDone);

                // IsDone stays false until LoadObj calls OnAssetLoadDone, set above as its done
                // delegate.
                ResourceManager.RegistLoad(LoadObj);
            } catch (Exception) {
                IsDone = true;
                IsError = true;
                handleError();
            }
        }

        // AssetBundleじゃないものの読み込みが終わったら呼ばれる
        private void OnHttpDoneNoneCreateAssetBundle(IHttpData httpObj) {
            // The key is SaveDirectoryPath + "/" + Name, or just Name without a directory; e.g.
            // "json" and "a.txt" give "json/a.txt". Bytes are written only when both this loader
            // and the response allow saving.
            if (IsSavedStorage) {
                string filename;
                if (!string.IsNullOrEmpty(SaveDirectoryPath)) {
                    filename = SaveDirectoryPath + "/" + Name;
                }
                else {
                    filename = Name;
                }
                
                if (httpObj.IsSaveFile) {
                    StorageCache.cache.Regist(filename, Modified, httpObj.Bytes, 0);
                    StorageCache.cache.SaveList();
                }
            }

            IsDone         = true;
            asset          = httpObj.Bytes;
            texture        = httpObj.Image;
            isNotFound     = httpObj.IsNotFound;
            if(!string.IsNullOrEmpty(httpObj.Text)) {
                text = string.Copy(httpObj.Text);
            }
            HttpObj        = null;
        }

        // ダウンロードの進行状態が更新されたら呼ばれる
        private void OnHttpProgress(IHttpData httpObj) {
            // 未使用
        }

        // Resourceの読み込みが終わったら呼ばれる
        private void OnAssetLoadDone(object Obj) {
            try {
                IsDone = true;

                // Obj is the bundle produced by LoadObj, or null when it failed. On success the
                // downloaded bytes are cached with this loader's priority and the list file is
                // rewritten at once.
                AssetBundle ab = Obj as AssetBundle;
                if (ab != null) {
                    StorageCache.cache.Regist(Name, Modified, HttpObj.Bytes, priority);
                    StorageCache.cache.SaveList();
                    asset = Obj;

                } else {
                    asset = null;
                    IsError = true;
                    handleError();
                }
            } catch (Exception) {
                asset = null;
                handleError();
            }
        }

        public bool IsNotFound {
            get {
                return isNotFound;
            }
        }

        public object GetAsset {
            get {
                return asset;
            }
        }

        public Texture2D Image {
            get {
                return texture;
            }
        }

        public string Text {
            get {
                return text;
            }
        }

        public T GetAssetType<T>() where T : class {
            return asset as T;
        }

        public void CancelHttpRequest() {
            if (HttpObj != null) {
                Http.CancelRequest(HttpObj);
                HttpObj = null;
            }
        }

        protected internal HttpAssetLoader(string filename, string modified, Type type, int _priority = 1) {
            IsDone = false;
            IsError = false;
            HttpObj = null;
            LoadObj = null;
            Name = filename;
            Modified = modified;
            Type = type;
            priority = _priority;
            isNotFound = false;
        }
    }
}

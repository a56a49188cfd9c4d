using System;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Torteza.Resource;

namespace Torteza.Resource.AssetLoader {
    public class StreamingAssetLoader : IAssetLoader {
        //
        // メンバ
        //

        // 読み込みが終了したかどうか
        public bool IsDone {
            get {
                // Done covers the error case, where Obj stays null.
                return Obj != null || Done;
            }
        }

        public bool IsError {
            get;
            private set;
        }

        public string Name {
            get;
            private set;
        }

        private WWW assetWWW;

        private object Obj;

        private bool Done;

        public Texture2D Image {
            get {
                return null;
            }
        }

        public string Text {
            get {
                return null;
            }
        }

        public IHttpData HttpObj {
            get {
                return null;
            }
        }

        public bool IsNotFound {
            get {
                return false;
            }
        }

        // メモリ解放
        public void Destroy() {
            if (Obj is AssetBundle) {
                ResourceManager.UnuseAssetBundleWithUnload((AssetBundle)Obj, Name);
            }
            Obj = null;
        }

        // Request
        public void Request() {
            string path;
            // The path is the platform's streaming assets path joined with Name by a slash.
            string baseURL = UnityEngine.Application.streamingAssetsPath + "/" + Name;
            path = baseURL;
            assetWWW = new WWW(path);
        }

        // AssetBundleから読み込んだ場合はコールバックDelegateを登録しておくと読み込み終了時に呼ばれる
        public System.Action<object> DoneDelegate {
            get;
            set;
        }

        public StreamingAssetLoader SetDoneDelegate(System.Action<object> del) {
            DoneDelegate = del;
            return this;
        }

        protected internal void Process() {
            // Before Request has run, or after completion, assetWWW is null and this returns at
            // once.
            if (assetWWW != null && assetWWW.isDone) {
                // On error Obj stays null and IsError is set, but the loader still finishes and
                // calls the delegate with null.
                if (!string.IsNullOrEmpty(assetWWW.error)) {
                    IsError = true;
                }
                else {
                    // bundleファイルはAssetBundleを取得
                    if (Name.LastIndexOf(AppConfig.AssetBundleExtension) != -1) {
                        Obj = assetWWW.assetBundle;
                        ResourceManager.UseAssetBundle(Name, (AssetBundle)Obj);
                    }
                    // 他はbyteを取得
                    else {
                        Obj = assetWWW.bytes;
                    }
                }
                assetWWW.Dispose();
                assetWWW = null;
                Done = true;
                if (DoneDelegate != null) {
                    DoneDelegate(Obj);
                }
            }
        }

        public object GetAsset {
            get {
                return Obj;
            }
        }

        protected internal StreamingAssetLoader(string name) {
            Name = name;
            Obj = null;
            Done = false;
            DoneDelegate = null;
            IsError = false;
        }

        public void CancelHttpRequest() {
        }
    }
}

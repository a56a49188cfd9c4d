/*
 * Holds one object or asset bundle obtained in one of four ways: from an AssetBundleCreateRequest,
 * from a WWW download, or from an object or AssetBundle already in hand. The first two need
 * Process to be called repeatedly. Once the source finishes, Process records the bundle with
 * ResourceManager.UseAssetBundle, passes the result (null on failure) to DoneDelegate and marks
 * the loader done. Destroy is the counterpart that releases a held bundle through ResourceManager.
 */
using Torteza;
using System;
using Torteza.Net;
using UnityEngine;
using Torteza.Resource;

namespace Torteza.Resource.AssetLoader {
    //
    // Resouces(Web含む)からObjectの読み込み処理を行うクラス
    //
    // えくすてんしょんとかで利用するので、publicにしてあります
    public class ObjectAssetLoader : IAssetLoader {
        //
        // メンバ
        //

        // 直前のUnityBundle名。LoadPackageで必要な情報を保存しておく
        public static string LastUnityName = string.Empty;

        // 読み込みが終了したかどうか
        public bool IsDone {
            get {
                // True once an object is held or a pending source has finished, so a failed load
                // also counts as done. With the object constructor and a null object it never
                // becomes true.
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

        private AssetBundleCreateRequest Request;

        private object Obj;

        private WWW www;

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

        // AssetBundleから読み込んだ場合はコールバックDelegateを登録しておくと読み込み終了時に呼ばれる
        public System.Action<object> DoneDelegate {
            get;
            set;
        }

        public ObjectAssetLoader SetDoneDelegate(System.Action<object> del) {
            DoneDelegate = del;
            return this;
        }

        /// <summary>
        /// Exceptions thrown anywhere in here are caught and ignored, leaving the loader in
        /// whatever state it had reached.
        /// </summary>
        protected internal void Process() {
            try
            {
            if (Request != null) {
                if (Request.isDone) {
                    // LastUnityName holds this loader's name only while DoneDelegate runs and is
                    // reset to empty right after.
                    LastUnityName = Name;
                    Obj = Request.assetBundle;

                    if (Obj == null) {
                        IsError = true;
                        AppDebug.Log.Warning("ObjectAssetLoader::AssetBundle Null - " + Name);
                    }
                    else
                    {
                       ResourceManager.UseAssetBundle(Name, (AssetBundle) Obj);
                    }

                    if (DoneDelegate != null) {
                        DoneDelegate(Obj);
                    }
                    LastUnityName = string.Empty;
                    Request = null;
                    Done = true;
                }
            } else if (www != null) {
                if (www.isDone) {
                    // A WWW result counts as usable only with no error text and at least one byte.
                    // The delegate is called even on failure, with Obj null or not a bundle, and
                    // before the WWW is disposed.
                    if (string.IsNullOrEmpty(www.error) && www.bytes.Length > 0) {
                        Obj = www.assetBundle;

                        if (Obj as AssetBundle != null)
                        {
                               ResourceManager.UseAssetBundle(Name, (AssetBundle) Obj);
                        }
                        else
                        {
                           IsError = true;
                        }
                    }
                    else
                    {
                       IsError = true;
                    }
                    if (DoneDelegate != null) {
                        DoneDelegate(Obj);
                    }
                    Done = true;

                    www.Dispose();
                    www = null;
                }
            }
            }
            catch (Exception)
            {
            }
        }

        public object GetAsset {
            get {
                return Obj;
            }
        }

        protected internal ObjectAssetLoader(string name, AssetBundleCreateRequest request) {
            Request = request;
            www = null;
            Name = name;
            DoneDelegate = null;
            IsError = false;
        }

        protected internal ObjectAssetLoader(string name, WWW _www) {
            Request = null;
            www = _www;
            Name = name;
            DoneDelegate = null;
            IsError = false;
        }

        /// <summary>
        /// An argument statically typed as AssetBundle selects the overload below instead of this
        /// one.
        /// </summary>
        protected internal ObjectAssetLoader(string name, object obj) {
            Obj = obj;
            Name = name;
            DoneDelegate = null;
            IsError = false;
        }

        /// <summary>
        /// For an already loaded bundle the loader is done at once, and the bundle's use is
        /// recorded now to match the release in Destroy.
        /// </summary>
        protected internal ObjectAssetLoader(string name, AssetBundle obj) {
            Obj = obj;
            Name = name;
            DoneDelegate = null;
            IsError = false;
            Done = true;
            ResourceManager.UseAssetBundle(Name, obj);
        }

        public void CancelHttpRequest() {
        }
    }
}

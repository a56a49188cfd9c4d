using UnityEngine;
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections;

namespace Torteza.Net
{
	public class Http {
        public enum Methods
		{
			GET,
			POST
		}

		private class RetryInfo
		{
			/** タイムアウト時間(秒) */
			public int TimeOutSecond;
			/** 再試行するときのウエイト時間(秒) */
			public int RetryWaitSecond;
			/* リトライするごとにタイムアウト時間を足す(秒) */
			public int RetryTimeOutAddSecond;
			/* リトライする最大数 */
			public int RetryMax;
			/* リトライ回数に依存するかどうか */
			public bool IsMultRetryCount;

			public RetryInfo(int _timeOutSecond, int _retryWaitSecond, int _retryAddSecond, int _retryMax, bool _isMultRetryCount)
			{
				TimeOutSecond = _timeOutSecond;
				RetryWaitSecond = _retryWaitSecond;
				RetryTimeOutAddSecond = _retryAddSecond;
				RetryMax = _retryMax;
				IsMultRetryCount = _isMultRetryCount;
			}
		}

		public enum RetryMode
		{
			Normal,
			Long,
			Max
		}

		public static string LastUnity3DUrl = string.Empty;

		private static RetryMode currentRetryMode = RetryMode.Normal;

		private static RetryInfo[] retryInfos
			= new RetryInfo[]{
				new RetryInfo(10, 5, 0, 2, false),
				new RetryInfo(10, 5, 10, 2, true),
			}
			;

		public static void SetCurrentRetryMode(RetryMode mode)
		{
			currentRetryMode = mode;
			WebViewObject.SetRetryMode((int)currentRetryMode);
		}

		public static RetryMode GetCurrentRetryMode()
		{
			return currentRetryMode;
		}

		private  static float WAIT_START_SECONDS = 0.3f;

		private static List<HttpThread> HttpThreadList = new List<HttpThread>();

		private static object QueueLockObj = new object();
		private static Queue<HttpThread> HttpThreadQueue = new Queue<HttpThread>();

		private static int ParallelNum = 1;

		public static float WaitSeconds = 0;

		public static void Init()
		{
			Main.RegistProceses(Process);
		}

		public static void Dispose()
		{
			Main.DeleteProceses(Process);
		}

		public static void SetParallelCount(int count)
		{
			ParallelNum = count;
		}

		private static void AddThread(HttpThread _Thread)
		{
			lock(QueueLockObj) 
			{
				HttpThreadQueue.Enqueue(_Thread);
			}
		}

		public static bool Process()
		{
			if (HttpThreadList.Count < ParallelNum && HttpThreadQueue.Count > 0)
			{
				lock(QueueLockObj) 
				{
					for (int i = 0, max = Math.Min(ParallelNum - HttpThreadList.Count, HttpThreadQueue.Count); i < max; i++) 
					{
						HttpThreadList.Add (HttpThreadQueue.Dequeue ());
					}
				}
			}

			// 最初の Process だけウエイトを入れる
			float delaySeconds = 0f;
			foreach (var thread in HttpThreadList)
			{
				if (thread.IsFirstProcess) 
				{
					thread.DelaySeconds = delaySeconds;
					delaySeconds += WAIT_START_SECONDS;
				}

				thread.Process();
			}

			HttpThreadList.RemoveAll(
				(_Thread)=>{
					return _Thread.IsExit;
				}
			);

			return false;
		}

		private class HttpData : IHttpData
		{
			internal bool done;
			internal int progress;
			internal HttpStatus status;
			internal byte[] bytes;
			internal string errorString;
			internal string url;
			internal Texture2D image;
			internal string text;
			internal bool saveFile;
			internal bool isNotFound;

			public HttpData()
			{
				done = false;
				progress = 0;
				status = HttpStatus.NONE;
				bytes = null;
				url = string.Empty;
				image = null;
				text = string.Empty;
				saveFile = true;
				isNotFound = false;
			}

			public bool IsDone
			{
				get { return done; }
			}

			public int Progress
			{
				get { return progress; }
			}

			public HttpStatus Status
			{
				get { return status; }
			}

			public string ErrorString
			{
				get { return errorString; }
			}

			public byte[] Bytes
			{
				get { return bytes; }
			}

			public Texture2D Image
			{
				get { return image; }
			}

			public string Text
			{
				get { return text; }
			}

			public string Url
			{
				get { return url; }
			}

			public bool IsSaveFile
			{
				get { return saveFile; }
				set { saveFile = value; }
			}

			public bool IsNotFound
			{
				get { return isNotFound; }
				set { isNotFound = value; }
			}
		}

		private class HttpThread
		{
			internal HttpData Data;
			internal WWW www;
			internal string Url;
			internal WWWForm Form;
            internal Hashtable header;

			internal Thread Thread;

			private int MaxRetryCount;
			private int NowRetryCount;

			private System.Action<IHttpData> DoneCallback;
			private System.Action<IHttpData> ProgressCallback;
			private System.Action<IHttpData> ErrorCallback;

			private int beforeProgress;

			private DateTime createTime = DateTime.MinValue;
			private DateTime timeOutTime = DateTime.MaxValue;
			private DateTime retryStartTime = DateTime.MinValue;
			private DateTime wwwStartTime = DateTime.MaxValue;

			public bool IsFirstProcess = true;

			private RetryMode ThreadRetryMode;

			private float _DelaySeconds;
			public float DelaySeconds
			{
				get
				{
					return _DelaySeconds;
				}
				set
				{
					_DelaySeconds = value;
					startTime = DateTime.Now.AddSeconds(_DelaySeconds);
				}
			}
			private DateTime startTime = DateTime.MinValue;

			public bool IsExit
			{
				set;
				get;
			}

			private string mLastHttpProgressString = string.Empty;
			private int mLastHttpProgressStringCount;

			public HttpThread(string url, Http.Methods method, RetryMode mode) : this(url, method, null, mode, true)
			{
			}
		
			public HttpThread(string url, Http.Methods method, WWWForm form, RetryMode mode, bool isAutoRetry)
			{
				this.IsExit = false;
				this.Data = new HttpData();
				this.Url = url;
				this.Form = form;
				this.ThreadRetryMode = mode;

				this.NowRetryCount = 0;
				this.createTime = DateTime.Now;
				if (isAutoRetry)
				{
					this.MaxRetryCount = GetRetryMax();
				}
				else
				{
					this.MaxRetryCount = 0;
				}
					

				if (DrateDor.Controller.LoginID != null && Form != null)
				{
					// 独自認証用にログイン情報を渡す
					Form.AddField("x-opensocial-viewer-id", DrateDor.Controller.LoginID);
				}
			}

			public void SetCallbacks(System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
			{
				DoneCallback = done;
				ProgressCallback = progress;
				ErrorCallback = error;
			}

			internal void Start()
			{
				Http.AddThread(this);
			}

			internal void Process()
			{
				if (IsFirstProcess) {
					IsFirstProcess = false;
				}

				if (DateTime.Now < startTime) {
					return;
				}

				if (!IsExit && Run()) {
					IsExit = true;
					www = null;
				}
			}

			internal void Cancel()
			{
				if (!IsExit)
				{
					IsExit = true;

					DisposeWWW ();

					Data.status = HttpStatus.CANCEL;
					Data.done = true;
					if (ErrorCallback != null) {
						ErrorCallback(Data);
					}
				}
			}

			private void DisposeWWW()
			{
				if (www == null) {
					return;
				}

				if (www == imageFileNoneWWW) {
					return;
				}

				www.Dispose ();
				www = null;
			}

			private bool IsAssetBundleUrl()
			{
				if (!string.IsNullOrEmpty (Url) && Url.EndsWith (AppConfig.AssetBundleExtension)) {
					return true;
				}
				return false;
			}

			private string GetAssetBundleHashPath()
			{
				string ret = Url.Substring(Url.IndexOf(Application.unityVersion.Replace(".", "_")));

				return ret;
			}

			internal bool Run() {
				bool isExit = false;

				DateTime now = DateTime.Now;

				if (www == null)
				{
					// 再リクエストウエイト中で時間になっていなければスキップ
					if (NowRetryCount >= 1 && now < retryStartTime) {
						return false;
					}

					try 
					{
						WWWForm form = Form;
						if (form != null)
						{
							Hashtable headers = form.headers;
							byte[] data = form.data;
                            if (DrateDor.Controller.cookies == null)
                                DrateDor.Controller.cookies = string.Empty;

                            if (DrateDor.Controller.cookies.IndexOf("connect_app_id") < 0)
                            {
                                DrateDor.Controller.cookies = DrateDor.Controller.cookies + " connect_app_id=" + DrateDor.ConnectPlatform.GetConnectAppId() + ";"; ;
                            }

                            if (DrateDor.Controller.cookies.IndexOf("ea-version") < 0)
                            {
                                DrateDor.Controller.cookies = DrateDor.Controller.cookies + " ea-version=" + AppConfig.GetVersionName() + ";"; ;
                            }

                            if (DrateDor.Controller.cookies.IndexOf("device-os-version") < 0)
                            {
                                DrateDor.Controller.cookies = DrateDor.Controller.cookies + " device-os-version=" + NativeSystemInfo.DeviceOs + ";"; ;
                            }

                            if (DrateDor.Controller.cookies.IndexOf("device-model") < 0)
                            {
                                DrateDor.Controller.cookies = DrateDor.Controller.cookies + " device-model=" + SystemInfo.deviceModel + ";"; ;
                            }

                            if (!string.IsNullOrEmpty(DrateDor.Controller.cookies))
                            {
                                headers.Add("Cookie", DrateDor.Controller.cookies);
                            }
                            

                            www = new WWW(Url, data, headers);
						}
						else
						{
							www = new WWW(Url);
						}
						
						Data.url = Url;
						wwwStartTime = now;
						int timeOutSec = GetTimeOutSeconds ();
						timeOutTime = now.AddSeconds(timeOutSec);
						beforeProgress = 0;
						Data.progress = 0;
						Data.status = HttpStatus.COMMUNICATING;
					}
					catch (Exception e) 
					{
						Data.status = HttpStatus.ERROR_APP;
						Data.errorString = e.ToString ();
						Data.done = true;

						isExit = true;

						AppDebug.Log.Warning("Http www Exception url:" + Url + "\nerr:" + Data.errorString);
						if (ErrorCallback != null) {
							ErrorCallback(Data);
						}
					}
				}
				else 
				if (www.isDone)
				{
					string errorText = string.Empty;
					bool isRetry = false;
					HttpStatus status;

					//cookieのスナップショットをとる
					foreach(string key in www.responseHeaders.Keys)
					{
						if (key == "SET-COOKIE")
						{
							//チュートリアル終了フラグが立っていたら記録しておく
							if (0 <= www.responseHeaders[key].IndexOf("tutorialFinished=1"))
							{
								var lm = Gui.LayoutManager.GetInstance();
								lm.SetTutorialFinished(true);
							}
							//webviewでcookieでphpsessidを取得できないのでそれ用
							if (0 <= www.responseHeaders[key].IndexOf("PHPSESSID="))
							{
								DrateDor.Controller.cookiePhpSesIdAndroid = www.responseHeaders[key].Substring(0, www.responseHeaders[key].IndexOf("; ")+1);
							}

						}
					}
					

					if (!string.IsNullOrEmpty(www.error))
					{
						AppDebug.Log.Warning("WWW ERROR 1: " + www.error + " url:" + Url);
						status = HttpStatus.ERROR_SERVER;
						errorText = www.error;

						if (www.error.IndexOf("404") != -1 || www.error.IndexOf("FileNotFoundException") != -1)
						{
							Data.IsNotFound = true;

							if (Url.EndsWith(".png") || Url.EndsWith(".jpg"))
							{
								AppDebug.Log.Warning("[Http] FileNotFound - " + Url);
								Data.IsSaveFile = false;


								#if UNITY_EDITOR
								if (!www.url.StartsWith(Web.UrlManager.LocalUrl.GetFileNoneImageUrlBase()))
								{
									www = GetImageFileNoneWWW();
								}

								#else
								www = GetImageFileNoneWWW();
								#endif

								return isExit;
							}

							//リトライしない
							isRetry = false;

							Main.SendErrorLog(www.error + " - " + www.url, false);
						}
						else
						{
							isRetry = true;
						}
					}
					else
					if (www.bytes.Length == 0)
					{
						AppDebug.Log.Warning("WWW ERROR 2: " + www.error + " url:" + Url + " size:" + www.bytes.Length);
						status = HttpStatus.ERROR_ROUTE;
						errorText = www.error;
						isRetry = true;
					}
					else
					if (IsAssetBundleUrl())
					{
						Http.LastUnity3DUrl = string.Copy(Url);
						status = HttpStatus.OK;

						string assetHashPath = GetAssetBundleHashPath();
						bool isSameHash = Resource.ResourceManager.IsSameHash (assetHashPath, www.bytes);
						if (isSameHash)
						{
							status = HttpStatus.OK;
						}
						else
						{
							AppDebug.Log.Warning("[Http] Not Same Hash - " + assetHashPath);

							status = HttpStatus.ERROR_DAMAGE_FILE;
							errorText = "Not Same Hash - " + assetHashPath;
							isRetry = true;
						}

						Http.LastUnity3DUrl = string.Empty;


						Gui.LayoutManager.GetInstance().ClearWebCacheUrl(Url);

					}
					else
					{
						status = HttpStatus.OK; 
					}

					if (isRetry && MaxRetryCount > NowRetryCount) 
					{
						DisposeWWW ();

                        int waitSec = GetWaitSeconds();

                        retryStartTime = now.AddSeconds(waitSec);
						NowRetryCount++;
					}

					if (www != null)
					{
						Data.progress = 100;
						Data.status = status;
						Data.errorString = errorText;

						if (Data.status == HttpStatus.OK && www.bytes != null && www.bytes.Length > 0)
						{
							Data.bytes = new byte[www.bytes.Length];
							Array.Copy(www.bytes, Data.bytes, www.bytes.Length);
							if (!string.IsNullOrEmpty(www.text))
							{
								Data.text = string.Copy( www.text );
							}

							Texture2D tex = www.texture;
							if (tex != null)
							{
								Data.image = tex;
							}
						}
						Data.done = true;
						isExit = true;

						if (Data.status == HttpStatus.OK)
						{
							if (Http.GetCurrentRetryMode() != RetryMode.Normal) 
							{
								// 通信モードを戻すか
								TimeSpan span = now.Subtract(wwwStartTime);
								if (span.TotalSeconds < retryInfos[(int)RetryMode.Normal].TimeOutSecond) 
								{
									Http.SetCurrentRetryMode(RetryMode.Normal);
								}
							}

							if (DoneCallback != null) 
							{
								DoneCallback (Data);
							}
						}
						else
						{
							if (Data.status == HttpStatus.ERROR_DAMAGE_FILE)
							{
								Gui.LayoutManager.GetInstance().IsReloadUnityFileHash = true;
							}
							if (ErrorCallback != null) {
								ErrorCallback (Data);
							}
						}

						DisposeWWW ();
					}
				}
				else
				{
                    Data.progress = (int)(www.progress * 100);

					// なんか止まるので調査用
					string httpProgressString = Url;
					if (!mLastHttpProgressString.Equals (httpProgressString) || mLastHttpProgressStringCount >= 20) {
						mLastHttpProgressString = httpProgressString;
						mLastHttpProgressStringCount = 1;
					} else {
						mLastHttpProgressStringCount++;
					}

					if (ProgressCallback != null) 
					{
						ProgressCallback (Data);
					}

					if (Data.progress > beforeProgress) 
					{
						int timeOutSec = GetTimeOutSeconds ();
						timeOutTime = now.AddSeconds (timeOutSec);
						beforeProgress = Data.progress;
					}
					else 
						if (now > timeOutTime)					
						{
							if (MaxRetryCount > NowRetryCount) 
							{
								DisposeWWW ();

								int waitSec = GetWaitSeconds ();

							retryStartTime = now.AddSeconds (waitSec);
								NowRetryCount++;

								Resources.UnloadUnusedAssets ();
								Gui.LayoutManager.GetInstance ().ClearCacheWebView ();

								GC.Collect ();
							} else {
								Data.status = HttpStatus.ERROR_TIME_OUT;
								Data.done = true;
								isExit = true;

								if (ErrorCallback != null) {
									ErrorCallback (Data);
								}

								Http.SetCurrentRetryMode (RetryMode.Long);
							}
						}
				}

				return isExit;
			}


			private int GetTimeOutSeconds()
			{
				int ret = 10;
				if (retryInfos[(int)ThreadRetryMode].IsMultRetryCount) {
					ret = retryInfos[(int)ThreadRetryMode].TimeOutSecond + retryInfos[(int)ThreadRetryMode].RetryTimeOutAddSecond * NowRetryCount;
				} else {
					ret = retryInfos[(int)ThreadRetryMode].TimeOutSecond;
				}
				return ret;
			}


			private int GetWaitSeconds()
			{
				//リトライするごとに待機時間が伸びる
				int ret = 10;
				if (retryInfos[(int)ThreadRetryMode].IsMultRetryCount) {
					ret = retryInfos[(int)ThreadRetryMode].RetryWaitSecond * (NowRetryCount + 1);
				} else {
					ret = retryInfos[(int)ThreadRetryMode].RetryWaitSecond;
				}
				return ret;
			}

			private int GetRetryMax()
			{
				int ret = retryInfos[(int)ThreadRetryMode].RetryMax;
				return ret;
			}

			private static WWW imageFileNoneWWW = null;
			private static WWW GetImageFileNoneWWW()
			{
				if (imageFileNoneWWW == null)
				{
					string url = Web.LocalUrl.GetFileNoneImageUrl();

					imageFileNoneWWW = new WWW(url);
				}
				return imageFileNoneWWW;
			}

			private static bool IsSameImageFileNoneURL(string url)
			{
				string targetUrl = Web.LocalUrl.GetFileNoneImageUrl();
				return targetUrl.Equals(url);
			}
		}

		public static IHttpData Request(string url)
		{
			return Http.Request(url, null, null, null, null);
		}

		public static IHttpData Request(string url, Dictionary<string, object> getParams)
		{
			return Http.Request(url, getParams, null, null, null, null, true);
		}

		public static IHttpData Request(string url, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
		{
			return Http.Request(url, null, null, done, progress, error, true);

		}

		public static IHttpData Request(string url, Dictionary<string, object> getParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
		{
			return Http.Request(url, Methods.GET, getParams, null, done, progress, error, true);
		}

		public static IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams)
		{
			return Http.Request(url, Methods.POST, getParams, postParams, null, null, null, true);
		}

		public static IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error, bool isAutoRetry = true)
		{
			return Http.Request(url, Methods.POST, getParams, postParams, done, progress, error, isAutoRetry);
		}

		private static IHttpData Request(string url, Methods method, Dictionary<string, object> getParams, Dictionary<string, object> postParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error, bool isAutoRetry)
		{

			// GET パラメータをURL に付与
			string insertGetParams = DictionaryToStringParam(getParams);
			if (insertGetParams.Length > 0)
			{
				if (url.IndexOf('?') >= 0)
				{
					url += '&' + insertGetParams;
				}
				else
				{
					url += '?' + insertGetParams;
				}
			}

			// HTTPリクエスト
			RetryMode mode = GetCurrentRetryMode();

			WWWForm form = null;
			if (postParams != null
				&& postParams.Keys.Count > 0)
			{
				form = DictionaryToWWWForm(form, postParams);
			}

			HttpThread thread = new HttpThread(url, method, form, mode, isAutoRetry);

			thread.SetCallbacks(done, progress, error);

			thread.Start();

			return thread.Data;
		}

		private static WWWForm DictionaryToWWWForm(WWWForm Form, Dictionary<string, object> postParams)
		{
			if (postParams != null)
			{
				Form = new WWWForm();
				foreach(var kvp in postParams)
				{
					string key = kvp.Key;

					if (kvp.Value is int)
					{
						int val = (int)kvp.Value;
						Form.AddField(key, val);
					}
					else
					if (kvp.Value is string)
					{
						string val = kvp.Value as string;
						Form.AddField(key, val);
					}
					else
					if (kvp.Value is byte[])
					{
						byte[] val = kvp.Value as byte[];
						Form.AddBinaryData(key, val);
					}
					else
					if (kvp.Value is List<string>)
					{
						// String リストは ["a","b","c"] のように格納する
						string listValue = "[";
						foreach(string v in (List<string>)kvp.Value)
						{
							listValue += v + ",";
						}
						if (listValue.EndsWith(","))
						{
							listValue = listValue.Substring(0, listValue.Length-1);
						}
						listValue += "]";

						Form.AddField(key, listValue);
					}
					else
					if (kvp.Value is JSONObject)
					{
						string listValue = ((JSONObject)kvp.Value).ToString();
						if (!listValue.StartsWith("{"))
						{
							listValue = "{" + listValue;
						}
						if (!listValue.EndsWith("}"))
						{
							listValue = listValue + "}";
						}
						
						Form.AddField(key, listValue);
					}
					else
					{
						// キャストエラーに関しては、リクエスト時にされたいないが問題ない
						continue;
					}
				}
			}
			return Form;
		}

		private static string DictionaryToStringParam(Dictionary<string, object> getParams)
		{
			string ret = string.Empty;
			if (getParams != null)
			{
				foreach(var kvp in getParams)
				{
					string key = kvp.Key;
					string value = string.Empty;

					if (kvp.Value is int)
					{
						value = ((int)kvp.Value).ToString();
					}
					else
					if (kvp.Value is string)
					{
						value = kvp.Value as string;
					}
					else
					{
						// キャストエラーに関しては、リクエスト時にされたいないが問題ない
						continue;
					}

					if (ret.Length > 0)
					{
						ret += "&";
					}
					ret += key + "=" + value;
				}
			}
			return ret;
		}

		public static void CancelRequest(IHttpData data)
		{
			foreach(var t in HttpThreadQueue)
			{
				if (t.Data.Equals(data)) {
					t.Cancel();
					break;
				}
			}
			foreach(var t in HttpThreadList)
			{
				if (t.Data.Equals(data)) {
					t.Cancel();
					break;
				}
			}
		}

		private static bool isPlayingAllCancel = false;
		public static void CancelAllRequest()
		{
			if (isPlayingAllCancel) {
				return;
			}
			isPlayingAllCancel = true;

			foreach(var t in HttpThreadQueue)
			{
				t.Cancel();
			}
			foreach(var t in HttpThreadList)
			{
				t.Cancel();
			}


			isPlayingAllCancel = false;
		}
	}
}

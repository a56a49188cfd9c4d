using UnityEngine;
using Torteza.Net;

public class AppRemoteNotification : MonoBehaviour
{
	private bool registRemote = false;
	private bool isConnectLogined = false;

	private static AppRemoteNotification instance = null;

	private ApiConnect notificationConnect;

	private string unityObjectName = "Notification";

	private AndroidJavaObject javaObj;
	private string androidClassName = "jp.co.torteza.ea001.gp.free.GpFreeGCMNotification";

    private string deviceTokenString = string.Empty;

	public static AppRemoteNotification GetInstance()
	{
		return instance;
	}

	public void Restart()
	{
		registRemote = false;
		isConnectLogined = false;
        deviceTokenString = string.Empty;
	}

	void Start()
	{
		notificationConnect = new ApiConnect();

		#if UNITY_ANDROID
		javaObj = new AndroidJavaObject(androidClassName);

		deviceTokenString = javaObj.Call<string>("Initialize", unityObjectName);
		if (deviceTokenString != null && !deviceTokenString.Equals(string.Empty)) {
			registRemote = true;
		}
		#endif

		instance = this;
	}

	void SendDeviceTokenToConnect(string token)
	{
		notificationConnect.Init (Web.ApiUrl.API_ID.CONNECT_REGIST_NOTIFICATION, true, true);
		notificationConnect.SetConnectApiMode(true);
		notificationConnect.AddPostParam ("device_type", "1");
		notificationConnect.AddPostParam ("device_id", deviceTokenString);
		notificationConnect.AddPostParam ("connect_app_id", DrateDor.ConnectPlatform.GetConnectAppId().ToString());
		notificationConnect.AddPostParam ("connect_session_id", DrateDor.Controller.ConnectSessionID);
		#if UNITY_IPHONE
		notificationConnect.AddPostParam ("device_app_id", "2");
		#endif
		notificationConnect.AddPostParam ("lang", NativeSystemInfo.Locale);
		notificationConnect.Start();
	}

	void SendPushIDToConnect(string pushId)
	{
		notificationConnect.Init (Web.ApiUrl.API_ID.CONNECT_TOUCH_NOTIFICATION, true, true);
		notificationConnect.SetConnectApiMode(true);
		notificationConnect.AddGetParam ("push_id", pushId);
		notificationConnect.AddPostParam ("connect_app_id", DrateDor.ConnectPlatform.GetConnectAppId().ToString());
		notificationConnect.AddPostParam ("lang", NativeSystemInfo.Locale);
		notificationConnect.AddPostParam ("term_id", deviceTokenString);
		#if UNITY_IPHONE
		notificationConnect.AddPostParam ("device_app_id", "2");
		#endif
		notificationConnect.AddPostParam ("connect_session_id", DrateDor.Controller.ConnectSessionID);
		notificationConnect.Start();
	}

	void UpdateRegistProcessForiOS()
	{
#if UNITY_IPHONE
		if (registRemote) return;

		string str = iPhoneIOWrapper._IosPollRegist();
		if (!str.Equals (string.Empty)) 
		{
			deviceTokenString = str;
			registRemote = true;
		}
#endif 
	}

	void UpdateSendTokenProcess()
	{
		if (registRemote && (!isConnectLogined) && DrateDor.Controller.CheckLogin())
		{
			SendDeviceTokenToConnect(deviceTokenString);
			isConnectLogined = true;
		}
	}

	void UpdateReceiveProcessForiOS()
	{
#if UNITY_IPHONE
		string id = iPhoneIOWrapper._IosPollReceive();
#endif
	}

	void UpdateReceiveProcessForAndroid()
	{
		if (registRemote 
			&& DrateDor.Controller.CheckLogin()
			&& javaObj.Call<bool>("HasPushID")) 
		{
			string pushId = javaObj.Call<string>("GetPushID");
			SendPushIDToConnect(pushId);
			javaObj.Call("ClearPushID");
		}
	}

	void UpdateReceiveProcess()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) 
		{
			UpdateReceiveProcessForiOS();
		}
		else if (Application.platform == RuntimePlatform.Android) 
		{
			UpdateReceiveProcessForAndroid();
		}
	}

	void Update()
	{
		UpdateRegistProcessForiOS();
		UpdateSendTokenProcess();
		UpdateReceiveProcess();
		if(NativeSystemInfo.GetBadgeNumber() != 0) NativeSystemInfo.SetBadgeNumber(0);
	}

	public void registered (string message)
	{
		deviceTokenString = message;
		registRemote = true;
	}
	
	public void unregistered (string message)
	{
		deviceTokenString = string.Empty;
		registRemote = false;
	}
	
	public void receiveMessage (string message)
	{	
	}
	
	public void receiveError (string message)
	{
	}
}

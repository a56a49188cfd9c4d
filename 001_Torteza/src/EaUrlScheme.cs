/*
 * Lazily creates a single component on a new GameObject that opens another app through its URL
 * scheme after the server grants a boot reward, or else loads a web page. ExecuteBootPoint starts
 * the request and enters the wait state. Update then polls ProcessGrantBootPoint each frame, which
 * opens the stored scheme once the response reports success.
 */
using UnityEngine;
using System.Collections;
using Torteza.Net;

public class EaUrlScheme : MonoBehaviour
{
	private enum State
	{
		None,
		WaitGrantPoint,		// 獲得ポイント取得中
	}
	
	private static EaUrlScheme instance = null;
	
	private Gui.LayoutManager lm;
	private ApiConnect api = null;
	private State state;
	
	private string urlScheme;
	
	public static EaUrlScheme GetInstance()
	{
		if (instance == null)	
		{
			var go = new GameObject();
			instance = go.AddComponent<EaUrlScheme>();
			instance.Initialize();
		}
		return instance;
	}
	
	public void Initialize()
	{
		lm = Gui.LayoutManager.GetInstance();
		api = new ApiConnect();
		
		state = State.None;
	}
	
	public void Open(string scheme)
	{
		lm.OpenUrlScheme(scheme);
	}
	
	public void ExecuteBootPoint(string appName, string scheme, string url)
	{
		// When the scheme cannot be opened no request is sent, and a null or empty fallback url
		// leaves the screen unchanged.
		if(lm.CanUrlScheme(scheme))
		{
			api.Init(Web.ApiUrl.API_ID.CAMPAIGN_APP_BOOT_POINT, true, true, false);
			api.AddPostParam("app_name", appName);
			api.Start();
			
			urlScheme = scheme;
			state = State.WaitGrantPoint;
		}
		else
		{
			if(string.IsNullOrEmpty(url) == false)
			{
				lm.LoadMain(url);
			}
		}
	}
	
	private void ProcessGrantBootPoint()
	{
		if(api.IsDone)
		{
			// Cleared as soon as the request finishes, so a response that does not parse or lacks
			// resultCode also stops the polling.
			state = State.None;
			System.Collections.IDictionary json = MiniJSON.Json.Deserialize(api.ResponseJson) as System.Collections.IDictionary;
			
			if(json != null && json.Contains("resultCode"))
			{
				int resultCode = int.Parse(json["resultCode"].ToString());
				
				// The app is opened only when resultCode is 1 and isSuccess is 1;
				// any other finished response ends the polling without opening it.
				if(resultCode == 1)
				{
					int isSuccess = int.Parse(json["isSuccess"].ToString());
					
					if(isSuccess == 1)
					{
						Open(urlScheme);
					}
					else
					{
					
					}
						
					state = State.None;
				}
			}
		}
	}
	
	#region Unity delegates
	private void Update()
	{
		switch(state)
		{
			case State.None: { break; }
			
			case State.WaitGrantPoint:
			{
				ProcessGrantBootPoint();
				break;
			}
		}
	}
	#endregion
}

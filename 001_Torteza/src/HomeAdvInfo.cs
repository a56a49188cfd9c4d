using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;

/// <summary>
/// ホームADV表示情報.
/// An intro script of the homes (HomeAdvSystem): the JSON file "adv_<pattern>.json" of the
/// home's directory (json/native-home, json/boot-camp when none is set), read from the cache or
/// downloaded first. The file holds "isEnabledClose" (1: the talk can be closed) and the
/// messages "message1", "message2", ... (reading stops at the first gap), each read by
/// HomeAdvMessageInfo.
/// </summary>
public class HomeAdvInfo
{
	private const string DEFAULT_JSON_DIRECTORY = "json/boot-camp";
	private const string LOCAL_SAMPLE_PATH = "text/home-adv-sample";

	public List<HomeAdvMessageInfo> messageList = new List<HomeAdvMessageInfo>();

	private IAssetLoader loader = null;
	private string filePath = string.Empty;
	private bool isError = false;

	public bool IsEnabledClose { get; private set; }

	/// <summary>
	/// True once the file is read (or failed); polling it finishes a download.
	/// </summary>
	public bool IsDone
	{
		get
		{
			if (loader != null && loader.IsDone)
			{
				if (loader.IsError)
				{
					isError = true;
				}
				else if (ResourceManager.ExitsCache(filePath))
				{
					ParseText(System.Text.Encoding.UTF8.GetString(ResourceManager.LoadCache(filePath)));
				}
				else
				{
					// Not stored in the cache: the text as it came.
					ParseText(loader.Text);
				}
				ResourceManager.RemoveActiveAssetLoader(loader, false);
				loader = null;
			}
			return (loader == null);
		}
	}

	public bool IsError
	{
		get { return isError; }
	}

	public void LoadAsset(int pattern, string jsonDirPath)
	{
		Clear();
		string directory = string.IsNullOrEmpty(jsonDirPath) ? DEFAULT_JSON_DIRECTORY : jsonDirPath;
		filePath = directory + "/adv_" + pattern + ".json";
		if (ResourceManager.ExitsCache(filePath))
		{
			ParseText(System.Text.Encoding.UTF8.GetString(ResourceManager.LoadCache(filePath)));
		}
		else
		{
			loader = ResourceManager.LoadWebContentsDownload(filePath, string.Empty);
		}
	}

	/// <summary>
	/// The sample built into the app (a text resource); with none there are no messages.
	/// </summary>
	public void LoadLocalSample()
	{
		Clear();
		TextAsset sample = Resources.Load(LOCAL_SAMPLE_PATH) as TextAsset;
		if (sample != null)
		{
			ParseText(sample.text);
		}
	}

	private void Clear()
	{
		if (loader != null)
		{
			ResourceManager.RemoveActiveAssetLoader(loader, false);
			loader = null;
		}
		messageList.Clear();
		IsEnabledClose = false;
		isError = false;
	}

	private void ParseText(string json)
	{
		IDictionary dic = MiniJSON.Json.Deserialize(json) as IDictionary;
		if (dic == null)
		{
			AppDebug.Log.Warning("[HomeAdvInfo] json parse miss - " + filePath);
			isError = true;
			return;
		}
		MiniJSONWrapper wrap = new MiniJSONWrapper(dic);
		IsEnabledClose = wrap.GetBoolFromInt("isEnabledClose", false);
		for (int i = 1; ; i++)
		{
			IDictionary messageJson = wrap.GetJsonDictionary("message" + i);
			if (messageJson == null)
			{
				break;
			}
			HomeAdvMessageInfo message = new HomeAdvMessageInfo();
			message.Parse(messageJson);
			messageList.Add(message);
		}
	}
}

/*
 * Wraps a dictionary parsed by MiniJSON and exposes typed getters that return a caller default
 * when a key is absent or its value does not parse. Each getter turns the value into text with
 * Convert.ToString and then runs TryParse, so a number stored as a JSON string reads the same as a
 * JSON number. Nested objects come back as a raw IDictionary, as a new wrapper over the same
 * dictionary, or as a JSONObject cached per key. Only ContainsKey tolerates a null dictionary, and
 * a failed parse leaves it null, so IsError should be checked before any other getter is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>------------------------------------------
/// Api(Application Programming Interface) 含んだ
/// データHolder
/// </summary>
public class MiniJSONWrapper : BaseJsonWrapper
{
	private	bool	isError;

	private IDictionary dic;

	/// <summary>
	/// The json object dic.Api用
	/// </summary>
	private Dictionary<string, JSONObject> jsonObjDic = new Dictionary<string, JSONObject>(); 

	/// <summary>--------------------
	/// 文字列からコンストラクト
	/// </summary>
	/// <param name="_string"></param>
	public MiniJSONWrapper(string _string)
	{
		// The as cast also yields null when the top level is not an object, for example an array,
		// and that case sets the error flag too.
		dic = MiniJSON.Json.Deserialize(_string) as IDictionary;

		// 決まったオブジェクト以外は 弾く
		if (dic == null)
		{
			AppDebug.Log.Warning("json pars miss - " + _string);
			isError = true;
		}
	}

	/// <summary>--------------------
	/// パーサー した辞書から構築
	/// </summary>
	public MiniJSONWrapper(IDictionary _dic)
	{
		dic  = _dic;
	}

	/// <summary>
	/// 現在、HolderしているJsonオブジェクトを取得
	/// </summary>
	/// <returns></returns>
	public IDictionary GetCurrentJsonObject()
	{
		return dic;
	}


	/// <summary>
	/// 不正なデータだったら、true
	/// </summary>
	/// <returns><c>true</c>, if error was ised, <c>false</c> otherwise.</returns>
	public override bool IsError()
	{
		return isError;
	}

	/// <summary>Print要求
	/// </summary>
	public override string Print()
	{
		return string.Empty;
	}

	/// <summary>
	/// 保持しているキーを全部取得する
	/// </summary>
	/// <returns></returns>
	public override ICollection GetKeys()
	{
		return dic.Keys;
	}

	public override bool ContainsKey(string key)
	{
		if (dic == null) return false;

		return dic.Contains(key);
	}

	/// <summary> bool
	/// </summary>
	public override bool GetBool(string key, bool defaultValue = false)
	{
		if (dic.Contains(key))
		{
			bool outBool = false;
			// bool.TryParse accepts only the text True or False in any case, so a stored 1 falls
			// back to the default; GetBoolFromInt handles that form.
			if (bool.TryParse(Convert.ToString(dic[key]), out outBool))
			{
				return outBool;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	/// <summary> intでboolを扱っているKeyがあるので
	/// </summary>
	public override bool GetBoolFromInt(string key, bool defaultValue)
	{
		if (dic.Contains(key))
		{
			int outInt = 0;
			if (int.TryParse(Convert.ToString(dic[key]), out outInt))
			{
				// Any nonzero integer counts as true, negatives included; for example, "2" gives
				// true and "0" gives false.
				if (outInt == 0)
				{
					return false;
				} else {
					return true;
				}
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}
		
	public override int GetInt(string key, int defaultValue = 0)
	{
		if (dic.Contains(key))
		{
			int outInt = 0;
			// A fractional value such as 3.5 becomes the text "3.5", which int.TryParse rejects,
			// so the default is returned and the value is not truncated.
			if (int.TryParse(Convert.ToString(dic[key]), out outInt))
			{
				return outInt;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	public override long GetLong(string key, long defaultValue = 0)
	{
		if (dic.Contains(key))
		{
			long outLong = 0;
			if (long.TryParse(Convert.ToString(dic[key]), out outLong))
			{
				return outLong;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	public override ulong GetUlong(string key, ulong defaultValue = 0)
	{
		if (dic.Contains(key))
		{
			ulong outLong = 0;
			// A negative value fails ulong.TryParse and returns the default.
			if (ulong.TryParse(Convert.ToString(dic[key]), out outLong))
			{
				return outLong;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	/// <summary>StringになっているULongデータがあるので
	/// </summary>
	public override ulong GetUlongFromString(string key, ulong defaultValue = 0)
	{
		if (dic.Contains(key))
		{
			ulong outLong = 0;
			if (ulong.TryParse(Convert.ToString(dic[key]), out outLong))
			{
				return outLong;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	/// <summary> float
	/// </summary>
	public override float GetFloat(string key, float defaultValue = 0)
	{
		if (dic.Contains(key))
		{
			float outFLOAT = 0;
			if (float.TryParse(Convert.ToString(dic[key]), out outFLOAT))
			{
				return outFLOAT;
			} else {
				return defaultValue;
			}
		} else {
			return defaultValue;
		}
	}

	/// <summary> IDictionary(下階層のJson)
	/// </summary>
	public IDictionary GetJsonDictionary(string key)
	{
		if (dic.Contains(key))
		{
			// Returns null both when the key is missing and when its value is not an object.
			IDictionary outJson = dic[key] as IDictionary;
			return outJson;

		}
		return null;
	}

	/// <summary>Json書式(Dictionary)を解析して
	/// 構築した
	/// IJsonWrapperを返す
	/// Api用
	/// </summary>
	public override JSONObject GetJsonObject(string key)
	{
		JSONObject outJsonWrapper = null;
		IDictionary tempDic = GetJsonDictionary(key);
		if(tempDic != null)
		{
			// The cache is keyed only by name, so the first JSONObject built for a key is returned
			// again even if the underlying dictionary changes later. A new one is made by
			// serializing the nested dictionary back to text and parsing that text.
			if (jsonObjDic.ContainsKey(key))
			{
				outJsonWrapper = jsonObjDic[key];
			}
			else
			{
				string tempString = MiniJSON.Json.Serialize(tempDic);
				outJsonWrapper = new JSONObject(tempString, -2, false, false);
				jsonObjDic.Add(key, outJsonWrapper);
			}
		}
		return outJsonWrapper;
	}

	/// <summary>Json書式を解析して
	/// 構築した
	/// IJsonWrapperを返す
	/// </summary>
	public MiniJSONWrapper GetJsonWrapper(string key)
	{
		MiniJSONWrapper outJsonWrapper = null;
		if (dic.Contains(key))
		{
			IDictionary tempDic = dic[key] as IDictionary;
			if(tempDic != null)
			{
				// The new wrapper holds the same nested dictionary instance, so edits through
				// either wrapper are visible in both. Unlike GetJsonObject, this method caches
				// nothing and builds a new wrapper on every call.
				outJsonWrapper = new MiniJSONWrapper(tempDic);
			}
		}
		return outJsonWrapper;
	}

	public override IList GetArray(string key)
	{
		if (dic.Contains(key))
		{
			IList outList = dic[key] as IList;
			if (outList != null)
			{
				return outList;
			} else {
				return null;
			}
		} else {
			return null;
		}
	}

	public override T GetEnum<T>(string key, T defaultValue)
	{
		if(string.IsNullOrEmpty(key))
		{
			AppDebug.Log.Warning("[MiniJSONWrapper] Parse Key Null! - " + key);
			return defaultValue;
		}

		if (dic.Contains(key))
		{
			string enumNameString = dic[key].ToString();
			// Enum.Parse is case-sensitive here and throws ArgumentException when the text matches
			// no member name or number. A null value throws at ToString.
			return (T)Enum.Parse(typeof(T), enumNameString);
		} else {
			return defaultValue;
		}
	}

	/// <summary>-------------------------
	/// Get string.
	/// </summary>
	/// <param name="key">Key.</param>
	public override string GetString(string key)
	{
		if (dic.Contains(key))
		{
			return Convert.ToString(dic[key]);
		}
		// A missing key gives an empty string, because this overload has no default parameter.
		return string.Empty;
	}

	public override string GetUrlEncodeString(string key,string defaultValue = "")
	{
		if (dic.Contains(key))
		{
			string value = Convert.ToString(dic[key]);
			// The stored text is URL-decoded; for example, %20 becomes a space.
			return WWW.UnEscapeURL(value);
		}
		return defaultValue;
	}


	public override string GetUnicodeString(string key, string defaultValue = "")
	{
		// defaultValue is ignored, so a missing key yields an empty string through GetString.
		return GetString(key);
	}

	public override string ToJsonString(string key)
	{
		// Builds a one-entry object as text; for example, key a with value 1 gives {"a":1}.
		string jsonString = "{\"" + key + "\":" + MiniJSON.Json.Serialize(dic[key]) + "}";
		return jsonString;
	}

}

/*
 * Declares an abstract read-only accessor over a keyed JSON value. Subclasses decide how each
 * typed getter converts a stored value and when to fall back to the supplied default. Callers can
 * check ContainsKey and IsError before reading. The class holds no state and fixes no order of
 * calls, so all behaviour lives in the derived types.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class BaseJsonWrapper 
{
	public abstract bool IsError();
	
	public abstract string Print();
	
	public abstract ICollection GetKeys();
	
	public abstract bool ContainsKey(string key);
	
	public abstract bool GetBool(string key, bool defaultValue = false);

	public abstract bool GetBoolFromInt(string key, bool defaultValue);

	public abstract int GetInt(string key, int defaultValue = 0);
	
	public abstract long GetLong(string key, long defaultValue = 0);

	public abstract ulong GetUlong(string key, ulong defaultValue = 0);

	public abstract ulong GetUlongFromString(string key, ulong defaultValue = 0);
	
	public abstract float GetFloat(string key, float defaultValue = 0.0f);
	
	public abstract IList GetArray(string key);

	public abstract T GetEnum<T>(string key,T defaultValue);
	
	public abstract string GetString(string key);

	public abstract string GetUrlEncodeString(string key, string defaultValue = "");
	public abstract string GetUnicodeString(string key, string defaultValue = "");
	
	public abstract string ToJsonString(string key);
	
	public abstract JSONObject GetJsonObject(string key);
}

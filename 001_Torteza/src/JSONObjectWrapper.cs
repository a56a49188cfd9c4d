/*
 * Wraps one JSONObject node behind the BaseJsonWrapper overrides so callers read typed fields by
 * key, each getter falling back to a default when the key is absent. Most numeric getters try the
 * node's string form first and then its numeric n value, so a value sent as "12" or as 12 reads
 * the same. Nested objects come back either raw through GetJsonObject or wrapped again by
 * GetJsonWrapper, letting callers walk a tree one wrapper per level. ConvertUnicode decodes JSON
 * backslash escapes for GetUnicodeString.
 */
using UnityEngine;
using System.Collections;


public class JSONObjectWrapper : BaseJsonWrapper
{
    /// <summary>
    /// The wrapped node, set once by the constructor and read by the key-based accessors.
    /// </summary>
    JSONObject obj;
    private bool isError = false;

    public JSONObjectWrapper( JSONObject _obj )
    {
        obj = _obj;
    }

    public JSONObject GetCurrentJsonObject()
    {
        return obj;
    }

    public override bool IsError()
    {
        return isError;
    }

    public override string Print()
    {
        return obj.Print( false );
    }
    public override ICollection GetKeys()
    {
        return obj.keys;
    }

    public override bool ContainsKey( string key )
    {
        if( obj == null )
            return false;

        return obj.HasField(key);
    }

    /// <summary>
    /// True only when the child node carries at least one key, so a present but empty object such
    /// as {} or a child whose keys collection is null returns false.
    /// </summary>
    public bool ContainsKeyWithData( string key )
    {
        if (ContainsKey(key) == true)
        {
            JSONObject jsonData = obj.GetField(key);
            if( jsonData != null && jsonData.keys != null && jsonData.keys.Count > 0 )
                return true;
        }

        return false;
    }

    public override bool GetBool( string key, bool defaultValue = false )
    {
        if( obj.HasField( key ) )
        {
            return obj.GetField( key ).b;
        }
        return defaultValue;
    }

    /// <summary>
    /// Only an integer value of exactly 1 reads as true; once the key exists, 0, 2 or any other
    /// value gives false, never defaultValue.
    /// </summary>
    public override bool GetBoolFromInt(string key, bool defaultValue)
    {
        if (obj.HasField(key))
        {
            int result = GetInt( key );
            return result == 1 ? true : false;
        }
        return defaultValue;
    }

    /// <summary>
    /// Prefers the field's string text so quoted numbers parse, e.g. "42" gives 42; with no text,
    /// or text int.TryParse rejects, the numeric n is cast, which truncates toward zero, so 7.9
    /// gives 7.
    /// </summary>
    public override int GetInt( string key, int defaultValue = 0 )
    {
        if( obj.HasField( key ) ) 
        {
            if (string.IsNullOrEmpty(obj.GetField( key ).str))
            {
                return ( int )obj.GetField( key ).n;
            }

            int result = 0;
            if (int.TryParse(obj.GetField(key).str, out result))
            {
                return result;
            }

            return ( int )obj.GetField( key ).n;
        }
        return defaultValue;
    }

    /// <summary>
    /// Reads only through GetString, so a field stored as a plain number with empty str returns
    /// defaultValue rather than its value; defaultValue is also returned when the text fails
    /// int.TryParse.
    /// </summary>
    public int GetIntFormString( string key, int defaultValue = 0 )
    {
        string text = GetString( key );
        if( string.IsNullOrEmpty( text ) == true )
            return defaultValue;

        int result = defaultValue;
        if( int.TryParse( text, out result ) == true )
            return result;

        return defaultValue;
    }

    /// <summary>
    /// Unlike GetInt and GetUlong, this never parses the string form; only the numeric n is cast.
    /// </summary>
    public override long GetLong( string key, long defaultValue = 0 )
    {
        if( obj.HasField( key ) )
        {
            return ( long )obj.GetField( key ).n;
        }
        return defaultValue;
    }

    /// <summary>
    /// Same order as GetInt: parse the string text with ulong.TryParse first, otherwise cast n.
    /// </summary>
    public override ulong GetUlong( string key, ulong defaultValue = 0 )
    {
        if( obj.HasField( key ) )
        {
            if (string.IsNullOrEmpty(obj.GetField(key).str))
            {
                return (ulong)obj.GetField(key).n;
            }

            ulong result = 0;
            if (ulong.TryParse(obj.GetField(key).str, out result))
            {
                return result;
            }

            return ( ulong )obj.GetField( key ).n;
        }
        return defaultValue;
    }
    public override ulong GetUlongFromString( string key, ulong defaultValue = 0)
    {
        ulong result = defaultValue;

        if (obj.HasField(key))
        {
            string text = GetString(key);
            if (ulong.TryParse(text, out result))
                return result;

            // ulong.TryParse sets result to 0 on failure, so the default is restored here; a
            // missing key keeps the initial defaultValue.
            result = defaultValue;
        }

        return result;
    }
    /// <summary>
    /// Same string-first, then n, order as GetInt, using float.TryParse, which follows the current
    /// culture's number format.
    /// </summary>
    public override float GetFloat( string key, float defaultValue = 0 )
    {
        if( obj.HasField( key ) )
        {
            if (string.IsNullOrEmpty(obj.GetField(key).str))
            {
                return (float)obj.GetField(key).n;
            }

            float result = 0;
            if (float.TryParse(obj.GetField(key).str, out result))
            {
                return result;
            }

            return ( float )obj.GetField( key ).n;
        }
        return defaultValue;
    }

    public override JSONObject GetJsonObject( string key )
    {
        if( obj.HasField( key ) )
        {
            JSONObject temp = obj.GetField( key );
            // A child with no keys collection is reported as null, so only nodes that have keys
            // are returned; GetJsonWrapper relies on that null to skip wrapping.
            if( temp.keys == null )
            {
                return null;
            }
            else
                return temp;
        }

        return null;
    }

    public JSONObjectWrapper GetJsonWrapper( string key )
    {
        if( obj.HasField( key ) )
        {
            // Wraps the child in a fresh wrapper so nested reads use the same defaults; null means
            // missing or keyless.
            JSONObject temp = GetJsonObject( key );
            if( temp != null )
            {
                return new JSONObjectWrapper( temp );
            }
        }
        
        return null;
    }

    public override IList GetArray( string key )
    {
        if( obj.HasField( key ) )
        {
            JSONObject temp = obj.GetField( key );
            // Returns the node's list only when IsArray holds; a missing key and a non-array value
            // both give null, so callers must null-check.
            if( temp.IsArray == true )
            {
                return temp.list;
            }
        }
        
        return null;
    }

    /// <summary>
    /// Uses the field's str when present, otherwise the node's ToString() text, and hands it to
    /// Enum.Parse, which throws ArgumentException when the text is neither a member name nor a
    /// number; only a missing key returns defaultValue.
    /// </summary>
    public override T GetEnum<T>(string key, T defaultValue)
    {
        if( string.IsNullOrEmpty( key ) == true )
        {
            AppDebug.Log.Warning("[JSONObjectWrapper] Parse Key Null! - " + key);
            return defaultValue;
        }

        if (obj.HasField(key))
        {
            JSONObject str = obj.GetField(key);
            return (T)System.Enum.Parse(typeof(T), string.IsNullOrEmpty(str.str) ? str.ToString() : str.str);
        }

        return defaultValue;
    }

    public override string GetString( string key )
    {
        if( obj.HasField( key ) )
        {
            // Returns str as-is, which can be null or empty for non-string fields; only a missing
            // key yields string.Empty.
            return obj.GetField( key ).str; 
        }
        return string.Empty;
    }

    public override string GetUrlEncodeString(string key, string defaultValue = "")
    {
        if (obj.HasField(key))
        {
            string str = GetString(key);
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }

            return WWW.UnEscapeURL(str);
        }
        return defaultValue;
    }
    
    public override string GetUnicodeString(string key, string defaultValue = "")
    {
        if (obj.HasField(key))
        {
            string str = obj.GetField(key).str;
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }

            // If decoding yields nothing, for example when the text starts with a double quote
            // that ConvertUnicode treats as the end, the raw text is returned instead.
            string resultStr = ConvertUnicode(str);
            if (string.IsNullOrEmpty(resultStr))
                resultStr = str;
            return resultStr;
        }
        return defaultValue;
    }

    /// <summary>
    /// Send Parameter에 JSON의 Field로 Key가 사용되어 있으면 인식되지 않기 때문에 Key를 포함하여 Object 리턴
    /// </summary>
    public override string ToJsonString( string key )
    {
        // Example: key "data" with a node printing {"a":1} yields {"data":{"a":1}}; the key is
        // placed between quotes exactly as given.
        string retStr = "{\"" + key + "\":" + obj.ToString() + "}";
        return retStr;
    }

    /// <summary>
    /// Decodes JSON backslash escapes one character at a time: an unescaped double quote ends
    /// decoding early, a trailing backslash ends it too, and escape letters outside the handled set
    /// are dropped together with their backslash.
    /// </summary>
    public string ConvertUnicode( string str )
    {
        System.Text.StringBuilder result = new System.Text.StringBuilder();

        char ch;
        System.IO.StringReader dataReader = new System.IO.StringReader(str);
        bool isWorking = true;
        while (isWorking == true)
        {
            if (dataReader.Peek() == -1)
            {
                isWorking = false;
                break;
            }

            ch = System.Convert.ToChar(dataReader.Read());
            switch (ch)
            {
                case '"':
                    {
                        isWorking = false;
                        break;
                    }
                case '\\':
                    {
                        if (dataReader.Peek() == -1)
                        {
                            isWorking = false;
                            break;
                        }

                        ch = System.Convert.ToChar(dataReader.Read());
                        switch (ch)
                        {
                            case '"':
                            case '\\':
                            case '/':
                                result.Append(ch);
                                break;
                            case 'b':
                                result.Append('\b');
                                break;
                            case 'f':
                                result.Append('\f');
                                break;
                            case 'n':
                                result.Append('\n');
                                break;
                            case 'r':
                                result.Append('\r');
                                break;
                            case 't':
                                result.Append('\t');
                                break;
                            case 'u':
                                System.Text.StringBuilder stringbuilder = new System.Text.StringBuilder();
                                for (int i = 0; i < 4; i++)
                                {
                                    stringbuilder.Append(System.Convert.ToChar(dataReader.Read()));
                                }
                                result.Append((char)System.Convert.ToInt32(stringbuilder.ToString(), 16));
                                break;
                        }
                        break;
                    }

                default:
                    result.Append(ch);
                    break;

            }
        }


        return result.ToString();
    }

    private string ReverseToUniCode(string str)
    {
        //정규식을 이용한 Hex Code만 추출.
        System.Collections.IList codeLists = new System.Collections.ArrayList();
        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\\u){1}[0-9a-fA-F]{4}"); //유니코드 범위

        for (System.Text.RegularExpressions.Match m = regex.Match(str); m.Success; m = m.NextMatch())
        {
            codeLists.Add(m.Groups[0].Value.Replace(@"\u", string.Empty));
        }

        System.Text.StringBuilder strUni = new System.Text.StringBuilder();

        foreach (string item in codeLists)
        {
            char[] byteText = item.ToCharArray();
            // The first two hex digits form the high byte and the last two the low byte; for 00e9,
            // convert is 0 and convert2 is 233.
            int convert = System.Convert.ToByte(byteText[0].ToString(), 16) * 16 + System.Convert.ToByte(byteText[1].ToString(), 16);
            int convert2 = System.Convert.ToByte(byteText[2].ToString(), 16) * 16 + System.Convert.ToByte(byteText[3].ToString(), 16);

            // Encoding.Unicode is little-endian UTF-16, so the low byte goes first: bytes {233, 0}
            // decode to U+00E9.
            strUni.Append(System.Text.Encoding.Unicode.GetString(new byte[] { (byte)convert2, (byte)convert }));
        }
        return strUni.ToString();
    }
}

// Stand-in for the JSONObject library (a JSON tree that reads and writes JSON text); System.Text.Json parses.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
	enum Kind
	{
		Null,
		String,
		Number,
		Bool,
		Object,
		Array,
	}

	static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions
	{
		AllowTrailingCommas = true,
		CommentHandling = JsonCommentHandling.Skip,
	};

	Kind kind = Kind.Null;

	// The values of an object (in the order of its keys) or of an array; null for other values.
	public List<JSONObject> list;
	// The names of an object's fields; null for anything but an object.
	public List<string> keys;
	// A string's text as the JSON wrote it (escapes kept, without the quotes); null for other values.
	public string str;
	// A number's value.
	public double n;
	// A boolean's value.
	public bool b;

	// A null value; adding a field makes it an object.
	public JSONObject()
	{
	}

	// The value the JSON text holds. A negative maxDepth reads every level; otherwise objects and arrays deeper than
	// maxDepth are kept as their JSON text when storeExcessLevels is set, else as null. Text that is not JSON gives a
	// null value (logged when strict).
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		if (string.IsNullOrEmpty(str))
		{
			return;
		}
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(str, parseOptions))
			{
				Read(doc.RootElement, maxDepth, storeExcessLevels);
			}
		}
		catch (JsonException e)
		{
			if (strict)
			{
				UnityEngine.Debug.LogWarning("JSONObject: not JSON: " + e.Message);
			}
		}
	}

	void Read(JsonElement element, int depth, bool storeExcessLevels)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
			case JsonValueKind.Array:
				if (depth == 0)
				{
					if (storeExcessLevels)
					{
						kind = Kind.String;
						str = element.GetRawText();
					}
					return;
				}
				list = new List<JSONObject>();
				if (element.ValueKind == JsonValueKind.Object)
				{
					kind = Kind.Object;
					keys = new List<string>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						JSONObject value = new JSONObject();
						value.Read(property.Value, depth - 1, storeExcessLevels);
						keys.Add(property.Name);
						list.Add(value);
					}
				}
				else
				{
					kind = Kind.Array;
					foreach (JsonElement item in element.EnumerateArray())
					{
						JSONObject value = new JSONObject();
						value.Read(item, depth - 1, storeExcessLevels);
						list.Add(value);
					}
				}
				break;
			case JsonValueKind.String:
				kind = Kind.String;
				string raw = element.GetRawText();
				str = raw.Substring(1, raw.Length - 2);
				break;
			case JsonValueKind.Number:
				kind = Kind.Number;
				n = element.GetDouble();
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				kind = Kind.Bool;
				b = element.GetBoolean();
				break;
		}
	}

	// True for an object that exists, so "if (json.GetField(name))" tests for the field.
	public static implicit operator bool(JSONObject o)
	{
		return !ReferenceEquals(o, null);
	}

	public bool IsArray
	{
		get { return kind == Kind.Array; }
	}

	// The number as a float.
	public float f
	{
		get { return (float)n; }
	}

	// The value of the object's field of that name (the first, if the name repeats), or null.
	public JSONObject GetField(string name)
	{
		if (kind == Kind.Object)
		{
			int index = keys.IndexOf(name);
			if (index >= 0)
			{
				return list[index];
			}
		}
		return null;
	}

	public bool HasField(string name)
	{
		return kind == Kind.Object && keys.Contains(name);
	}

	// Adds a field at the end (a null value becomes an object first).
	public void AddField(string name, JSONObject obj)
	{
		if (kind == Kind.Null)
		{
			kind = Kind.Object;
			keys = new List<string>();
			list = new List<JSONObject>();
		}
		if (kind == Kind.Array)
		{
			list.Add(obj ?? new JSONObject());
		}
		else if (kind == Kind.Object)
		{
			keys.Add(name);
			list.Add(obj ?? new JSONObject());
		}
	}

	public void AddField(string name, int val)
	{
		AddField(name, Number(val));
	}

	// The number keeps a float's precision (its shortest text), as the JSON writes it.
	public void AddField(string name, float val)
	{
		AddField(name, Number(double.Parse(val.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)));
	}

	// The text is escaped as JSON writes it.
	public void AddField(string name, string val)
	{
		JSONObject value = new JSONObject();
		if (val != null)
		{
			value.kind = Kind.String;
			value.str = JsonEncodedText.Encode(val, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString();
		}
		AddField(name, value);
	}

	static JSONObject Number(double val)
	{
		JSONObject value = new JSONObject();
		value.kind = Kind.Number;
		value.n = val;
		return value;
	}

	// The value as JSON text, on one line or, when pretty, indented by tabs.
	public string Print(bool pretty = false)
	{
		StringBuilder sb = new StringBuilder();
		Write(sb, pretty, 0);
		return sb.ToString();
	}

	public override string ToString()
	{
		return Print();
	}

	void Write(StringBuilder sb, bool pretty, int level)
	{
		switch (kind)
		{
			case Kind.String:
				sb.Append('"').Append(str).Append('"');
				break;
			case Kind.Number:
				if (n == System.Math.Floor(n) && System.Math.Abs(n) < 1e15)
				{
					sb.Append(((long)n).ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
				}
				break;
			case Kind.Bool:
				sb.Append(b ? "true" : "false");
				break;
			case Kind.Object:
			case Kind.Array:
				bool isObject = kind == Kind.Object;
				sb.Append(isObject ? '{' : '[');
				for (int i = 0; i < list.Count; i++)
				{
					if (i > 0)
					{
						sb.Append(',');
					}
					if (pretty)
					{
						sb.Append('\n').Append('\t', level + 1);
					}
					if (isObject)
					{
						sb.Append('"').Append(JsonEncodedText.Encode(keys[i], JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString()).Append("\":");
						if (pretty)
						{
							sb.Append(' ');
						}
					}
					list[i].Write(sb, pretty, level + 1);
				}
				if (pretty && list.Count > 0)
				{
					sb.Append('\n').Append('\t', level);
				}
				sb.Append(isObject ? '}' : ']');
				break;
			default:
				sb.Append("null");
				break;
		}
	}
}

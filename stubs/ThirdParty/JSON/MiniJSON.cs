// Stand-in for MiniJSON (JSON text to and from dictionaries and lists); System.Text.Json parses and writes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly JsonDocumentOptions parseOptions = new JsonDocumentOptions
		{
			AllowTrailingCommas = true,
			CommentHandling = JsonCommentHandling.Skip,
		};

		static readonly JsonWriterOptions writeOptions = new JsonWriterOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		// The value of the JSON text: Dictionary<string, object> for an object, List<object> for an array, string,
		// long for a whole number, double for any other number, bool, or null (also for text that is not JSON).
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json, parseOptions))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dict[property.Name] = ToObject(property.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					if (element.GetRawText().IndexOfAny(new char[] { '.', 'e', 'E' }) < 0 && element.TryGetInt64(out whole))
					{
						return whole;
					}
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		// JSON text of dictionaries, lists, strings, numbers, booleans and null; any other value is written as the
		// string of its ToString().
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, writeOptions))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (object item in (IList)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is char)
			{
				writer.WriteStringValue(value.ToString());
			}
			else if (value is float)
			{
				writer.WriteNumberValue((float)value);
			}
			else if (value is double)
			{
				writer.WriteNumberValue((double)value);
			}
			else if (value is decimal)
			{
				writer.WriteNumberValue((decimal)value);
			}
			else if (value is ulong)
			{
				writer.WriteNumberValue((ulong)value);
			}
			else if (value is int || value is uint || value is long || value is sbyte || value is byte || value is short || value is ushort)
			{
				writer.WriteNumberValue(Convert.ToInt64(value));
			}
			else
			{
				writer.WriteStringValue(value.ToString());
			}
		}
	}
}

// Stand-in for the Unity engine (WWWForm): the body of a form POST, url-encoded or multipart when it carries binary data.
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		class Field
		{
			public string Name;
			public string Text;
			public byte[] Bytes;
			public string FileName;
			public string MimeType;
		}

		readonly List<Field> fields = new List<Field>();
		bool hasBinary;
		HttpContent built;

		public void AddField(string fieldName, string value)
		{
			Add(new Field { Name = fieldName, Text = value ?? string.Empty });
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		// Without a file name the part is sent as "file.dat"; without a type as application/octet-stream.
		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			hasBinary = true;
			Add(new Field { Name = fieldName, Bytes = contents ?? new byte[0], FileName = fileName ?? "file.dat", MimeType = mimeType ?? "application/octet-stream" });
		}

		void Add(Field field)
		{
			fields.Add(field);
			built = null;
		}

		// A new table on each read, holding the Content-Type of data: callers add their own headers to it.
		public Hashtable headers
		{
			get
			{
				Hashtable table = new Hashtable();
				table["Content-Type"] = Build().Headers.ContentType.ToString();
				return table;
			}
		}

		public byte[] data
		{
			get { return Build().ReadAsByteArrayAsync().GetAwaiter().GetResult(); }
		}

		HttpContent Build()
		{
			if (built != null)
			{
				return built;
			}
			if (!hasBinary)
			{
				List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
				foreach (Field field in fields)
				{
					pairs.Add(new KeyValuePair<string, string>(field.Name, field.Text));
				}
				built = new FormUrlEncodedContent(pairs);
				return built;
			}
			MultipartFormDataContent multipart = new MultipartFormDataContent();
			foreach (Field field in fields)
			{
				if (field.Bytes == null)
				{
					multipart.Add(new StringContent(field.Text, Encoding.UTF8), Quote(field.Name));
				}
				else
				{
					ByteArrayContent part = new ByteArrayContent(field.Bytes);
					part.Headers.TryAddWithoutValidation("Content-Type", field.MimeType);
					ContentDispositionHeaderValue disposition = new ContentDispositionHeaderValue("form-data");
					disposition.Name = Quote(field.Name);
					disposition.FileName = Quote(field.FileName);
					part.Headers.ContentDisposition = disposition;
					multipart.Add(part);
				}
			}
			built = multipart;
			return built;
		}

		static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
	}
}

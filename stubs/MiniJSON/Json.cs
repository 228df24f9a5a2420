// Stand-in for MiniJSON: Deserialize to Dictionary<string,object> / List<object> / long / double / string / bool / null, and Serialize
// back, handing the parsing and writing on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json) {
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) {
					return Convert(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject()) {
					dict[p.Name] = Convert(p.Value);
				}
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement x in e.EnumerateArray()) {
					list.Add(Convert(x));
				}
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			}
			return null;
		}

		public static string Serialize(object obj) {
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
					Write(w, obj);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value) {
			if (value == null) {
				w.WriteNullValue();
			} else if (value is string || value is char) {
				w.WriteStringValue(value.ToString());
			} else if (value is bool) {
				w.WriteBooleanValue((bool)value);
			} else if (value is IDictionary) {
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value) {
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			} else if (value is IEnumerable) {
				w.WriteStartArray();
				foreach (object x in (IEnumerable)value) {
					Write(w, x);
				}
				w.WriteEndArray();
			} else if (value is float || value is double || value is decimal) {
				// A float is widened to double before "R" formatting, so 0.1f is written as
				// 0.10000000149011612, while MiniJSON formats a float as a float and writes 0.1.
				w.WriteRawValue(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
			} else if (value.GetType().IsPrimitive || value is Enum) {
				// An enum is written as its number here, while MiniJSON writes an enum's name as a
				// string.
				w.WriteRawValue(System.Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture));
			} else {
				w.WriteStringValue(value.ToString());
			}
		}
	}
}

/*
 * Converts between JSON text and plain .NET objects in both directions. Deserialize parses with
 * System.Text.Json's JsonDocument, and Read walks the element tree recursively, copying every
 * value into dictionaries, lists and primitives before the document is disposed. Serialize hands
 * the object to Write, which recurses through dictionaries and lists and uses WriteString for keys
 * and strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSONSS {

	// The studio's JSON: objects become Dictionary<string,object>, arrays List<object>,
	// numbers long (integers) or double, and strings, bools and null as they are.
	public static class Json {

		public static object Deserialize(string json) {
			// A null input gives null instead of an exception, and malformed text also gives null
			// through the catch below.
			if (json == null)
				return null;
			try {
				using (JsonDocument doc = JsonDocument.Parse(json)) {
					return Read(doc.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		private static object Read(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dict = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					dict[p.Name] = Read(p.Value);
				return dict;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					list.Add(Read(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				// 7 comes back as long 7, while 1.5 or an integer past the long range falls
				// through to double.
				if (e.TryGetInt64(out l))
					return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			// JSON null gives null.
			default:
				return null;
			}
		}

		public static string Serialize(object obj) {
			StringBuilder sb = new StringBuilder();
			Write(sb, obj);
			return sb.ToString();
		}

		private static void Write(StringBuilder sb, object v) {
			// An enum is written as its number, so it reads back as a long rather than as the
			// enum.
			if (v is Enum)
				v = Convert.ToInt64(v);

			if (v == null) {
				sb.Append("null");
			} else if (v is string || v is char) {
				WriteString(sb, v.ToString());
			} else if (v is bool) {
				sb.Append((bool)v ? "true" : "false");
			} else if (v is IDictionary) {
				bool first = true;
				sb.Append('{');
				foreach (DictionaryEntry e in (IDictionary)v) {
					if (!first)
						sb.Append(',');
					first = false;
					WriteString(sb, e.Key.ToString());
					sb.Append(':');
					Write(sb, e.Value);
				}
				sb.Append('}');
			} else if (v is IList) {
				bool first = true;
				sb.Append('[');
				foreach (object item in (IList)v) {
					if (!first)
						sb.Append(',');
					first = false;
					Write(sb, item);
				}
				sb.Append(']');
			} else if (v is float || v is double || v is decimal) {
				double d = Convert.ToDouble(v);
				// JSON has no NaN or infinity, so those become null.
				if (double.IsNaN(d) || double.IsInfinity(d)) {
					sb.Append("null");
					return;
				}
				// a float always keeps a decimal point, so it reads back as a double
				string s = Convert.ToString(v, CultureInfo.InvariantCulture);
				sb.Append(s);
				// For example, 2f prints as 2 and becomes 2.0, while 1E+20 already has an exponent
				// and is left alone.
				if (s.IndexOfAny(new char[] { '.', 'E', 'e' }) < 0)
					sb.Append(".0");
			} else if (v is sbyte || v is byte || v is short || v is ushort || v is int || v is uint || v is long || v is ulong) {
				sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
			} else {
				WriteString(sb, v.ToString());
			}
		}

		private static void WriteString(StringBuilder sb, string s) {
			sb.Append('"');
			foreach (char c in s) {
				switch (c) {
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}
	}
}

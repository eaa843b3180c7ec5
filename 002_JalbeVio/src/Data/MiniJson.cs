using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace JalbeVio.Data
{
	/// <summary>
	/// JSON to and from the collections the serializers use: objects are Hashtables, arrays are
	/// ArrayLists, whole numbers ints (longs past int's range) and other numbers floats, so that a
	/// saved value unboxes to the type it was written with. The parsing is System.Text.Json's.
	/// </summary>
	public static class MiniJson
	{
		/// <summary>
		/// Null when the text is not valid JSON.
		/// </summary>
		public static object JsonDecode(string json)
		{
			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return Decode(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object Decode(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Hashtable table = new Hashtable();
					foreach (JsonProperty property in element.EnumerateObject())
						table[property.Name] = Decode(property.Value);
					return table;
				case JsonValueKind.Array:
					ArrayList list = new ArrayList();
					foreach (JsonElement item in element.EnumerateArray())
						list.Add(Decode(item));
					return list;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					int intValue;
					long longValue;
					if (element.TryGetInt32(out intValue)) return intValue;
					if (element.TryGetInt64(out longValue)) return longValue;
					return element.GetSingle();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// A negative indent writes everything on one line; otherwise nested levels are indented
		/// with tabs, starting at that depth.
		/// </summary>
		public static string JsonEncode(object obj, int indent)
		{
			StringBuilder builder = new StringBuilder();
			Encode(obj, indent, builder);
			return builder.ToString();
		}

		private static void Encode(object value, int indent, StringBuilder builder)
		{
			IDictionary table = value as IDictionary;
			IEnumerable list = value as IEnumerable;
			if (value == null)
				builder.Append("null");
			else if (value is string || value is char || value is Enum)
				builder.Append(JsonSerializer.Serialize(value.ToString()));
			else if (value is bool)
				builder.Append((bool)value ? "true" : "false");
			else if (table != null)
			{
				builder.Append('{');
				bool first = true;
				foreach (DictionaryEntry entry in table)
				{
					if (!first) builder.Append(',');
					first = false;
					NewLine(indent + 1, builder);
					builder.Append(JsonSerializer.Serialize(entry.Key.ToString())).Append(':');
					Encode(entry.Value, indent < 0 ? indent : indent + 1, builder);
				}
				if (!first) NewLine(indent, builder);
				builder.Append('}');
			}
			else if (list != null)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in list)
				{
					if (!first) builder.Append(',');
					first = false;
					NewLine(indent + 1, builder);
					Encode(item, indent < 0 ? indent : indent + 1, builder);
				}
				if (!first) NewLine(indent, builder);
				builder.Append(']');
			}
			else if (value is float || value is double || value is decimal)
			{
				string number = Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture);
				// A whole float keeps a decimal point, so that it reads back as a float.
				builder.Append(number.IndexOfAny(new char[] { '.', 'E', 'e' }) < 0 ? number + ".0" : number);
			}
			else
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		private static void NewLine(int indent, StringBuilder builder)
		{
			if (indent < 0) return;
			builder.Append('\n').Append('\t', indent);
		}
	}
}

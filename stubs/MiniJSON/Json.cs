// Replacement for MiniJSON: Json.Deserialize / Json.Serialize handing on to System.Text.Json, with MiniJSON's types
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// objects -> Dictionary<string, object>, arrays -> List<object>, integers -> long, other numbers -> double; invalid JSON -> null
		public static object Deserialize (string json)
		{
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument document = JsonDocument.Parse (json)) {
					return ToObject (document.RootElement);
				}
			} catch (JsonException) {
				return null;
			}
		}

		private static object ToObject (JsonElement element)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				var table = new Dictionary<string, object> ();
				foreach (JsonProperty property in element.EnumerateObject ()) {
					table[property.Name] = ToObject (property.Value);
				}
				return table;
			case JsonValueKind.Array:
				var array = new List<object> ();
				foreach (JsonElement item in element.EnumerateArray ()) {
					array.Add (ToObject (item));
				}
				return array;
			case JsonValueKind.String:
				return element.GetString ();
			case JsonValueKind.Number:
				long integer;
				if (element.TryGetInt64 (out integer)) {
					return integer;
				}
				return element.GetDouble ();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		// dictionaries, lists, strings, numbers, bools and null; anything else as its ToString, as MiniJSON does
		public static string Serialize (object obj)
		{
			using (var stream = new MemoryStream ()) {
				using (var writer = new Utf8JsonWriter (stream)) {
					Write (writer, obj);
				}
				return Encoding.UTF8.GetString (stream.ToArray ());
			}
		}

		private static void Write (Utf8JsonWriter writer, object value)
		{
			switch (value) {
			case null:
				writer.WriteNullValue ();
				break;
			case string text:
				writer.WriteStringValue (text);
				break;
			case bool flag:
				writer.WriteBooleanValue (flag);
				break;
			case IList list:
				writer.WriteStartArray ();
				foreach (object item in list) {
					Write (writer, item);
				}
				writer.WriteEndArray ();
				break;
			case IDictionary table:
				writer.WriteStartObject ();
				foreach (DictionaryEntry entry in table) {
					writer.WritePropertyName (entry.Key.ToString ());
					Write (writer, entry.Value);
				}
				writer.WriteEndObject ();
				break;
			case char c:
				writer.WriteStringValue (c.ToString ());
				break;
			// A float or double that is NaN or Infinity throws here, because Utf8JsonWriter writes
			// only finite numbers, whereas MiniJSON writes such a value as its text.
			case float single:
				writer.WriteNumberValue (single);
				break;
			case double or decimal:
				writer.WriteNumberValue (Convert.ToDouble (value));
				break;
			case sbyte or byte or short or ushort or int or uint or long or ulong:
				writer.WriteNumberValue (Convert.ToDecimal (value));
				break;
			default:
				writer.WriteStringValue (value.ToString ());
				break;
			}
		}
	}
}

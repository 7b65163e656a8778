// Stand-in for MiniJSON (Calvin Rien's Json.Deserialize/Serialize): hands on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		// Objects -> Dictionary<string,object>, arrays -> List<object>, numbers -> long or double; null for bad input.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json)) return ToObject(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			return Write(obj, false);
		}

		static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> d = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = ToObject(p.Value);
					return d;
				case JsonValueKind.Array:
					List<object> l = new List<object>();
					foreach (JsonElement i in e.EnumerateArray()) l.Add(ToObject(i));
					return l;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					long n;
					if (e.TryGetInt64(out n)) return n;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}

		// members: write other objects with their public fields and properties (LitJson) instead of as ToString() text (MiniJSON).
		internal static string Write(object obj, bool members)
		{
			MemoryStream ms = new MemoryStream();
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
				Write(w, obj, members);
			return Encoding.UTF8.GetString(ms.ToArray());
		}

		static void Write(Utf8JsonWriter w, object o, bool members)
		{
			if (o == null) { w.WriteNullValue(); return; }
			if (o is string || o is char) { w.WriteStringValue(o.ToString()); return; }
			if (o is bool) { w.WriteBooleanValue((bool)o); return; }
			// Enums go out as their number here; MiniJSON writes a value it does not know, an enum
			// too, as its ToString() text.
			if (o is Enum) { w.WriteNumberValue(Convert.ToInt64(o)); return; }
			if (o is float) { w.WriteNumberValue((float)o); return; }
			if (o is double) { w.WriteNumberValue((double)o); return; }
			if (o is decimal) { w.WriteNumberValue((decimal)o); return; }
			if (o is ulong) { w.WriteNumberValue((ulong)o); return; }
			if (o is sbyte || o is byte || o is short || o is ushort || o is int || o is uint || o is long) { w.WriteNumberValue(Convert.ToInt64(o)); return; }
			IDictionary dict = o as IDictionary;
			if (dict != null)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry e in dict) { w.WritePropertyName(e.Key.ToString()); Write(w, e.Value, members); }
				w.WriteEndObject();
				return;
			}
			// Any IEnumerable becomes an array here; MiniJSON takes only IList and writes another
			// sequence as its ToString() text.
			IEnumerable list = o as IEnumerable;
			if (list != null)
			{
				w.WriteStartArray();
				foreach (object i in list) Write(w, i, members);
				w.WriteEndArray();
				return;
			}
			if (!members) { w.WriteStringValue(o.ToString()); return; }
			w.WriteStartObject();
			foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) { w.WritePropertyName(f.Name); Write(w, f.GetValue(o), true); }
			foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				if (p.CanRead && p.GetIndexParameters().Length == 0) { w.WritePropertyName(p.Name); Write(w, p.GetValue(o), true); }
			w.WriteEndObject();
		}
	}
}

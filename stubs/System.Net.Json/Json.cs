// Small stand-in for the System.Net.Json library, written from its callers (Helper, ChromeExtension, ChromeExtensionFinder).
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace System.Net.Json
{
	/// <summary>A JSON value; Name is its key when it is a member of an object.</summary>
	public abstract class JsonObject
	{
		public string Name { get; internal set; }

		public abstract object GetValue();

		internal abstract void WriteValue(StringBuilder sb);

		/// <summary>The value as JSON text (without its own name).</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			WriteValue(sb);
			return sb.ToString();
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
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

	public class JsonStringValue : JsonObject
	{
		readonly string value;

		public JsonStringValue(string name, string value)
		{
			Name = name;
			this.value = value;
		}

		public override object GetValue() { return value; }

		internal override void WriteValue(StringBuilder sb)
		{
			if (value == null)
				sb.Append("null");
			else
				WriteString(sb, value);
		}
	}

	public class JsonNumericValue : JsonObject
	{
		readonly double value;

		public JsonNumericValue(string name, double value)
		{
			Name = name;
			this.value = value;
		}

		public override object GetValue() { return value; }

		internal override void WriteValue(StringBuilder sb) { sb.Append(value.ToString("R", CultureInfo.InvariantCulture)); }
	}

	public class JsonBooleanValue : JsonObject
	{
		readonly bool value;

		public JsonBooleanValue(string name, bool value)
		{
			Name = name;
			this.value = value;
		}

		public override object GetValue() { return value; }

		internal override void WriteValue(StringBuilder sb) { sb.Append(value ? "true" : "false"); }
	}

	public class JsonNullValue : JsonObject
	{
		public JsonNullValue(string name) { Name = name; }

		public override object GetValue() { return null; }

		internal override void WriteValue(StringBuilder sb) { sb.Append("null"); }
	}

	/// <summary>Shared list of members for objects and arrays.</summary>
	public abstract class JsonCollection : JsonObject, IEnumerable<JsonObject>
	{
		readonly List<JsonObject> items = new List<JsonObject>();

		public int Count { get { return items.Count; } }

		public JsonObject this[int index] { get { return items[index]; } }

		public void Add(JsonObject item) { items.Add(item); }

		public bool Remove(JsonObject item) { return items.Remove(item); }

		public void RemoveAt(int index) { items.RemoveAt(index); }

		public void Clear() { items.Clear(); }

		public override object GetValue() { return new List<JsonObject>(items); }

		public IEnumerator<JsonObject> GetEnumerator() { return items.GetEnumerator(); }

		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal abstract bool Named { get; }

		internal override void WriteValue(StringBuilder sb)
		{
			sb.Append(Named ? '{' : '[');
			for (int i = 0; i < items.Count; i++)
			{
				if (i > 0)
					sb.Append(',');
				if (Named)
				{
					WriteString(sb, items[i].Name ?? "");
					sb.Append(':');
				}
				items[i].WriteValue(sb);
			}
			sb.Append(Named ? '}' : ']');
		}
	}

	/// <summary>A JSON object: members with names.</summary>
	public class JsonObjectCollection : JsonCollection
	{
		public JsonObject this[string name]
		{
			get
			{
				foreach (JsonObject item in this)
				{
					if (item.Name == name)
						return item;
				}
				return null;
			}
		}

		internal override bool Named { get { return true; } }
	}

	/// <summary>A JSON array: members without names.</summary>
	public class JsonArrayCollection : JsonCollection
	{
		internal override bool Named { get { return false; } }
	}

	/// <summary>Reads JSON text into JsonObject values; malformed text throws FormatException.</summary>
	public class JsonTextParser
	{
		string text;
		int pos;

		public JsonObject Parse(string json)
		{
			text = json;
			pos = 0;
			JsonObject result = ParseValue(null);
			SkipSpace();
			if (pos != text.Length)
				throw Error("end of text expected");
			return result;
		}

		JsonObject ParseValue(string name)
		{
			SkipSpace();
			if (pos >= text.Length)
				throw Error("value expected");
			char c = text[pos];
			if (c == '{' || c == '[')
			{
				bool named = c == '{';
				char close = named ? '}' : ']';
				JsonCollection collection = named ? (JsonCollection)new JsonObjectCollection() : new JsonArrayCollection();
				collection.Name = name;
				pos++;
				SkipSpace();
				if (pos < text.Length && text[pos] == close)
				{
					pos++;
					return collection;
				}
				while (true)
				{
					string memberName = null;
					if (named)
					{
						SkipSpace();
						memberName = ParseString();
						Expect(':');
					}
					collection.Add(ParseValue(memberName));
					SkipSpace();
					if (pos < text.Length && text[pos] == ',')
						pos++;
					else
					{
						Expect(close);
						return collection;
					}
				}
			}
			if (c == '"')
				return new JsonStringValue(name, ParseString());
			if (Literal("true"))
				return new JsonBooleanValue(name, true);
			if (Literal("false"))
				return new JsonBooleanValue(name, false);
			if (Literal("null"))
				return new JsonNullValue(name);
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				int start = pos;
				while (pos < text.Length && "0123456789+-.eE".IndexOf(text[pos]) >= 0)
					pos++;
				double number;
				if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
					throw Error("bad number");
				return new JsonNumericValue(name, number);
			}
			throw Error("unexpected character");
		}

		string ParseString()
		{
			Expect('"');
			StringBuilder sb = new StringBuilder();
			while (true)
			{
				if (pos >= text.Length)
					throw Error("unterminated string");
				char c = text[pos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (pos >= text.Length)
					throw Error("unterminated string");
				c = text[pos++];
				switch (c)
				{
					case '"': case '\\': case '/': sb.Append(c); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						ushort code;
						if (pos + 4 > text.Length || !ushort.TryParse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
							throw Error("bad \\u escape");
						sb.Append((char)code);
						pos += 4;
						break;
					default: throw Error("bad escape");
				}
			}
		}

		bool Literal(string word)
		{
			if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
				return false;
			pos += word.Length;
			return true;
		}

		void Expect(char c)
		{
			SkipSpace();
			if (pos >= text.Length || text[pos] != c)
				throw Error("'" + c + "' expected");
			pos++;
		}

		void SkipSpace()
		{
			while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t' || text[pos] == '\n' || text[pos] == '\r'))
				pos++;
		}

		Exception Error(string message)
		{
			return new FormatException("JSON: " + message + " at position " + pos);
		}
	}
}

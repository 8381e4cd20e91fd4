// Stand-in for EB's JSON: parses into Hashtable/ArrayList/double/string/bool/null and writes them back.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace EB
{
	public static class JSON
	{
		public static object Parse(string text)
		{
			int i = 0;
			return Value(text, ref i);
		}

		static void Skip(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
		}

		static object Value(string s, ref int i)
		{
			Skip(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				Hashtable h = new Hashtable();
				i++; Skip(s, ref i);
				if (s[i] == '}') { i++; return h; }
				while (true)
				{
					Skip(s, ref i);
					string k = Str(s, ref i);
					Skip(s, ref i); i++;
					h[k] = Value(s, ref i);
					Skip(s, ref i);
					if (s[i++] == '}') return h;
				}
			}
			if (c == '[')
			{
				ArrayList a = new ArrayList();
				i++; Skip(s, ref i);
				if (s[i] == ']') { i++; return a; }
				while (true)
				{
					a.Add(Value(s, ref i));
					Skip(s, ref i);
					if (s[i++] == ']') return a;
				}
			}
			if (c == '"') return Str(s, ref i);
			if (string.CompareOrdinal(s, i, "true", 0, 4) == 0) { i += 4; return true; }
			if (string.CompareOrdinal(s, i, "false", 0, 5) == 0) { i += 5; return false; }
			if (string.CompareOrdinal(s, i, "null", 0, 4) == 0) { i += 4; return null; }
			int st = i;
			while (i < s.Length && "+-.eE0123456789".IndexOf(s[i]) >= 0) i++;
			return double.Parse(s.Substring(st, i - st), CultureInfo.InvariantCulture);
		}

		static string Str(string s, ref int i)
		{
			StringBuilder b = new StringBuilder();
			i++;
			while (s[i] != '"')
			{
				char c = s[i++];
				if (c != '\\') { b.Append(c); continue; }
				c = s[i++];
				switch (c)
				{
					case 'n': b.Append('\n'); break;
					case 't': b.Append('\t'); break;
					case 'r': b.Append('\r'); break;
					case 'b': b.Append('\b'); break;
					case 'f': b.Append('\f'); break;
					case 'u': b.Append((char)Convert.ToInt32(s.Substring(i, 4), 16)); i += 4; break;
					default: b.Append(c); break;
				}
			}
			i++;
			return b.ToString();
		}

		public static string Stringify(object o)
		{
			StringBuilder b = new StringBuilder();
			Write(b, o);
			return b.ToString();
		}

		static void Write(StringBuilder b, object o)
		{
			if (o == null) b.Append("null");
			else if (o is string || o is char || o is Enum) Quote(b, o.ToString());
			else if (o is bool) b.Append((bool)o ? "true" : "false");
			else if (o is IDictionary)
			{
				b.Append('{');
				bool first = true;
				foreach (DictionaryEntry e in (IDictionary)o)
				{
					if (!first) b.Append(',');
					first = false;
					Quote(b, e.Key.ToString());
					b.Append(':');
					Write(b, e.Value);
				}
				b.Append('}');
			}
			else if (o is IEnumerable)
			{
				b.Append('[');
				bool first = true;
				foreach (object v in (IEnumerable)o)
				{
					if (!first) b.Append(',');
					first = false;
					Write(b, v);
				}
				b.Append(']');
			}
			else b.Append(Convert.ToString(o, CultureInfo.InvariantCulture));
		}

		static void Quote(StringBuilder b, string s)
		{
			b.Append('"');
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') b.Append('\\').Append(c);
				else if (c == '\n') b.Append("\\n");
				else if (c == '\r') b.Append("\\r");
				else if (c == '\t') b.Append("\\t");
				else if (c < ' ') b.Append("\\u").Append(((int)c).ToString("x4"));
				else b.Append(c);
			}
			b.Append('"');
		}
	}
}

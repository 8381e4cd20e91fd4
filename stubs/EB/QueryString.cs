// Stand-in for EB's QueryString: URL query text to and from a Hashtable.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace EB
{
	public static class QueryString
	{
		public static Hashtable Parse(string query)
		{
			Hashtable h = new Hashtable();
			foreach (string pair in query.TrimStart('?').Split('&'))
			{
				if (pair.Length == 0) continue;
				int e = pair.IndexOf('=');
				string k = e < 0 ? pair : pair.Substring(0, e);
				string v = e < 0 ? string.Empty : pair.Substring(e + 1);
				h[System.Uri.UnescapeDataString(k.Replace('+', ' '))] = System.Uri.UnescapeDataString(v.Replace('+', ' '));
			}
			return h;
		}

		public static string Stringify(Hashtable query)
		{
			StringBuilder b = new StringBuilder();
			foreach (DictionaryEntry e in query)
			{
				if (b.Length > 0) b.Append('&');
				b.Append(System.Uri.EscapeDataString(e.Key.ToString())).Append('=');
				b.Append(System.Uri.EscapeDataString(Convert.ToString(e.Value, CultureInfo.InvariantCulture) ?? string.Empty));
			}
			return b.ToString();
		}
	}
}

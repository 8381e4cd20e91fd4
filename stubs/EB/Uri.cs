// Stand-in for EB's Uri: splits a URL into its path and query.
namespace EB
{
	public class Uri
	{
		public string Path = string.Empty;
		public string Query = string.Empty;

		public Uri(string url)
		{
			int h = url.IndexOf('#');
			if (h >= 0) url = url.Substring(0, h);
			int q = url.IndexOf('?');
			if (q >= 0)
			{
				Query = url.Substring(q + 1);
				url = url.Substring(0, q);
			}
			int s = url.IndexOf("://");
			s = s >= 0 ? url.IndexOf('/', s + 3) : url.IndexOf('/');
			if (s >= 0) Path = url.Substring(s);
		}
	}
}

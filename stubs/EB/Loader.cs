// Stand-in for EB's Loader: the base URL of downloadable content, here a folder under Resources/ beside the program.
using System;
using System.IO;

namespace EB
{
	public static class Loader
	{
		public static string GetBaseURL(string name)
		{
			return new System.Uri(Path.Combine(AppContext.BaseDirectory, "Resources", name) + "/").AbsoluteUri;
		}
	}
}

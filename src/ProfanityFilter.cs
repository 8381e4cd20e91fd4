using System.Text.RegularExpressions;
using UnityEngine;

// Masks the words of the "profanity" text asset (one a line) in chat messages.
public static class ProfanityFilter
{
	private static Regex _words;

	public static string Filter(string message)
	{
		if (_words == null)
		{
			TextAsset asset = EB.Assets.Load<TextAsset>("profanity");
			string[] words = asset.text.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
			_words = new Regex("\\b(" + string.Join("|", System.Array.ConvertAll(words, Regex.Escape)) + ")\\b", RegexOptions.IgnoreCase);
			EB.Assets.Unload(asset);
		}
		return _words.Replace(message, m => new string('*', m.Length));
	}
}

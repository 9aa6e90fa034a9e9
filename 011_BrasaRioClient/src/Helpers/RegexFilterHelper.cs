using System.Text.RegularExpressions;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Helpers;

public class RegexFilterHelper : IRegexFilterHelper
{
	/// <summary>
	/// "report" becomes a pattern matching "report" followed by anything and then ".doc"; empty or
	/// blank filters return null.
	/// </summary>
	public Regex FilterStringToRegex(string filter)
	{
		string text = filter.Trim(' ');
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}

		// A filter without a dot gets the ".doc" extension.
		if (!text.Contains("."))
		{
			text += ".doc";
		}
		string text2 = text.Substring(text.IndexOf('.'));
		string text3 = text.Substring(0, text.IndexOf('.'));
		if (!text3.Contains("*"))
		{
			text3 += "*";
		}

		Regex result = new Regex(Regex.Escape(text3).Replace("\\*", ".*") + Regex.Escape(text2));
		return result;
	}
}

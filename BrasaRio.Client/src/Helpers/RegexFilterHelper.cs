using System.Text.RegularExpressions;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Converts a user filter such as "rep*.pdf" into a regex in which * matches anything and every
/// other character is literal.
/// </summary>
public class RegexFilterHelper : IRegexFilterHelper
{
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
		string extension = text.Substring(text.IndexOf('.'));
		string namePattern = text.Substring(0, text.IndexOf('.'));
		if (!namePattern.Contains("*"))
		{
			namePattern += "*";
		}

		// Example: "rep.pdf" gives the name "rep*" and the regex rep.*\.pdf, which is unanchored
		// and so matches anywhere in a string.
		Regex result = new Regex(Regex.Escape(namePattern).Replace("\\*", ".*") + Regex.Escape(extension));
		return result;
	}
}

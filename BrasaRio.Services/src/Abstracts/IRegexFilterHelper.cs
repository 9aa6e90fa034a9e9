/*
 * Turns a filter string into a Regex for matching.
 */
using System.Text.RegularExpressions;

namespace BrasaRio.Services.Abstracts
{
    public interface IRegexFilterHelper
    {
        Regex FilterStringToRegex(string filter);
    }
}

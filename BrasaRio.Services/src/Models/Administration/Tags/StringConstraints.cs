/*
 * String tag constraint holding a regular expression pattern, or null.
 */
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class StringConstraints : ITypeConstraints
    {
        public string Regex { get; set; }
    }
}

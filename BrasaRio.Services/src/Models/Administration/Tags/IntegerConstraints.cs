/*
 * Optional integer minimum and maximum; a null leaves that bound unspecified.
 */
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class IntegerConstraints : ITypeConstraints
    {
        public int? MinValue { get; set; }

        public int? MaxValue { get; set; }
    }
}

/*
 * Optional minimum, maximum and resolution for decimal tag values; a null leaves that limit
 * unspecified.
 */
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class DecimalConstraints : ITypeConstraints
    {
        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public int? Resolution { get; set; }
    }
}

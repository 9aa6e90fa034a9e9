/*
 * Groups tag ids, missing ids, unknown tag names and nested ids. Each list starts empty and is
 * marked NotNull.
 */
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class MasterMergeTags
    {
        [NotNull]
        public IList<string> TagIds { get; set; } = new List<string>();

        [NotNull]
        public List<string> MissingTagIds { get; set; } = new List<string>();

        [NotNull]
        public List<string> NotExistingTagNames { get; set; } = new List<string>();

        [NotNull]
        public IList<string> NestedTagIds { get; set; } = new List<string>();

        /// <summary>
        /// True when any of the four lists has an entry; for example, a single missing id on its
        /// own makes it true.
        /// </summary>
        public bool HasTags => this.TagIds.Any() || this.MissingTagIds.Any() ||
            this.NotExistingTagNames.Any() || this.NestedTagIds.Any();
    }
}

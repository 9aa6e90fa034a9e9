/*
 * A document and the merge tags to set on it, plus an update callback taking UpdateObjectTags and
 * a cancel callback.
 */
using System;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class MergeTagsValuesParameters
    {
        public ObjectDescriptor Document { get; set; }
        public MasterMergeTags MergeTagsToSet { get; set; }
        public Action<UpdateObjectTags> OnUpdate { get; set; }
        public Action OnCancel { get; set; }
    }
}

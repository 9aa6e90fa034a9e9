/*
 * Extension for merging tags: it picks the tags to set from a master item and a target item, and
 * it builds or validates file content from supplied tag values.
 */
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.PluginResults;

namespace BrasaRio.Pipeline.AddInViews.Extensions
{
    public interface IMergeExtension : IExtension
    {
        TagsPluginResult MergeTagsToSet(ItemDescriptor masterFile, ItemDescriptor targetFile);

        FilePluginResult ContentWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues);

        FilePluginResult ValidateWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues);
    }
}

/*
 * These are the extension contracts that IPluginHostView.Extension exposes. The compare contract
 * checks one path and then a pair of paths before it compares them. The merge contract starts from
 * a master ItemDescriptor and either works out tag ids against a target file or produces file
 * results from document tag values.
 */
using System.Collections.Generic;

using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostViews.Extensions
{
    public interface ICompareExtension : IExtension
    {
        bool CanStartCompare(string path);

        bool CanCompare(string path1, string path2);

        PluginResult Compare(string path1, string path2);
    }

    public interface IMergeExtension : IExtension
    {
        TagsPluginResult MergeTagsToSet(ItemDescriptor masterFile, ItemDescriptor targetFile);   //returns tags + missing tags  

        FilePluginResult ContentWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues);

        FilePluginResult ValidateWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues);
    }
}

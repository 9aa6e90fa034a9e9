#region

using System.AddIn.Contract;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.PluginResults;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Extensions
{
    /// <summary>
    /// Interface for plugins implementing the "Merge" type
    /// </summary>
    public interface IMergeExtension : IExtension
    {
        /// <summary>
        /// Merges tags of the source file into the specified master file.
        /// </summary>
        /// <param name="masterFile">Destination master file that will receive tags.</param>
        /// <param name="targetFile">Source of tags for the specified master file.</param>
        TagsPluginResult MergeTagsToSet(ItemDescriptor masterFile, ItemDescriptor targetFile);

        /// <summary>
        /// Takes the tag values as a dictionary rather than reading them from a second file.
        /// </summary>
        FilePluginResult ContentWithMergedTags(ItemDescriptor masterFile,
            Dictionary<string, object> documentTagValues);

        /// <summary>
        /// Has the same signature as ContentWithMergedTags; any failure is reported through the
        /// PluginResult Success flag.
        /// </summary>
        FilePluginResult ValidateWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues);
    }

}

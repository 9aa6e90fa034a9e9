/*
 * Adapts an add-in merge extension contract for the host. Each call first maps host item
 * descriptors to contract descriptors, then forwards them to the contract, and finally copies the
 * contract's result into a new host-side result type. When the contract returns null, the host
 * gets null. The tag value dictionary is passed to the contract as it is.
 */
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostAdapters.Extensions
{
    public class MergeExtensionContractToHostViewAdapter : IMergeExtension
    {
        private readonly AddInContracts.Extensions.IMergeExtension contract;
        private ContractHandle handle;

        public MergeExtensionContractToHostViewAdapter(AddInContracts.Extensions.IMergeExtension contract)
        {
            this.contract = contract;
            handle = new ContractHandle(contract);
        }

        /// <summary>
        /// Asks the add-in which tags from the master item apply to the target and returns the tag
        /// id lists as host-owned lists.
        /// </summary>
        public TagsPluginResult MergeTagsToSet(ItemDescriptor masterFile, ItemDescriptor targetFile)
        {
            var result = contract.MergeTagsToSet(CreateItemDescriptor(masterFile), CreateItemDescriptor(targetFile));
            if (result != null)
            {
                // Each tag id collection is copied into a new List with ToList. A null collection
                // stays null rather than becoming an empty list, so callers must check each one.
                return new TagsPluginResult
                    {
                        ErrorMessage = result.ErrorMessage,
                        Success = result.Success,
                        TagIds = result.TagIds?.ToList(),
                        MissingTagIds = result.MissingTagIds?.ToList(),
                        NotExistingTagIds = result.NotExistingTagIds?.ToList(),
                        NestedTagIds = result.NestedTagIds?.ToList()
                    };
            }
            return null;
        }

        /// <summary>
        /// Sends the master item and the tag values to the add-in and returns the path of the file
        /// it produced, together with the success and error details.
        /// </summary>
        public FilePluginResult ContentWithMergedTags(ItemDescriptor masterFile,
                                                      Dictionary<string, object> documentTagValues)
        {
            AddInContracts.PluginResults.FilePluginResult result = contract.ContentWithMergedTags(
                CreateItemDescriptor(masterFile), documentTagValues);
            if (result != null)
            {
                return new FilePluginResult
                    {
                        ErrorMessage = result.ErrorMessage,
                        FilePath = result.FilePath,
                        Success = result.Success
                    };
            }
            return null;
        }

        /// <summary>
        /// Has the same shape as ContentWithMergedTags but calls the add-in's validation entry
        /// point; FilePath is copied across in the same way.
        /// </summary>
        public FilePluginResult ValidateWithMergedTags(HostViews.Models.ItemDescriptor masterFile, Dictionary<string, object> documentTagValues)
        {
            var result = contract.ValidateWithMergedTags(CreateItemDescriptor(masterFile), documentTagValues);
            if (result != null)
            {
                return new FilePluginResult
                    {
                        ErrorMessage = result.ErrorMessage,
                        FilePath = result.FilePath,
                        Success = result.Success
                    };
            }
            return null;
        }

        /// <summary>
        /// Copies only Path and IsFolder into the contract descriptor. A null host descriptor maps
        /// to null, so the add-in receives null and not an empty descriptor.
        /// </summary>
        private AddInContracts.Models.ItemDescriptor CreateItemDescriptor(HostViews.Models.ItemDescriptor item)
        {
            if (item != null) {
                return new AddInContracts.Models.ItemDescriptor {Path = item.Path, IsFolder = item.IsFolder};
            }
            return null;
        }
    }
}

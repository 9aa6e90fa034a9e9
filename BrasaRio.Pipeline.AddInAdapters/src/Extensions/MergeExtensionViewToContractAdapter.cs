/*
 * Bridges the host's merge-extension contract to the add-in's view of it. Each call converts the
 * incoming contract item descriptors into view descriptors, invokes the view, and copies the
 * view's result into a new contract result object. This keeps add-in-side types from crossing the
 * pipeline boundary. A null descriptor or a null view result passes through as null, and no
 * exception is raised for it.
 */
using System.AddIn.Pipeline;
using System.Linq;

using BrasaRio.Pipeline.AddInContracts.Extensions;
using BrasaRio.Pipeline.AddInContracts.Models;


namespace BrasaRio.Pipeline.AddInAdapters.Extensions
{
    public class MergeExtensionViewToContractAdapter : ContractBase, IMergeExtension
    {
        /// <summary>
        /// The add-in-side implementation that does the actual merge and validation work.
        /// </summary>
        private readonly BrasaRio.Pipeline.AddInViews.Extensions.IMergeExtension view;

        public MergeExtensionViewToContractAdapter(BrasaRio.Pipeline.AddInViews.Extensions.IMergeExtension view)
        {
            this.view = view;
        }
        
        public BrasaRio.Pipeline.AddInContracts.PluginResults.TagsPluginResult MergeTagsToSet(
            BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor masterFile, BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor targetFile)
        {
            BrasaRio.Pipeline.AddInViews.PluginResults.TagsPluginResult result =
                view.MergeTagsToSet(CreateItemDescriptor(masterFile), CreateItemDescriptor(targetFile));
            // A null result from the view means there is nothing to copy, so the method falls
            // through and returns null.
            if (result != null)
            {
                // Each tag-id collection is copied into a new List by ToList. A collection that is
                // null on the view result stays null here, rather than becoming an empty list.
                BrasaRio.Pipeline.AddInContracts.PluginResults.TagsPluginResult ret = new AddInContracts.PluginResults.TagsPluginResult()
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    TagIds = result.TagIds?.ToList(),
                    MissingTagIds = result.MissingTagIds?.ToList(),
                    NotExistingTagIds = result.NotExistingTagIds?.ToList(),
                    NestedTagIds = result.NestedTagIds?.ToList()
                };

                return ret;
            }

            return null;
        }

        /// <summary>
        /// The dictionary of tag values is handed to the view as the same reference, not copied.
        /// Only the master descriptor is converted.
        /// </summary>
        public BrasaRio.Pipeline.AddInContracts.PluginResults.FilePluginResult ContentWithMergedTags(BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor masterFile,
            System.Collections.Generic.Dictionary<string, object> documentTagValues)
        {
            BrasaRio.Pipeline.AddInViews.PluginResults.FilePluginResult result =
                view.ContentWithMergedTags(CreateItemDescriptor(masterFile), documentTagValues);
            if (result != null)
            {
                BrasaRio.Pipeline.AddInContracts.PluginResults.FilePluginResult ret = new AddInContracts.PluginResults.FilePluginResult()
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    FilePath = result.FilePath
                };

                return ret;
            }

            return null;
        }

        /// <summary>
        /// This method mirrors ContentWithMergedTags: the same conversion of the input and the same
        /// copy of the result. Only the view method it calls is different.
        /// </summary>
        public BrasaRio.Pipeline.AddInContracts.PluginResults.FilePluginResult ValidateWithMergedTags(BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor masterFile,
            System.Collections.Generic.Dictionary<string, object> documentTagValues)
        {
            BrasaRio.Pipeline.AddInViews.PluginResults.FilePluginResult result =
                view.ValidateWithMergedTags(CreateItemDescriptor(masterFile), documentTagValues);
            if (result != null)
            {
                // Only the error message, the success flag and the file path are carried over into
                // the contract result.
                BrasaRio.Pipeline.AddInContracts.PluginResults.FilePluginResult ret = new AddInContracts.PluginResults.FilePluginResult()
                {
                    ErrorMessage = result.ErrorMessage,
                    Success = result.Success,
                    FilePath = result.FilePath
                };

                return ret;
            }

            return null;
        }

        /// <summary>
        /// This helper copies only IsFolder and Path into a new view descriptor. For example, a
        /// contract item with Path set and IsFolder false yields a view item with the same two
        /// values. A null input returns null, and the view receives that null.
        /// </summary>
        private BrasaRio.Pipeline.AddInViews.Models.ItemDescriptor CreateItemDescriptor(
            BrasaRio.Pipeline.AddInContracts.Models.ItemDescriptor item)
        {
            if (item != null)
            {
                return new AddInViews.Models.ItemDescriptor()
                {
                    IsFolder = item.IsFolder,
                    Path = item.Path
                };
            }

            return null;
        }

    }
}

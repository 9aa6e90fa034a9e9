/*
 * Syncs the master documents folder to local storage and walks the local copy to build a category
 * tree and a flat document list. List starts the walk at the root with the fixed category name;
 * LoadCategory recurses into child folders, adding each category under its parent and handing the
 * folder's files to LoadFolderFiles. Documents link to their category only through the shared
 * category path string.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.MasterDocuments;
using Serilog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public class MasterDocumentsService : BaseService, IMasterDocumentsService
    {
        private const string ScopePrefix = "MasterDocumentsService.{0}";
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private const string MasterDocumentsCategory = "Master Documents";
        private const string SnippetsFolder = "Snippets";

        public MasterDocumentsService(WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, IContext context, ILogger logger) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.fileSystemHelper = fileSystemHelper;
        }

        public async Task<MasterDocuments> List()
        {
            string scope = string.Format(ScopePrefix, nameof(List));
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, null);
                }

                var masterDocuments = new MasterDocuments
                {
                    Categories = new System.Collections.Generic.List<Category>(),
                    Documents = new System.Collections.Generic.List<MasterDocument>()
                };

                // The sync must finish before the local folder is read, since the walk only sees
                // what is on disk.
                await webDavHelper.SyncFolder(ObjectDescriptors.MasterDocuments, true).ConfigureAwait(false);

                var localFolder = this.fileSystemHelper.LocalName(ObjectDescriptors.MasterDocuments);
                LoadCategory(localFolder, MasterDocumentsCategory, null, masterDocuments);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return masterDocuments;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        private void LoadCategory(string folder, string categoryName, Category parentCategory, MasterDocuments masterDocuments)
        {
            // The name is compared exactly, so a folder named Snippets and its whole subtree are
            // left out, while differently cased names are not skipped.
            if (this.fileSystemHelper.FolderName(folder) == SnippetsFolder)
                return; //skip Snippets folder

            // loading category
            var category = new Category 
            { 
                Name = categoryName, 
                Path = $"{parentCategory?.Path}/{categoryName}",
                Children = new System.Collections.Generic.List<Category>()
            };

            // A root category gets the path /Master Documents because the null parent contributes
            // an empty string; a child folder Letters below it gets /Master Documents/Letters.
            if (parentCategory != null)
            {
                parentCategory.Children.Add(category);
            }
            else
            {
                masterDocuments.Categories.Add(category);
            }


            // Files are tagged with the parent path plus category name, which equals
            // category.Path, so each document's Category matches the path of the category it was
            // found in.
            LoadFolderFiles(folder, categoryName, parentCategory, masterDocuments);

            var folders = this.fileSystemHelper.ListOnlyChildFolders(folder);
            foreach (var childFolder in folders)
            {
                LoadCategory(childFolder, this.fileSystemHelper.FolderName(childFolder), category, masterDocuments);
            }
        }

        /// <summary>
        /// Converts every file directly in the folder into a MasterDocument whose descriptor holds
        /// the file's server path and whose name comes from the local file.
        /// </summary>
        private void LoadFolderFiles(string folder, string categoryName, Category parentCategory, MasterDocuments masterDocuments)
        {
            var folderFiles = this.fileSystemHelper.ListFolderFiles(folder);
            masterDocuments.Documents.AddRange(
                folderFiles.Select(
                   f => new MasterDocument
                   {
                       Name = fileSystemHelper.DocumentName(f),
                       DocumentDescriptor = new ObjectDescriptor
                       {
                           Path = new WebDavClient.Models.DavPath(fileSystemHelper.ServerName(f))
                       },
                       Category = $"{parentCategory?.Path}/{categoryName}"
                   }));
        }
    }
}

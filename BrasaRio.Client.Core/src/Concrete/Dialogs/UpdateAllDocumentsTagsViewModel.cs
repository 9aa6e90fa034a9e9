/*
 * Adds an IContext to the document tag dialog and otherwise reuses it unchanged. The base class
 * initializes the tag control, sets the title and wires closing.
 */
using BrasaRio.Client.Core.Abstracts;
using  BrasaRio.Services.Abstracts;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Models.Tags;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class UpdateAllDocumentsTagsViewModel : UpdateDocumentTagsViewModel
    {
        private readonly IContext _context;
        public UpdateTagsControlViewModel UpdateAllDocumentTagsControlViewModel { get; }

        /// <summary>
        /// The base constructor, including SetTitle, runs before _context is assigned.
        /// </summary>
        public UpdateAllDocumentsTagsViewModel(UpdateTagsParameters parameters, UpdateTagsControlViewModel updateTagsControlViewModel, IDialogsService dialogsService, IFileSystemHelper fileSystemHelper, IContext context) : base(parameters, updateTagsControlViewModel, dialogsService, fileSystemHelper)
        {
            _context = context;
        }
    }
}

/*
 * Hosts the tag-editing control in a dialog. The constructor initializes the control with the
 * parameters, picks a title from the action type, and subscribes to the control's Close event so
 * the dialog shuts itself. Derived dialogs reach the protected file-system helper.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{

    public class UpdateDocumentTagsViewModel : BaseDialogViewModel
    {
        protected readonly IFileSystemHelper fileSystemHelper;
        public UpdateTagsControlViewModel UpdateTagsControlModel { get; }
        public string Title { get; set; }

        public UpdateDocumentTagsViewModel(UpdateTagsParameters parameters, UpdateTagsControlViewModel updateTagsControlViewModel, IDialogsService dialogsService, IFileSystemHelper fileSystemHelper)
        {
            this.fileSystemHelper = fileSystemHelper;
            // Initialization runs before the control is stored and the title is set, so the
            // control is ready once the view binds to it.
            updateTagsControlViewModel.Initialize(parameters);
            UpdateTagsControlModel = updateTagsControlViewModel;
            SetTitle(parameters);

            UpdateTagsControlModel.Close += (sender, args) =>
                                            {
                                                dialogsService.CloseDialog(this); 
                                            };
        }

        /// <summary>
        /// The action is tested in a fixed order. A value matching none of the four cases leaves
        /// Title null.
        /// </summary>
        private void SetTitle(UpdateTagsParameters updateParameters)
        {
            if (updateParameters.UpdateTagsAction == UpdateTagsActionType.UpdateDocument)
            {
                Title = CoreTerms.UpdateDocumentTags_Title_UpdateDocumentTags;
            }
            if (updateParameters.UpdateTagsAction == UpdateTagsActionType.CheckingIn ||
                updateParameters.UpdateTagsAction == UpdateTagsActionType.NewFiles)
            {
                Title = CoreTerms.UpdateDocumentTags_Title_Cheking;
            }
            if (updateParameters.UpdateTagsAction == UpdateTagsActionType.CreateFromMaster)
            {
                // This needs at least one document. For a parent path "/Projects/Alpha",
                // Remove(0,1) drops the leading slash, giving "Projects > Alpha". A null parent
                // passes null, which string.Format renders as empty.
                Title = string.Format( CoreTerms.UpdateDocumentTags_Title_Creating,
                                       fileSystemHelper.DocumentName(updateParameters.Documents[0].Path.ToString()).Replace("/", " > "),
                                       updateParameters.Documents[0].Parent?.Path.ToString().Remove(0,1).Replace("/"," > "));
            }
        }

    }

}

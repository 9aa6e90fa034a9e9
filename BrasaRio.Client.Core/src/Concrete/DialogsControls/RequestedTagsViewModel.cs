/*
 * Keeps the tags attached to a folder's documents. A command opens the add-tags dialog with the
 * current tag ids, and the dialog's callback makes DocumentTags match the ids it returns. The
 * constructor starts a background task that fetches the full tag catalogue from the tags service.
 * The callback blocks on that task before it looks any tag up.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class RequestedTagsViewModel : BaseDialogViewModel
    {
        private readonly ITagsService tagsService;
        private readonly System.Threading.Tasks.Task loadAllTagsTask;

        public ICommand AddDocumentTags { get; set; }
        private List<ITag> AllTags { get; set; }

        public bool IsMetaTag { get; set; }

        private ObservableCollection<FileMetatag> documentTags;
        public ObservableCollection<FileMetatag> DocumentTags { get => documentTags;
            set {
                documentTags = value; OnNotifyPropertyChanged();
            }
        }

        public RequestedTagsViewModel(IDialogsService dialogsService, ICommandProvider commandProvider,
            ITagsService tagsService)
        {
            this.tagsService = tagsService;
            DocumentTags = new ObservableCollection<FileMetatag>();
            // The parameters are built inside the lambda, so ExistingTagIds reflects DocumentTags
            // at the moment the command runs, not when the view model was created.
            AddDocumentTags = commandProvider.CreateRelayCommand(
                o=>dialogsService.Open(Client.Core.Models.Dialog.AddTags, 
                    new Models.Tags.AddTagsParameters
                    {
                        ActionType = Models.Tags.AddTagsActionType.AddDocumentTagsForFolder,
                        ExistingTagIds = DocumentTags.Select(t=>t.Id).ToList(),
                        RequiredTagIds = new List<string>(),
                        AddCallback = AddAndRemoveDocumentTags
                    }));
            // Tags load in the background, so AllTags stays null until the load finishes and the
            // add callback waits for the load to complete before using it.
            loadAllTagsTask = System.Threading.Tasks.Task.Run(async () => await LoadAllTags());
        }

        private async System.Threading.Tasks.Task LoadAllTags() =>AllTags = await tagsService.AllTags();

        private void AddAndRemoveDocumentTags(List<string> tagIds)
        {
            // Blocks the calling thread until the catalogue load ends; if that load failed, its
            // exception is rethrown here.
            loadAllTagsTask.GetAwaiter().GetResult();
            foreach (var tagId in tagIds)
            {
                // Ids already present are skipped, so no duplicates enter DocumentTags; ids with
                // no match in the catalogue are dropped without notice.
                if (DocumentTags.All(t => t.Id != tagId))
                {
                    var tag = AllTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                    if (tag!=null)
                        DocumentTags.Add(new FileMetatag(tag.Descriptor) { IsRequired = false });
                }
            }

            // Every tag whose id was not returned is removed; the ToList snapshot lets the loop
            // remove from the collection it is filtering. Example: current A and B with returned B
            // and C leaves B and C.
            foreach (var tagToRemove in DocumentTags.Where(t => !tagIds.Contains(t.Id)).ToList())
                DocumentTags.Remove(tagToRemove);
        }
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Abstracts.Administration
{
    public interface ITagsAdminService
    {
        Task<Tag> LoadTag(TagDescriptor tagDescriptor);

        Task<TagResult> SaveTag(Tag tag);



        Task<TagGroup> LoadGroup(TagDescriptor groupDescriptor);

        Task<TagResult> SaveGroup(TagGroup group);



        Task<TagResult> DeleteTag(TagDescriptor tagDescriptor);

        Task<TagResult> DeleteTagGroup(TagDescriptor groupDescriptor);



        Task<List<TagTreeItem>> List();

        Task<List<string>> Icons();

        Task<List<string>> Groups();
    }
}

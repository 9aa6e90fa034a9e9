/*
 * Returns every tag group and every tag.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Abstracts
{
    public interface ITagsService
    {
        Task<List<ITagGroup>> AllGroups();

        Task<List<ITag>> AllTags();
    }
}

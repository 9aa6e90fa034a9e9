/*
 * Tag group that exposes TagBase's descriptor and restrictions through ITagGroup.
 */
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class TagGroup : TagBase, ITagGroup
    {
        public ITagDescriptor Descriptor => TagDescriptor;
    }
}

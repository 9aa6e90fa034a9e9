namespace BrasaRio.Services.Abstracts.Tags
{            
    public interface ITagGroup
    {
        ITagDescriptor Descriptor { get; }

        string Sequence { get; }

        string ParentGroupName { get; }

        bool IsViewable { get; }

        bool IsEditable { get; }

        bool IsQueryable { get; }

        bool CanUseForFolder { get; }

        bool CanUseAsColumn { get; }

        bool MultipleOccurrenceAllowed { get; }
    }
}

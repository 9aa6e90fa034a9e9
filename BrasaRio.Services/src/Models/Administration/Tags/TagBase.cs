/*
 * Shared base for tags and tag groups that turns nullable restriction flags into effective
 * booleans through a chain of defaults. IsViewable defaults to true. IsEditable, IsQueryable and
 * CanUseAsColumn fall back to IsViewable, and CanUseForFolder falls back to IsEditable, so each
 * unset flag follows the flag it depends on.
 */
using System;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public abstract class TagBase
    {
        private Restrictions restrictions = new Restrictions();
        private TagDescriptor tagDescriptor = new TagDescriptor();

        public ITagDescriptor Descriptor => TagDescriptor;

        public TagDescriptor TagDescriptor
        {
            get => tagDescriptor;
            set => tagDescriptor = value ?? throw new ArgumentNullException(nameof(TagDescriptor));
        }

        internal Restrictions Restrictions
        {
            get => restrictions;
            set => restrictions = value ?? throw new ArgumentNullException(nameof(Restrictions));
        }

        public string Sequence { get; set; }
        public string ParentGroupName { get; set; }

        public bool IsViewable
        {
            get => Restrictions.IsViewable ?? true;
            set => Restrictions.IsViewable = value;
        }

        public bool IsEditable
        {
            get => Restrictions.IsEditable ?? IsViewable;
            set
            {
                // The setter writes only when the value differs from the effective one, so
                // assigning the current default leaves the flag null and still tracking
                // IsViewable. Example: with IsViewable false, setting IsEditable = false stores
                // nothing, and a later IsViewable = true makes IsEditable read true. Setting
                // IsEditable = true instead stores true, and that value no longer depends on
                // IsViewable. The setters below work the same way.
                if (value != IsEditable)
                    Restrictions.IsEditable = value;
            }
        }
        public bool IsQueryable
        {
            get => Restrictions.IsQueryable ?? IsViewable;
            set
            {
                if (value != IsQueryable)
                    Restrictions.IsQueryable = value;
            }
        }

        public bool CanUseForFolder
        {
            get => Restrictions.CanUseForFolder ?? IsEditable;

            set
            {
                if (value != CanUseForFolder)
                    Restrictions.CanUseForFolder = value;
            }
        }

        public bool CanUseAsColumn
        {
            get => Restrictions.CanUseAsColumn ?? IsViewable;

            set
            {
                if (value != CanUseAsColumn)
                    Restrictions.CanUseAsColumn = value;
            }
        }

        public bool MultipleOccurrenceAllowed
        {
            get => Restrictions.MultipleOccurrenceAllowed;
            set => Restrictions.MultipleOccurrenceAllowed = value;
        }
    }
}

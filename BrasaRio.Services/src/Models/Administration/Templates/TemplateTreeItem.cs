/*
 * Tree node that extends TemplateItem with a title, a lock state, the checked-out user's name and
 * nested children.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Administration.Templates
{
    public class TemplateTreeItem : TemplateItem
    {
        public string Title { get; set; }
        public bool IsLocked { get; set; }
        public string CheckedOutUserName { get; set; }
        public List<TemplateTreeItem> Children { get; set; }
    }
}

/*
 * One row of a list view: a named object with its tag values, check-out owner and flag, colour
 * strings, version number and admin flag.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Tags;

    public class ListViewItem : ObjectListItem
    {
        public List<TagValue> Tags { get; set; }
        public bool CheckedOutToMe { get; set; }
        public string CheckedOutBy { get; set; }
        public string ForegroundColor { get; set; }
        public string BackgroundColor { get; set; }
        public string VersionNumber { get; set; }
        public bool HasAdminPrivilege { get; set; }
    }
}

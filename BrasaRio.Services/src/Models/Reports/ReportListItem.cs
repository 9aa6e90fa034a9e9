/*
 * Report-tree entry that is itself an ObjectDescriptor. It adds a name, a DynamicParameter string
 * and child entries.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Reports
{
    public class ReportListItem : ObjectDescriptor
    {
        public string Name { get; set; }

        public string DynamicParameter { get; set; }

        public List<ReportListItem> Children { get; set; }
    }
}

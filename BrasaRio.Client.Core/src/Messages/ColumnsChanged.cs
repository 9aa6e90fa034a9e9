using BrasaRio.Services.Abstracts.Tags;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that columns has been changed
    /// </summary>
    public class ColumnsChanged : BaseTabMessage
    {
        /// <summary>
        /// The new columns
        /// </summary>
        public List<ITagDescriptor> Columns { get; set; }
    }
}

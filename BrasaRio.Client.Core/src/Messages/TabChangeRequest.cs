using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a tab change
    /// </summary>
    public class TabChangeRequest : BaseTabMessage
    {
        /// <summary>
        /// Action
        /// </summary>
        public TabAction Action { get; set; }

        /// <summary>
        /// The object that will be set to breadcrumbs
        /// </summary>
        public ObjectDescriptor BreadcrumbObject { get; set; }

        /// <summary>
        /// Tab's new name
        /// </summary>
        public string TabName { get; set; }

        /// <summary>
        /// The view id for collection view that will define the current folder
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        /// Tab's index
        /// </summary>
        public int TabIndex { get; set; }
    }
}

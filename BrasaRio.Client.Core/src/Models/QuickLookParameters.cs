/*
 * An item and its name for quick look; Show defaults to true.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class QuickLookParameters
    {
        public ObjectDescriptor Item { get; set; }
        public string ItemName { get; set; }

        public bool Show { get; set; } = true;
    }
}

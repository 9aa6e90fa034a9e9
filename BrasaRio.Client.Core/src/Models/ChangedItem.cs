/*
 * An object descriptor extended with change state: a nullable check-out flag, removed and added
 * flags, and a new path and name.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class ChangedItem : ObjectDescriptor
    {
        public bool? IsCheckedOut { get; set; }

        public bool IsRemoved { get; set; }

        public bool IsAdded { get; set; }

        public string NewPath { get; set; }

        public string NewName { get; set; }
    }
}

/*
 * A folder name, counts of added and changed items, and a check-in confirm callback.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class FolderChangedParameters
    {
        public string FolderName { get; set; }
        public int AddedCount { get; set; }
        public int ChangedCount { get; set; }
        public Action ConfirmCheckIn { get; set; }
    }
}

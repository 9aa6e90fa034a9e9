/*
 * A file name and check-out flag, with boolean callbacks to skip, overwrite or save as.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class OverwriteFileParameters
    {
        public string FileName { get; set; }
        public bool CheckOut { get; set; }
        public Action<bool> SkipDocument { get; set; }
        public Action<bool> Overwrite { get; set; }
        public Action<bool> SaveAs { get; set; }
    }
}

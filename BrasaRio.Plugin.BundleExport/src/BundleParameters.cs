/*
 * Carries one export request: the source files, optional Bates settings, a size limit compared
 * against the summed byte lengths of the files, and the output path.
 */
using System.Collections.Generic;

namespace BrasaRio.Plugin.BundleExport
{
    public class BundleParameters
    {
        public List<string> Files { get; set; }
        public BatesNumberingParameters BatesNumbering { get; set; }
        public long BundleMaxSize { get; set; }
        public string OutputFileName { get; set; }
        public bool LinkTOC { get; set; }
    }
}

/*
 * Report output as a list of column names and a list of rows, each row a list of cell values.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class ReportResult
    {
        public List<string> Columns { get; set; }
        public List<List<object>> Rows { get; set; }

        public ReportResult()
        {
        }
    }
}

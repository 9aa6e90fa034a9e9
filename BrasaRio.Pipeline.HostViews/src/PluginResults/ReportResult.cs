/*
 * The tabular output of RunReport: a list of column names and a list of rows, each row a list of
 * values.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class ReportResult
    {
        public List<string> Columns { get; set; }

        public List<List<object>> Rows { get; set; }
    }
}

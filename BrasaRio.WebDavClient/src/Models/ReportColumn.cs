/*
 * Names one report column and the ColumnType of its values.
 */
namespace BrasaRio.WebDavClient.Models
{
    public class ReportColumn
    {
        public string Name { get; set; }
        public ColumnType Type { get; set; }
    }
}

/*
 * Name and value type of one result column.
 */
namespace BrasaRio.Services.Models.Reports
{
    public class ReportColumn
    {
        public string Name { get; set; }

        public ReportColumnType Type { get; set; }
    }
}

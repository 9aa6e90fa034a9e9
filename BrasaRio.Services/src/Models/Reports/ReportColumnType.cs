namespace BrasaRio.Services.Models.Reports
{
    public enum ReportColumnType
    {
        Text,

        Date,

        Integer,

        Float,

        Boolean
    }
}

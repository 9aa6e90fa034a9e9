/*
 * Seven report grid column types, implicit values 0 (Text) to 6 (Image).
 */
namespace BrasaRio.Client.Core.Models.Reports
{
    public enum ReportGridColumnType { Text, Date, Integer, Float, Boolean, Link, Image }
}

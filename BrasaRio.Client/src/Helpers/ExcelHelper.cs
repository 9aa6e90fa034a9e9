/*
 * Builds an .xlsx report in a temporary file from a report result and returns that file's path.
 * The header pass writes one grey-filled cell per column, removes "_hidden" from the header text,
 * and sets whole-column number formats for integer and date columns. The row pass writes values
 * under those headers. Colour columns, whose names start with "_color", "_fgcolor" or "_bgcolor",
 * are never written as cells. Their values become the row's font or fill colour instead, by way of
 * ConvertColorFromString, which maps colour names to RGB values.
 */
using System;
using System.Drawing;
using BrasaRio.Services.Abstracts;
using System.IO;
using BrasaRio.WebDavClient.Models;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Helpers
{
    public class ExcelHelper : IExcelHelper
    {
        /// <summary>
        /// Supplies the temporary path the workbook file is created at.
        /// </summary>
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Only its UserName is read, and it is used as the workbook author.
        /// </summary>
        private readonly IContext context;

        public ExcelHelper(IFileSystemHelper fileSystemHelper, IContext context)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.context = context;
        }
    
        public string ExportToExcel(string reportName, Services.Models.Reports.ReportResult result)
        {
            // The report name is followed by the current local time in day, month, year, hour and
            // minute order with no separators. The result is both the file name stem and the
            // workbook title.
            var filename = $"{reportName}_{DateTime.Now:ddMMyyyHHmm}";
            var localPath = fileSystemHelper.GetTemporaryLocation(new ObjectDescriptor() {  Path = new DavPath($"{filename}.xlsx") });
            // FileMode.CreateNew throws an IOException if a file already exists at localPath, so
            // an existing file is never overwritten.
            using (var stream = new System.IO.FileStream(localPath, System.IO.FileMode.CreateNew))
            {
                using (var package = new ExcelPackage(stream))
                {
                    package.Workbook.Properties.Author = context.UserName;
                    package.Workbook.Properties.Title = filename;
                    // The package writes into the stream opened above, and only does so when Save
                    // is called.
                    var worksheet = package.Workbook.Worksheets.Add(reportName);
                    // EPPlus cell and column indices start at 1. columnIndex advances only for
                    // non-colour columns, so the visible headers stay side by side with no gaps.
                    int columnIndex = 1;
                    int rowIndex = 1;
                    foreach (var column in result.Columns)
                    {
                        var name = column.Name;                     
                        // Every occurrence of "_hidden" is removed from the header text, so
                        // "_hiddenTotal" is shown as "Total". The column itself is still written.
                        if (name.StartsWith("_hidden"))
                        {
                            name = column.Name.Replace("_hidden", "");
                        }
                        if (!ColumnIsColor(name))
                        {
                            var cell = worksheet.Cells[rowIndex, columnIndex];
                            cell.Value = name;
                            cell.Style.Fill.PatternType = ExcelFillStyle.Solid;
                            cell.Style.Fill.BackgroundColor.SetColor(Color.Gainsboro);
                            // The format is set on the whole sheet column, so it applies to every
                            // data cell written beneath the header. Other column types keep the
                            // default format.
                            if (column.Type == Services.Models.Reports.ReportColumnType.Integer)
                            {
                                worksheet.Column(columnIndex).Style.Numberformat.Format = "0";
                            }
                            else  if (column.Type == Services.Models.Reports.ReportColumnType.Date)
                            {
                                worksheet.Column(columnIndex).Style.Numberformat.Format = "ddd, dd MMM yyyy hh:mm:ss";
                            }
                            columnIndex++;
                        }
                    }

                    // The header occupies row 1, so data starts at row 2.
                    rowIndex++;

                    // write rows
                    foreach (var row in result.Items)
                    {
                        // Both colours are reset for each row, so a colour applies only to the row
                        // that held it. Null means the row keeps its default style.
                        Color? font_color = null;
                        Color? bg_color = null;
                        var dataColumnIndex = 1;
                        // Values are matched to columns by position: row[i] belongs to
                        // result.Columns[i]. The unstripped column name decides whether the value
                        // is a colour.
                        for (var i = 0; i < row.Count; i++)
                        {
                            var column_name = result.Columns[i].Name;
                            if (!ColumnIsColor(column_name))
                            {
                                // Placed under its header: colour columns are not counted, as in
                                // the header row.
                                worksheet.Cells[rowIndex, dataColumnIndex++].Value = row[i];
                            }
                            else
                            {                               
                                // A null cell value gives a null string, which reaches the default
                                // branch of ConvertColorFromString.
                                var colorstring = row[i]?.ToString();
                                var col = ConvertColorFromString(colorstring);
                                // Only "_bgcolor" sets the fill; "_color" and "_fgcolor" both set
                                // the font colour. With several columns of one kind, the last one
                                // wins even when it yields null, so a later unknown name clears an
                                // earlier colour.
                                if (column_name.StartsWith("_bgcolor"))
                                {
                                    bg_color = col;
                                }
                                else
                                {
                                    font_color = col;
                                }
                            }
                        }

                        if (font_color.HasValue)
                        {
                            // Applied to the whole worksheet row rather than cell by cell.
                            worksheet.Row(rowIndex).Style.Font.Color.SetColor(font_color.Value);
                        }

                        if (bg_color.HasValue)
                        {
                            // The fill pattern is set to Solid before the background colour, the
                            // same order used for the header cells.
                            worksheet.Row(rowIndex).Style.Fill.PatternType = ExcelFillStyle.Solid;
                            worksheet.Row(rowIndex).Style.Fill.BackgroundColor.SetColor(bg_color.Value);
                        }
                        rowIndex++;
                    }
                    // Runs after all rows are written, so the widths take every written value into
                    // account.
                    worksheet.Cells.AutoFitColumns();
                    package.Save();
                }

                stream.Close();
            }

            // The caller receives the path of the saved file, not its contents.
            return localPath;
        }

        /// <summary>
        /// This is a case-sensitive prefix test, so "_BgColor" is not a colour column and would be
        /// written as data.
        /// </summary>
        private bool ColumnIsColor(string columnName)
        {
            return
                columnName.StartsWith("_color") ||
                columnName.StartsWith("_fgcolor") ||
                columnName.StartsWith("_bgcolor");
        }
        /// <summary>
        /// Listed names return fixed RGB values; for example, "Red" gives 252, 1, 7. Several names
        /// share one value, such as "Red" and "Maraschino". Matching is exact and case-sensitive,
        /// so "red" is not listed and goes to the default branch.
        /// </summary>
        private Color? ConvertColorFromString(string color)
        {
            switch (color)
            {
                case "Black":  return Color.FromArgb(0, 0, 0);
                case "Blue":  return Color.FromArgb(0, 0, 255);
                case "Brown":  return Color.FromArgb(99, 66, 33);
                case "Cyan":  return Color.FromArgb(20, 255, 255);
                case "Green":  return Color.FromArgb(21, 255, 6);
                case "Magenta":  return Color.FromArgb(252, 2, 255);
                case "Orange":  return Color.FromArgb(253, 80, 8);
                case "Purple":  return Color.FromArgb(80, 0, 127);
                case "Red":  return Color.FromArgb(252, 1, 7);
                case "Yellow":  return Color.FromArgb(255, 255, 10);
                case "White":  return Color.FromArgb(255, 255, 255);
                case "Licorice":  return Color.FromArgb(0, 0, 0);
                case "Lead":  return Color.FromArgb(19, 19, 19);
                case "Tungsten":  return Color.FromArgb(33, 33, 33);
                case "Iron":  return Color.FromArgb(76, 76, 76);
                case "Steel":  return Color.FromArgb(66, 66, 66);
                case "Tin":  return Color.FromArgb(127, 127, 127);
                case "Nickel":  return Color.FromArgb(80, 80, 80);
                case "Aluminum":  return Color.FromArgb(99, 99, 99);
                case "Magnesium":  return Color.FromArgb(179, 179, 179);
                case "Silver":  return Color.FromArgb(204, 204, 204);
                case "Mercury":  return Color.FromArgb(230, 230, 230);
                case "Snow":  return Color.FromArgb(255, 255, 255);
                case "Cayenne":  return Color.FromArgb(80, 0, 2);
                case "Mocha":  return Color.FromArgb(80, 40, 2);
                case "Asparagus":  return Color.FromArgb(80, 80, 3);
                case "Fern":  return Color.FromArgb(40, 80, 2);
                case "Clover":  return Color.FromArgb(10, 80, 1);
                case "Moss":  return Color.FromArgb(10, 80, 40);
                case "Teal":  return Color.FromArgb(10, 80, 80);
                case "Ocean":  return Color.FromArgb(7, 40, 80);
                case "Midnight":  return Color.FromArgb(0, 0, 80);
                case "Eggplant":  return Color.FromArgb(40, 0, 80);
                case "Plum":  return Color.FromArgb(80, 0, 80);
                case "Maroon":  return Color.FromArgb(80, 0, 40);
                case "Maraschino":  return Color.FromArgb(252, 1, 7);
                case "Tangerine":  return Color.FromArgb(253, 80, 8);
                case "Lemon":  return Color.FromArgb(255, 255, 10);
                case "Lime":  return Color.FromArgb(80, 255, 7);
                case "Spring":  return Color.FromArgb(21, 255, 6);
                case "Sea Foam":  return Color.FromArgb(21, 255, 80);
                case "Turquoise":  return Color.FromArgb(20, 255, 255);
                case "Aqua":  return Color.FromArgb(15, 80, 255);
                case "Blueberry":  return Color.FromArgb(0, 0, 255);
                case "Grape":  return Color.FromArgb(80, 0, 255);
                case "Strawberry":  return Color.FromArgb(252, 2, 80);
                case "Salmon":  return Color.FromArgb(253, 66, 66);
                case "Cantaloupe":  return Color.FromArgb(254, 204, 66);
                case "Banana":  return Color.FromArgb(255, 255, 66);
                case "Honeydew":  return Color.FromArgb(204, 255, 66);
                case "Flora":  return Color.FromArgb(66, 255, 66);
                case "Spindrift":  return Color.FromArgb(66, 255, 204);
                case "Ice":  return Color.FromArgb(66, 255, 255);
                case "Sky":  return Color.FromArgb(66, 204, 255);
                case "Orchid":  return Color.FromArgb(66, 66, 255);
                case "Lavender":  return Color.FromArgb(204, 66, 255);
                case "Bubblegum":  return Color.FromArgb(253, 66, 255);
                case "Carnation":  return Color.FromArgb(253, 111, 207);
                default:
                    // Names not listed fall through to the system colour names. A name that is
                    // not one of them, or any exception from FromName, yields null, which leaves
                    // that row's colour unset.
                    try
                    {
                        var namedColor = Color.FromName(color);
                        return namedColor.IsKnownColor ? namedColor : (Color?)null;
                    }
                    catch
                    {
                        return null;      
                    }
            }
        }

    }
}

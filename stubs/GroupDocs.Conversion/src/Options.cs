// Stand-in of GroupDocs.Conversion's configuration and options for building and running the BrasaRio
// client without the vendor's library.
namespace GroupDocs.Conversion.Config
{
    public class ConversionConfig
    {
        public bool UseCache { get; set; }
    }
}

namespace GroupDocs.Conversion.Options.Load
{
    public class LoadOptions
    {
    }

    public class SpreadsheetLoadOptions : LoadOptions
    {
        public bool SkipEmptyRowsAndColumns { get; set; }
    }
}

namespace GroupDocs.Conversion.Options.Save
{
    public class SaveOptions
    {
    }

    public class PdfSaveOptions : SaveOptions
    {
        public enum PdfFileType
        {
            Pdf
        }

        public PdfFileType ConvertFileType { get; set; }
    }
}

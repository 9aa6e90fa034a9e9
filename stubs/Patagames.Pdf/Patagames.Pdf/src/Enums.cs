// Stand-in of Patagames' Pdfium.Net SDK enums for building and running the BrasaRio client without the
// vendor's library.
using System;

namespace Patagames.Pdf.Enums
{
    [Flags]
    public enum SaveFlags
    {
        None = 0,
        // PDFsharp always writes the whole file, so every save is non-incremental.
        NoIncremental = 2
    }

    [Flags]
    public enum FindFlags
    {
        None = 0,
        MatchCase = 1,
        MatchWholeWord = 2
    }
}

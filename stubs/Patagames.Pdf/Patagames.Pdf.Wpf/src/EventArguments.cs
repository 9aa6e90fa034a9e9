// Stand-in of Patagames' PDF viewer event arguments for building and running the BrasaRio client without
// the vendor's library.
using System;
using System.ComponentModel;
using Patagames.Pdf.Net.Controls.Wpf;

namespace Patagames.Pdf.Net.EventArguments
{
    public class DocumentClosingEventArgs : CancelEventArgs
    {
    }

    public class FoundTextAddedEventArgs : EventArgs
    {
        public FoundTextAddedEventArgs(PdfSearch.FoundText foundText)
        {
            FoundText = foundText;
        }

        public PdfSearch.FoundText FoundText { get; }
    }
}

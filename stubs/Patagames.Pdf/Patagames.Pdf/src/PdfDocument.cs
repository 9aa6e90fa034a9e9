// Stand-in of Patagames' Pdfium.Net SDK PdfDocument for building and running the BrasaRio client without
// the vendor's library: the document is loaded, changed (document information, imported pages) and
// saved through PDFsharp.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Patagames.Pdf.Enums;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Doc = PdfSharp.Pdf.PdfDocument;

[assembly: InternalsVisibleTo("Patagames.Pdf.Wpf")]

namespace Patagames.Pdf.Net
{
    public class PdfDocument : IDisposable
    {
        private readonly string password;

        private PdfDocument(Doc document, string password)
        {
            Document = document;
            this.password = password;
            Pages = new PdfPageCollection(this);
        }

        /// <summary>
        /// PDFsharp writes a document only once and imports pages only from a document opened for
        /// import, so the document is written to bytes and opened again for each of these.
        /// </summary>
        internal Doc Document { get; private set; }

        public PdfPageCollection Pages { get; }

        public string Author { get => Document.Info.Author; set => SetText("/Author", value); }
        public string Creator { get => Document.Info.Creator; set => SetText("/Creator", value); }
        public string Keywords { get => Document.Info.Keywords; set => SetText("/Keywords", value); }
        public string Producer { get => Document.Info.Producer; set => SetText("/Producer", value); }
        public string Subject { get => Document.Info.Subject; set => SetText("/Subject", value); }
        public string Title { get => Document.Info.Title; set => SetText("/Title", value); }

        public DateTime? CreationDate
        {
            get => Document.Info.Elements.ContainsKey("/CreationDate") ? Document.Info.CreationDate : (DateTime?)null;
            set => SetDate("/CreationDate", value);
        }

        public DateTime? ModificationDate
        {
            get => Document.Info.Elements.ContainsKey("/ModDate") ? Document.Info.ModificationDate : (DateTime?)null;
            set => SetDate("/ModDate", value);
        }

        public static PdfDocument CreateNew() => new PdfDocument(new Doc(), null);

        /// <summary>
        /// The forms argument is not read in this stub, whereas in the Pdfium.Net SDK a PdfForms
        /// object given here enables the document's interactive form fields.
        /// </summary>
        public static PdfDocument Load(string path, object forms = null, string password = null) =>
            FromBytes(File.ReadAllBytes(path), password);

        public static PdfDocument Load(Stream stream, object forms = null, string password = null)
        {
            using (stream)
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return FromBytes(memory.ToArray(), password);
            }
        }

        private static PdfDocument FromBytes(byte[] bytes, string password) =>
            new PdfDocument(Open(bytes, password, PdfDocumentOpenMode.Modify), password);

        private static Doc Open(byte[] bytes, string password, PdfDocumentOpenMode mode) =>
            password == null
                ? PdfReader.Open(new MemoryStream(bytes), mode)
                : PdfReader.Open(new MemoryStream(bytes), password, mode);

        internal Doc OpenForImport() => Open(Write(), password, PdfDocumentOpenMode.Import);

        private byte[] Write()
        {
            using (var memory = new MemoryStream())
            {
                Document.Save(memory, false);
                var bytes = memory.ToArray();
                Document.Dispose();
                Document = Open(bytes, password, PdfDocumentOpenMode.Modify);
                return bytes;
            }
        }

        /// <summary>
        /// A version such as 17 (PDF 1.7) is written when given; 0 keeps the document's own.
        /// </summary>
        public void Save(string path, SaveFlags flags, int version = 0)
        {
            if (version > 0)
                Document.Version = version;
            File.WriteAllBytes(path, Write());
        }

        /// <summary>
        /// The text the page shows, as its content stream writes it, for searching.
        /// </summary>
        internal string PageText(int pageIndex)
        {
            var text = new StringBuilder();
            AppendText(ContentReader.ReadContent(Document.Pages[pageIndex]), text);
            return text.ToString();
        }

        private static void AppendText(CSequence sequence, StringBuilder text)
        {
            foreach (var item in sequence)
                switch (item)
                {
                    case COperator op when op.Name == "Tj" || op.Name == "TJ" || op.Name == "'" || op.Name == "\"":
                        AppendText(op.Operands, text);
                        break;
                    case CString s:
                        text.Append(s.Value);
                        break;
                    case CArray array:
                        AppendText(array, text);
                        break;
                }
        }

        private void SetText(string key, string value)
        {
            if (value == null)
                Document.Info.Elements.Remove(key);
            else
                Document.Info.Elements.SetString(key, value);
        }

        private void SetDate(string key, DateTime? value)
        {
            if (value == null)
                Document.Info.Elements.Remove(key);
            else
                Document.Info.Elements.SetDateTime(key, value.Value);
        }

        public void Dispose() => Document.Dispose();
    }
}

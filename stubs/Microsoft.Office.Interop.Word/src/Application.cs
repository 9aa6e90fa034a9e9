// Stand-in for Word's Application and Documents: opens .docx files through DocumentFormat.OpenXml; no window is shown.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    public class Application
    {
        public Application()
        {
            Documents = new Documents(this);
        }

        public Documents Documents { get; }

        public bool Visible { get; set; }

        /// <summary>Text copied by Selection.Copy, paragraphs ending in '\r' as Word gives them.</summary>
        internal string Clipboard { get; set; }

        /// <summary>
        /// Builds a new document holding the revised text with the differences marked as tracked
        /// changes. Paragraphs are compared in order, one to one, whatever the granularity asked.
        /// </summary>
        public Document CompareDocuments(Document OriginalDocument, Document RevisedDocument, WdCompareDestination Destination, WdGranularity Granularity)
        {
            var original = OriginalDocument.Content.ParagraphTexts().ToList();
            var revised = RevisedDocument.Content.ParagraphTexts().ToList();
            var body = new W.Body();
            var revision = 0;

            for (var i = 0; i < System.Math.Max(original.Count, revised.Count); i++)
            {
                var paragraph = new W.Paragraph();
                if (i < original.Count && i < revised.Count && original[i] == revised[i])
                {
                    paragraph.AppendChild(new W.Run(new W.Text(revised[i]) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
                }
                else
                {
                    if (i < original.Count)
                    {
                        paragraph.AppendChild(new W.DeletedRun(new W.Run(new W.DeletedText(original[i]) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })) { Id = (++revision).ToString(), Author = "Compare" });
                    }
                    if (i < revised.Count)
                    {
                        paragraph.AppendChild(new W.InsertedRun(new W.Run(new W.Text(revised[i]) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })) { Id = (++revision).ToString(), Author = "Compare" });
                    }
                }
                body.AppendChild(paragraph);
            }

            var package = WordprocessingDocument.Create(new MemoryStream(), DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            package.AddMainDocumentPart().Document = new W.Document(body);
            return Documents.Add(new Document(this, package, null));
        }
    }

    public class Documents
    {
        private readonly Application application;
        private readonly List<Document> open = new List<Document>();

        internal Documents(Application application)
        {
            this.application = application;
        }

        /// <summary>
        /// Opens a .docx file; ReadOnly true opens it for reading only. The other arguments are
        /// accepted as Word takes them.
        /// </summary>
        public Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null)
        {
            var path = Path.GetFullPath((string)FileName);
            var readOnly = ReadOnly is bool value && value;
            var package = WordprocessingDocument.Open(path, !readOnly, new OpenSettings { AutoSave = false });
            return Add(new Document(application, package, path));
        }

        internal Document Add(Document document)
        {
            open.Add(document);
            return document;
        }

        internal void Remove(Document document)
        {
            open.Remove(document);
        }
    }
}

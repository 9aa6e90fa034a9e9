// Stand-in for Word's Document, its window and selection: a WordprocessingDocument whose stories are read and changed through Range.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Word
{
    public interface _Document
    {
        Window ActiveWindow { get; }

        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public class Document : _Document
    {
        private readonly WordprocessingDocument package;
        private readonly string path;

        internal Document(Application application, WordprocessingDocument package, string path)
        {
            Application = application;
            this.package = package;
            this.path = path;
            ActiveWindow = new Window(this);
        }

        internal Application Application { get; }

        public Window ActiveWindow { get; }

        /// <summary>The main text story.</summary>
        public Range Content => new Range(this, package.MainDocumentPart.Document.Body);

        /// <summary>The main text story, then each header and footer.</summary>
        public IEnumerable<Range> StoryRanges =>
            new[] { Content }
                .Concat(package.MainDocumentPart.HeaderParts.Select(x => new Range(this, x.Header)))
                .Concat(package.MainDocumentPart.FooterParts.Select(x => new Range(this, x.Footer)));

        public void Save()
        {
            package.Save();
        }

        /// <summary>
        /// Saving under another name here writes a copy and leaves this document tied to its old
        /// file; in Word, later saves go to the new name.
        /// </summary>
        public void SaveAs(object FileName)
        {
            var target = Path.GetFullPath((string)FileName);
            if (string.Equals(target, path, System.StringComparison.OrdinalIgnoreCase))
            {
                package.Save();
            }
            else
            {
                package.Clone(target).Dispose();
            }
        }

        /// <summary>Closes the document; changes not saved are dropped.</summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            package.Dispose();
            Application.Documents.Remove(this);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            Close(SaveChanges, OriginalFormat, RouteDocument);
        }
    }

    public class Window
    {
        internal Window(Document document)
        {
            Selection = new Selection(document);
        }

        public Selection Selection { get; }
    }

    public class Selection
    {
        private readonly Document document;

        internal Selection(Document document)
        {
            this.document = document;
        }

        internal Range Range { get; set; }

        public void WholeStory()
        {
            Range = document.Content;
        }

        public void Copy()
        {
            document.Application.Clipboard = Range?.Text;
        }
    }
}

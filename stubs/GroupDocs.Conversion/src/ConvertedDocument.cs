// Stand-in of GroupDocs.Conversion's ConvertedDocument for building and running the BrasaRio client
// without the vendor's library: the PDF the converter made, saved to a file.
using System;
using System.IO;

namespace GroupDocs.Conversion.Handler
{
    public class ConvertedDocument : IDisposable
    {
        private byte[] content;

        internal ConvertedDocument(byte[] content)
        {
            this.content = content;
        }

        public void Save(string path)
        {
            if (content == null)
                throw new ObjectDisposedException(nameof(ConvertedDocument));
            File.WriteAllBytes(path, content);
        }

        public void Dispose()
        {
            content = null;
        }
    }
}

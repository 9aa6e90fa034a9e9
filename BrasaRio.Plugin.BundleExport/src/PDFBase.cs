/*
 * Base for the PDF writers: the static constructor registers the font resolver once, and all
 * subclasses share one recyclable memory-stream manager for their buffers.
 */
using Microsoft.IO;
using System.Threading.Tasks;

namespace BrasaRio.Plugin.BundleExport
{
    public class PDFBase
    {
        static PDFBase()
        {
            FontResolver.Register();
        }

        public PDFBase()
        {
        }

        protected static RecyclableMemoryStreamManager rmsManager = Task.Run(() =>
        {
            return new RecyclableMemoryStreamManager();

        }).GetAwaiter().GetResult();
    }
}

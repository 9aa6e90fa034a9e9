/*
 * Prints WebDAV documents on the selected printer. It first syncs each document to a local copy
 * through the WebDAV helper, then prints the local file named by the file system helper.
 * Non-document descriptors are dropped, and a call with none left raises a ServiceException.
 * Progress goes to the given IProgress, and when no printer is selected the files are synced but
 * nothing is printed.
 */
namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Abstracts;
    using Exceptions;
    using Internal;
    using Localizations.Properties.Services;
    using Models;

    public class PrintService : BaseService, IPrintService
    {
        private const string ScopePrefix = "PrintService.{0}";

        private readonly WebDavHelper webDavHelper;

        private readonly IPrintHelper printHelper;

        private readonly IFileSystemHelper fileSystemHelper;

        public PrintService(IContext context, Serilog.ILogger logger, WebDavHelper webDavHelper, IPrintHelper printHelper, IFileSystemHelper fileSystemHelper) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.printHelper = printHelper;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException">document cannot be null</exception>
        /// <exception cref="ServiceException">In case of webDav client errors</exception>
        public async Task Print(List<ObjectDescriptor> documents, IProgress progress)
        {
            if (documents == null)
            {
                throw new ArgumentNullException(nameof(documents));
            }

            var scope = string.Format(ScopePrefix, nameof(Print));

            try
            {
                Stopwatch stopWatch = null;
                if (this.IsTracingEnabled)
                {
                    stopWatch = this.TraceServiceCallStart(scope, "Print " + string.Join(",", documents));
                }

                // Other object types are dropped without notice while at least one document
                // remains; e.g. two folders and one document print just that one document.
                var documentsToPrint = documents.Where(d => d.Type == ObjectType.Document).ToList();

                if (!documentsToPrint.Any())
                {
                    throw new ServiceException("Method could be called for documents only!", ServiceExceptionKind.Error);
                }

                // Two units per document, one for syncing and one for printing; e.g. 3 documents
                // give a total of 6.
                var step = documentsToPrint.Count * 2;
                progress.UpdateTotal(step, ServicesTerms.Print_Update_PreparingFiles, false);

                foreach (var document in documentsToPrint)
                {
                    progress.Step(string.Format(ServicesTerms.Print_Update_PreparingFileWithParam, document.Path));
                    // Each sync is awaited before the next starts, so documents are fetched one at
                    // a time and all are local before any printing begins.
                    await this.webDavHelper.SyncDocument(document, true);
                }

                var selectedPrinter = this.printHelper.GetSelectedPrinter();
                if (selectedPrinter != null)
                {
                    progress.Step(ServicesTerms.Print_Update_PrintingFiles);
                    foreach (var document in documentsToPrint)
                    {
                        progress.Step(string.Format(ServicesTerms.Print_Update_PrintingFileWithParam, document.Path));
                        // Print is called synchronously, one document at a time, with the local
                        // path of the synced copy.
                        this.printHelper.Print(selectedPrinter, this.fileSystemHelper.LocalName(document));
                    }
                }

                progress?.Complete();

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopWatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                this.HandleException(scope, exception);
            }
        }
    }
}

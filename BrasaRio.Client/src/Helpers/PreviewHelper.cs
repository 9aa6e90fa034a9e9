/*
 * Converts a local file to PDF with GroupDocs.Conversion and offers small path helpers.
 * ConvertDocument makes up to three attempts on one open stream: first by stream and file name,
 * with spreadsheet load options for .xlsx; then by stream alone; then, if a text encoding is
 * detected, as though the file had a .txt name. Each failed attempt is logged at debug level and
 * the stream is rewound before the next one. A successful result is saved to the PDF path and the
 * source is optionally deleted; if every attempt fails, null is returned. The licence is read from
 * an embedded resource by a background task started in the static constructor.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Reactive.Subjects;
using GroupDocs.Conversion.Options.Save;
using BrasaRio.Services.Abstracts;
using GroupDocs.Conversion.Config;
using GroupDocs.Conversion.Handler;
using GroupDocs.Conversion.Options.Load;
using Serilog;
using BrasaRio.Services.Concrete.Internal;
using GroupDocs.Conversion;
using System.Threading.Tasks;
using System.Reflection;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services;

namespace BrasaRio.Client.Helpers
{
    public class PreviewHelper : IPreviewHelper
    {
        private readonly ILogger logger;
        private readonly IFileSystemHelper fileSystemHelper;
        private const string licenceResourceName = "BrasaRio.Client.Resources.GroupDocs.Conversion.lic";

        static PreviewHelper()
        {
            // placeholder for the licence decryption key
            decryptKey = new byte[32];
          
            // The static constructor does not wait for this task, so a conversion can begin before
            // SetLicense has run. An exception thrown inside LoadLicense is not observed here.
            Task.Run(() => LoadLicense());
        }
    
        public PreviewHelper(ILogger logger, IFileSystemHelper fileSystemHelper)
        {
            this.logger = logger;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Assigned only in the static constructor, before the licence task starts, so LoadLicense
        /// always sees it already set.
        /// </summary>
        private static readonly byte[] decryptKey;

        private static void LoadLicense()
        {
            var lic = new GroupDocs.Conversion.License();
            // The resource is looked up by its full manifest name in the assembly that defines
            // Bootstrapper.
            using (var stream = Assembly.GetAssembly(typeof(Bootstrapper)).GetManifestResourceStream(licenceResourceName))
            {
                lic.SetLicense(LicenseDecryptor.EncryptDecrypt(stream, decryptKey));
            }
        }

        public string ConvertDocument(string localPath, string pdfLocalPath, bool deleteOriginal = true)
        {
            var conversionConfig = new ConversionConfig {
                    UseCache = false
            };

            var documentHandler = new ConversionHandler(conversionConfig);
            var saveOptions = new PdfSaveOptions { ConvertFileType = PdfSaveOptions.PdfFileType.Pdf };
            ConvertedDocument result = null;
            // The file is opened read-only with FileShare.Read, so other readers can still open
            // it. The same stream serves every attempt.
            using (FileStream fstream = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    LoadOptions loadOptions = null;
                    // The extension is lower-cased, so ".XLSX" also matches. Such files keep their
                    // blank rows and columns; other types pass null load options.
                    if ((fileSystemHelper.FileExtension(localPath)).ToLower() == ".xlsx")
                    {
                        loadOptions = new SpreadsheetLoadOptions() {SkipEmptyRowsAndColumns = false};
                    }

                    result = documentHandler.Convert(fstream, localPath, loadOptions, saveOptions);
                }
                catch (Exception ex)
                {
                    logger.Debug(ex, "Could not convert from stream  {LocalPath} with filename", localPath);
                    result = null;
                    // Rewinds so the next attempt reads the file from its start, not from where
                    // this attempt stopped.
                    fstream.Seek(0, SeekOrigin.Begin);
                }

                if (result == null)
                {
                    try
                    {
                        // The second attempt passes no file name.
                        result = documentHandler.Convert(fstream, saveOptions);
                    }
                    catch (Exception ex)
                    {
                        logger.Debug(ex, "Could not convert from stream  {LocalPath}", localPath);
                        result = null;
                        fstream.Seek(0, SeekOrigin.Begin);
                    }
                
                }

                if (result == null)
                {
                    // Attempted only when an encoding is detected. The stream is passed under a
                    // .txt name, so notes.log would be passed as notes.txt. The file on disk is
                    // not renamed.
                    var encoding = TextFileEncodingDetector.DetectTextFileEncoding(localPath);
                    if (encoding != null)
                    {
                        var newLocalpath = ReplaceExtension(localPath, ".txt");
                        try
                        {
                            result = documentHandler.Convert(fstream, newLocalpath, saveOptions);
                        }
                        catch (Exception ex)
                        {
                            logger.Debug(ex, "Could not convert as text  {LocalPath} with filename", localPath);
                            result = null;
                            fstream.Seek(0, SeekOrigin.Begin);
                        }
                    }
                }
            }

            if (result != null)
            {
                // The converted document is saved and disposed before the source is deleted.
                result.Save(pdfLocalPath);
                result.Dispose();
                result = null;
                if (deleteOriginal)
                {
                    try
                    {
                        // Only IOException is caught, and the PDF path is still returned if the
                        // source remains. Other exceptions from File.Delete propagate to the
                        // caller.
                        File.Delete(localPath);
                    }
                    catch (IOException ioex)
                    {
                        logger.Debug(ioex, "Could not delete cache file {LocalPath}", localPath);
                    }
                }
            }
            else
            {
                // The source file is kept when nothing could be converted.
                return null;
            }
        
            return pdfLocalPath;
        }

        public string GetDocumentPath(string path)
        {
            // For example, "docs/plan.docx?rev=3#top" gives "docs/plan.docx". A path without '?'
            // or '#' comes back whole.
            var s = path.Split(new char[]{'?', '#'})[0];
            return s;

        }

        public string GetDocumentExtension(string path)
        {
            var filePath = GetDocumentPath(path);
            // The extension is returned lower-cased; if FileExtension returns null, null is
            // returned.
            return fileSystemHelper.FileExtension(filePath)?.ToLower();
        }

        public string ReplaceExtension(string filename, string newextension)
        {

            // The comparison is case-sensitive, so ".TXT" does not match ".txt" and the path is
            // rebuilt.
            if (fileSystemHelper.FileExtension(filename) == newextension)
            {
                return filename;
            }

            var directory = Path.GetDirectoryName(filename);
            var fname = Path.GetFileNameWithoutExtension(filename);

            return Path.Combine(directory, fname + newextension);

        }
    }
}

/*
 * Clears the document information fields of PDF files with the Patagames PDF library. It saves a
 * cleaned copy to a temporary file beside the original and then copies that copy back over the
 * original. Files with other extensions are left untouched. Errors are logged, not thrown.
 */
using System;
using System.IO;
using BrasaRio.Services.Abstracts;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Serilog;

namespace BrasaRio.Client.Helpers
{
  public class MetadataHelper : IMetadataHelper
  {
    private readonly ILogger logger;
    private readonly IFileSystemHelper fileSystemHelper;

    public MetadataHelper( ILogger logger, IFileSystemHelper fileSystemHelper)
    {
      this.logger = logger;
      this.fileSystemHelper = fileSystemHelper;
    }

    public void RemoveMetadata(string path)
    {
      // The comparison ignores case, so ".PDF" and ".Pdf" files are processed too.
      if (string.Compare(fileSystemHelper.FileExtension(path), ".pdf", StringComparison.CurrentCultureIgnoreCase) == 0)
      {
        // The temp file sits beside the original; for example "report.pdf" becomes
        // "report.pdf.tmp".
        var tempPath = path + ".tmp";
        try
        {
          using (var doc = PdfDocument.Load(path, null, null))
          {
            doc.Author = null;
            doc.CreationDate = null;
            doc.Creator = null;
            doc.Keywords = null;
            doc.ModificationDate = null;
            doc.Producer = null;
            doc.Subject = null;
            doc.Title = null;
            // NoIncremental writes the whole document anew instead of appending the changes to the
            // existing file contents.
            doc.Save(tempPath, SaveFlags.NoIncremental, 0);
          }
        }
        catch (Exception e)
        {
          logger.Error(e, $"Error removing metadata from pdf file: {path}");
          // A save that failed part way may have left a partial temp file, which must not
          // replace the original.
          File.Delete(tempPath);
        }

        // If loading or saving failed, no temp file exists, and the original is then left
        // unchanged.
        if (File.Exists(tempPath))
        {
          try
          {
            // The original is made writable first because the copy overwrites it in place.
            fileSystemHelper.SetFileToWritable(path);
            File.Copy(tempPath, path, true);
          }
          catch (Exception e)
          {
            logger.Error(e, $"Error saving changed pdf file: {path}");
          }
          finally
          {
            // Runs whether or not the copy worked, so in both cases the file ends up read-only and
            // the temp file is removed.
            fileSystemHelper.SetFileToReadonly(path);
            File.Delete(tempPath);
          }
        }
      }
    }
  }
}

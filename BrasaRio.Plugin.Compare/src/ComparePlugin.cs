/*
 * Compares two Word documents by handing them to Word through Office interop, as a Compare-type
 * add-in. Callers check the arguments with CanRun, or a single path with CanStartCompare, and then
 * call Run, which repeats the check and passes both paths to Compare. Both checks use
 * GetFileExtension, which drops any query-style suffix after the last '?', and GetExtension, which
 * turns path errors into an empty string. Compare opens both files, builds a new comparison
 * document, closes the two originals and shows Word to the user.
 */
using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using Microsoft.Office.Interop.Word;

namespace BrasaRio.Plugin.Compare
{
    /// <summary>
    /// The System.AddIn attribute lets the add-in pipeline find this class under the given name.
    /// </summary>
    [AddIn("Compare plugin")]
    public class ComparePlugin:
        IPluginView,
        ICompareExtension
    {
        #region Constants

        private const string PluginName = "Compare";

        #endregion




        #region Implementation of IAddin

        public string Name { get { return PluginName; } }
        public PluginType Type { get { return PluginType.Compare; } }
        public void Initialize(IPluginApi api)
        {
        }

        public DisplayOptions DisplayOptions { get { return DisplayOptions.None; } }
        public IOption FindDisplayOption(DisplayOptions option)
        {
            return null;
        }

        /// <summary>
        /// Accepts only two distinct, non-empty string paths whose extensions match exactly and
        /// appear in supportedExtensions. The check is case-sensitive, so "A.DOCX" with "b.docx" is
        /// refused because ".DOCX" is not in the list. The same path given twice, even in different
        /// case, is also refused.
        /// </summary>
        public bool CanRun(object[] args = null)
        {
            if (args == null)
                return false;
            if (args.Length != 2) return false;

            var firstFileName = args[0] as String;
            if (firstFileName == null)
                return false;

            var secondFileName = args[1] as String;
            if (secondFileName == null)
                return false;


            var firstExtension = GetFileExtension(firstFileName);
            var secondExtension = GetFileExtension(secondFileName);
            var result = !String.IsNullOrEmpty(firstFileName)
                         && !String.IsNullOrEmpty(secondFileName)
                         && !String.IsNullOrEmpty(firstExtension)
                         && !String.IsNullOrEmpty(secondExtension)
                         && String.Compare(firstFileName, secondFileName, StringComparison.InvariantCultureIgnoreCase) != 0
                         && supportedExtensions.Contains(firstExtension)
                         && firstExtension == secondExtension;
            return result;
        }

        public PluginResult Run(object[] args = null)
        {
            // Run repeats the check so the casts below cannot fail. On refusal it returns an
            // unsuccessful result with no error message.
            if (CanRun(args) && args.Length == 2)
                return Compare((String)args[0], (String)args[1]);

            return new PluginResult(false);
        }

        #endregion

        public IExtension Extension { get { return this; } }
        #region Implementation of ICompareExtension

        public bool CanStartCompare(String path)
        {
            var fileExtension = GetFileExtension(path);
            var extension = GetExtension(fileExtension);
            var result = !String.IsNullOrEmpty(fileExtension)
                         && !String.IsNullOrEmpty(extension)
                         && supportedExtensions.Contains(extension);
            return result;
        }

        private String GetExtension(String path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// These entries are compared ordinally and include the leading dot that Path.GetExtension
        /// returns.
        /// </summary>
        private readonly List<String> supportedExtensions = new List<String>()
        {
            ".doc",
            ".docx"
        };

        private PluginResult Compare(String firstFileName, String secondFileName)
        {
            var result = new PluginResult(false);
            var wordApp = new Microsoft.Office.Interop.Word.Application();
            var unknown = Missing.Value;

            Document firstOriginal, secondOriginal;
            try
            {
                // Each file is opened for editing, because ReadOnly is passed as false. If either
                // open throws, the result carries an error message and Success stays false.
                firstOriginal = wordApp.Documents.Open(firstFileName, unknown, false, unknown);
                secondOriginal = wordApp.Documents.Open(secondFileName, unknown, false, unknown);

            }
            catch(Exception)
            {
                result.ErrorMessage = "Error occurs while opening one of the documents";
                return result;
            }

            try
            {
                // Word writes the character-level differences into a new document instead of
                // either original, so the originals can be closed afterwards.
                wordApp.CompareDocuments(firstOriginal, secondOriginal
                                        , Microsoft.Office.Interop.Word.WdCompareDestination.wdCompareDestinationNew
                                        , Microsoft.Office.Interop.Word.WdGranularity.wdGranularityCharLevel);
            }
            catch (Exception)
            {
                result.ErrorMessage = "Error occurs while comparing the documents";
                return result;
            }
            finally
            {
                // This runs whether or not the comparison threw, closing both originals with
                // default options. The new comparison document stays open.
                firstOriginal.Close(unknown, unknown, unknown);
                secondOriginal.Close(unknown, unknown, unknown);
            }


            // Making Word visible hands the comparison document to the user, and Word is left
            // running.
            wordApp.Visible = true;
            result.Success = true;
            return result;
        }

        private String GetFileExtension(String path)
        {
            // Removes the last '?' and the text after it, so "a.docx?v=2" becomes "a.docx". With
            // no '?', Split returns the whole path, "?"+path is not found, and the path comes back
            // unchanged.
            var fileName = path.Replace("?" + path.Split('?').Last(), String.Empty);
            return GetExtension(fileName);
        }
        #endregion

    }
}

/*
 * Finds placeholders in a Word master document, sorts them against the system's tags, and writes
 * values into the document through Word automation. MergeTagsToSet opens the master and gathers
 * placeholders from its text and from any evaluation and pattern snippets it references. It then
 * stores the found tags with the preference and folder values it loaded, and
 * ValidateWithMergedTags and ContentWithMergedTags read that stored state, so MergeTagsToSet has
 * to run first for the same document. Both merge methods choose each value from preferences, then
 * the passed document values, then folder values, and hand a placeholder-to-text map to MergeTags,
 * which replaces placeholders, evaluates .txt snippets and pastes .docx snippets until none
 * remain. Initialize must run before anything else, since it sets the API, the settings model and
 * the shared Word instance.
 */
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using BrasaRio.Plugin.MergeTags.SettingUI;
using Microsoft.Office.Interop.Word;
using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Document = Microsoft.Office.Interop.Word.Document;

namespace BrasaRio.Plugin.MergeTags
{
    /// <summary>
    /// Acts as its own settings extension and option as well as the merge extension.
    /// </summary>
    [AddIn("Merge tags plugin")]
    public class MergeTagsPlugin : IPluginView, IMergeExtension, ISettingsOption
    {
        private IPluginApi pluginApi;
        private MergeTagsSettingsViewModel settingsModel;
        private const string pluginName = "Merge Tags";
        /// <summary>
        /// Matches placeholders such as "{Name}" or "{!abc({X},{Y})}": an opening brace, an
        /// optional "!", a name, then either "}" or a parenthesised list of braced items followed
        /// by "}". Because "!" is optional, evaluation placeholders match this pattern too.
        /// </summary>
        private readonly Regex mergeFieldRegex = new Regex(@"{!?([^}].+?)(}|(\((,?{.*?})*?\)}))");
        /// <summary>
        /// Matches only evaluation placeholders starting with "{!"; group 1 is the snippet name
        /// without arguments.
        /// </summary>
        private readonly Regex evaluateFieldRegex = new Regex(@"{!(.*?)(}|(\((,?{.*?})*?\)}))");
        private readonly Regex snippetValueRegex = new Regex(@"[‘']@(.+?)[’']");
        private readonly string snippetStart = "@";
        /// <summary>
        /// Looked up with the default case-sensitive comparison, so an extension of ".DOCX" is not
        /// in this list.
        /// </summary>
        private readonly List<string> supportedExtensions = new List<string> { ".doc", ".docx" };
        /// <summary>
        /// Set by MergeTagsToSet and read by both merge methods; holds system tags plus bare Tag
        /// objects whose Id is the raw evaluation placeholder text.
        /// </summary>
        private List<Tag> mergeTagsInDocument = new List<Tag>();
        /// <summary>
        /// Preference values by tag Id; the first source consulted when merging.
        /// </summary>
        private Dictionary<string, object> mergePreferencesTagValues = new Dictionary<string, object>();
        /// <summary>
        /// Values from the target's ancestor folders; consulted after preferences and the passed
        /// document values.
        /// </summary>
        private Dictionary<string, object> mergeFolderTagValues = new Dictionary<string, object>();
        /// <summary>
        /// Downloaded snippet files keyed by relative name with extension, kept for the plugin's
        /// lifetime; only successful downloads are stored.
        /// </summary>
        private Dictionary<string, FilePluginResult> downloadedSnippets = new Dictionary<string, FilePluginResult>();
        /// <summary>
        /// One Word instance used by every open, copy and paste in this class.
        /// </summary>
        private Microsoft.Office.Interop.Word.Application wordApplication;

        public string Name => pluginName;

        public PluginType Type => PluginType.MergeTags;

        public DisplayOptions DisplayOptions => DisplayOptions.Settings;

        public void Initialize(IPluginApi api)
        {
            pluginApi = api;
            settingsModel = new MergeTagsSettingsViewModel(api);
            wordApplication = new Microsoft.Office.Interop.Word.Application();
        }

        /// <summary>
        /// Only the settings page is offered; any other option gives null.
        /// </summary>
        public IOption FindDisplayOption(DisplayOptions option)
        {
            if (option != DisplayOptions.Settings)
                return null;

            return this;
        }

        /// <summary>
        /// Both entry points throw when called; the work happens through the merge methods below.
        /// </summary>
        public bool CanRun(object[] args = null)
        {
            throw new NotSupportedException();
        }

        public PluginResult Run(object[] args = null)
        {
            throw new NotSupportedException();
        }

        public IExtension Extension => this;
        public string Header => pluginName;
        /// <summary>
        /// Each access builds a new view bound to the same settings model, so edits are kept across
        /// views.
        /// </summary>
        public FrameworkElement Element => new MergeTagsSettingsView
        {
            DataContext = settingsModel
        };

        public bool IsChanged() => settingsModel.IsChanged;

        public bool SavePreferences() => settingsModel.SavePreferences();

        /// <summary>
        /// Sorts every placeholder found in the master into the result lists and sets the state the
        /// later merge calls use. System tags are matched by DisplayName, which therefore includes
        /// the braces, e.g. "{Client}". Any exception inside, including from Word opening the file,
        /// becomes Success = false with a fixed message.
        /// </summary>
        public TagsPluginResult MergeTagsToSet(ItemDescriptor masterFile, ItemDescriptor targetFile)
        {
            var setMergeTagsResult = new TagsPluginResult();
            // Resetting the stores here keeps values from an earlier document out of this one.
            mergeTagsInDocument = new List<Tag>();
            mergePreferencesTagValues = new Dictionary<string, object>();
            mergeFolderTagValues = new Dictionary<string, object>();
            // Success reflects only whether the file exists locally.
            var fileResult = new FilePluginResult(File.Exists(masterFile.Path)) { FilePath = masterFile.Path };
            try
            {
                var fieldList = new List<string>();
                // Null when the file is missing or not .doc/.docx; then no list is filled and
                // Success is still true. fieldList receives placeholders that came from inside
                // snippets.
                var containedTags = ContainedMergeTags(fileResult, fieldList);
                if (containedTags != null && containedTags.Any())
                {
                    List<Tag> systemTags = pluginApi.AllTags();
                    List<string> documentMetaTags = new List<string>();
                    // The two ancestor walks run concurrently and Parallel.Invoke waits for both;
                    // an exception from either arrives as an AggregateException in the catch
                    // below.
                    Parallel.Invoke(
                        () =>
                        {
                            documentMetaTags = LoadDocumentTagDefinitions(targetFile).Select(x => x.Id).ToList();
                        },
                        () =>
                        {
                            mergeFolderTagValues = LoadFolderTagValues(targetFile);
                        }
                        );
                    
                    // ToDictionary throws if two preference entries share an Id, which also lands
                    // in the catch.
                    mergePreferencesTagValues = settingsModel.MergeTags?.ToDictionary(x => x.Id, x => x.Value) ?? new Dictionary<string, object>();
                    foreach (var tagId in containedTags.Distinct())
                    {
                        // containedTags was made distinct, so each system tag is added to
                        // mergeTagsInDocument at most once.
                        var systemTag = systemTags.FirstOrDefault(x => x.DisplayName == tagId);
                        if (systemTag != null)
                        {
                            mergeTagsInDocument.Add(systemTag);
                            if (fieldList.Contains(tagId))
                            {
                                setMergeTagsResult.NestedTagIds.Add(systemTag.Id);
                            }
                            // A tag counts as resolvable if an ancestor folder defines it, a
                            // folder holds a value for it, or preferences hold one; otherwise it
                            // is reported missing.
                            if (documentMetaTags.Contains(systemTag.Id) || mergeFolderTagValues.Keys.Contains(systemTag.Id) || mergePreferencesTagValues.Keys.Contains(systemTag.Id))
                            {
                                // Tags with a preference value are not listed in TagIds; the merge
                                // methods take their value from preferences first.
                                if (!mergePreferencesTagValues.Keys.Contains(systemTag.Id))
                                {
                                    setMergeTagsResult.TagIds.Add(systemTag.Id);
                                }
                            }
                            else
                            {
                                setMergeTagsResult.MissingTagIds.Add(systemTag.Id);
                            }
                        }
                        else if (evaluateFieldRegex.IsMatch(tagId))
                        {
                            // Reported by raw text and stored as a Tag whose Id is that text and
                            // whose DisplayName stays unset.
                            setMergeTagsResult.TagIds.Add(tagId);
                            mergeTagsInDocument.Add(new Tag { Id = tagId });
                        }
                        else
                        {
                            setMergeTagsResult.NotExistingTagIds.Add(tagId);
                        }
                    }
                }
                setMergeTagsResult.Success = true;
            }
            catch (Exception)
            {
                setMergeTagsResult.ErrorMessage = "Error occurs while extracting merge tags in the document";
                setMergeTagsResult.Success = false;
            }

            return setMergeTagsResult;
        }

        /// <summary>
        /// Walks from the file's parent upward until GetParent returns null, collecting the
        /// document tag definitions of every ancestor; Distinct relies on Tag's own equality.
        /// </summary>
        private List<Tag> LoadDocumentTagDefinitions(ItemDescriptor file)
        {
            var documentTagDefinitions = new List<Tag>();
            var parent = pluginApi.GetParent(file);
            while (parent != null)
            {
                var currentFolderTagDefinitions = pluginApi.ListDocumentTagDefinitionsForFolders(parent) ?? new List<Tag>();
                documentTagDefinitions.AddRange(currentFolderTagDefinitions);
                parent = pluginApi.GetParent(parent);
            }

            return documentTagDefinitions.Distinct().ToList();
        }

        /// <summary>
        /// Existing keys are kept, so the nearest folder wins: parent Client=A and grandparent
        /// Client=B give Client=A.
        /// </summary>
        private Dictionary<string, object> LoadFolderTagValues(ItemDescriptor file)
        {
            var result = new Dictionary<string, object>();
            var parent = pluginApi.GetParent(file);
            while (parent != null)
            {
                var currentTagValues = pluginApi.GetTags(parent);
                foreach (var tagValue in currentTagValues)
                {
                    if (!result.ContainsKey(tagValue.Key))
                    {
                        result.Add(tagValue.Key, tagValue.Value);
                    }
                }

                parent = pluginApi.GetParent(parent);
            }

            return result;
        }

        /// <summary>
        /// Builds the value map from the state left by MergeTagsToSet and runs MergeTags without
        /// the SaveAs step.
        /// </summary>
        public FilePluginResult ValidateWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues)
        {
            var fileResult = new FilePluginResult(File.Exists(masterFile.Path)) { FilePath = masterFile.Path };
            if (!fileResult.Success)
                return new FilePluginResult(false)
                {
                    ErrorMessage = $"Error downloading file '{masterFile}': {fileResult.ErrorMessage}"
                };

            var fileName = fileResult.FilePath;

            var tagValues = new Dictionary<string, string>();
            foreach (var tag in mergeTagsInDocument)
            {
                // Per tag: preference value, then passed document value, then folder value, a null
                // falling through to the next source. A tag with no value anywhere is left out of
                // the map.
                if (mergePreferencesTagValues.ContainsKey(tag.Id) && mergePreferencesTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, mergePreferencesTagValues[tag.Id], tagValues);
                }
                else if (documentTagValues.ContainsKey(tag.Id) && documentTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, documentTagValues[tag.Id], tagValues);
                }
                else if (mergeFolderTagValues.ContainsKey(tag.Id) && mergeFolderTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, mergeFolderTagValues[tag.Id], tagValues);
                }
                else if (evaluateFieldRegex.IsMatch(tag.Id))
                {
                    // Strips "{!" and the final "}": "{!abc({X})}" (11 characters) gives
                    // Substring(2, 8) = "abc({X})", keyed by the full placeholder.
                    tagValues.Add(tag.Id, tag.Id.Substring(2, tag.Id.Length - 3));
                }
            }

            return MergeTags(
                fileName,
                tagValues,
                saveFile: false);
        }

        /// <summary>
        /// Same value selection as ValidateWithMergedTags, but with SaveAs, so the master path ends
        /// up holding the merged content.
        /// </summary>
        public FilePluginResult ContentWithMergedTags(ItemDescriptor masterFile, Dictionary<string, object> documentTagValues)
        {
            var fileResult = new FilePluginResult(File.Exists(masterFile.Path)) { FilePath = masterFile.Path };
            if (!fileResult.Success)
                return new FilePluginResult(false)
                {
                    ErrorMessage = $"Error downloading file '{masterFile}': {fileResult.ErrorMessage}"
                };

            var fileName = fileResult.FilePath;
            
            // Clearing the read-only attribute lets Word write the result back to the same path.
            var fileAttributes = File.GetAttributes(fileName);
            if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                fileAttributes = fileAttributes & ~FileAttributes.ReadOnly;
                File.SetAttributes(fileName, fileAttributes);
            }

            var tagValues = new Dictionary<string, string>();
            foreach (var tag in mergeTagsInDocument)
            {
                if (mergePreferencesTagValues.ContainsKey(tag.Id) && mergePreferencesTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, mergePreferencesTagValues[tag.Id], tagValues);
                }
                else if (documentTagValues.ContainsKey(tag.Id) && documentTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, documentTagValues[tag.Id], tagValues);
                }
                else if (mergeFolderTagValues.ContainsKey(tag.Id) && mergeFolderTagValues[tag.Id] != null)
                {
                    SetMergeTagValue(tag.DisplayName, mergeFolderTagValues[tag.Id], tagValues);
                }
                else if (evaluateFieldRegex.IsMatch(tag.Id))
                {
                    tagValues.Add(tag.Id, tag.Id.Substring(2, tag.Id.Length - 3));
                }
            }

            return MergeTags(
                fileName,
                tagValues, saveFile: true);
        }

        /// <summary>
        /// Dictionary.Add throws if the same display name is added twice.
        /// </summary>
        private void SetMergeTagValue(string displayName, object tagValue, Dictionary<string, string> result)
        {
            result.Add(displayName, tagValue?.ToString() ?? string.Empty);
        }

        /// <summary>
        /// Returns every placeholder occurrence in the body, duplicates included, plus those from
        /// referenced snippets, or null for a missing or unsupported file. Word exceptions pass to
        /// the caller; the finally block still closes the document.
        /// </summary>
        private List<string> ContainedMergeTags(FilePluginResult fileResult, List<string> nestedFields)
        {
            List<string> result = null;
            if (fileResult.Success && supportedExtensions.Contains(GetExtension(fileResult.FilePath)))
            {
                var missing = System.Type.Missing;
                Document document = null;
                try
                {
                    document = wordApplication.Documents.Open(FileName: fileResult.FilePath, ReadOnly: false, ConfirmConversions: false);
                    // Content.Text is the main text story only, so placeholders in headers,
                    // footers or shapes are not collected here.
                    var fields = mergeFieldRegex.Matches(document.Content.Text).Cast<Match>().Select(field => field.Value).ToList();
                    AddEvaluateMergeTags(evaluateFieldRegex.Matches(document.Content.Text), fields, nestedFields);
                    result = fields;
                }
                finally
                {
                    document?.Close(ref missing, ref missing, ref missing);
                }
            }

            return result;
        }

        /// <summary>
        /// For each evaluation placeholder, reads its .txt snippet and adds the placeholders
        /// written in it, then opens each quoted pattern snippet named in that text and adds the
        /// placeholders from its body. References inside a pattern document are not followed
        /// further.
        /// </summary>
        private void AddEvaluateMergeTags(MatchCollection matches, List<string> fields, List<string> nestedFields)
        {
            matches.Cast<Match>().ToList().ForEach(field =>
            {
                // Takes the name after "{!" without arguments or closing brace. "{!abc}" gives "abc".
                var evaluationSnippetFile = GetEvaluationSnippetFile(field.Groups[1].Value);
                if (evaluationSnippetFile != null)
                {
                    var fileContent = File.ReadAllText(evaluationSnippetFile.FilePath);
                    var containedMergeTags = mergeFieldRegex.Matches(fileContent).Cast<Match>().Select(f => f.Value).ToList();
                    // nestedFields is filtered against fields before fields grows, so both lists
                    // gain the same new entries.
                    nestedFields.AddRange(containedMergeTags.Where(f => !fields.Contains(f)));
                    fields.AddRange(containedMergeTags.Where(sf => !fields.Contains(sf)));
                    
                    snippetValueRegex.Matches(fileContent).Cast<Match>().ToList().ForEach(snippet =>
                    {
                        // Drops the quote and "@" at the start and the closing quote: "'@logo'" (7
                        // characters) gives Substring(2, 4) = "logo".
                        var patternSnippetFile = GetPatternSnippetFile(snippet.Value.Substring(2, snippet.Value.Length - 3));
                        if (patternSnippetFile != null)
                        {
                            var patternDocument = wordApplication.Documents.Open(FileName: patternSnippetFile.FilePath, ReadOnly: false, ConfirmConversions: false, AddToRecentFiles: false);
                            var patternContainedMergeTags = mergeFieldRegex.Matches(patternDocument.Content.Text).Cast<Match>().Select(f => f.Value).ToList();
                            nestedFields.AddRange(patternContainedMergeTags.Where(f => !fields.Contains(f)));
                            fields.AddRange(patternContainedMergeTags.Where(sf => !fields.Contains(sf)));
                            var missing = System.Type.Missing;
                            patternDocument.Close(ref missing, ref missing, ref missing);
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Path.GetExtension can throw on an invalid path; the empty string returned then matches
        /// no supported extension.
        /// </summary>
        private string GetExtension(string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns Success = false without a message for an empty name or unsupported extension,
        /// and with the exception message when mapping fails. MapTagValues saves the document
        /// itself, so saveFile controls only the extra SaveAs to the same path.
        /// </summary>
        public FilePluginResult MergeTags(string fileName, Dictionary<string, string> tagValues, bool saveFile)
        {
            var result = new FilePluginResult(false);
            if (string.IsNullOrEmpty(fileName) || !supportedExtensions.Contains(GetExtension(fileName)))
            {
                return result;
            }

            var missing = System.Type.Missing;
            Document document = null;
            try
            {
                document = wordApplication.Documents.Open(FileName: fileName,
                    ReadOnly: false);

                MapTagValues(document, tagValues);

                if (saveFile)
                {
                    document.SaveAs(fileName);
                }

                result.FilePath = fileName;
                result.Success = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }
            finally
            {
                document?.Close(ref missing, ref missing, ref missing);
            }

            return result;
        }

        private void MapTagValues(Document document, Dictionary<string, string> tagValues)
        {
            var tags = tagValues.ToDictionary(x => x.Key, x => x.Value);
            while (mergeFieldRegex.IsMatch(document.Content.Text) || snippetValueRegex.IsMatch(document.Content.Text))
            {
                var fields = mergeFieldRegex.Matches(document.Content.Text).Cast<Match>().Select(field => field.Value)
                    .Distinct().ToList();
                var snippets = snippetValueRegex.Matches(document.Content.Text).Cast<Match>().Select(field => field.Value).Distinct().ToList();
                // Only values for placeholders still present are applied in this pass.
                tags = tagValues.Where(tag => fields.Contains(tag.Key)).ToDictionary(x => x.Key, x => x.Value);
                snippets.ForEach(x =>
                {
                    // CleanUpString strips the quotes, so the value starts with "@" and is handled
                    // as a pattern snippet.
                    tags.Add(x, CleanUpString(x));
                });
                // Throws when fewer entries exist than distinct placeholders; the message lists
                // those absent from tagValues and reaches the caller as MergeTags' ErrorMessage.
                if (tags.Count < fields.Count)
                {
                    throw new Exception(
                        new StringBuilder("The following placeholders expect values: ")
                            .AppendLine(string.Join(", ", fields.Where(tag => !tagValues.ContainsKey(tag)).ToList()))
                            .AppendLine("If you continue there will be merged values that won't be satisfied").ToString());
                }

                MappingTagValues(document, tags, tagValues);
            }

            document.Save();
        }

        /// <summary>
        /// Applies each entry to every story of the document (body, headers, footers and others),
        /// following NextStoryRange through linked ranges. A value starting with "@" pastes a
        /// pattern snippet, an evaluation key runs its .txt snippet, anything else is a plain
        /// replace-all.
        /// </summary>
        private void MappingTagValues(Document document, Dictionary<string, string> tagValues, Dictionary<string, string> allTagValues)
        {
            foreach (var tag in tagValues)
                foreach (Range storyRange in document.StoryRanges)
                    for (Range range = storyRange; range != null; range = range.NextStoryRange)
                    {
                        var value = tag.Value;
                        if (tag.Value.StartsWith(snippetStart))
                        {
                            FillSnippetValue(tag.Key, tag.Value, range);
                        }
                        else if (evaluateFieldRegex.IsMatch(tag.Key))
                        {
                            FillEvaluateSnippetValue(tag.Key, tag.Value, range, allTagValues);
                        }
                        else
                        {
                            SearchAndReplaceInStoryRange(range, tag.Key, value);
                        }
                        // Text in shapes anchored to the range receives the plain value, including
                        // for snippet and evaluation entries.
                        if (range.ShapeRange.Count > 0)
                        {
                            foreach (Shape shape in range.ShapeRange)
                            {
                                if (shape.TextFrame.HasText != 0)
                                {
                                    SearchAndReplaceInStoryRange(shape.TextFrame.TextRange, tag.Key, value);
                                }
                            }
                        }
                    }

            document.Save();
        }

        private void FillSnippetValue(string key, string value, Range range)
        {
            value = value.Substring(1);
            var patternSnippetFile = GetPatternSnippetFile(value);
            if (patternSnippetFile != null)
            {
                SearchAndReplaceSnippet(patternSnippetFile.FilePath, range, key);
            }
            else
            {
                SearchAndReplaceInStoryRange(range, key, "*** ERROR ***");
            }
        }
        /// <summary>
        /// value such as "abc({X},{Y})" yields ordered parameters ["{X}", "{Y}"] and snippet name
        /// "abc", loading "abc.txt"; without arguments the whole value is the name. If neither
        /// folder has the file, the null result makes the FilePath access throw, which MergeTags
        /// reports.
        /// </summary>
        private void FillEvaluateSnippetValue(string key, string value, Range range, Dictionary<string, string> tagValues)
        {
            var containedMergeTags = mergeFieldRegex.Matches(value).Cast<Match>().Select(field => field.Value).ToList();
            if (containedMergeTags.Count > 0)
            {
                value = value.Substring(0, value.IndexOf("("));
            }

            var evaluationSnippetFile = GetEvaluationSnippetFile(value);
            ApplyEvaluateSnippet(evaluationSnippetFile.FilePath, range, key, tagValues, containedMergeTags);
        }

        private FilePluginResult GetEvaluationSnippetFile(string value)
        {
            value += ".txt";
            return GetSnippetFile(value);
        }

        /// <summary>
        /// Adds ".docx" unless present, so "logo" and "logo.docx" share one file and cache entry.
        /// </summary>
        private FilePluginResult GetPatternSnippetFile(string value)
        {
            if (!value.EndsWith(".docx"))
            {
                value += ".docx";
            }
            return GetSnippetFile(value);
        }

        /// <summary>
        /// A leading "/" is dropped so "/x.txt" and "x.txt" share a cache entry. The user snippet
        /// folder is tried before the master folder; null means both downloads failed, and failures
        /// are not cached, so they are retried next time.
        /// </summary>
        private FilePluginResult GetSnippetFile(string value)
        {
            if (value.StartsWith("/"))
            {
                value = value.Substring(1);
            }

            if (downloadedSnippets.ContainsKey(value))
                return downloadedSnippets[value];
            var privateSnippetPath = pluginApi.SnippetUserFolderPath() + "/" + value;
            var result = pluginApi.DownloadToTempFolder(new ItemDescriptor()
            {
                Path = privateSnippetPath,
                IsFolder = false
            });
            if (result.Success)
            {
                downloadedSnippets[value] = result;
                return result;
            }
            var publicSnippetPath = pluginApi.SnippetMasterFolderPath() + "/" + value;
            result = pluginApi.DownloadToTempFolder(new ItemDescriptor()
            {
                Path = publicSnippetPath,
                IsFolder = false
            });
            if (result.Success)
            {
                downloadedSnippets[value] = result;
                return result;
            }

            // It doesn't exist in either folder
            return null;
        }

        private void ApplyEvaluateSnippet(string filePath, Range range, string find, Dictionary<string, string> tagValues, List<string> parameters)
        {
            var replace = ParseEvaluation(filePath, tagValues, parameters);
            SearchAndReplaceInStoryRange(range, find, replace);
            if (replace.StartsWith(snippetStart))
            {
                // Maybe return value is a pattern snippet
                FillSnippetValue(replace, replace, range);
            }
        }

        /// <summary>
        /// Returns at the first satisfied "if ... then ..." line or the first line starting with
        /// "else", so an else line ends evaluation even before later if-lines; lines must start at
        /// column zero. Example: parameter "{Age}" valued "20" and line "if $1&gt;=18 then 'adult'"
        /// give condition "$1&gt;=18 " and result "adult". Errors are logged and, like falling
        /// through, return "{*** ERROR ***}".
        /// </summary>
        private string ParseEvaluation(string filePath, Dictionary<string, string> tagValues, List<string> parameters)
        {
            try
            {
                var lines = File.ReadLines(filePath);
                foreach (var line in lines)
                {
                    if (line.StartsWith("if")
                        & line.Contains("then"))
                    {
                        // Starts after "if " and ends before "then", keeping any trailing space,
                        // which the operand cleanup trims.
                        var ifCondition = line.Substring(3, line.IndexOf("then") - 3);
                        if (CheckIfCondition(ifCondition, tagValues, parameters))
                        {
                            // Skips "then" and one separator character.
                            return CleanUpStringValue(line.Substring(line.IndexOf("then") + 5));
                        }
                    }
                    else if (line.StartsWith("else"))
                    {
                        // The value must follow "else" and one separator character on the same
                        // line.
                        return CleanUpStringValue(line.Substring(line.IndexOf("else") + 5));
                    }
                }
            }
            catch (Exception e)
            {
                pluginApi.Error(e, "Error parsing evaluation snippet");
                return "{*** ERROR ***}";
            }
            return "{*** ERROR ***}";
        }

        /// <summary>
        /// Two-character operators are tested before "=", "&gt;" and "&lt;" so "&gt;=" is not split
        /// at its "=" or "&gt;". "==" and the ordering operators compare integers; "=" and "!="
        /// compare cleaned strings. No operator means false.
        /// </summary>
        private bool CheckIfCondition(string ifCondition, Dictionary<string, string> tagValues, List<string> parameters)
        {
            if (ifCondition.Contains(">="))
            {
                return CompareNumeric(ifCondition, ">=", tagValues, parameters, (x, y) => x >= y);
            }
            else if (ifCondition.Contains("<="))
            {
                return CompareNumeric(ifCondition, "<=", tagValues, parameters, (x, y) => x <= y);
            }
            else if (ifCondition.Contains("=="))
            {
                return CompareNumeric(ifCondition, "==", tagValues, parameters, (x, y) => x == y);
            }
            else if (ifCondition.Contains("!="))
            {
                return CompareStringOrNumeric(ifCondition, "!=", tagValues, parameters, (x, y) => x != y);
            }
            else if (ifCondition.Contains("="))
            {
                return CompareStringOrNumeric(ifCondition, "=", tagValues, parameters, (x, y) => x == y);
            }
            else if (ifCondition.Contains(">"))
            {
                return CompareNumeric(ifCondition, ">", tagValues, parameters, (x, y) => x > y);
            }
            else if (ifCondition.Contains("<"))
            {
                return CompareNumeric(ifCondition, "<", tagValues, parameters, (x, y) => x < y);
            }

            return false;
        }

        /// <summary>
        /// Splits at the first occurrence of the operator; int.Parse throws on non-numeric
        /// operands, which ParseEvaluation catches.
        /// </summary>
        private bool CompareNumeric(string ifCondition, string compareOperator, Dictionary<string, string> tagValues, List<string> parameters, Func<int, int, bool> operation)
        {
            var leftConditionPart = ifCondition.Substring(0, ifCondition.IndexOf(compareOperator));
            var rightConditionPart = ifCondition.Substring(ifCondition.IndexOf(compareOperator) + compareOperator.Length);

            var x = int.Parse(GetValueOfEvaluationPart(leftConditionPart, tagValues, parameters));
            var y = int.Parse(GetValueOfEvaluationPart(rightConditionPart, tagValues, parameters));

            return operation(x, y);
        }

        private bool CompareStringOrNumeric(string ifCondition, string compareOperator, Dictionary<string, string> tagValues, List<string> parameters, Func<string, string, bool> operation)
        {
            var leftConditionPart = ifCondition.Substring(0, ifCondition.IndexOf(compareOperator));
            var rightConditionPart = ifCondition.Substring(ifCondition.IndexOf(compareOperator) + compareOperator.Length);

            var x = GetValueOfEvaluationPart(leftConditionPart, tagValues, parameters);
            var y = GetValueOfEvaluationPart(rightConditionPart, tagValues, parameters);

            return operation(x, y);
        }

        /// <summary>
        /// "$n" takes the n-th snippet argument (1-based), "$#" the argument count, a placeholder
        /// present in tagValues its value, anything else its cleaned text. "$1" with ["{Age}"]
        /// becomes "{Age}" and then its value; when n exceeds the count the number itself is
        /// returned, so "$3" with two arguments gives "3".
        /// </summary>
        private string GetValueOfEvaluationPart(string part, Dictionary<string, string> tagValues, List<string> parameters)
        {
            if (part.StartsWith("$"))
            {
                if (int.TryParse(part.Substring(1), out var parameterNumber))
                {
                    if (parameters.Count >= parameterNumber)
                    {
                        part = parameters[parameterNumber - 1];
                    }
                    else
                    {
                        return parameterNumber.ToString();
                    }
                }
                else if (part == "$#")
                {
                    return parameters.Count.ToString();
                }
            }
            // The lookup uses the untrimmed text, so a placeholder written with surrounding spaces
            // in a condition is not found and comes back as cleaned text.
            if (mergeFieldRegex.IsMatch(part) && tagValues.Keys.Contains(part))
            {
                return tagValues[part];
            }
            return CleanUpStringValue(part);
        }

        /// <summary>
        /// Quoted snippet references keep their quotes so the next pass still recognises them in
        /// the document.
        /// </summary>
        private string CleanUpStringValue(string value)
        {
            if (snippetValueRegex.IsMatch(value))
            {
                return value;
            }
            return CleanUpString(value);
        }

        /// <summary>
        /// Removes straight and curly single quotes and empty brace pairs, then trims: "'adult' "
        /// becomes "adult".
        /// </summary>
        private string CleanUpString(string value)
        {
            return value.Replace("'", "").Replace("‘", "").Replace("’", "").Replace("{}", "").Trim();
        }

        /// <summary>
        /// Copies the whole pattern document through the clipboard and pastes it over the first
        /// match of find; Find.Execute moves range onto the match when found. Further matches wait
        /// for later MapTagValues passes.
        /// </summary>
        private void SearchAndReplaceSnippet(string filePath, Range range, string find)
        {
            var patternSnippet = (_Document)wordApplication.Documents.Open(FileName: filePath, ReadOnly: true);
            patternSnippet.ActiveWindow.Selection.WholeStory();
            patternSnippet.ActiveWindow.Selection.Copy();

            range.Find.ClearFormatting();
            range.Find.Text = find;
            range.Find.Execute();
            if (range.Find.Found)
            {
                range.Select();
                range.Paste();
            }
            var missing = System.Type.Missing;
            patternSnippet.Close(ref missing, ref missing, ref missing);
        }
        
        /// <summary>
        /// Replaces every match of find inside range with literal text; the eleventh Execute
        /// argument selects wdReplaceAll and the rest are omitted.
        /// </summary>
        private static void SearchAndReplaceInStoryRange(Range range, string find, string replace)
        {
            range.Find.ClearFormatting();
            range.Find.Replacement.ClearFormatting();
            range.Find.Text = find;
            range.Find.Replacement.Text = replace;
            range.Find.Wrap = WdFindWrap.wdFindContinue;
            range.Find.Execute(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, WdReplace.wdReplaceAll,
                System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
        }
    }
}

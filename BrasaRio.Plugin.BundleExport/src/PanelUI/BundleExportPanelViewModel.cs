/*
 * Backs a plugin panel that exports files from the host, through IPluginApi, as copied originals,
 * as PDFs with optional Bates numbering, or as one bundled PDF. The constructor decides once
 * whether the source is the active view or the current selection, and blocks the panel when there
 * is nothing to export. The Export command runs DoExport on the UI side: it builds
 * exportItemsList, expanding folders by search and dropping unsupported files, asks for
 * confirmation, then awaits ExportFiles on a background task. That task picks a folder, downloads
 * to temp, loads or converts, numbers or bundles, copies, and ends in FinalizeExport. The shared
 * log collects errors from every step and is written as export_errors.pdf in the export folder.
 * The cancelExport flag, set by the Cancel command, is polled by the per-file loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Messages;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.Models.Search;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using BrasaRio.Plugin.BundleExport.Annotations;
using BrasaRio.Plugin.BundleExport.SettingsUI;
using PdfSharp.Pdf.IO;

namespace BrasaRio.Plugin.BundleExport.PanelUI
{
	internal class BundleExportPanelViewModel : INotifyPropertyChanged
	{
		#region Public properties

		/// <summary>
		/// Used by FullBundleFileName when BundleFileName is null or empty.
		/// </summary>
		public string DefaultBundleFileName => "BrasaRioBundle";

		private bool exportToPDF;

		/// <summary>
		/// Turning PDF export off forces the two PDF-only options off as well. Their setters then
		/// recompute BundlePageNumberEnabled, so that option is disabled too.
		/// </summary>
		public bool ExportToPDF
		{
			get => exportToPDF;
			set
			{
				exportToPDF = value;
				OnPropertyChanged();

				if (!value)
				{
					ApplyNumbering = false;
					IsBundle = false;
				}
			}
		}

		private bool applyNumbering;

		public bool ApplyNumbering
		{
			get => applyNumbering;
			set
			{
				applyNumbering = value;
				OnPropertyChanged();

				// Bundle page numbering needs both numbering and bundling. ApplyNumbering true
				// with IsBundle false leaves it disabled.
				BundlePageNumberEnabled = IsBundle && ApplyNumbering;
			}
		}

		private bool isBundle;

		public bool IsBundle
		{
			get => isBundle;
			set
			{
				isBundle = value;
				OnPropertyChanged();

				BundlePageNumberEnabled = IsBundle && ApplyNumbering;
			}
		}

		private string exportResult;

		public string ExportResult
		{
			get => exportResult;
			set
			{
				exportResult = value;
				OnPropertyChanged();

				// An empty or null result collapses the result area instead of showing a blank
				// line.
				ExportResultVisibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		private Visibility exportResultVisibility = Visibility.Collapsed;

		public Visibility ExportResultVisibility
		{
			get => exportResultVisibility;
			set
			{
				exportResultVisibility = value;
				OnPropertyChanged();
			}
		}

		private string blockingScreenMessage;

		public string BlockingScreenMessage
		{
			get => blockingScreenMessage;
			set
			{
				blockingScreenMessage = value;
				OnPropertyChanged();
			}
		}

		private Visibility blockingScreenVisibility = Visibility.Collapsed;

		public Visibility BlockingScreenVisibility
		{
			get => blockingScreenVisibility;
			set
			{
				blockingScreenVisibility = value;
				OnPropertyChanged();
			}
		}

		private string exportSource;

		public string ExportSource
		{
			get => exportSource;
			set
			{
				exportSource = value;
				OnPropertyChanged();
			}
		}

		private string batesPrefix = string.Empty;

		public string BatesPrefix
		{
			get => batesPrefix;

			set
			{
				batesPrefix = value;
				OnPropertyChanged();
			}
		}

		private string batesSuffix = string.Empty;

		public string BatesSuffix
		{
			get => batesSuffix;

			set
			{
				batesSuffix = value;
				OnPropertyChanged();
			}
		}

		private int batesNumberOfDigits = 6;

		public int BatesNumberOfDigits
		{
			get => batesNumberOfDigits;

			set
			{
				batesNumberOfDigits = value;
				OnPropertyChanged();
			}
		}

		private int batesStartingNumber = 1;

		public int BatesStartingNumber
		{
			get => batesStartingNumber;

			set
			{
				batesStartingNumber = value;
				OnPropertyChanged();
			}
		}

		private BatesLocation batesLocation = BatesLocation.FooterCenter;

		public BatesLocation BatesLocation
		{
			get => batesLocation;
			set 
			{
				batesLocation = value;
				OnPropertyChanged();
			}
		}

		private double batesFontSize = 10;

		public double BatesFontSize
		{
			get => batesFontSize;

			set
			{
				batesFontSize = value;
				OnPropertyChanged();
			}
		}

		private string batesFontFamily = "Arial";

		public string BatesFontFamily
		{
			get => batesFontFamily;

			set
			{
				batesFontFamily = value;
				OnPropertyChanged();
			}
		}

		private bool isProgressBusy;

		public bool IsProgressBusy
		{
			get => isProgressBusy;

			set
			{
				isProgressBusy = value;
				OnPropertyChanged();

				// While busy, Export is disabled, so a second export cannot start over the first.
				IsExportButtonEnabled = !value;

				ProgressVisibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		private string bundleFileName;

		public string BundleFileName
		{
			get => bundleFileName;

			set
			{
				bundleFileName = value;
				OnPropertyChanged();
			}
		}

		private bool batesHasBackground;

		public bool BatesHasBackground
		{
			get => batesHasBackground;

			set
			{
				batesHasBackground = value;
				OnPropertyChanged();
			}
		}

		private int failedFilesNumber;

		public int FailedFilesNumber
		{
			get => failedFilesNumber;

			set
			{
				// The count only grows. Setting 1 while it holds 3 leaves 3. DoExport resets it by
				// writing the field directly first. The visibility is recomputed on every
				// assignment, so a zero still hides the counter.
				if (value > failedFilesNumber)
				{
					failedFilesNumber = value;
					OnPropertyChanged();
				}

				FailedFilesVisibility = failedFilesNumber == 0 ? Visibility.Hidden : Visibility.Visible;
			}
		}

		private Visibility failedFilesVisibility = Visibility.Hidden;

		public Visibility FailedFilesVisibility
		{
			get => failedFilesVisibility;

			set
			{
				failedFilesVisibility = value;
				OnPropertyChanged();
			}
		}

		private string errorLogFilePath;

		public string ErrorLogFilePath
		{
			get => errorLogFilePath;

			set
			{
				errorLogFilePath = value;
				OnPropertyChanged();

				// The error log link appears only once FinalizeExport has written a log file.
				ErrorLogVisibility = string.IsNullOrEmpty(value) ? Visibility.Hidden : Visibility.Visible;
			}
		}

		private Visibility errorLogVisibility = Visibility.Hidden;

		public Visibility ErrorLogVisibility
		{
			get => errorLogVisibility;

			set
			{
				errorLogVisibility = value;
				OnPropertyChanged();
			}
		}

		private bool batesHasBundlePageNumber;

		public bool BatesHasBundlePageNumber
		{
			get => batesHasBundlePageNumber;

			set
			{
				batesHasBundlePageNumber = value;
				OnPropertyChanged();
			}
		}

		private bool bundlePageNumberEnabled;

		public bool BundlePageNumberEnabled
		{
			get => bundlePageNumberEnabled;

			set
			{
				bundlePageNumberEnabled = value;
				OnPropertyChanged();
			}
		}

		private bool linkTOC;

		public bool LinkTOC
		{
			get => linkTOC;

			set
			{
				linkTOC = value;
				OnPropertyChanged();
			}
		}

		private bool isExportButtonEnabled = true;

		public bool IsExportButtonEnabled
		{
			get => isExportButtonEnabled;

			set
			{
				isExportButtonEnabled = value;
				OnPropertyChanged();
			}
		}

		private string progressText = string.Empty;

		public string ProgressText
		{
			get => progressText;

			set
			{
				progressText = value;
				OnPropertyChanged();
			}
		}

		private Visibility progressVisibility = Visibility.Collapsed;

		public Visibility ProgressVisibility
		{
			get => progressVisibility;

			set
			{
				progressVisibility = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Set by the Cancel command and read at the top of each iteration in LoadDocuments,
		/// ApplyNumberingForDocuments and CopyFiles. It is cleared by DoExport and FinalizeExport.
		/// </summary>
		private bool cancelExport;

		private bool isCancelEnabled;

		public bool IsCancelEnabled
		{
			get => isCancelEnabled;

			set
			{
				isCancelEnabled = value;
				OnPropertyChanged();
			}
		}

		#endregion
		#region Private properties and constants

		/// <summary>
		/// An empty or null name falls back to the default, giving "BrasaRioBundle.pdf". A name
		/// such as "Case1" gives "Case1.pdf".
		/// </summary>
		private string FullBundleFileName => (string.IsNullOrEmpty(BundleFileName) ? DefaultBundleFileName : BundleFileName) + ".pdf";

		/// <summary>
		/// A selected folder whose path equals this value blocks the panel in the constructor.
		/// </summary>
		private const string ContentsPath = "/Contents/";

		/// <summary>
		/// Caps the items returned by RunView and by each folder search in SelectFiles at 10000.
		/// </summary>
		private const int SearchLimit = 10000;

		private readonly IPluginApi pluginApi;
		
		private readonly PDFHelper pdfHelper;

		/// <summary>
		/// Max allowed total size of files in bundle, in bytes
		/// </summary>
		private readonly long maxBundleSize;

		/// <summary>
		/// The only column requested in the folder searches of SelectFiles.
		/// </summary>
		private readonly Tag displayname = new Tag { Id = "DAV:displayname" };

		/// <summary>
		/// Captured once at construction. When it is non-null, every export reruns this view;
		/// otherwise the selection is read again.
		/// </summary>
		private readonly NamedDescriptor activeView;

		/// <summary>
		/// Decides which entries count as duplicates when SelectFiles removes them.
		/// </summary>
		private readonly NamedDescriptorComparer namedDescriptorComparer = new NamedDescriptorComparer();

		private readonly PDFBundler bundler;

		/// <summary>
		/// Rebuilt by each DoExport from the view or the selection. The download step reads it.
		/// </summary>
		private List<NamedDescriptor> exportItemsList;

		/// <summary>
		/// One error log per export. DoExport clears it, each step appends to it, and
		/// FinalizeExport writes it out if anything was added.
		/// </summary>
		private StringBuilder log = new StringBuilder();

		#endregion

		/// <summary>
		/// Chooses the export source and sets the default option state. Export is enabled only when
		/// a view is active or something is selected.
		/// </summary>
		public BundleExportPanelViewModel(IPluginApi api, BundleExportSettingsViewModel settingsViewModel)
		{
			pluginApi = api;
			// The setting is treated as gigabytes, so a value of 1 gives 1,073,741,824 bytes.
			maxBundleSize = (long) (settingsViewModel.BundleMaxSize * 1024 * 1024 * 1024);
			pdfHelper = new PDFHelper();

			var allowExport = true;

			activeView = pluginApi.GetActiveView();
			if (activeView == null)
			{
				var selectedItems = pluginApi.SelectedItems();

				if (selectedItems == null || selectedItems.Count == 0)
				{
					BlockPluginPanel("Select files or run view to export");
					allowExport = false;
				}
				else if (selectedItems.Any(x => x.IsFolder && x.Path == ContentsPath))
				{
					BlockPluginPanel("You cannot create a bundle of the whole Contents directory");
				}
				else
				{
					ExportSource = "Export selected files and folders";
				}
			}
			else
			{
				ExportSource = "Export view: " + activeView.Name;
			}

			// These run after the source check, so the initial option state is fixed whatever
			// source was found.
			ExportToPDF = true; // "Convert to PDF" is checked by default 
			ApplyNumbering = false; // "Apply numbering" is unchecked by default 
			IsBundle = false; // "Bundle PDF" is unchecked by default 

			// Receives allowExport, which is false when there is no active view and no selection.
			Export = new Command(async args => await DoExport(), allowExport);

			// Sets the flag the file loops poll, and also asks the bundler to stop its own work.
			// The lambda reads the bundler field only when invoked, by which point the constructor
			// has assigned it.
			Cancel = new Command(arg =>
			{
				cancelExport = true;
				bundler.Cancel();
			}, true);

			ChangeSelection = new Command(arg => pluginApi.ClosePluginExpander(), true);

			bundler = new PDFBundler();
			// The bundler reports its own progress text, shown under a fixed heading.
			bundler.ProgressChanged += (sender, args) =>
			{
				ProgressText = @"Creating bundle:" + Environment.NewLine + args.Text;
			};
		}

		#region Export

		/// <summary>
		/// Resets all per-run state, builds the item list, confirms the file count with the user,
		/// then awaits the background export. Progress is cleared only after that task finishes or
		/// the user declines.
		/// </summary>
		private async Task DoExport()
		{
			cancelExport = false;
			log.Clear();
			ExportResult = string.Empty;
			// The setter ignores values that are not larger than the current one, so the field is
			// zeroed first. The setter call then recomputes the counter visibility.
			failedFilesNumber = 0;
			FailedFilesNumber = 0;
			ErrorLogFilePath = string.Empty;
			ProgressText = @"Preparing for export...";
			IsCancelEnabled = false;
			// Cancel stays disabled until a phase that can be cancelled begins.
			IsProgressBusy = true;

			if (activeView != null)
			{
				InitializeActiveView();
			}
			else
			{
				InitializeSelectedItems(pluginApi.SelectedItems());
			}

			// No dialog appears when the list is empty or was never built. In that case the
			// Initialize methods have already blocked the panel.
			if (exportItemsList != null && exportItemsList.Count > 0)
			{
				var confirmationParameters = new ConfirmationParameters
				{
					Title = StringConsts.MessageTitle,
					Message = $"Your export will include {exportItemsList.Count} files. Continue?",
					CancelButtonText = "No",
					ConfirmButtonText = "Yes"
				};

				if (pluginApi.ShowConfirmation(confirmationParameters))
				{
					await ExportFiles();
				}
			}

			IsProgressBusy = false;
		}

		private void InitializeActiveView()
		{
			// Runs the saved view against the active tab's root folder, limited to SearchLimit
			// results.
			var searchResult = pluginApi.RunView(activeView, pluginApi.ActiveTabRootFolder(), SearchLimit);
			if (searchResult?.Items != null)
			{
				exportItemsList = SelectFiles(searchResult.Items.Select(x => x.Item).ToList());
			}

			// A null list is not equal to zero, so the panel is blocked only for an empty list
			// that was actually produced.
			if (exportItemsList?.Count == 0)
			{
				BlockPluginPanel("Selected view has no files to export");
			}
		}

		private void InitializeSelectedItems(IList<NamedDescriptor> selectedItems)
		{
			exportItemsList = SelectFiles(selectedItems);

			if (exportItemsList?.Count == 0)
			{
				BlockPluginPanel("Selection has no files to export");
			}
		}

		/// <summary>
		/// Turns the selection into supported files. Folders are replaced by the files found
		/// beneath them, and plain files are kept as they are. Unsupported files are counted, and
		/// the user may choose to have their names added to the log. Duplicates are removed last.
		/// </summary>
		private List<NamedDescriptor> SelectFiles(IList<NamedDescriptor> selectedItems)
		{
			var files = new List<NamedDescriptor>();
			var notSupportedFiles = new List<NamedDescriptor>();

			if (selectedItems != null)
			{
				foreach (var item in selectedItems)
				{
					if (item.IsFolder)
					{
						// Finds every file in the folder's scope created after 1900-01-01, up to
						// SearchLimit entries.
						var criteria = new SearchCriteria
						{
							Type = Pipeline.AddInViews.Models.Search.SearchType.All,
							Columns = new List<Tag>
							{
								displayname
							},
							ObjectType = SearchedObjectType.Files,
							Scope = item,
							Conditions = new List<ISearchCondition>
							{
								new DateSearchCondition
								{
									Operator = DateSearchOperator.After,
									Tag = new Tag
									{
										Id = "DAV:creationdate",
										Name = "creationdate",
										Namespace = "DAV:",
										Type = TagType.Date
									},
									Value = new DateTime(1900, 1, 1)
								}
							},
							ResultLimit = SearchLimit
						};
						var searchResult = pluginApi.RunSearch(criteria);

						// Folders in the search result are skipped, so only files are sorted into
						// supported and unsupported.
						var collection = (from searchItem in searchResult.Items select searchItem.Item).Where(foundItem => !foundItem.IsFolder);
						foreach (var namedDescriptor in collection)
						{
							if (IsSupportedFile(namedDescriptor.Path))
							{
								files.Add(namedDescriptor);
							}
							else
							{
								notSupportedFiles.Add(namedDescriptor);
							}
						}
					}
					else
					{
						if (IsSupportedFile(item.Path))
						{
							files.Add(item);
						}
						else
						{
							notSupportedFiles.Add(item);
						}
					}
				} // foreach
			}
			// The user's answer decides only whether the names are logged. Unsupported files are
			// left out either way.
			if (notSupportedFiles.Count > 0)
			{
				var message = $"{notSupportedFiles.Count()} Files is not supported for conversion to PDF do you want to log these file?";
				var title =  "Alert ";
				if(pluginApi.ShowConfirmation(
					new ConfirmationParameters()
					{
						Title = title,
						Message = message,
						CancelButtonText = "Cancel",
						ConfirmButtonText = "OK"
					}
				))
				{
					log.AppendLine($"Not supported files: {notSupportedFiles.Count()}");
					foreach(var item in notSupportedFiles)
					{
						log.AppendLine(item.Name);
					}
				}
			}
			// Distinct keeps the first of any entries the comparer treats as equal. A file picked
			// directly and again through its folder can therefore appear once.
			return files.Distinct(namedDescriptorComparer).ToList();
		}

		/// <summary>
		/// Decides by extension alone; the file content is not inspected.
		/// </summary>
		private bool IsSupportedFile(string path)
		{
			var supportedExtensions = new List<string>()
			{
				".pdf",
				".doc",
				".docx",
				".xls",
				".xlsx",
				".ppt",
				".pptx",
				".jpg",
				".jpeg",
				".png",
				".bmp",
				".gif",
				".tiff",
				".msg",
				".eml",
				".html",
				".htm",
				".pages"
			};
			var extension = Path.GetExtension(path);
			// The match ignores case, so a file ending in ".PDF" or ".Docx" is treated as
			// supported. A path with no extension yields an empty string, which never matches.
			return supportedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Shows the blocking overlay with the message. Nothing in this class hides it again.
		/// </summary>
		private void BlockPluginPanel(string message)
		{
			BlockingScreenVisibility = Visibility.Visible;
			BlockingScreenMessage = message;
		}

		/// <summary>
		/// Runs the whole export on a thread-pool task. Every exit after the download goes through
		/// FinalizeExport, so temp files are removed and the log is written even on cancel or
		/// failure. Leaving at folder selection skips finalizing, since nothing has been downloaded
		/// yet.
		/// </summary>
		private Task ExportFiles()
		{
			return Task.Run(() =>
			{
				if (!SelectExportFolder(out var exportFolder))
				{
					return;
				}

				// Downloaded files are the input for all three branches: bundle, per-file PDF, or
				// plain copy.
				var downloadedFilesPaths = DownloadExportFiles(log, out var cancel);
				if (cancel)
				{
					ExportResult = StringConsts.ExportCancelled;
					FinalizeExport(downloadedFilesPaths, log, exportFolder);
					return;
				}

				if (downloadedFilesPaths == null || downloadedFilesPaths.Count == 0)
				{
					pluginApi.ShowNotification(NotificationType.Warning, StringConsts.ErrorMessageTitle,
						@"No files has been downloaded for export");
					FinalizeExport(downloadedFilesPaths, log, exportFolder);
					return;
				}

				if (ExportToPDF)
				{
					if (IsBundle)
					{
						// Bundling loads in Import mode, while the per-file branch loads in Modify
						// mode. The result is the list of temp PDF paths, sorted by file name.
						var documents = LoadDocuments(downloadedFilesPaths, PdfDocumentOpenMode.Import, log, out cancel);
						if (cancel)
						{
							ExportResult = StringConsts.ExportCancelled;
							FinalizeExport(downloadedFilesPaths, log, exportFolder);
							return;
						}

						if (documents.Count == 0)
						{
							pluginApi.ShowNotification(NotificationType.Warning, StringConsts.ErrorMessageTitle,
								@"There's no documents to bundle");
							FinalizeExport(downloadedFilesPaths, log, exportFolder);
							return;
						}

						// BatesNumbering is null when ApplyNumbering is off, so the bundler
						// receives no numbering settings.
						var bundleParams = new BundleParameters
						{
							Files = documents,
							BatesNumbering = CreateBatesNumberingParameters(),
							BundleMaxSize = maxBundleSize,
							OutputFileName = Path.Combine(exportFolder, FullBundleFileName),
							LinkTOC = LinkTOC
						};

						ProgressText = @"Creating bundle...";
						IsCancelEnabled = true;
						// Cancel is enabled first, so the Cancel command can reach bundler.Cancel
						// while this call runs.
						var summary = bundler.Bundle(bundleParams);
						if (summary != null && summary.Cancelled)
						{
							ExportResult = StringConsts.ExportCancelled;
						}
						else if (summary != null && summary.Success)
						{
							// A single output uses the plain format. Otherwise the split-bundle
							// format is used with the same output path.
							ExportResult = string.Format(
								summary.SingleFile ? StringConsts.FilesExportedFormat : StringConsts.FilesExportedBundleSplitFormat,
								summary.OutputPath);

							// Opens the result through the shell's default handler.
							Process.Start(summary.OutputPath);
						}
						else
						{
							pluginApi.ShowNotification(NotificationType.Warning, StringConsts.ErrorMessageTitle,
								$"Error on documents bundling. Check if file '{bundleParams.OutputFileName}' is opened.");
							log.AppendLine("Error on documents bundling: " + summary?.ErrorMessage);

							// A bundle failure counts as one failed file, which shows the counter.
							FailedFilesNumber = 1;
						}
					}
					else
					{
						var documents = LoadDocuments(downloadedFilesPaths, PdfDocumentOpenMode.Modify, log, out cancel);
						if (cancel)
						{
							ExportResult = StringConsts.ExportCancelled;
							FinalizeExport(downloadedFilesPaths, log, exportFolder);
							return;
						}

						// A numbering exception is logged and counted, and the export still goes
						// on to copy the documents.
						if (ApplyNumbering)
						{
							try
							{
								ApplyNumberingForDocuments(documents, CreateBatesNumberingParameters(), log, out cancel);
								if (cancel)
								{
									ExportResult = StringConsts.ExportCancelled;
									FinalizeExport(downloadedFilesPaths, log, exportFolder);
									return;
								}
							}
							catch (Exception ex)
							{
								pluginApi.ShowNotification(NotificationType.Warning, StringConsts.ErrorMessageTitle,
									$@"Error applying numbering");
								log.AppendLine("Error applying numbering");
								log.AppendLine("      Exception: " + ex.Message + ".");

								FailedFilesNumber = 1;
							}
						}

						// The temp PDFs, not the downloaded originals, are copied to the export
						// folder.
						var resultingFilesPaths = CopyFiles(documents, exportFolder, log, out cancel);
						if (cancel)
						{
							ExportResult = StringConsts.ExportCancelled;
							FinalizeExport(downloadedFilesPaths, log, exportFolder);
							return;
						}

						if (resultingFilesPaths.Count > 0)
						{
							ExportResult = string.Format(StringConsts.FilesExportedFormat, exportFolder);

							Process.Start(exportFolder);
						}
					}
				}
				else
				{
					// Without PDF export, the downloaded originals are copied unchanged.
					var resultingFilesPaths = CopyFiles(downloadedFilesPaths, exportFolder, log, out cancel);
					if (cancel)
					{
						ExportResult = StringConsts.ExportCancelled;
						FinalizeExport(downloadedFilesPaths, log, exportFolder);
						return;
					}

					if (resultingFilesPaths.Count > 0)
					{
						ExportResult = string.Format(StringConsts.FilesExportedFormat, exportFolder);

						Process.Start(exportFolder);
					}
				}

				// FinalizeExport blanks the progress text, so the finished message is set after
				// it.
				FinalizeExport(downloadedFilesPaths, log, exportFolder);
				ProgressText = @"Export finished";
			});
		}

		/// <summary>
		/// Selects export folder
		/// </summary>
		/// <returns>true if folder selected, false if selection is cancelled or is empty</returns>
		private bool SelectExportFolder(out string exportFolder)
		{
			// The first folder chosen is used. A null API, a null result or an empty choice all
			// return false.
			exportFolder = pluginApi?.SelectFolders(false)?.FirstOrDefault();
			if (string.IsNullOrEmpty(exportFolder))
			{
				return false;
			}

			if (!Directory.Exists(exportFolder))
			{
				pluginApi.ShowMessage(StringConsts.ErrorMessageTitle, "Export folder doesn't exist");
				return false;
			}
			// In bundle mode only a same-named bundle file triggers the overwrite warning.
			// Otherwise any file directly in the folder does. In both cases the user's answer
			// becomes the return value.
			if (IsBundle)
			{
				if(File.Exists(Path.Combine(exportFolder, FullBundleFileName)))
				{
					return pluginApi.ShowConfirmation(
						new ConfirmationParameters()
						{
							Title = StringConsts.MessageTitle,
							Message = $"The selected destination folder already contains '{FullBundleFileName}' file. " +
									   "It will be overwritten. Please choose an another folder if this is a concern.",
							ConfirmButtonText = StringConsts.ContinueText,
							CancelButtonText = StringConsts.CancelText
						});
				}
			}
			else
			{
				if (Directory.EnumerateFiles(exportFolder).Any())
				{
					return pluginApi.ShowConfirmation(
						new ConfirmationParameters()
						{
							Title = StringConsts.MessageTitle,
							Message = "The selected destination folder is not empty. " +
									   "Any files with the same names will be overwritten. Please choose an empty folder if this is a concern.",
							ConfirmButtonText = StringConsts.ContinueText,
							CancelButtonText = StringConsts.CancelText
						});
				}
			}
			// Also reached when the target is clear, with nothing to confirm.
			return true;
		}

		/// <summary>
		/// Runs at the end of every export that got past folder selection. It clears cancellation
		/// and progress, deletes temp files, and saves the log.
		/// </summary>
		private void FinalizeExport(List<string> downloadedFilesPaths, StringBuilder log, string exportFolder)
		{
			// clear cancellation flag
			cancelExport = false;

			ProgressText = string.Empty;
			ProgressVisibility = Visibility.Collapsed;

			// Remove temporary files
			SafeDeleteFiles(downloadedFilesPaths);
			// Also removes files directly in the temp folder, such as converted PDFs. Files in
			// subfolders are left to the first call.
			SafeDeleteFiles(Directory.EnumerateFiles(pluginApi.GetTempFolderPath()));

			// The log file goes into the export folder next to the results. A write failure is
			// only reported, and ErrorLogFilePath stays empty.
			if (log.Length > 0)
			{
				var errorLogFileName = "export_errors.pdf";
				var errorLogFilePath = Path.Combine(exportFolder, errorLogFileName);
				try
				{
					pdfHelper.CreateLogFile(errorLogFilePath, log.ToString());
					ErrorLogFilePath = errorLogFilePath;
				}
				catch (Exception ex)
				{
					pluginApi.ShowNotification(NotificationType.Warning, StringConsts.ErrorMessageTitle,
								$@"Error log file can't be saved. Check if file '{errorLogFilePath}' is opened.");
				}
			}
		}
		#endregion
		#region Working with files

		/// <summary>
		/// Downloads files for export
		/// </summary>
		/// <returns>List of paths of downloaded files</returns>
		private List<string> DownloadExportFiles(StringBuilder log, out bool cancel)
		{
			// The download cannot be cancelled. Cancel is enabled only after it returns.
			IsCancelEnabled = false;
			cancel = false;
			var downloadedFilesPaths = new List<string>();

			ProgressText = $@"Downloading {exportItemsList.Count} files";
			var downloadPath = pluginApi.GetTempFolderPath() + @"\TempDownload";
			// Only entries that are ItemDescriptor instances are passed to the download.
			var downloadResult = pluginApi.DownloadToTempFolder(exportItemsList.OfType<ItemDescriptor>().ToList(), downloadPath);
			// On an unsuccessful download the returned list stays empty, and ExportFiles then
			// warns that nothing was downloaded.
			if (downloadResult.Success)
			{
				downloadedFilesPaths = downloadResult.FilesPaths;
			}

			// Each line of the host's download log becomes one file entry under the failure
			// header.
			if (!string.IsNullOrEmpty(downloadResult.LogFilePath) && File.Exists(downloadResult.LogFilePath))
			{
				var downloadErrorLog = File.ReadLines(downloadResult.LogFilePath).ToList();
				if (downloadErrorLog.Count > 0)
				{
					AppendFilesList(log, "Failed to download:", downloadErrorLog);
				}
			}
			IsCancelEnabled = true;

			return downloadedFilesPaths;
		}

		/// <summary>
		/// Produces a temp PDF for each downloaded file, in file-name order. Existing PDFs are
		/// copied and loaded. Anything else, or a PDF that fails to load, goes through the host
		/// converter. Paths that load successfully are returned; failures go into failedFiles.
		/// </summary>
		private List<string> LoadDocuments(List<string> filesPaths, PdfDocumentOpenMode mode, StringBuilder log, out bool cancel)
		{
			IsCancelEnabled = true;
			cancel = false;
			var failedFiles = new List<string>();
			var loadedDocuments = new List<string>();
			var tempFolder = pluginApi.GetTempFolderPath();
			var convertedTempFiles = new List<string>();
			var continueConvert = true;
			var logErrors = false;
			var orderedFilesPaths = filesPaths.OrderBy(Path.GetFileName).ToList();
			foreach (var filePath in orderedFilesPaths)
			{
				if (cancelExport)
				{
					cancel = true;
					break;
				}

				// IndexOf is zero-based, so the first of three files shows "Convert to PDF 0 of
				// 3".
				ProgressText = $@"Convert to PDF {orderedFilesPaths.IndexOf(filePath)} of {orderedFilesPaths.Count}";

				// Different sources can map to the same temp name. "a.doc" then "a.docx" give
				// a.pdf and a_1.pdf. Names are reserved even when conversion fails, so later files
				// never reuse them.
				var tempOutput = Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(filePath) + ".pdf");
				var iter = 1;
				while (convertedTempFiles.Contains(tempOutput))
				{
					tempOutput = Path.Combine(tempFolder,
						$"{Path.GetFileNameWithoutExtension(filePath)}_{iter++}.pdf");
				}

				convertedTempFiles.Add(tempOutput);

				var convertToPDF = true;

				// Try to load as is if it's already PDF
				if (string.Compare(GetExtension(filePath), ".pdf", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// When the copied PDF fails to load, convertToPDF stays true and the file is
					// retried through the converter.
					SafeFileCopy(filePath, tempOutput);
					if (pdfHelper.TryToLoad(tempOutput, mode, log))
					{
						loadedDocuments.Add(tempOutput);
						convertToPDF = false;
					}
				}

				if (convertToPDF)
				{
					var convertResult = pluginApi.ConvertToPDF(filePath, tempOutput);
					// On success the reserved temp path is recorded, not convertResult.FilePath.
					if (convertResult.Success && pdfHelper.TryToLoad(convertResult.FilePath, mode, log))
					{
						loadedDocuments.Add(tempOutput);
					}
					else
					{
						failedFiles.Add(filePath);

						// Prompts go on for each failure until the user picks continue-and-log.
						// Cancel stops the loop and reports cancellation to the caller.
						if (continueConvert)
						{
							var option = pluginApi.ShowChooseMessage(
								new OptionsParameters
								{
									Title = StringConsts.ErrorMessageTitle,
									Message =
										$"Error loading PDF document: '{Path.GetFileName(convertResult.FilePath ?? filePath)}'",
									OptionsList = StringConsts.OptionsList
								});

							if (option == StringConsts.CancelText)
							{
								cancel = true;
								break;
							}
							else if (option == StringConsts.ContinueAndLogText)
							{
								// Logging covers every failure in failedFiles, including those
								// before this choice. If this option is never picked, failures are
								// not logged or counted.
								logErrors = true;
								continueConvert = false;
							}
						}
					}
				}
			} // foreach

			// A log header appears only after continue-and-log was chosen.
			if (logErrors && failedFiles.Any())
			{
				FailedFilesNumber = failedFiles.Count;
				AppendFilesList(log, "Error loading PDF document(s):", failedFiles);
			}

			IsCancelEnabled = false;

			return loadedDocuments;
		}

		/// <summary>
		/// Any exception from Path.GetExtension yields an empty string. Such a path is then treated
		/// as non-PDF and gets no extension when renamed.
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
		/// Draws Bates numbers onto each document in list order. Prompting, logging and cancelling
		/// follow the same rules as LoadDocuments.
		/// </summary>
		public void ApplyNumberingForDocuments(List<string> documents, BatesNumberingParameters parameters, StringBuilder log, out bool cancel)
		{
			IsCancelEnabled = true;
			cancel = false;
			var failedFiles = new List<string>();

			var logErrors = false;
			var continueApplyNumbering = true;

			var bates = new PDFBatesNumbering();
			foreach (var filePath in documents)
			{
				if (cancelExport)
				{
					cancel = true;
					break;
				}

				// A document that does not load in Import mode is skipped. It is not added to
				// failedFiles and gets no prompt.
				if (pdfHelper.TryToLoad(filePath, PdfDocumentOpenMode.Import, log))
				{
					ProgressText = $@"Applying numbering {documents.IndexOf(filePath)} of {documents.Count}";

					try
					{
						// Exceptions from drawing are caught per file, so one bad document does
						// not stop the rest.
						bates.DrawBatesNumber(filePath, parameters);
					}
					catch (Exception ex)
					{
						failedFiles.Add(filePath);

						if (continueApplyNumbering)
						{
							var option = pluginApi.ShowChooseMessage(
								new OptionsParameters
								{
									Title = StringConsts.ErrorMessageTitle,
									Message =
										$"Error applying numbering for document: '{Path.GetFileName(filePath)}'",
									OptionsList = StringConsts.OptionsList
								});

							if (option == StringConsts.CancelText)
							{
								cancel = true;
								break;
							}
							else if (option == StringConsts.ContinueAndLogText)
							{
								continueApplyNumbering = false;
								logErrors = true;
							}
						}
					}
				}
			} // foreach
			if (logErrors && failedFiles.Any())
			{
				FailedFilesNumber = failedFiles.Count;
				AppendFilesList(log, "Error applying numbering for document(s):", failedFiles);
			}
			IsCancelEnabled = false;
		}

		/// <summary>
		/// Copies each file into the destination folder and returns the paths actually written.
		/// Error prompts, logging and cancel follow the pattern in LoadDocuments.
		/// </summary>
		private List<string> CopyFiles(List<string> filePaths, string destinationFolder, StringBuilder log, out bool cancel)
		{
			IsCancelEnabled = true;
			cancel = false;
			var failedFiles = new List<string>();
			var resultingFilesPaths = new List<string>();
			
			var logErrors = false;
			var continueCopy = true;
			foreach (var filePath in filePaths)
			{
				if (cancelExport)
				{
					cancel = true;
					break;
				}

				ProgressText = $@"Copying {filePaths.IndexOf(filePath)} of {filePaths.Count}";

				try
				{
					// Renaming avoids clashes only within this run. Two "report.pdf" inputs become
					// report.pdf and report_1.pdf, while a file already in the folder is
					// overwritten.
					var destinationFileName = Path.Combine(destinationFolder, Path.GetFileName(filePath));
					
					var iter = 1;
					while (resultingFilesPaths.Contains(destinationFileName))
					{
						destinationFileName = Path.Combine(destinationFolder,
							$"{Path.GetFileNameWithoutExtension(filePath)}_{iter++}{GetExtension(filePath)}");
					}

					SafeFileCopy(filePath, destinationFileName);
					resultingFilesPaths.Add(destinationFileName);
				}
				catch (Exception ex)
				{
					failedFiles.Add(filePath);

					// Failures are collected, and each prompt lets the user cancel, go on, or go
					// on and log.
					if (continueCopy)
					{
						var option = pluginApi.ShowChooseMessage(
							new OptionsParameters
							{
								Title = StringConsts.ErrorMessageTitle,
								Message = $"Error copying file: '{Path.GetFileName(filePath)}'",
								OptionsList = StringConsts.OptionsList
							});

						if (option == StringConsts.CancelText)
						{
							cancel = true;
							break;
						}
						else if (option == StringConsts.ContinueAndLogText)
						{
							continueCopy = false;
							logErrors = true;
						}
					}
				}
			} // foreach

			if (logErrors && failedFiles.Any())
			{
				FailedFilesNumber = failedFiles.Count;
				AppendFilesList(log, "Error coping file(s):", failedFiles);
			}
			IsCancelEnabled = false;
			return resultingFilesPaths;
		}

		/// <summary>
		/// Writes the header, then each file name indented by three spaces, then a blank line. A
		/// null or empty list adds nothing.
		/// </summary>
		private void AppendFilesList(StringBuilder stringBuilder, string listHeader, List<string> filesPaths)
		{
			if (filesPaths == null || filesPaths.Count == 0)
			{
				return;
			}
			stringBuilder.AppendLine(listHeader);
			filesPaths.ForEach(x => { stringBuilder.AppendLine(@"   " + Path.GetFileName(x)); });
			stringBuilder.AppendLine();
		}

		/// <summary>
		/// Returns null when numbering is off. Bundle page numbers are requested only when bundling
		/// and that option are both on.
		/// </summary>
		private BatesNumberingParameters CreateBatesNumberingParameters()
		{
			BatesNumberingParameters parameters = null;
			if (ApplyNumbering)
			{
				parameters = new BatesNumberingParameters
				{
					Prefix = BatesPrefix,
					Suffix = BatesSuffix,
					NumberOfDigits = BatesNumberOfDigits,
					StartingNumber = BatesStartingNumber,
					Location = BatesLocation,
					FontSize = BatesFontSize,
					FontFamily = BatesFontFamily,
					HasBackground = BatesHasBackground,
					PagesNumbering = IsBundle && BatesHasBundlePageNumber
				};
			}

			return parameters;
		}

		/// <summary>
		/// Best-effort removal. Any exception for a file is swallowed, and the loop moves on.
		/// </summary>
		private void SafeDeleteFiles(IEnumerable<string> filesPaths)
		{
			if (filesPaths != null)
			{
				foreach (var filePath in filesPaths)
				{
					try
					{
						// The read-only flag is cleared first, because File.Delete throws on
						// read-only files.
						if ((File.GetAttributes(filePath) & FileAttributes.ReadOnly) != 0)
						{
							File.SetAttributes(filePath, FileAttributes.Normal);
						}

						File.Delete(filePath);

						// After each deletion the file's folder is removed once it holds no files,
						// which can include the temp folder itself. Non-recursive Delete throws if
						// subfolders remain, and that exception is swallowed too.
						var fileDir = Path.GetDirectoryName(filePath);
						var directory = new DirectoryInfo(fileDir);

						if (directory.GetFiles().Length == 0)
						{
							directory.Delete();
						}
					}
					catch (Exception)
					{
					}
				}
			}
		}

		private void SafeFileCopy(string sourcePath, string destinationPath)
		{
			// An existing destination is made writable and deleted before copying, since
			// overwriting a read-only file throws.
			if (File.Exists(destinationPath))
			{
				var attribs = File.GetAttributes(destinationPath);
				if ((attribs & FileAttributes.ReadOnly) != 0)
				{
					attribs &= ~FileAttributes.ReadOnly;
					File.SetAttributes(destinationPath, attribs);
				}

				File.Delete(destinationPath);
			}

			File.Copy(sourcePath, destinationPath, true);
		}

		#endregion
		#region Notify property changed
		
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// CallerMemberName supplies the calling property's name, so setters pass no argument.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
		#region Commands

		/// <summary>
		/// Starts DoExport.
		/// </summary>
		public ICommand Export { get; }

		/// <summary>
		/// Requests cancellation of the running export.
		/// </summary>
		public ICommand Cancel { get; }

		/// <summary>
		/// Closes the plugin expander so the user can change the selection.
		/// </summary>
		public ICommand ChangeSelection { get; }

		#endregion

	}
}

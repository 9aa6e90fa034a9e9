/*
 * Manages client plugins. A plugin's local folder is found by scanning two places for "<assembly
 * name>.dll": the local copy of the server Plugins folder and a permanent Pipeline/AddIns folder
 * next to the executing assembly. Per-plugin settings live in a plugin_config.xml inside that
 * folder. Installing and updating both download a package config XML from a url, then download the
 * zip it names, extract it beside the download and upload its files through the documents and
 * folders services. Permanent plugins are only toggled locally, while server plugins are changed
 * through check-out/check-in or upload, and every enable or disable publishes a PluginEnabled
 * message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models.Plugins;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Serilog;

namespace BrasaRio.Client.Plugins
{
    public class PluginService: IPluginService
    {
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly ITrashService trashService;
        private readonly DownloadService downloadService;
        private readonly IDocumentsService documentsService;
        private readonly IFoldersService foldersService;
        private readonly IVersionService versionService;
        private readonly IMessageHub messageHub;
        private readonly ILogger logger;
        /// <summary>
        /// A plugin counts as permanent when its local folder path contains this path as a
        /// substring. UninstallPlugin, UpdatePlugin, PluginPath and LatestVersion all decline such
        /// plugins.
        /// </summary>
        private readonly string permanentPluginsFolder;

        public PluginService(IFileSystemHelper fileSystemHelper, ITrashService trashService, DownloadService downloadService, 
                             IDocumentsService documentsService, IFoldersService foldersService, IVersionService versionService,
                             IMessageHub messageHub, ILogger logger)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.trashService = trashService;
            this.downloadService = downloadService;
            this.documentsService = documentsService;
            this.foldersService = foldersService;
            this.versionService = versionService;
            this.messageHub = messageHub;
            this.logger = logger;

            permanentPluginsFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Pipeline", "AddIns");
        }

        public bool IsPermanentPlugin(AssemblyName assemblyName)
        {
            return PluginLocalFolder(assemblyName).Contains(permanentPluginsFolder);
        }
        public bool IsPluginEnabled(AssemblyName assemblyName)
        {
            // A plugin that cannot be found, has no config file or has an unreadable config counts
            // as enabled.
            return LoadPluginConfig(assemblyName)?.IsEnabled ?? true;
        }
        /// <summary>
        /// Only non-permanent plugins with a local config are checked. The config's Url is fetched
        /// as a package config and its Version string is parsed, so "2.1.0" becomes Version 2.1.0.
        /// Every other case returns null. A malformed version string makes the System.Version
        /// constructor throw, and that is not caught here.
        /// </summary>
        public async Task<System.Version?> LatestVersion(AssemblyName assemblyName)
        {
            var folder = PluginLocalFolder(assemblyName);
            if (folder != null && folder.Contains(permanentPluginsFolder) == false)
            {
                var config = LoadPluginConfig(folder);
                if (config != null)
                {
                    var pluginServerConfig = await LoadPackageConfig(config.Url);
                    if (pluginServerConfig != null && string.IsNullOrEmpty(pluginServerConfig.Version) == false)
                    {
                        return new System.Version(pluginServerConfig.Version);
                    }
                }
            }
            return null;
        }
        public ObjectDescriptor? PluginPath(AssemblyName assemblyName)
        {
            var localPath = PluginLocalFolder(assemblyName);

            if (localPath == null || localPath.Contains(permanentPluginsFolder))
                return null;

            // The server folder ends with a slash, so the DavPath names a folder.
            var pluginServerFolder = PluginServerFolder(localPath);

            return new ObjectDescriptor { Path = new DavPath(pluginServerFolder) };
        }

        private PluginConfig? LoadPluginConfig(AssemblyName assemblyName)
        {
            var folder = PluginLocalFolder(assemblyName);
            if (folder != null)
            {
                return LoadPluginConfig(folder);
            }
            return null;
        }
        /// <summary>
        /// Returns null both when the file is absent and when opening or deserializing it throws;
        /// in the throwing case the exception is logged first.
        /// </summary>
        private PluginConfig? LoadPluginConfig(string pluginLocalFolder)
        {
            try
            {
                string pluginConfigFilePath = Path.Combine(pluginLocalFolder, "plugin_config.xml");
                if (File.Exists(pluginConfigFilePath))
                {
                    using var fileStream = new FileStream(pluginConfigFilePath, FileMode.Open, FileAccess.Read);
                    return XmlSerializerHelper.Deserialize<PluginConfig>(fileStream);
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Error loading plugin config file '{pluginLocalFolder}/plugin_config.xml'");
            }
            return null;
        }
        /// <summary>
        /// Compares each listed file's document name with "&lt;Name&gt;.dll" ignoring case, so an
        /// assembly named "Foo" matches "FOO.dll". It returns the parent folder of the first match.
        /// Server plugin files are listed before permanent ones, so on a name clash the server copy
        /// wins.
        /// </summary>
        private string? PluginLocalFolder(AssemblyName assemblyName)
        {
            var pluginFile = $"{assemblyName.Name}.dll";
            foreach (var file in ListOfPluginsFiles())
            {
                if (string.Compare(fileSystemHelper.DocumentName(file), pluginFile, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return fileSystemHelper.GetParentPath(file);
                }
            }
            return null;
        }
        private string PluginServerFolder(string localPath)
        {
            // Maps the local folder to its server name and appends "/" so callers can combine it
            // with file names or use it as a folder path.
            return fileSystemHelper.ServerName(localPath) + "/";
        }
        private async Task<PackageConfig?> LoadPackageConfig(string url)
        {
            try
            {
                // Checking existence before downloading avoids a failing download for a missing
                // url. Any exception during the check, download or deserialize is logged and
                // turned into null.
                if(await downloadService.CheckFile(url, null) == true)
                {
                    var result = await downloadService.DownloadFileStream(url);
                    var packageConfig = XmlSerializerHelper.Deserialize<PackageConfig>(result);
                    return packageConfig;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Error downloading or loading package config file '{url}'");
            }
            return null;
        }

        /// <summary>
        /// The url points at a package config rather than at the zip itself. Success means the zip
        /// was extracted and uploaded. The results of the individual uploads are not inspected.
        /// </summary>
        public async Task<bool> AddPlugin(string url)
        {
            var packageConfig = await LoadPackageConfig(url);
            if (packageConfig == null)
                return false;

            if (await downloadService.CheckFile(packageConfig.Url, null))
            {
                var filePath = await downloadService.DownloadFile(packageConfig.Url, packageConfig.Name);

                if (File.Exists(filePath))
                {
                    // The unpack folder is the download path without its extension, so
                    // ".../Foo.zip" unpacks into ".../Foo".
                    var unpackPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                    if (Directory.Exists(unpackPath))
                    {
                        // ExtractToDirectory with two arguments throws if an extracted file
                        // already exists, so any earlier extraction is removed first.
                        fileSystemHelper.RemoveFolder(unpackPath, true);
                    }
                    ZipFile.ExtractToDirectory(filePath, unpackPath);
                    if (Directory.Exists(unpackPath))
                    {
                        // The plugin's server folder is the Plugins folder plus the unpack folder
                        // name and a trailing slash, so the zip's file name decides where the
                        // plugin lives.
                        ObjectDescriptor pluginServerPath
                            = new ObjectDescriptor { Path = new DavPath(Path.Combine(ObjectDescriptors.Plugins.Path.ToString()!, Path.GetFileNameWithoutExtension(unpackPath)) + "/") };

                        var destinationLocalFolder = fileSystemHelper.LocalName(pluginServerPath);
                        // Files from an earlier install at the same location are cleared locally
                        // before the server folder is created and refilled.
                        if (Directory.Exists(destinationLocalFolder))
                        {
                            fileSystemHelper.RemoveFolder(destinationLocalFolder, true);
                        }
                        
                        await foldersService.Create(pluginServerPath);
                        // The config keeps the package's url, from which LatestVersion and UpdatePlugin read it.
                        XmlSerializerHelper.Serialize(new PluginConfig { IsEnabled = true, Url = url }, Path.Combine(unpackPath, "plugin_config.xml"));
                        // Because the config was written into the unpack folder just before this
                        // call, it is uploaded together with the other top-level files.
                        await AddFiles(unpackPath, pluginServerPath);

                        // Only first-level subfolders are recreated on the server, each uploaded
                        // with its own files. Folders nested deeper are not walked here.
                        var subfolders = fileSystemHelper.ListSubFolders(unpackPath).ToList();
                        foreach (var folder in subfolders)
                        {
                            var folderToAdd = new ObjectDescriptor { Path = new DavPath($"{pluginServerPath.Path}{fileSystemHelper.FolderName(folder)}/") };
                            await foldersService.Create(folderToAdd);
                            await AddFiles(folder, folderToAdd);
                        }
                        return true;
                    }
                }
            }
            return false;
        }
        public Task<bool> EnablePlugin(AssemblyName assemblyName)
        {
            return SetIsEnabled(assemblyName, true);
        }
        public Task<bool> DisablePlugin(AssemblyName assemblyName)
        {
            return SetIsEnabled(assemblyName, false);
        }
        /// <summary>
        /// The PluginEnabled message is published even when the config change failed, so listeners
        /// must reread the state rather than assume it changed.
        /// </summary>
        private async Task<bool> SetIsEnabled(AssemblyName assemblyName, bool isEnabled)
        {
            var pluginLocalPath = PluginLocalFolder(assemblyName);

            bool result;
            if (pluginLocalPath.Contains(permanentPluginsFolder))
            {
                result = SetIsEnabledPermanentPlugin(pluginLocalPath, isEnabled);
            }
            else
            {
                result = await SetIsEnabledServerPlugin(pluginLocalPath, isEnabled);
            }

            messageHub.Publish(new PluginEnabled { PluginAssembly = assemblyName });
            return result;
        }
        /// <summary>
        /// The config is rebuilt rather than edited, with a null Url because permanent plugins have
        /// no package to update from. If the old file cannot be deleted, the error is ignored and
        /// the outcome rests on Serialize.
        /// </summary>
        private bool SetIsEnabledPermanentPlugin(string pluginLocalPath, bool isEnabled)
        {
            var filePath = Path.Combine(pluginLocalPath, "plugin_config.xml");
            SafeFileDelete(filePath);

            PluginConfig config = new PluginConfig { IsEnabled = isEnabled, Url = null};
            try
            {
                XmlSerializerHelper.Serialize(config, filePath);
                return true;
            }
            catch (Exception exception)
            {
                logger.Error(exception, $"Error changing IsEnabled in plugin config file {filePath}");
            }
            return false;
        }
        /// <summary>
        /// The new config keeps the current Url so that LatestVersion and UpdatePlugin still find
        /// the package. If a local config already exists, it is checked out, rewritten and checked
        /// in. Otherwise a new one is written and uploaded into the plugin's server folder.
        /// </summary>
        private async Task<bool> SetIsEnabledServerPlugin(string pluginLocalPath, bool isEnabled)
        {
            var pluginServerPath = PluginServerFolder(pluginLocalPath);
            var configLocalPath = Path.Combine(pluginLocalPath, "plugin_config.xml");
            var currentConfig = LoadPluginConfig(pluginLocalPath);
            var configDescriptor = new ObjectDescriptor { Path = new DavPath(Path.Combine(pluginServerPath, "plugin_config.xml")) };

            PluginConfig config = new PluginConfig { IsEnabled = isEnabled, Url = currentConfig?.Url };

            if (fileSystemHelper.CheckFile(configLocalPath).Exists)
            {
                try
                {
                    var coResult = await versionService.CheckOut(new List<ObjectDescriptor> { configDescriptor }, null, null, null, false);
                    // Each version step must report exactly one changed object. If check-out does
                    // not, the file is left untouched and false is returned.
                    if (coResult.ChangedObjects.Count == 1)
                    {
                        SafeFileDelete(configLocalPath);
                        XmlSerializerHelper.Serialize(config, configLocalPath);
                        var ciResult = await versionService.CheckIn(new List<ObjectDescriptor> { configDescriptor }, true, null, null, null);
                        if (ciResult.ChangedObjects.Count == 1)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    logger.Error(exception, $"Error changing IsEnabled in plugin config file {configLocalPath}");
                }
            }
            else
            {
                try
                { 
                    XmlSerializerHelper.Serialize(config, configLocalPath);
                    var result = await documentsService.AddExistingFiles(new List<string> { configLocalPath }, new ObjectDescriptor { Path = new DavPath(pluginServerPath) }, new List<TagValue>(), null, null, null);
                    if (result.Count == 1)
                    {
                        return true;
                    }
                }
                catch (Exception exception)
                {
                    logger.Error(exception, $"Error changing IsEnabled in plugin config file {configLocalPath}");
                }
            }
            
            return false;
        }
        /// <summary>
        /// Deletion errors are swallowed, and a path that does not exist is simply skipped.
        /// </summary>
        private void SafeFileDelete(string path)
        {
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Only server plugins can be uninstalled: their whole server folder goes to the trash if
        /// the trash service allows it. Permanent or unknown plugins, and refused folders, return
        /// false.
        /// </summary>
        public async Task<bool> UninstallPlugin(AssemblyName assemblyName)
        {
            var pluginLocalPath = PluginLocalFolder(assemblyName);

            if (pluginLocalPath == null || pluginLocalPath.Contains(permanentPluginsFolder))
                return false;

            var pluginServerPath = PluginServerFolder(pluginLocalPath);

            var pluginServerFolder = new ObjectDescriptor { Path = new DavPath(pluginServerPath) };
            if (trashService.CanBeRemoved(pluginServerFolder))
            {
                await trashService.Delete(new List<ObjectDescriptor> { pluginServerFolder }, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same download and extract steps as AddPlugin, using the Url stored in the
        /// plugin's config. The existing server folder is emptied and refilled in place, and its
        /// plugin_config.xml is left alone, so the enabled state and Url survive the update.
        /// </summary>
        public async Task<bool> UpdatePlugin(AssemblyName assemblyName)
        {
            var pluginLocalPath = PluginLocalFolder(assemblyName);

            if (pluginLocalPath == null || pluginLocalPath.Contains(permanentPluginsFolder))
                return false;

            var pluginServerPath = PluginServerFolder(pluginLocalPath);

            var config = LoadPluginConfig(pluginLocalPath);
            if (config == null) 
                return false;

            var packageConfig = await LoadPackageConfig(config.Url);
            if (packageConfig == null)
                return false;

            if (await downloadService.CheckFile(packageConfig.Url, null) == true)
            {
                var filePath = await downloadService.DownloadFile(packageConfig.Url, packageConfig.Name);

                if (File.Exists(filePath))
                {
                    var unpackPath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath));
                    if (Directory.Exists(unpackPath))
                    {
                        fileSystemHelper.RemoveFolder(unpackPath, true);
                    }
                    ZipFile.ExtractToDirectory(filePath, unpackPath);
                    if (Directory.Exists(unpackPath))
                    {
                        //Remove all files and subfolders except the plugin config
                        var descriptorsForTrashing = new List<ObjectDescriptor>();
                        // Both files and subfolders of the local plugin folder are mapped to their
                        // server names. Items the trash service refuses stay on the server.
                        foreach (var localFolderOrFileToTrash in fileSystemHelper.ListFolderFiles(pluginLocalPath).Concat(fileSystemHelper.ListSubFolders(pluginLocalPath)))
                        {
                            // This is an ordinal-free, case-sensitive comparison, so only a name
                            // spelled exactly "plugin_config.xml" is kept.
                            if (string.Compare(Path.GetFileName(localFolderOrFileToTrash), "plugin_config.xml") == 0)
                                continue;

                            var descriptor = new ObjectDescriptor { Path = new DavPath(fileSystemHelper.ServerName(localFolderOrFileToTrash)) };
                            if (trashService.CanBeRemoved(descriptor))
                            {
                                descriptorsForTrashing.Add(descriptor);
                            }
                        }
                        // Skipping an empty list avoids a trash call with nothing to delete.
                        if (descriptorsForTrashing.Any())
                        {
                            await trashService.Delete(descriptorsForTrashing, null);
                        }

                        //Add files
                        var destinationDescriptor = new ObjectDescriptor { Path = new DavPath(pluginServerPath) };
                        await AddFiles(unpackPath, destinationDescriptor);

                        var subfolders = fileSystemHelper.ListSubFolders(unpackPath).ToList();
                        foreach (var folder in subfolders)
                        {
                            var folderToAdd = new ObjectDescriptor { Path = new DavPath($"{destinationDescriptor.Path}{fileSystemHelper.FolderName(folder)}/") };
                            await foldersService.Create(folderToAdd);
                            await AddFiles(folder, folderToAdd);
                        }

                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Uploads only the files directly inside the source folder, with no tags. An empty folder
        /// makes no upload call.
        /// </summary>
        private async Task AddFiles(string sourceFolderPath, ObjectDescriptor destinationDescriptor)
        {
            var filesPathsForUpload = fileSystemHelper.ListFolderFiles(sourceFolderPath).ToList();
            if (filesPathsForUpload.Any())
            {
                await documentsService.AddExistingFiles(filesPathsForUpload, destinationDescriptor, new List<TagValue>(), null, null, null);
            }
        }
        /// <summary>
        /// Returns server plugin files first and permanent ones second, and PluginLocalFolder
        /// relies on that order. A folder that does not exist contributes no entries.
        /// </summary>
        private List<string> ListOfPluginsFiles()
        {
            var serverFolderPath = fileSystemHelper.LocalName(ObjectDescriptors.Plugins);
            var paths = Directory.Exists(serverFolderPath) ? fileSystemHelper.ListFiles(serverFolderPath) : new List<string>();
            paths.AddRange(Directory.Exists(permanentPluginsFolder) ? fileSystemHelper.ListFiles(permanentPluginsFolder) : new List<string>());
            return paths;
        }
    }
}

/*
 * Supplies user preferences and reads them from storage only on a cache miss. Load tries the cache
 * under the "preferences" key, then preferences.json in the application data folder, then the
 * built-in defaults. It stores whichever result it got in the cache, so later calls skip the file
 * until that entry is gone. The file is read as JSON, with enum values given as names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Preferences;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;

namespace BrasaRio.Services.Concrete.Internal
{
    public class PreferencesHelper
    {
        /// <summary>
        /// Any code that replaces or removes the cache entry under this key changes what the next
        /// Load returns.
        /// </summary>
        internal const string PreferencesCacheKey = "preferences";
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly ICacheHelper cacheHelper;

        public PreferencesHelper(IFileSystemHelper fileSystemHelper, ICacheHelper cacheHelper)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.cacheHelper = cacheHelper;
        }

        /// <summary>
        /// Builds a new object on each call and wraps it in an already-completed Task without doing
        /// any I/O. Callers can therefore change the result without affecting one another.
        /// </summary>
        internal Task<Preferences> Default()
        {
            var defaultPreferences = new Preferences
            {
                IsRemoveLocalVersions = true,
                MaximumLines = 5, FolderFileListingStyle = ListingType.Separated,
                IsHighlightCheckout = true,
                DropdownSearch = DropdownSearchType.Defalut,
                MaximumRecentDocuments = 10,
                ActionFileDoubleClick = ActionOnFileDoubleClickType.QuickLook,
                ActionLinkClick = ActionOnFileDoubleClickType.InfoDefaultDownload,
                AskOnFileOverwrite = AskOnFileOverwriteType.OnlyIfWritable,
                IsRunDefaultApplicationOnFileDownload = true,
                IsAllowViaMenuOption = true,
                IsAllowViaDragAndDrop = true,
                IsOnCheckIn = true,
                OptionMonitorContents = OptionMonitorContentsType.ChangesAndNewFiles,
                FileExtensionExcludeList = new List<string> {"~$*.docx"},
                FileExistsWhenAdding = FileExistsWhenAddingType.AskIfNewVersionWanted,
                TimeoutSeconds = 20
            };
            return Task.FromResult(defaultPreferences);
        }

        internal async Task<Preferences> Load()
        {
            var preferences = cacheHelper.Get<Preferences>(PreferencesCacheKey);
            if (preferences == null)
            {
                var filePath = GetPreferencesFilePath();
                // The file is read only if it exists, and defaults are used when it is absent.
                if (fileSystemHelper.CheckFile(filePath).Exists)
                    preferences = LoadFromFile(filePath);
                else preferences = await Default();
                // Defaults are cached as well, so later calls neither check nor read the file
                // again while this entry stays in the cache.
                cacheHelper.Put(PreferencesCacheKey, preferences);
            }

            return preferences;
        }

        /// <summary>
        /// The folder is created on every call, so it exists whenever this path is returned.
        /// </summary>
        internal string GetPreferencesFilePath()
        {
            fileSystemHelper.CreateApplicationDataFolder();
            return Path.Combine(fileSystemHelper.ApplicationDataFolder, "preferences.json");
        }

        private Preferences LoadFromFile(string filePath)
        {
            // The nested usings dispose the JSON reader, the StreamReader and the file stream in
            // reverse order.
            using (Stream fileStream = fileSystemHelper.LoadFile(filePath))
            using (StreamReader sr = new StreamReader(fileStream))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                // StringEnumConverter lets enum properties be read from their names, such as
                // "Separated" for FolderFileListingStyle.
                JsonSerializer serializer = new JsonSerializer {Converters = {new StringEnumConverter()}};
                var result = serializer.Deserialize<Preferences>(reader);
                return result;
            }
        }
    }

}

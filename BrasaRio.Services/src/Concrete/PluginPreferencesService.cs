/*
 * Stores per-plugin string key/value preferences as an indented JSON file named after the plugin
 * id, in a Plugins\Settings folder under the connection data folder. GetPreference and
 * SetPreference both read through Load. SetPreference then writes the whole dictionary back
 * through Save, which serializes into a memory stream and hands it to the file system helper. A
 * lock object held per instance serializes file checks, reads and writes, and Save retries for
 * about 100 ms.
 */
namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using System.Threading.Tasks;
    using Abstracts;
    using Models;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Utils;
    using Path = System.IO.Path;

    [ExcludeFromCodeCoverage]
    public class PluginPreferencesService : BaseService, IPluginPreferencesService
    {
        private const string ScopePrefix = "PluginPreferencesService.{0}";

        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// LoadFromFile takes this lock again while Load already holds it; C# lock is re-entrant on
        /// the same thread, so this does not block.
        /// </summary>
        private object settingsLock = new object();

        public PluginPreferencesService(IContext context, Serilog.ILogger logger, IFileSystemHelper fileSystemHelper) : base(context, logger)
        {
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <inheritdoc />
        public async Task<string> GetPreference(string pluginId, string key)
        {
            var preferences = await this.Load(pluginId);
            // Null comes back both for a missing key and when Load failed and returned null.
            return preferences != null && preferences.ContainsKey(key) ? preferences[key] : null;
        }

        /// <inheritdoc />
        public async Task SetPreference(string pluginId, string key, string value)
        {
            // A failed load is treated like an empty set, so the key goes into a new dictionary
            // that is then saved.
            var preferences = await this.Load(pluginId) ?? new Dictionary<string, string>();
            if (preferences.ContainsKey(key))
            {
                preferences[key] = value;
            }
            else
            {
                preferences.Add(key, value);
            }

            await this.Save(pluginId, preferences);
        }

        private async Task<Dictionary<string, string>> Load(string pluginId)
        {
            var scope = string.Format(ScopePrefix, nameof(this.Load));
            try
            {
                System.Diagnostics.Stopwatch stopWatch = null;
                if (this.IsTracingEnabled)
                {
                    stopWatch = this.TraceServiceCallStart(scope);
                }

                // Stays empty when no file exists, so a plugin without a file reads as having no
                // preferences.
                Dictionary<string, string> preferences = new Dictionary<string, string>();
                lock (this.settingsLock)
                {
                    var filePath = this.GetPluginPreferencesFilePath(pluginId);
                    if (this.fileSystemHelper.CheckFile(filePath).Exists)
                    {
                        preferences = this.LoadFromFile(filePath);
                        // Load contains no await, so its work, including the file read, runs
                        // synchronously on the caller's thread.
                        return preferences;
                    }
                }

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopWatch, scope);
                }

                return preferences;
            }
            catch (Exception exception)
            {
                this.HandleException(scope, exception);

                return null;
            }
        }

        private async Task Save(string pluginId, Dictionary<string, string> preferences)
        {
            var filePath = this.GetPluginPreferencesFilePath(pluginId);

            // Milliseconds. Each failed write is swallowed by the empty catch, followed by a 5 ms
            // pause and another try, until more than 100 ms have passed; that allows up to roughly
            // twenty attempts.
            var timeOut = 100;

            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            while (true)
            {
                try
                {
                    lock (this.settingsLock)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            this.SaveToFile(filePath, memoryStream, preferences);
                            // Breaking out right after a successful write ends the retries; the
                            // using block disposes the memory stream on the way out.
                            break;
                        }
                    }
                }
                catch
                {
                }

                if (stopWatch.ElapsedMilliseconds > timeOut)
                {
                    break;
                }

                await Task.Delay(5);
            }

            stopWatch.Stop();
        }

        private string GetPluginPreferencesFilePath(string pluginId)
        {
            try
            {
                var applicationSettingsFolder = this.fileSystemHelper.ConnectionDataFolder;
                // E.g. pluginId "abc" gives
                // <ConnectionDataFolder>\Plugins\Settings\abc_preferences.json; if the folder
                // lookup or the combine throws, null is returned instead.
                return Path.Combine(applicationSettingsFolder, @"Plugins\Settings", pluginId + "_preferences.json");
            }
            catch
            {
                return null;
            }
        }

        private Dictionary<string, string> LoadFromFile(string filePath)
        {
            lock (this.settingsLock)
            {
                using (var stream = this.fileSystemHelper.LoadFile(filePath))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        using (JsonReader jsonReader = new JsonTextReader(reader))
                        {
                            var jsonSerializer = new JsonSerializer();
                            jsonSerializer.Converters.Add(new StringEnumConverter());
                            // Reads the whole file as one flat string-to-string map.
                            return jsonSerializer.Deserialize<Dictionary<string, string>>(jsonReader);
                        }
                    }
                }
            }
        }

        private void SaveToFile(string filePath, Stream stream, Dictionary<string, string> preferences)
        {

            // leaveOpen true keeps the memory stream usable after the writer is disposed;
            // disposing the writer flushes the JSON into the stream before it is passed to
            // SaveFile.
            using (JsonWriter writer = new JsonTextWriter(new StreamWriter(stream, Encoding.UTF8, 65536, true)))
            {
                var jsonSerializer = new JsonSerializer { Formatting = Formatting.Indented };
                jsonSerializer.Converters.Add(new StringEnumConverter());
                jsonSerializer.Serialize(writer, preferences, typeof(UiPreferences));
            }

            this.fileSystemHelper.SaveFile(filePath, stream, false);
        } 
    }
}

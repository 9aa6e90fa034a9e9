/*
 * Stores UI preferences as indented JSON in the connection data folder and reads them back,
 * writing enums as their names. Saving serializes into memory first and then hands the buffer to
 * the file system helper, retrying after any exception every 5 ms until about 100 ms have passed.
 * Loading and saving share one lock, and Load returns a fresh UiPreferences when no file exists.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete.Internal
{
    public class UiPreferencesHelper
    {
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Serializes file access between SaveToFile, Load and LoadFromFile within this instance;
        /// Load re-enters it through LoadFromFile, which Monitor locks allow on the same thread.
        /// </summary>
        private readonly object settingsLock = new object();
        public UiPreferencesHelper(IFileSystemHelper fileSystemHelper)
        {
            this.fileSystemHelper = fileSystemHelper;
        }

        public async Task SaveToFile(UiPreferences preferences)
        {
            string filePath = GetUiPreferencesFilePath();
            int timeOut = 100; //100 milliseconds
            var timer = new System.Diagnostics.Stopwatch();
            timer.Start();
            while (true)
            {
                try
                {
                    // The lock is taken inside the retry loop so that it is released before each
                    // await, because C# does not allow awaiting inside a lock block.
                    lock (settingsLock)
                    {
                        using (var memory = new MemoryStream())
                        {
                            // leaveOpen is true, so disposing the writer flushes into the memory
                            // stream without closing the stream that SaveFile still uses.
                            using (var jsonWriter = new JsonTextWriter(new StreamWriter(memory, Encoding.UTF8,65536, true)))
                            {
                                var serializer = new JsonSerializer
                                {
                                    Formatting = Formatting.Indented
                                };
                                serializer.Converters.Add(new StringEnumConverter());
                                serializer.TypeNameHandling = TypeNameHandling.None;
                                serializer.Serialize(jsonWriter, preferences, typeof(UiPreferences));
                            }
                            fileSystemHelper.SaveFile(filePath, memory, false);
                            break; //Break the loop, file was saved
                        }

                    }
                }
                catch
                {
                    //If there's an exception we just try again until timeout
                }
                // This check is reached only after a failed attempt; once more than 100 ms have
                // elapsed, the loop exits and the method returns without writing.
                if (timer.ElapsedMilliseconds > timeOut)
                    break;
                await Task.Delay(5);
            }
            timer.Stop();
        }

        internal async Task<UiPreferences> Load()
        {
            lock (settingsLock)
            {
                //Check if settings from file can be used
                string filePath = GetUiPreferencesFilePath();
                if (fileSystemHelper.CheckFile(filePath).Exists)
                    return LoadFromFile(filePath);
            }

            //Otherwise return default settings
            return await Default();
        }

        private Task<UiPreferences> Default()
        {
            return Task.FromResult(new UiPreferences());
        }

        internal string GetUiPreferencesFilePath()
        {
            try
            {
                // Any exception from reading the folder or combining the paths gives null instead
                // of propagating.
                return Path.Combine(fileSystemHelper.ConnectionDataFolder, "ui-preferences.json");
            }
            catch
            {
                return null;
            }
        }

        private UiPreferences LoadFromFile(string filePath)
        {
            lock (settingsLock)
            {
                using (var file = fileSystemHelper.LoadFile(filePath))
                {
                    using (var textReader = new StreamReader(file))
                    {
                        using (var jsonReader = new JsonTextReader(textReader))
                        {
                            var serializer = new JsonSerializer();
                            serializer.Converters.Add(new StringEnumConverter());
                            serializer.TypeNameHandling = TypeNameHandling.None;
                            return serializer.Deserialize<UiPreferences>(jsonReader);
                        }
                    }
                }
            }
        }
    }
}

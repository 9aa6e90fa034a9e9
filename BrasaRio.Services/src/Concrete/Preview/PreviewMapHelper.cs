using System;
using System.IO;
using BrasaRio.Services.Abstracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Concrete.Preview
{
    /// <summary>
    /// Creates a map and store actual path to alias
    /// </summary>
    public class PreviewMapHelper
    {
        private const string PreviewMapFileName = "map.json";
        private readonly string rootFolder;
        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// Initializes a new instance of the <c>PreviewMapHelper</c> class.
        /// </summary>
        /// <param name="rootFolder">Root folder with the map.json file</param>
        /// <param name="fileSystemHelper">The filesystem helper</param>
        public PreviewMapHelper(string rootFolder, IFileSystemHelper fileSystemHelper)
        {
            this.rootFolder = rootFolder;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Gets the alias name for the path.
        /// Generates new aliases and stores it in the map-file.
        /// </summary>
        /// <param name="path">Path</param>
        /// <param name="connectionName">Name of the connection</param>
        /// <returns>Anonymized path</returns>
        public string GetPathAlias(string path, string connectionName)
        {
            // The map is read from disk on every call, and it is written back only when a new
            // alias is added.
            var previewMap = LoadMap(connectionName);

            if (!previewMap.PathsMap.ContainsKey(path))
            {
                // Each new path gets a random GUID, so the cache folder name does not reveal the
                // document path; the same path keeps the same alias for as long as the map file
                // exists.
                previewMap.PathsMap.Add(path, Guid.NewGuid().ToString());
                SaveMap(connectionName, previewMap);
            }

            return previewMap.PathsMap[path];
        }

        /// <summary>
        /// Loads the map file from the cache folder.
        /// </summary>
        /// <returns></returns>
        private PreviewMap LoadMap(string connectionName)
        {
            var mapPath = Path.Combine(this.rootFolder, connectionName, PreviewMapFileName);

            if (!File.Exists(mapPath))
            {
                // A missing map file means no aliases yet; the folder and file are created on the
                // first save.
                return new PreviewMap();
            }
            using (Stream fs = fileSystemHelper.LoadFile(mapPath))
            using (var sr = new StreamReader(fs))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer();
                serializer.Converters.Add(new StringEnumConverter());
                return serializer.Deserialize<PreviewMap>(reader);
            }
        }

        /// <summary>
        /// Saves the map file.
        /// </summary>
        /// <param name="connectionName">Name of the connection</param>
        /// <param name="map">The map to save</param>
        private void SaveMap(string connectionName, PreviewMap map)
        {
            var mapPath = Path.Combine(this.rootFolder, connectionName, PreviewMapFileName);
            using (var ms = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the writer is disposed, and
                // disposing the writer flushes the JSON into it before SaveFile reads it.
                using (JsonWriter writer = new JsonTextWriter(new StreamWriter(ms, System.Text.Encoding.UTF8, bufferSize: 65536, leaveOpen: true)))
                {
                    var serializer = new JsonSerializer() { Formatting = Formatting.Indented };
                    serializer.Converters.Add(new StringEnumConverter());
                    serializer.Serialize(writer, map);
                }

                fileSystemHelper.SaveFile(mapPath, ms, false);
            }
        }
    }
}

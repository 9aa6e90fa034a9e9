/*
 * Reads saved connection settings from a connections.json file in the application data folder and
 * looks them up by name. GetConnections resolves the path, returns an empty list when the file is
 * absent, and otherwise loads and deserializes the file. A missing file, an unreadable file or a
 * null result all give an empty list rather than an error.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Concrete.Internal
{
    public class ConnectionHelper : IConnectionHelper
    {
        private readonly IFileSystemHelper fileHelper;
        public ConnectionHelper(IFileSystemHelper fileHelper)
        {
            this.fileHelper = fileHelper;
        }
        public async Task<ConnectionOptions> GetConnectionByName(string name)
        {
            var allConnections = await GetConnections();
            // Returns the first entry whose name matches exactly, or null if none does; null
            // entries are skipped by the null-conditional.
            var connection = allConnections.Connections.FirstOrDefault(c => 
                    (c?.Name == name));
            return connection;
        }

        public Task<string> GetFileConnectionsPath()
        {
            // Runs on every path lookup, so the folder exists before any read.
            fileHelper.CreateApplicationDataFolder();
            string filePath = Path.Combine(fileHelper.ApplicationDataFolder, "connections.json");
            return Task.FromResult(filePath);
        }

        public async Task<ConnectionsList> GetConnections()
        {
            var filePath = await GetFileConnectionsPath();

            bool fileExists = fileHelper.CheckFile(filePath).Exists;
            if (!fileExists)
            {
                //just return an empty list, there is nothing to serialize yet
                return new ConnectionsList();
            }
            var file = fileHelper.LoadFile(filePath);
            var connectionList = Deserialize<ConnectionsList>(file);
            // Covers both a file holding JSON null and a failed parse.
            return connectionList ?? new ConnectionsList();
        }

        private T Deserialize<T>(Stream stream)
        {
            try
            {
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var serializer = new JsonSerializer();
                    // Lets enum fields be read from their names as strings.
                    serializer.Converters.Add(new StringEnumConverter());
                    return serializer.Deserialize<T>(jsonReader);
                }
            }
            catch 
            {
                // Any read or parse error ends here, so callers get null for reference types and
                // never see the exception.
                return default(T);
            }
        }
    }
}

using System;

namespace BrasaRio.Client.Core.Models.Plugins
{
    /// <summary>
    /// Defines single package.
    /// 
    /// Package: Assembly part
    /// </summary>
    [Serializable]
    public class PackageConfig
    {
        /// <summary>
        /// Plain auto-properties marked [Serializable], so all three are stored as they are.
        /// </summary>
        public String Name { get; set; }
        public String Version { get; set; }
        public String Url { get; set; }
    }
}

using System.Collections.Generic;

namespace BrasaRio.Services.Concrete.Preview
{
    /// <summary>
    /// Serializable object for storing map
    /// </summary>
    public class PreviewMap
    {
        /// <summary>
        /// Initializes a new instance of the <c>PreviewMap</c> class.
        /// </summary>
        public PreviewMap()
        {
        }
        
        /// <summary>
        /// serializable map
        /// </summary>
        public Dictionary<string, string> PathsMap = new Dictionary<string, string>();
    }
}

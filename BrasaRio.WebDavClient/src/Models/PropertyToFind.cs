using BrasaRio.WebDavClient.Models.Search;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Type only matters in search conditions, where it picks the literal type.
    /// </summary>
    public class PropertyToFind
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public PropertyValueType Type { get; set; }
    }
}

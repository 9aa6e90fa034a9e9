namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Value is the text of a leaf property, or its child elements (IEnumerable of XElement).
    /// Id joins namespace and name, e.g. "DAV:displayname".
    /// </summary>
    public class PropertyFound
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public object Value { get; set; }
        public string Id => Namespace + Name;
    }
}

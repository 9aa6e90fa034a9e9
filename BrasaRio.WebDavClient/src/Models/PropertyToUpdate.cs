namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Remove drops the property instead of setting Value.
    /// </summary>
    public class PropertyToUpdate
    {
        public string Name { get; set; }
        public string Namespace { get; set; }
        public object Value { get; set; }
        public bool Remove { get; set; }
    }
}

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// A tag a folder asks of its files; Id is "namespace:name".
    /// </summary>
    public class Filemetatag
    {
        public string Id { get; set; }
        public bool IsRequired { get; set; }
    }
}

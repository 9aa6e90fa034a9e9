/*
 * An immutable pair of URL and name, both set once by the constructor.
 */
namespace BrasaRio.Client.Core.Models
{
    public readonly struct ClipboardItem
    {
        public ClipboardItem(string url, string name)
        {
            Url = url;
            Name = name;
        }

        public string Url { get; }

        public string Name { get; }
    } 
}

/*
 * A help entry that pairs a display name with its link string.
 */
namespace BrasaRio.Client.Core.Models
{
    public class HelpLink
    {
        public string Name { get; set; }
        public string Link { get; set; }
    }
}

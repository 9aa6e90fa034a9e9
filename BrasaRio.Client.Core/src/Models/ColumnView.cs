/*
 * Pairs a column Id with the name shown for it.
 */
namespace BrasaRio.Client.Core.Models
{
    public class ColumnView
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
    }
}

/*
 * Title and text for a load error, with nullable continue-loading and log-errors choices.
 */
namespace BrasaRio.Client.Core.Models
{
    public class LoadErrorParamerters
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public bool? ContinueLoading { get; set; }
        public bool? LogErrors { get; set; }
    }
}

/*
 * Summarizes a load: title, operation name, error and success file counts, and log file path.
 */
namespace BrasaRio.Client.Core.Models
{
    public class LoadResultParamerters
    {
        public string Title { get; set; }
        public string Operation { get; set; }
        public int ErrorFiles { get; set; }
        public int SuccessFiles { get; set; }
        public string LogFilePath { get; set; }
    }
}

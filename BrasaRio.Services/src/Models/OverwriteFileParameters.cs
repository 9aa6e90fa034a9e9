namespace BrasaRio.Services.Models
{
    using System.IO;

    /// <summary>
    /// Object for passing upload file metadata.
    /// </summary>
    public class OverwriteFileParameters
    {
        public string FileName { get; set; }

        public ObjectDescriptor Document { get; set; }

        public bool CheckOut { get; set; }

        /// <summary>
        /// This model never disposes Content. Whoever supplies the stream must close it.
        /// </summary>
        public Stream Content { get; set; }
    }
}

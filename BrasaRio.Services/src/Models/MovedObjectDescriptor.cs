namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Object descriptor for moved object.
    /// </summary>
    public class MovedObjectDescriptor : ObjectDescriptor
    {
        /// <summary>
        /// Path keeps the current location and NewPath the target. Equality uses Path alone.
        /// </summary>
        public string NewPath { get; set; }
    }
}

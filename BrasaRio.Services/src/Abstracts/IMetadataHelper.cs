/*
 * Removes metadata from the file at the given path.
 */
namespace BrasaRio.Services.Abstracts
{
    public interface IMetadataHelper
    {
        void RemoveMetadata(string path);
    }
}

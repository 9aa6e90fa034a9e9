namespace BrasaRio.Services.Models
{
    /// <summary>
    /// What a download does with a local file: replace it, or keep it (CheckLocalFile).
    /// </summary>
    public enum CheckFileResultKind
    {
        Download,

        CheckLocalFile
    }
}

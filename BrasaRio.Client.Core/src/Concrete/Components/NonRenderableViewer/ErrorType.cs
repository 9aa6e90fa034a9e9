/*
 * Four error kinds with implicit values 0 to 3, from NotSupported to CouldNotDownload.
 */
namespace BrasaRio.Client.Core.Concrete.Components.NonRenderableViewer
{
    public enum ErrorType
    {
        NotSupported,
        BadFile,
        QuotaExceeded,
        CouldNotDownload
    }
}

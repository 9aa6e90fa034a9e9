namespace BrasaRio.Client.Components.PDFViewer.Helpers
{
    /// <summary>
    /// Start-up of the PDF library before the first viewer is made. The library used here needs no
    /// set-up; no licence key is given.
    /// </summary>
    public static class PDFInitializer
    {
        public static void initialize()
        {
        }
    }
}

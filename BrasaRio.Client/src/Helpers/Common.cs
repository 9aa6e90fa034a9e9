namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Window messages the window hooks handle.
    /// </summary>
    internal static class Common
    {
        public const int WM_WINDOWPOSCHANGING = 0x0046;
    }
}

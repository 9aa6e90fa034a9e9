namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Bounds of specified window.
    /// </summary>
    public class WindowBounds
    {
        /// <summary>
        /// Gets or sets the window left.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the window top.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the window height.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets the window width.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether window is maximized.
        /// </summary>
        public bool Maximized { get; set; }
    }
}

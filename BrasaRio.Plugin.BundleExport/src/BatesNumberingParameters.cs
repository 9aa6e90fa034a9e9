/*
 * Holds the options for stamping Bates numbers on PDF pages: label text, digit padding, first
 * number, position, font, white backing and a bundle page suffix.
 */
using System;

namespace BrasaRio.Plugin.BundleExport
{
    public class BatesNumberingParameters
    {
        public string Prefix { get; set; }
        public string Suffix { get; set; }
        public int NumberOfDigits { get; set; }
        public int StartingNumber { get; set; }
        public BatesLocation Location { get; set; }
        public double FontSize { get; set; }
        public string FontFamily { get; set; }
        public bool HasBackground { get; set; }
        public Boolean PagesNumbering { get; set; }
    }
}

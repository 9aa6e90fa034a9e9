using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace BrasaRio.Plugin.BundleExport
{
    /// <summary>
    /// PDFsharp 6's Core build needs a font resolver. Under Windows PDFsharp's own resolver reads
    /// the standard Windows fonts; any other family, and every family elsewhere (Mono), is looked
    /// up by file name among the system's TrueType fonts, with DejaVu or Liberation Sans standing
    /// in for a family that is not installed.
    /// </summary>
    internal class FontResolver : IFontResolver
    {
        private static readonly string[] FallbackFamilies = { "DejaVuSans", "LiberationSans", "FreeSans" };
        private static readonly object RegisterLock = new object();
        private static bool registered;

        private readonly Dictionary<string, string> fontFiles;

        private FontResolver()
        {
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts")
            };
            fontFiles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in folders.Where(x => !string.IsNullOrEmpty(x) && Directory.Exists(x))
                         .SelectMany(x => Directory.EnumerateFiles(x, "*.ttf", SearchOption.AllDirectories)))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (!fontFiles.ContainsKey(name))
                {
                    fontFiles.Add(name, file);
                }
            }
        }

        /// <summary>
        /// Must run before the first font is used; later calls do nothing.
        /// </summary>
        public static void Register()
        {
            lock (RegisterLock)
            {
                if (!registered)
                {
                    registered = true;
                    GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                    GlobalFontSettings.FallbackFontResolver = new FontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var styles = bold
                ? (italic ? new[] { "-BoldItalic", "-BoldOblique" } : new[] { "-Bold" })
                : (italic ? new[] { "-Italic", "-Oblique" } : new[] { "-Regular", "" });

            foreach (var family in new[] { familyName.Replace(" ", string.Empty) }.Concat(FallbackFamilies))
            {
                foreach (var style in styles)
                {
                    if (fontFiles.TryGetValue(family + style, out var styled))
                    {
                        return new FontResolverInfo(styled);
                    }
                }

                // Without a file of the style, the regular face is used; italic is simulated.
                if (fontFiles.TryGetValue(family, out var regular) || fontFiles.TryGetValue(family + "-Regular", out regular))
                {
                    return new FontResolverInfo(regular, false, italic);
                }
            }

            return null;
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(faceName);
        }
    }
}

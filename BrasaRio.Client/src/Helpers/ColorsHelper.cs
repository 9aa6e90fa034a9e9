/*
 * Turns free-text color descriptions into WPF Color values for report rows. ConvertColor splits
 * the text on spaces and passes each word to GetColorFromPart to be normalised.
 * ConvertColorFromString then looks the word up in a fixed name table, falling back to WPF's
 * ColorConverter. The first word that resolves wins, and when none does a white or black default
 * is used. The chosen RGB gets a fixed alpha and is stored in a static cache shared by every
 * instance, keyed by the flag and the exact input text.
 */
namespace BrasaRio.Client.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Media;

    public class ColorsHelper
    {
        /// <summary>
        /// Created on the first miss and never cleared; it grows by one entry for each distinct
        /// pair of flag and text.
        /// </summary>
        private static Dictionary<string, Color>? cachedColors;

        /// <summary>
        /// Worked case: ConvertColor("sea_foam", true) builds the key "1:sea_foam". The part
        /// becomes "Sea Foam", which matches (21, 255, 80), so the result is ARGB (85, 21, 255,
        /// 80). With applyAlpha false the same text gets alpha 255 under the key "0:sea_foam".
        /// </summary>
        public Color ConvertColor(string color, bool applyAlpha)
        {
            // The flag prefix keeps the two alpha variants of the same text apart, because they
            // produce different colors.
            var cacheKey = (applyAlpha ? "1:" : "0:") + color;
            if (cachedColors != null && cachedColors.ContainsKey(cacheKey))
            {
                return cachedColors[cacheKey];
            }

            Color? result = null;
            // Words are split only at single spaces, so multi-word names such as "Sea Foam" must
            // arrive with underscores. For "dark (red)", if no lookup accepts "dark", the next
            // part "(red)" yields (252, 1, 7).
            foreach (var part in color.Split(' '))
            {
                result = GetColorFromPart(part);
                if (result != null)
                {
                    break;
                }
            }

            // The fallback depends on the flag: white for the translucent use (row backgrounds in
            // the selector) and black for the opaque one.
            if (result == null)
            {
                result = applyAlpha
                    ? Color.FromRgb(255, 255, 255)
                    : Color.FromRgb(0, 0, 0);
            }

            // Only R, G and B are kept from the match, so any alpha in a hex value such as
            // "#80FF0000" is replaced. An alpha of 85 of 255 is about one-third opacity.
            var sourceColor = Color.FromArgb(applyAlpha ? (byte)85 : (byte)255,
                result.Value.R,
                result.Value.G,
                result.Value.B);
            if (cachedColors == null)
            {
                cachedColors = new Dictionary<string, Color>();
            }

            // Add cannot meet a duplicate key here, because the lookup above has already returned
            // early for any stored key.
            cachedColors.Add(cacheKey, sourceColor);
            return sourceColor;
        }

        /// <summary>
        /// Normalises one word: underscores become spaces, parentheses are dropped and each word is
        /// title-cased with the current culture, so "sea_foam" becomes "Sea Foam". ToTitleCase
        /// leaves words written all in capitals unchanged, so they miss the name table.
        /// </summary>
        private Color? GetColorFromPart(string part)
        {
            var convertedPart = part.Replace("_", " ").Replace("(", "").Replace(")", "");
            var textInfo = CultureInfo.CurrentCulture.TextInfo;
            var titleCase = textInfo.ToTitleCase(convertedPart);
            return ConvertColorFromString(titleCase);
        }

        /// <summary>
        /// Matches names exactly and case-sensitively, and several names share one RGB value, such
        /// as "Red" and "Maraschino". Any other text goes to ColorConverter, which accepts hex
        /// values and WPF named colors; a parse exception or a result that is not a Color gives
        /// null.
        /// </summary>
        private Color? ConvertColorFromString(string color)
        {
            switch (color)
            {
                case "Black":
                    return Color.FromRgb(0, 0, 0);
                case "Blue":
                    return Color.FromRgb(0, 0, 255);
                case "Brown":
                    return Color.FromRgb(99, 66, 33);
                case "Cyan":
                    return Color.FromRgb(20, 255, 255);
                case "Green":
                    return Color.FromRgb(21, 255, 6);
                case "Magenta":
                    return Color.FromRgb(252, 2, 255);
                case "Orange":
                    return Color.FromRgb(253, 80, 8);
                case "Purple":
                    return Color.FromRgb(80, 0, 127);
                case "Red":
                    return Color.FromRgb(252, 1, 7);
                case "Yellow":
                    return Color.FromRgb(255, 255, 10);
                case "White":
                    return Color.FromRgb(255, 255, 255);
                case "Licorice":
                    return Color.FromRgb(0, 0, 0);
                case "Lead":
                    return Color.FromRgb(19, 19, 19);
                case "Tungsten":
                    return Color.FromRgb(33, 33, 33);
                case "Iron":
                    return Color.FromRgb(76, 76, 76);
                case "Steel":
                    return Color.FromRgb(66, 66, 66);
                case "Tin":
                    return Color.FromRgb(127, 127, 127);
                case "Nickel":
                    return Color.FromRgb(80, 80, 80);
                case "Aluminum":
                    return Color.FromRgb(99, 99, 99);
                case "Magnesium":
                    return Color.FromRgb(179, 179, 179);
                case "Silver":
                    return Color.FromRgb(204, 204, 204);
                case "Mercury":
                    return Color.FromRgb(230, 230, 230);
                case "Snow":
                    return Color.FromRgb(255, 255, 255);
                case "Cayenne":
                    return Color.FromRgb(80, 0, 2);
                case "Mocha":
                    return Color.FromRgb(80, 40, 2);
                case "Asparagus":
                    return Color.FromRgb(80, 80, 3);
                case "Fern":
                    return Color.FromRgb(40, 80, 2);
                case "Clover":
                    return Color.FromRgb(10, 80, 1);
                case "Moss":
                    return Color.FromRgb(10, 80, 40);
                case "Teal":
                    return Color.FromRgb(10, 80, 80);
                case "Ocean":
                    return Color.FromRgb(7, 40, 80);
                case "Midnight":
                    return Color.FromRgb(0, 0, 80);
                case "Eggplant":
                    return Color.FromRgb(40, 0, 80);
                case "Plum":
                    return Color.FromRgb(80, 0, 80);
                case "Maroon":
                    return Color.FromRgb(80, 0, 40);
                case "Maraschino":
                    return Color.FromRgb(252, 1, 7);
                case "Tangerine":
                    return Color.FromRgb(253, 80, 8);
                case "Lemon":
                    return Color.FromRgb(255, 255, 10);
                case "Lime":
                    return Color.FromRgb(80, 255, 7);
                case "Spring":
                    return Color.FromRgb(21, 255, 6);
                case "Sea Foam":
                    return Color.FromRgb(21, 255, 80);
                case "Turquoise":
                    return Color.FromRgb(20, 255, 255);
                case "Aqua":
                    return Color.FromRgb(15, 80, 255);
                case "Blueberry":
                    return Color.FromRgb(0, 0, 255);
                case "Grape":
                    return Color.FromRgb(80, 0, 255);
                case "Strawberry":
                    return Color.FromRgb(252, 2, 80);
                case "Salmon":
                    return Color.FromRgb(253, 66, 66);
                case "Cantaloupe":
                    return Color.FromRgb(254, 204, 66);
                case "Banana":
                    return Color.FromRgb(255, 255, 66);
                case "Honeydew":
                    return Color.FromRgb(204, 255, 66);
                case "Flora":
                    return Color.FromRgb(66, 255, 66);
                case "Spindrift":
                    return Color.FromRgb(66, 255, 204);
                case "Ice":
                    return Color.FromRgb(66, 255, 255);
                case "Sky":
                    return Color.FromRgb(66, 204, 255);
                case "Orchid":
                    return Color.FromRgb(66, 66, 255);
                case "Lavender":
                    return Color.FromRgb(204, 66, 255);
                case "Bubblegum":
                    return Color.FromRgb(253, 66, 255);
                case "Carnation":
                    return Color.FromRgb(253, 111, 207);
                default:
                    try
                    {
                        var converted = ColorConverter.ConvertFromString(color);
                        if (converted is Color convertColor)
                        {
                            return convertColor;
                        }
                    }
                    catch
                    {
                        return null;
                    }

                    break;
            }

            return null;
        }
    }
}

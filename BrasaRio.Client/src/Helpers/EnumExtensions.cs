using System;
using BrasaRio.Localizations.Properties.Client;

namespace BrasaRio.Client.Helpers
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The ClientTerms text "Enum_{type}_{member}" (e.g. Enum_DefaultPermission_ReadOnly), or
        /// the member's name when there is none.
        /// </summary>
        public static string GetDisplayName(this Enum value)
        {
            var text = ClientTerms.ResourceManager.GetString("Enum_" + value.GetType().Name + "_" + value, ClientTerms.Culture);
            return string.IsNullOrWhiteSpace(text) ? value.ToString() : text;
        }
    }
}

using System;
using System.Linq;
using System.Net.Mail;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    /// <summary>
    /// Checks the recipient lists typed into dialogs.
    /// </summary>
    public static class MailValidationHelper
    {
        /// <summary>
        /// True when the text holds at least one address and every entry, separated by ',' or ';',
        /// is a plain e-mail address.
        /// </summary>
        public static bool IsValidEmailList(string emails)
        {
            var entries = (emails ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(e => e.Trim())
                .Where(e => e.Length > 0)
                .ToList();

            return entries.Count > 0 && entries.All(IsValidEmail);
        }

        private static bool IsValidEmail(string email)
        {
            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}

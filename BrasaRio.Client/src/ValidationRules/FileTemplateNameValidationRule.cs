/*
 * Accepts a file-name template made of word characters, commas, whitespace, hyphens and
 * placeholder tokens, followed by one dot and an extension of at least three letters.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace BrasaRio.Client.ValidationRules
{
    public class FileTemplateNameValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            var valid = false;

            // Null and empty strings skip matching and stay invalid. Other values are matched via
            // ToString().
            if (value != null &&
                !(value is string && string.IsNullOrEmpty(value.ToString())))
            {
                // Example: "Report-@{date}.docx" matches, while "a.b.txt" and "notes.md" fail. If
                // matching exceeds 250 ms, Regex throws RegexMatchTimeoutException instead of
                // returning a result.
                valid =

                    Regex.IsMatch(
                        value.ToString()!,
                        @"^([\w,\s-]|@{user}|@{date}|@{datetime}|@{foldername} )+\.[A-Za-z]{3,}$",
                        RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }

            return new ValidationResult(valid, "File name isn't valid. ");
        }
    }
}

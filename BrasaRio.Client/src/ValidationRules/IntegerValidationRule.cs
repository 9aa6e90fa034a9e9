/*
 * Treats null as valid and otherwise requires the value's text to parse as an Int32.
 */
using System.Globalization;
using System.Windows.Controls;

namespace BrasaRio.Client.ValidationRules
{
    public class IntegerValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object? value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                // int.TryParse uses the current culture, not the cultureInfo argument. An empty
                // string, "1.5" or a value beyond Int32 range fails.
                return new ValidationResult(int.TryParse(value.ToString(), out var _), "Field is not a valid interger");
            }
            else
            {
                return new ValidationResult(true, "");
            }
        }
    }
}

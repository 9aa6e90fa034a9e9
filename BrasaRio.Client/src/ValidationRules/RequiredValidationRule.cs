/*
 * Fails validation with "Field is required." when the bound value is null or an empty string, and
 * passes for anything else.
 */
using System.Globalization;
using System.Windows.Controls;

namespace BrasaRio.Client.ValidationRules
{
    public class RequiredValidationRule : BaseValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var v = GetBoundValue(value);

            // An empty string counts as missing, the same as null.
            if (v is string && string.IsNullOrEmpty(v.ToString()))
            {
                v = null;
            }

            // Text of only spaces still passes, because only an empty string is turned into null.
            return new ValidationResult(v != null, "Field is required.");
        }
    }
}

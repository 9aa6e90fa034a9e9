/*
 * Validates a tag's text according to the wrapper's TagType and its IsNotEmpty (required) flag.
 * The value is first unwrapped from a BindingExpression if needed, then turned into text. Wrapper
 * must be set before Validate runs.
 */
using System.Globalization;
using System.Windows.Controls;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.ValidationRules
{
    public class TagValidationRule : BaseValidationRule
    {
        public InternalWrapper Wrapper { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var v = GetBoundValue(value);

            // Null becomes an empty string, so the required checks below cover both null and "".
            string s = string.Empty;
            if (v != null)
            {
                s = v.ToString();
            }

            switch (Wrapper.TagType)
            {
                case TagType.String:
                    // Text tags (pick-list ones too) accept any text. They fail only when the field is
                    // required and empty.
                    return new ValidationResult(!Wrapper.IsNotEmpty || !string.IsNullOrEmpty(s), "Field is required.");
                case TagType.Integer:
                    if (Wrapper.IsNotEmpty && string.IsNullOrEmpty(s))
                    {
                        return new ValidationResult(false, "Field is required.");
                    }

                    {
                        // An empty value reaching this point belongs to an optional field, so it
                        // passes.
                        return new ValidationResult(string.IsNullOrEmpty(s) || int.TryParse(s, out _), "Field is not a valid interger");
                    }

                case TagType.Decimal:
                    if (Wrapper.IsNotEmpty && string.IsNullOrEmpty(s))
                    {
                        return new ValidationResult(false, "Field is required.");
                    }

                    {
                        // decimal.TryParse uses the thread's current culture, not cultureInfo, so
                        // which decimal separator is accepted depends on that culture.
                        return new ValidationResult(string.IsNullOrEmpty(s) || decimal.TryParse(s, out _), "Field is not a valid decimal");
                    }

                default:
                    // Any other tag type always passes; the message is not shown for a valid
                    // result.
                    return new ValidationResult(true, "Field is required.");
            }
        }
    }
}

/*
 * Date rule: null fails with "Enter the date", a value that is not a DateTime fails as a wrong
 * format, and any date before today fails.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace BrasaRio.Client.ValidationRules
{
    public class DatePickerValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return new ValidationResult(false, "Enter the date");
            }

            try
            {
                var date = (DateTime)value;

                // Only the date part is compared, so today at any time passes and yesterday fails.
                return date.Date.CompareTo(DateTime.Today) < 0
                    ? new ValidationResult(false, "The date can not be before today")
                    : new ValidationResult(true, null);
            }
            catch (InvalidCastException)
            {
                return new ValidationResult(false, "Wrong date format");
            }
        }
    }
}

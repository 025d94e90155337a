using System.Windows.Controls;
using System.Globalization;
using WELLERO.Model;

namespace VelviBex.ViewModel.ValidationRules
{
    /// <summary>
    /// Validation Rule that for sure, Checks the NotEmpty of the string.
    /// Used when you have to change passwords for example.
    /// </summary>
    public class EmptyStringValidationRule : ValidationRule
    {
        /// <summary>
        /// Called for the validation.
        /// </summary>
        /// <param name="value">The string to be validated.</param>
        /// <param name="cultureInfo">Not used.</param>
        /// <returns>ValidationResult(true, null) or ValidationResult(false, "errorText")</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The direct cast throws InvalidCastException for any value that is not a string. A
            // null value passes the cast and is rejected as empty.
            string validator = (string)value;

            if (string.IsNullOrEmpty(validator))
                return new ValidationResult(false, "Cannot be empty.");
            else
                return new ValidationResult(true, null);
        }
    }
}

/*
 * Validates that text is a whole number from 0 to 65535, parsed with the binding's culture.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using WELLERO.Model;

namespace VelviBex.ViewModel.ValidationRules
{
    public class ModbusRegisterMemCellValueValidationRule : ValidationRule
    {
        public MEMCellSize MemCellSize { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            long longValue;

            // A non-string value throws InvalidCastException here instead of returning a result.
            string s = (string)value;

            // A text that does not parse returns an invalid result.
            // NumberStyles.Any accepts currency symbols and thousands separators.
            if (!long.TryParse(s, NumberStyles.Any, cultureInfo, out longValue))
            {
                return new ValidationResult(false, NonNegativeMemCellValueValidationRule_Res.NegativeValue);
            }
            // Bounds are inclusive: "65535" passes, while "65536" and "-1" fail; both failure
            // paths return the same NegativeValue message.
            if (longValue < 0 || longValue > 65535)
            {
                return new ValidationResult(false, NonNegativeMemCellValueValidationRule_Res.NegativeValue);
            }            

            return new ValidationResult(true, null);
        }
    }
}

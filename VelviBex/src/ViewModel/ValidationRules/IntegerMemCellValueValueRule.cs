using System.Windows.Controls;
using System.Globalization;
using WELLERO.Model;
using System.Linq;

namespace VelviBex.ViewModel.ValidationRules
{
    /// <summary>
    /// Class used for Integer Type memory cell validation
    /// </summary>
    public class IntegerMemCellValueValueRule : ValidationRule
    {
        public MEMCellSize MemCellSize { get; set; }  // sent from binding

        /// <summary>
        /// Called for the validation.
        /// Determines if the current string, that should only contain a number to be saved as integer 
        /// in the uec file, is valid for the current memory cell type (U8,U13,U32).
        /// For each domain's memory cell we know the maximum value in advance.
        /// </summary>
        /// <param name="value">Current string to be validated</param>
        /// <param name="cultureInfo">Not used</param>
        /// <returns>If valid the ValidationResult(true, null) if not ValidationResult(false, errorText)</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            long result;
            string strVal = (string)value;

            try
            {
                // Pre-filter allowing only digits and '-'. char.IsDigit also accepts non-Latin
                // decimal digits, which long.Parse may then reject and the catch below reports.
                if (strVal.Any(c => !char.IsDigit(c) && c!='-'))//only digit values !!!
                    return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.IllegalCharacters);

                // An empty string passes the filter above, so it is reported here as empty rather
                // than as illegal.
                if (((string)value).Length > 0)
                    result = long.Parse((string)value, NumberStyles.Any, cultureInfo);
                else
                    return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.ValueCannotBeEmpty);
            }
            catch
            {
                // Also catches OverflowException. A number beyond the long range is therefore
                // reported as illegal characters, not as out of range.
                return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.IllegalCharacters);
            }

            // Only upper bounds are checked here. Size values not listed here accept any long.
            switch (MemCellSize)
            {
                case MEMCellSize.U8:
                    if ( result > 255 ) 
                        return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.CalueIsNotInValidRange);
                    break;
                case MEMCellSize.U13:
                    // 0x1fff is 8191, the largest value that fits in 13 bits.
                    if ( result > 0x1fff)//13 bits
                        return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.CalueIsNotInValidRange);
                    break;
                case MEMCellSize.U32:
                    // 4294967295 is 2^32 - 1.
                    if ( result > 4294967295)
                        return new ValidationResult(false, IntegerMemCellValueValidationRule_Res.CalueIsNotInValidRange);
                    break;
            }
            return new ValidationResult(true, null);
        }
    }
}

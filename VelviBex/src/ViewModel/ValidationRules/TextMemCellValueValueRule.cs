using System.Globalization;
using System.Text;
using System.Windows.Controls;
using VelviBex.ViewModel.ValidationRules;
using WELLERO.Model;

namespace VelviBex.ViewModel.ValidationRules
{
    /// <summary>
    /// Class used for String type memory cells validation
    /// </summary>
    public class TextMemCellValueValueRule : ValidationRule
    {
        /// <summary>
        /// Size class of the target cell, set from the binding. It picks the character limit used
        /// in the switch below.
        /// </summary>
        public MEMCellSize MemCellSize { get; set; }   // sent from binding

        /// <summary>
        /// Called for the validation.
        /// Determines if the current string (the memory cell value is String type)
        /// can be saved in the uec/home file.
        /// The uec file only accepts ASCII code
        /// For each domain's memory cell we know the maximum size of the value in bytes (not in characters)
        /// </summary>
        /// <param name="value">Current string to be validated</param>
        /// <param name="cultureInfo">Not used</param>
        /// <returns>If valid the ValidationResult(true, null) if not ValidationResult(false, errorText)</returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Any other value type, including null, is validated as an empty string.
            string strCandidate = string.Empty;
            if(value is string)
            {
                strCandidate = (string)value;
            }
            else if(value is byte[])
            {
                // Byte values are decoded as UTF-8 before checking, so every later check sees
                // text.
                strCandidate = Encoding.UTF8.GetString((byte[])value);
            }
            
            //check if there's allowed characters
            Encoding enc = Encoding.GetEncoding("us-ascii", new EncoderExceptionFallback(), new DecoderExceptionFallback());
            // The exception fallback makes GetBytes throw instead of substituting a replacement
            // character. With ASCII that happens for any character outside the ASCII range.
            try
            {
                enc.GetBytes(strCandidate);
            }
            catch (EncoderFallbackException)
            {
                //if there's a character that is not allowed.
                return new ValidationResult(false,
                    TextMemCellValueValidationRule_Res.OnlyASCIICharactersAreAllowed);
            }

            //Empty Lead Name return, should not be empty - WA configurator does not validate lead name
            if ((this.CellId == 15 || this.CellId == 9) && strCandidate.Equals(string.Empty))
            {
                return new ValidationResult(false,
                    TextMemCellValueValidationRule_Res.OnlyASCIICharactersAreAllowed);
            }

            //Else we need to check if the candidate string size exceeds the allowed limit for the memory cell.
            switch (MemCellSize)
            {
                case MEMCellSize.STRING4:
                    if (strCandidate.Length > 4)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 4));
                    break;
                case MEMCellSize.STRING8:
                    if (strCandidate.Length > 8)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 8));
                    break;
                case MEMCellSize.STRING16:
                    if (strCandidate.Length > 16)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 16));
                    break;
                case MEMCellSize.STRING24:
                    if (strCandidate.Length > 24)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 24));
                    break;
                case MEMCellSize.STRING32:
                    if (strCandidate.Length > 32)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 32));
                    break;
                case MEMCellSize.STRING64:
                    if (strCandidate.Length > 64)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 64));
                    break;
                case MEMCellSize.STRING128:
                    if (strCandidate.Length > 128)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 128));
                    break;
                case MEMCellSize.STRING256:
                    if (strCandidate.Length > 256)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 256));
                    break;
                case MEMCellSize.STRING512:
                    if (strCandidate.Length > 512)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 512));
                    break;
                case MEMCellSize.STRING1024:
                    if (strCandidate.Length > 1024)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 1024));
                    break;
                case MEMCellSize.STRING2000:
                    if (strCandidate.Length > 2000)
                        return new ValidationResult(false, string.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 2000));
                    break;

            }
            // Reached only when the encoding check, the empty check and the size check all pass.
            return new ValidationResult(true, null);
        }
        /// <summary>
        /// Compared only against 15 and 9 in Validate. The default of 0 matches neither, so the
        /// empty check stays off.
        /// </summary>
        public int CellId { get; set; }
    }
}

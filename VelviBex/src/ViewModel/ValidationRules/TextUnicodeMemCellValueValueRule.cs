/*
 * Validates text for a memory cell. The value must encode as UTF-8, and its length may not exceed
 * a cap chosen by MemCellSize.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;
using WELLERO.Model;

namespace VelviBex.ViewModel.ValidationRules
{
    public class TextUnicodeMemCellValueValueRule : ValidationRule
    {
        public MEMCellSize MemCellSize { get; set; }
        public int CellId { get; set; }


        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A string is used as is, and a byte array is decoded as UTF-8. Any other value,
            // including null, is checked as an empty string, which passes.
            string s = string.Empty;
            if (value is string)
                s = (string)value;
            else if (value is byte[])
                s = Encoding.UTF8.GetString((byte[])value);


            // With exception fallbacks, GetBytes throws only for strings UTF-8 cannot represent,
            // namely unpaired surrogate chars, so accented letters and other non-ASCII text pass.
            // Decoding byte arrays with Encoding.UTF8 already replaced invalid sequences with
            // U+FFFD, so byte input always passes this step.
            Encoding enc = System.Text.Encoding.GetEncoding("utf-8", new EncoderExceptionFallback(), new DecoderExceptionFallback());
            try
            {
                byte[] bytes = enc.GetBytes(s);
            }
            catch (EncoderFallbackException)
            {
                return new ValidationResult(false, TextMemCellValueValidationRule_Res.OnlyASCIICharactersAreAllowed);
            }

            // The caps count UTF-16 chars, not bytes, so a char outside the Basic Multilingual
            // Plane uses two. Example: "hello" with Dword has 5 > 4 and fails with 4 in the
            // message, while "hell" passes. Sizes without a case have no cap.
            switch (MemCellSize)
            {
                case MEMCellSize.Dword:
                    if (s.Length > 4)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 4));                        
                    break;

                case MEMCellSize.Qword:
                    if (s.Length > 8)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 8));
                    break;

                case MEMCellSize.d2x4:
                    if (s.Length > 16)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 16));
                    break;

                case MEMCellSize.d3x4:
                    if (s.Length > 24)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 24));
                    break;

                case MEMCellSize.d4x4:
                    if (s.Length > 32)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 32));
                    break;

                case MEMCellSize.d8x4:
                    if (s.Length > 64)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 64));
                    break;

                case MEMCellSize.d16x4:
                    if (s.Length > 128)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 128));
                    break;

                case MEMCellSize.d32x4:
                    if (s.Length > 256)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 256));
                    break;

                case MEMCellSize.d64x4:
                    if (s.Length > 512)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 512));
                    break;

                case MEMCellSize.d128x4:
                    if (s.Length > 1024)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 1024));
                    break;

                case MEMCellSize.d250x8:
                    if (s.Length > 2000)
                        return new ValidationResult(false, String.Format(TextMemCellValueValidationRule_Res.ReachedMaximumAllowedCharacters, 2000));
                    break;
            }

            // Reaching here means the text encoded and is within the cap for its size, or its size
            // has no cap.
            return new ValidationResult(true, null);
        }
    }
}

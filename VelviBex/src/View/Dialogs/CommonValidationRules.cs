/*
 * WPF validation rules for text fields that hold one part of a MAC or IP address, or a port
 * number. Each rule parses the text and reports a parse failure with its IllegalCharacters message
 * and a number above its limit with its NotInTheRange message. Empty text leaves the number at 0,
 * so it is accepted as valid.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using VelviBex.Utils;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace VelviBex.View.Dialogs
{
    class MACAddressPartValidationRule : ValidationRule
    {
        /// <summary>
        /// The text is parsed as hex. "FF" gives 255 and passes, while "100" gives 256 and fails
        /// the range check. Text above "FFFF" overflows ushort and lands in the catch, so it is
        /// reported as illegal characters, not as out of range.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ushort number = 0;
            try
            {
                // A null or non-string value throws here, inside the try, so it is also reported
                // as illegal characters.
                if (((string)value).Length > 0)
                    number = System.UInt16.Parse((String)value, System.Globalization.NumberStyles.HexNumber, cultureInfo);
            }
            catch
            {
                return new ValidationResult(false, MACAddressPartValidationRule_Res.IllegalCharacters);
            }

            if ((number > 255))
            {
                return new ValidationResult(false, MACAddressPartValidationRule_Res.NotInTheRange);
            }
            return new ValidationResult(true, null);
        }
    }

    class IPAddressPortValidationRule : ValidationRule
    {
        /// <summary>
        /// NumberStyles.Any lets surrounding whitespace and culture separators through. A negative
        /// number overflows uint and is reported as illegal characters.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            uint number = 0;
            try
            {
                if (((string)value).Length > 0)
                    number = System.UInt32.Parse((String)value, System.Globalization.NumberStyles.Any, cultureInfo);
            }
            catch
            {
                return new ValidationResult(false, IPAddressPortValidationRule_Res.IllegalCharacters);
            }

            if ((number > 65535))
            {
                return new ValidationResult(false, IPAddressPortValidationRule_Res.NotInTheRange);
            }
            return new ValidationResult(true, null);
        }
    }

    class IPAddressPartValidationRule : ValidationRule
    {
        /// <summary>
        /// The text is parsed as decimal into a ushort. "256" to "65535" fail the 255 check, while
        /// larger numbers overflow and get the illegal-characters message.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ushort number = 0;
            try
            {
                if (((string)value).Length > 0)
                    number = System.UInt16.Parse((String)value, System.Globalization.NumberStyles.Any, cultureInfo);
            }
            catch
            {
                return new ValidationResult(false, IPAddressPartValidationRule_Res.IllegalCharacters);
            }

            if ((number > 255))
            {
                return new ValidationResult(false, IPAddressPartValidationRule_Res.NotInTheRange);
            }
            return new ValidationResult(true, null);
        }
    }
}

/*
 * Converts between text and the byte form of a Modbus constant for each MemCellSubType, and
 * validates input by trying that conversion. GetValueFromString parses text into the type's
 * BitConverter bytes, and GetValueFromByteArray turns bytes back into text. Validate reports valid
 * exactly when GetValueFromString does not throw.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Controls;

namespace VelviBex.ViewModel.ValidationRules
{
    public class ModbusConstValidationRule : ValidationRule
    {
        /// <summary>
        /// A non-string value fails the cast inside the try and so is invalid. Unsigned types
        /// reject a leading minus: "-1" for Short overflows, and so does "70000". An unknown
        /// subtype parses nothing and is always valid.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try {
                byte[] newVal = GetValueFromString(memCellSubType, (String) value);                
            }
            catch (Exception)
            {
                return new ValidationResult(false, null);
            }
            return new ValidationResult(true, null);
        }

        public WELLERO.Model.MemCellSubType memCellSubType { get; set; }


        /// <summary>
        /// Reads from offset 0 in the machine's byte order, so val needs at least 2 bytes for the
        /// short types and 4 for the others; Float prints with a dot as the decimal separator.
        /// </summary>
        public static string GetValueFromByteArray(WELLERO.Model.MemCellSubType subType, byte[] val)
        {
            switch (subType)
            {
                case WELLERO.Model.MemCellSubType.Short:
                    return String.Format("{0}", (BitConverter.ToUInt16(val, 0)));
                case WELLERO.Model.MemCellSubType.Int:                
                    return String.Format("{0}", (BitConverter.ToUInt32(val, 0)));
                case WELLERO.Model.MemCellSubType.SShort:                
                    return String.Format("{0}", (BitConverter.ToInt16(val, 0)));                                
                case WELLERO.Model.MemCellSubType.SInt:                
                    return String.Format("{0}", (BitConverter.ToInt32(val, 0)));                
                case WELLERO.Model.MemCellSubType.Float:                    
                    return String.Format("{0}", (BitConverter.ToSingle(val, 0).ToString(CultureInfo.InvariantCulture)));                
                default:
                    return "0";                    
            }
        }

        public static byte[] GetValueFromString(WELLERO.Model.MemCellSubType subType, String val)
        {            
            switch (subType)
            {
                case WELLERO.Model.MemCellSubType.Short:
                    return  BitConverter.GetBytes(UInt16.Parse(val));                    
                case WELLERO.Model.MemCellSubType.Int:
                    return BitConverter.GetBytes(UInt32.Parse(val));
                case WELLERO.Model.MemCellSubType.SShort:
                    return BitConverter.GetBytes(short.Parse(val));
                case WELLERO.Model.MemCellSubType.SInt:
                    return BitConverter.GetBytes(int.Parse(val));
                case WELLERO.Model.MemCellSubType.Float:
                    // Commas become dots before an invariant parse, so "1,5" and "1.5" both give
                    // 1.5, but a thousands separator fails: "1,000.5" becomes "1.000.5".
                    return BitConverter.GetBytes(Single.Parse(val.Replace(",", "."), CultureInfo.InvariantCulture));
                default:
                    // Unknown subtypes yield one zero byte without reading val.
                    return new byte[1];
            }
        }
    }
}

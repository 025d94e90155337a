/*
 * WPF binding converters that turn memory-cell byte arrays into slider, checkbox and text values
 * and back again. Each decodes with NumericConverter or BitConverter, so byte order follows the
 * machine. ModbusConstMemCellValueConverter and SliderAndCheckboxComboBoxValueConverterDynamic
 * keep per-instance state (_lastType, _val) that Convert fills. ConvertBack on those two relies on
 * an earlier Convert on the same instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WELLERO.Model;

namespace VelviBex.ViewModel.Converters
{
    /// <summary>
    /// With the "Float" parameter, values are scaled by 1000. Decoded 1500 shows as 1.5, and
    /// ConvertBack turns 1.5 back into 1500. Any other parameter, including null, passes the
    /// integer through unscaled.
    /// </summary>
    [ValueConversion(typeof(Byte[]), typeof(Double))]
    public class SliderMemCellValueConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && (String) parameter == "Float")
            {
                int temp = NumericConverter.Convert((byte[]) value);
                // Dividing by 1000.0 rather than 1000 keeps the fraction, so 1500 gives 1.5 rather
                // than 1.
                return temp/1000.0;
            }
            int res = NumericConverter.Convert((byte[]) value);
            return (double) res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter != null && (String)parameter == "Float")
            {
                double val = (double) value;                
                // The cast truncates toward zero, so 1.2345 becomes 1234. The checked context
                // throws OverflowException for results beyond int range instead of wrapping.
                int retValue = checked((int)(val*1000));
                // An int always encodes to four bytes here, whatever the cell's original length.
                return BitConverter.GetBytes(retValue);
            }
            else
            {
                double val = (double)value;
                int retValue = checked((int)val);
                return BitConverter.GetBytes(retValue);
            }
        }
        #endregion
    }
    /// <summary>
    /// A multi-binding converter. values[0] is the cell's bytes and values[1] its subtype.
    /// ConvertBack returns the new bytes plus the remembered subtype, so both sources are written.
    /// </summary>
    [ValueConversion(typeof(MEMCellData), typeof(String))]
    public class ModbusConstMemCellValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Stays null until the first Convert. A ConvertBack before that encodes under the enum's
        /// default value.
        /// </summary>
        private MemCellSubType? _lastType;
        #region IValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)        
        {
            Byte[] val = values[0] as Byte[] ;
            MemCellSubType mct = (MemCellSubType) values[1];
            // Each binding has its own converter, which keeps the subtype of its cell's last
            // conversion; a type change re-reads the old bytes under the old type and re-encodes
            // that text under the new one, so the shown number survives the switch. The first
            // conversion reads the bytes under the cell's own subtype.
            if (_lastType.HasValue && _lastType != mct)
            {
                // When the old value doesn't fit the new type, Parse throws and the cell falls
                // back to 0. For example, 70000 read as UINT32 and switched to UINT16 ends up as
                // 0, and so does -1 switched to UINT32.
                try
                {
                    string newVal = GetValueFromByteArray(_lastType.Value, val);
                    val = GetValueFromString(mct, newVal);
                }
                catch(Exception )
                {
                    val = GetValueFromString(mct,"0");
                }
            }

            _lastType = mct;
            // Here FLOAT text uses String.Format's current culture, while GetValueFromByteArray
            // uses the invariant culture.
            switch(mct)
            {
                case MemCellSubType.UINT16:
                    {
                        // BitConverter reads from index 0. The array needs at least 2 bytes for
                        // the 16-bit cases and 4 for the 32-bit and float cases, or it throws.
                        return String.Format("{0}", BitConverter.ToUInt16(val, 0));
                    }
                case MemCellSubType.UINT32:
                    {
                        return String.Format("{0}", BitConverter.ToUInt32(val, 0));
                    }
                case MemCellSubType.INT16:
                    {
                        return String.Format("{0}", BitConverter.ToInt16(val, 0));
                    }
                case MemCellSubType.INT32:
                    {
                        return String.Format("{0}", BitConverter.ToInt32(val, 0));
                    }
                case MemCellSubType.FLOAT:
                    {
                        return String.Format("{0}", BitConverter.ToSingle(val, 0));
                    }
                default:
                    {
                        return "0";
                    }
            }
        }

        /// <summary>
        /// Decodes like Convert, but formats FLOAT with the invariant culture so that
        /// GetValueFromString can parse the text back.
        /// </summary>
        public static string GetValueFromByteArray(MemCellSubType subType, byte[] val)
        {
            switch(subType)
            {
                case MemCellSubType.UINT16:
                    {
                        return String.Format("{0}", BitConverter.ToUInt16(val, 0));
                    }
                case MemCellSubType.UINT32:
                    {
                        return String.Format("{0}", BitConverter.ToUInt32(val, 0));
                    }
                case MemCellSubType.INT16:
                    {
                        return String.Format("{0}", BitConverter.ToInt16(val, 0));
                    }
                case MemCellSubType.INT32:
                    {
                        return String.Format("{0}", BitConverter.ToInt32(val, 0));
                    }
                case MemCellSubType.FLOAT:
                    {
                        return String.Format("{0}", BitConverter.ToSingle(val, 0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                default:
                    {
                        return "0";
                    }
            }
        }

        /// <summary>
        /// The inverse of GetValueFromByteArray. Integer text is parsed with the current culture,
        /// and bad or out-of-range text throws FormatException or OverflowException. Unlisted
        /// subtypes give a single zero byte.
        /// </summary>
        public static byte[] GetValueFromString(MemCellSubType subType, string val)
        {
            switch(subType)
            {
                case MemCellSubType.UINT16:
                    {
                        return BitConverter.GetBytes(UInt16.Parse(val));
                    }
                case MemCellSubType.UINT32:
                    {
                        return BitConverter.GetBytes(UInt32.Parse(val));  
                    }
                case MemCellSubType.INT16:
                    {
                        return BitConverter.GetBytes(Int16.Parse(val));
                    }
                case MemCellSubType.INT32:
                    {
                        return BitConverter.GetBytes(Int32.Parse(val));
                    }
                case MemCellSubType.FLOAT:
                    {
                        // Commas become dots before the invariant parse, so "1,5" reads as 1.5.
                        return BitConverter.GetBytes(float.Parse(val.Replace(",","."),System.Globalization.CultureInfo.InvariantCulture));
                    }
                default:
                    {
                        return new Byte[1];
                    }
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            String val = value as String;
            // res[1] hands back _lastType unchanged, so the subtype source keeps its value.
            var res = new object[2] { new Byte[1], _lastType };
            // Letters are removed before parsing, so typed text such as "25ms" is encoded as 25.
            if (val.Any(Char.IsLetter)) 
                val=new String(val.Where(p => !Char.IsLetter(p)).ToArray());
            res[0] = GetValueFromString(_lastType.GetValueOrDefault(), val);
            return res;
        }

        #endregion

    }

    /// <summary>
    /// Only the first byte counts, and only the value 1 reads as checked. ConvertBack always writes
    /// a one-byte array of 0 or 1.
    /// </summary>
    [ValueConversion(typeof(Byte[]), typeof(Boolean))]
    public class CheckBoxValueConverter: IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (byte[]) value;
            return (val[0] == 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool val = (bool) value;
            return new byte[] { (byte)(val ? 1 : 0) };

        }
        #endregion

    }
    /// <summary>
    /// The string parameter picks the mode: "Checkbox", "Slider", or neither.
    /// </summary>
    [ValueConversion(typeof(byte), typeof(Boolean))]
    public class SliderAndCheckboxComboBoxValueConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string conv = (String) parameter;
        
            if (conv != null && conv.Equals("Checkbox"))
            {
                // In this mode the bound value itself must be a Boolean; null reads as unchecked.
                return values != null && (Boolean)values;
            }
            if (conv != null && conv.Equals("Slider"))
            {
                byte[] array = (byte[])values;
                if (array!=null)
                {
                    byte maxval = 0x7F;
                    byte arrayval = array[0];
                    // Masking with 0x7F turns 0x85 into 5, returned as the slider's double.
                    arrayval &= maxval;                                        
                    return (double) NumericConverter.Convert(new byte[] { arrayval });
                }
                
            }
            // When no mode matches or the slider array is null, a boxed int 0 is returned.
            return 0;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            var conv = (String) parameter;
            if (conv!=null && conv.Equals("Checkbox")) 
            {
                return value != null && (Boolean)value;

            }
            if (conv!=null && conv.Equals("Slider")) 
            {                         
                // The slider double is truncated to a byte. The checked cast throws for 300.0 or
                // for negative values.
                return new Byte[1] {checked((byte)(int)(double)value)};
            }
            // With no known parameter, bit 7 is set on the value, so 5.0 comes back as 133.0.
            int val = checked((int)(double)value) | 128; //0x80
            return (Double)val;
        }

        #endregion

    }
    /// <summary>
    /// One byte holds two fields: bit 7 (0x80) is the checkbox flag and bits 0–6 the slider value
    /// 0–127. Because _val is per instance, merging the two halves works only if both bindings
    /// reach the same converter instance.
    /// </summary>
    public class SliderAndCheckboxComboBoxValueConverterDynamic : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// The last byte array seen or written. Each ConvertBack replaces it with the array it
        /// returns.
        /// </summary>
        private byte[] _val = null;
        public object Convert(object values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string conv = (String)parameter;
            // The latest array is kept in _val so ConvertBack can keep the bits it does not change.
            if(values != null)
            {
                _val = (byte[])values;
            }
            if (conv != null && conv.Equals("Checkbox"))
            {
                byte [] array =(byte[]) values;
                if (array != null)
                {
                    byte val = array[0];
                    val = (byte)(val & 0x80);
                    // 0x85 masks to 0x80 and reads as checked. 0x05 masks to 0 and reads as
                    // unchecked.
                    return val == 128;
                }
                
            }
            if (conv != null && conv.Equals("Slider"))
            {
                byte[] array = (byte[])values;
                if (array != null)
                {
                    byte maxval = 0x7F;
                    byte arrayval = array[0];
                    arrayval &= maxval;
                    // Unlike the non-dynamic slider, this returns NumericConverter's result
                    // without a double cast.
                    return NumericConverter.Convert(new byte[] { arrayval });
                }

            }
            // Returns null when no mode matches or the array is null.
            return null;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            var conv = (String)parameter;
            if (conv != null && conv.Equals("Checkbox"))
            {
                // The checkbox writes the 0x80 flag when checked and keeps the slider bits.
                byte low = (byte)(_val != null ? _val[0] & 0x7F : 0);
                // With _val holding 0x05, checking the box gives 0x85 and unchecking gives 0x05.
                _val = new Byte[] { (byte)((value != null && (Boolean)value ? 0x80 : 0) | low) };
                return _val;

            }
            if (conv != null && conv.Equals("Slider"))
            {
                byte flag = (byte)(_val != null ? _val[0] & 0x80 : 0);
                // A slider at 10.0 with the flag set yields 0x8A. A value above 127, such as 200
                // (0xC8), sets bit 7 on its own and so also reads as checked.
                _val = new Byte[1] { (byte)(checked((byte)(int)(double)value) | flag) };
                return _val;
            }
            // Same fallback as the static converter: 5.0 becomes 133.0.
            int val = checked((int)(double)value) | 128; //0x80
            return (Double)val;
        }

        #endregion

    }
}

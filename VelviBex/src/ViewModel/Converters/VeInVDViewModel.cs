using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using VelviBex.ViewModel.Tools.UndoRedo;
using WELLERO.Model;
using VelviBex.Model;
using WELLERO.VectorSubElements;
using System.Windows.Threading;


namespace VelviBex.ViewModel.Converters
{
    /// <summary>
    /// HVDL Common Converter class
    /// </summary>
    public class NumericConverter
    {
        /// <summary>
        /// A length of 1 is read unsigned (0 to 255); a length of 2 as signed little-endian, e.g.
        /// {0xFF,0xFF} gives -1; null gives 0.
        /// </summary>
        public static int Convert(byte[] value)
        {
            int retVal = 0;
            if (value != null)
            {
                switch (value.Length)
                {
                    case 1:
                        retVal = value[0];
                        break;
                    case 2:
                        retVal = BitConverter.ToInt16(value, 0);
                        break;
                    // Any other length reads four bytes, so an empty array, or three bytes, throws
                    // ArgumentException.
                    default:
                        retVal = BitConverter.ToInt32(value, 0);
                        break;
                }
            }
            return retVal;
        }        
    }

    /// <summary>
    /// Provides conversion of the hex value of the byte[] to the decimal string value.MemCell should be only size of 1byte - 8bits ObectType.MemPoint
    /// </summary>
    [ValueConversion(typeof(byte[]), typeof(String))]
    public class HexIntegerMemCellValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the first byte is shown, as unsigned decimal; a null or empty array throws.
            byte val = ((byte[])value)[0];
            return val.ToString();
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Empty input leaves the source unchanged.
            string strValue = ((string)value);
            if (string.IsNullOrEmpty(strValue))
            {
                return Binding.DoNothing;
            }
            else
            {
                try
                {
                    byte val = byte.Parse(strValue);
                    byte[] byteValArr = BitConverter.GetBytes((short)val);
                    // Returns two bytes: the parsed value, then 0xFF; e.g. "12" gives {12, 0xFF}.
                    // Input outside 0 to 255 leaves the source unchanged.
                    return new byte[] { byte.Parse(strValue), 0xff };
                }
                catch (Exception)
                {
                    return Binding.DoNothing;
                }
            }
        }
    }


    /// <summary>
    /// Provides conversion of the hex value of the byte[] to the decimal string value.
    /// </summary>
    [ValueConversion(typeof(byte[]), typeof(String))]
    public class IntegerMemCellValueConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Uses NumericConverter, so the byte count picks the width read.
            return NumericConverter.Convert((byte[])value).ToString();
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string strValue = ((string)value);
            if (string.IsNullOrEmpty(strValue))
            {
                return Binding.DoNothing;
            }
            else
            {
                try
                {
                    int val = int.Parse(strValue);
                    // Always four bytes in machine byte order, little-endian on Windows, e.g.
                    // "258" gives {2,1,0,0}, whatever the cell length was.
                    return BitConverter.GetBytes(val);
                }
                catch (Exception)
                {
                    return Binding.DoNothing;
                }
            }
        }
    }
}

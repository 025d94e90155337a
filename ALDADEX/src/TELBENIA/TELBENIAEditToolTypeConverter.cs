/*
 * Converts an edit tool type to true when its enum name equals the converter parameter, for
 * binding a bool to the active tool.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ALDADEX.TELBENIA
{
    [ValueConversion(typeof(TELBENIAEditToolType), typeof(bool))]
    public class TELBENIAEditToolTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value not defined in the enum gives a null name, which matches only a null
            // parameter. A non-string parameter fails the cast.
            string checkValue = System.Enum.GetName(typeof(TELBENIAEditToolType), value);
            return checkValue == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new NotSupportedException(GetType().Name + ".ConvertBack function is not supported");
        }
    }
}

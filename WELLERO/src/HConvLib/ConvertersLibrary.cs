using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using WELLERO.Helpers;
using WELLERO.Model;

namespace HConvLib
{
    /// <summary>
    /// The named converters a binding uses to turn the bytes of a memory cell into the value of a
    /// visual property (visibility flag, brush, angle, text).
    /// </summary>
    public static class ConvertersLibrary
    {
        /// <summary>
        /// A converter from a cell value (byte[]) to one target type. ConverterParameter is
        /// passed on to the conversion.
        /// </summary>
        private sealed class CellValueConverter : IValueConverter
        {
            public readonly Type TargetType;
            private readonly Func<byte[], object, object> fConvert;

            public CellValueConverter(Type targetType, Func<byte[], object, object> convert)
            {
                TargetType = targetType;
                fConvert = convert;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return fConvert((byte[])value, parameter);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        private static readonly Dictionary<string, CellValueConverter> Converters = new Dictionary<string, CellValueConverter>
        {
            // true when any byte of the value is set
            { "NonZeroToTrue", new CellValueConverter(typeof(bool), (v, p) => v.Any(b => b != 0)) },
            // true when every byte of the value is zero
            { "ZeroToTrue", new CellValueConverter(typeof(bool), (v, p) => v.All(b => b == 0)) },
            // the value read as an integer (1 byte unsigned, 2 bytes signed, else 4 bytes signed)
            { "ToInt32", new CellValueConverter(typeof(int), (v, p) => NumericConverter.Convert(v)) },
            { "ToDouble", new CellValueConverter(typeof(double), (v, p) => (double)NumericConverter.Convert(v)) },
            // the value as ASCII text up to the first zero byte
            { "ToText", new CellValueConverter(typeof(string), (v, p) => MemCellHelper.GetAsciiCharacters(v)) },
            // the brush at the value's index in the parameter, e.g. "Red;Green;#FF0000FF"
            { "IndexToBrush", new CellValueConverter(typeof(Brush), (v, p) =>
                new BrushConverter().ConvertFromInvariantString(((string)p).Split(';')[NumericConverter.Convert(v)])) }
        };

        /// <summary>
        /// True when a converter of that name exists, reads 'from' and gives a value that a
        /// property of type 'to' accepts.
        /// </summary>
        public static bool ValidateConverter(string name, Type from, Type to)
        {
            CellValueConverter converter;
            return name != null && from == typeof(byte[]) && to != null
                && Converters.TryGetValue(name, out converter) && to.IsAssignableFrom(converter.TargetType);
        }

        /// <summary>
        /// The converter of that name; throws KeyNotFoundException for an unknown name.
        /// </summary>
        public static IValueConverter GetConverter(string name)
        {
            return Converters[name];
        }

        /// <summary>
        /// The names of the converters that ValidateConverter accepts for 'from' and 'to'.
        /// </summary>
        public static IEnumerable<string> GetConverterNames(Type from, Type to)
        {
            return Converters.Keys.Where(name => ValidateConverter(name, from, to)).ToList();
        }
    }
}

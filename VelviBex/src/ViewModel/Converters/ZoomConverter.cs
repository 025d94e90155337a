using System;
using System.Globalization;
using System.Windows.Data;

namespace VelviBex.ViewModel.Converters
{
    /// <summary>
    /// Maps a zoom factor to a zoom step and back (see <see cref="ZoomSteps"/>).
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class ZoomConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ZoomSteps.Transform1_x(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ZoomSteps.Transformx_1(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
        }
        #endregion
    }

    /// <summary>
    /// Zoom steps run from 1 to 19; every 3 steps double the zoom, and step 10 is 1:1 (step 7 is
    /// 1:2, step 13 is 2:1).
    /// </summary>
    public static class ZoomSteps
    {
        private const double StepOf1_1 = 10;
        private const double StepsPerDoubling = 3;

        /// <summary>
        /// Zoom factor to step. The logarithm of a factor made from a whole step can come back a
        /// hair below that step (e.g. 12.9999999), so callers that need the whole step add 0.55555
        /// before truncating: it rounds to the nearest step and keeps such values on their step.
        /// </summary>
        public static double Transform1_x(double zoom)
        {
            return StepOf1_1 + StepsPerDoubling * Math.Log(zoom, 2);
        }

        /// <summary>
        /// Step to zoom factor; the inverse of Transform1_x.
        /// </summary>
        public static double Transformx_1(double step)
        {
            return Math.Pow(2, (step - StepOf1_1) / StepsPerDoubling);
        }
    }
}

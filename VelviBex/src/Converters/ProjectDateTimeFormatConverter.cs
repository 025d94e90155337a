/*
 * Formats a bound DateTime for display: a localized "today" or "yesterday" label beside its short
 * time, otherwise a 24-hour time with the full date; back-conversion is unsupported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace VelviBex.Converters
{
    class ProjectDateTimeFormatConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime inputDate = (DateTime)value;

            // Comparing dates only keeps the span whole-day, so yesterday at 23:59 gives exactly
            // 1.
            TimeSpan span = DateTime.Today - inputDate.Date;

            if(span.TotalDays == 0)
            {
                return string.Format("{0}\t{1}", inputDate.ToShortTimeString(), Converters_Res.today);
            }
            else if (span.TotalDays == 1)
            {
                return string.Format("{0}\t{1}", inputDate.ToShortTimeString(), Converters_Res.yesterday);
            }
            
            // Future dates and older dates land here.
            return inputDate.ToString("HH:mm\tdd MMMM yyyy");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

/*
 * Shows a date and time in the short general format of the culture; an unset date
 * (DateTime.MinValue) or a value of another type shows nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ellemex.Recode.Converters
{
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime) || (DateTime)value == DateTime.MinValue)
            {
                return string.Empty;
            }
            return ((DateTime)value).ToString("g", culture ?? CultureInfo.CurrentCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

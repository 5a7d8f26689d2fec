/*
 * Formats a running job's remaining or elapsed time for JobRunningInfoControl. The value is a
 * number of seconds (or a TimeSpan) and is written like the other durations
 * (DurationToStringConverter); an unknown time (negative, NaN, infinite) shows nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Converters;

namespace Ellemex.Recode.Controls
{
    public class JobRemainingTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan time;
            if (value is TimeSpan)
            {
                time = (TimeSpan)value;
            }
            else if (value is double || value is float || value is int || value is long)
            {
                double seconds = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0 || seconds > TimeSpan.MaxValue.TotalSeconds)
                {
                    return string.Empty;
                }
                time = TimeSpan.FromSeconds(seconds);
            }
            else
            {
                return string.Empty;
            }
            return time < TimeSpan.Zero ? string.Empty : DurationToStringConverter.Convert(time, parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Formats a running job's remaining or elapsed time for JobRunningInfoControl. The value is a
 * number of seconds (a double) and is written like the other durations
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
            double seconds = value is double ? (double)value : double.NaN;
            if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0 || seconds > TimeSpan.MaxValue.TotalSeconds)
            {
                return string.Empty;
            }
            return DurationToStringConverter.Convert(TimeSpan.FromSeconds(seconds), parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

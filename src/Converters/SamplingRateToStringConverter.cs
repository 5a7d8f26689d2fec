/*
 * Shows an audio sampling rate in kHz ("44.1 kHz"). The value is a number of hertz or an
 * AudioSamplingRate value whose number is the rate; a value of 0 or below (unknown, automatic...)
 * shows the enum's description, or nothing for a plain number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Converters
{
    public class SamplingRateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            long hertz = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (hertz > 0)
            {
                return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:0.###} kHz", hertz / 1000.0);
            }
            return value is Enum ? ((Enum)value).GetLocalizedDescription() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

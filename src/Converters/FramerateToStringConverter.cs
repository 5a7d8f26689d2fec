/*
 * Shows a frame rate (frames per second, as a number) with up to three decimals ("29.97 fps"); a
 * rate of 0 or below, or no value, shows nothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ellemex.Recode.Converters
{
    public class FramerateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            double rate = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (rate <= 0 || double.IsNaN(rate))
            {
                return string.Empty;
            }
            return string.Format(culture ?? CultureInfo.CurrentCulture, "{0:0.###} fps", rate);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

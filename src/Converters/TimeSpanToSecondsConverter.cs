/*
 * Two-way converter between a TimeSpan and its total seconds as a double, suited to numeric
 * controls such as sliders. For example, 1 min 30.5 s becomes 90.5, and ConvertBack turns 90.5
 * back into a TimeSpan.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Windows.Data;

    #endregion

    [ValueConversion(typeof(TimeSpan), typeof(double))]
    public class TimeSpanToSecondsConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // TotalSeconds keeps fractions, and a non-TimeSpan or null value makes the unboxing
            // cast throw.
            return ((TimeSpan)value).TotalSeconds;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The incoming value must be a boxed double. Other numeric types, such as int, throw
            // on this cast.
            return TimeSpan.FromSeconds((double)value);
        }

        #endregion
    }
}

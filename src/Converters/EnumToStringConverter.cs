/*
 * Shows an enum value as its localized description (see Extensions.GetLocalizedDescription); any
 * other value as its text, and null as an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Converters
{
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            if (enumValue != null)
            {
                return enumValue.GetLocalizedDescription();
            }
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Underlines category items in the disc title list; any other value gets no decoration (null).
 */
using Ellemex.Recode.CommonContracts;
using System;
using System.Windows;
using System.Windows.Data;

namespace Ellemex.Recode.Helper
{
    public class DVDItemTypeToTextDecorationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IDvdCategory)
            {
                return TextDecorations.Underline;
            }

            return null;
        }

        /// <summary>
        /// Only Convert is supported, so this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();

        }

    }
}

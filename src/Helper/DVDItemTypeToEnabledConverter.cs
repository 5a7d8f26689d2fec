/*
 * Decides whether a disc title list item is enabled: categories and multi-angle titles are
 * disabled, and everything else is enabled.
 */
using Ellemex.Recode.CommonContracts;
using System;
using System.Windows.Data;

namespace Ellemex.Recode.Helper
{
    public class DVDItemTypeToEnabledConverter : IValueConverter
    {
        /// <summary>
        /// The category check applies only to items that are also compressable, and a multi-angle
        /// title is disabled only when it is not compressable. Anything else, including null,
        /// returns true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ICompressableItem)
            {
                if (value is IDvdCategory)
                {
                    return false;
                }
            }
            else if(value is IMultiAngleTitle)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Converts a disc title list item into its left margin so that categories, titles and angles
 * appear as indented levels.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ellemex.Recode.Helper
{
    public class DVDItemTypeToMarginConverter : IValueConverter
    {
        private const int categoryIndendationSpace = 10;

        #region IValueConverter Member

        /// <summary>
        /// Checks run in order, so an item implementing several interfaces takes the first match.
        /// Compressable items get 0 for a category, 10 for a title and 20 for an angle; a
        /// PttBdAngle gets 10. Anything else, including null, gets a zero margin.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness marginItem = new Thickness(0, 0, 0, 0);
            if (value is ICompressableItem)
            {
                if (value is IDvdCategory)
                {
                    marginItem.Left = 0;
                }
                else if (value is IDvdTitle)
                {
                    marginItem.Left = categoryIndendationSpace;
                }
                else if (value is IDvdAngle)
                {
                    marginItem.Left = 2 * categoryIndendationSpace;
                }
            }
            else if (value is PttBdAngle)
            {
                marginItem.Left = categoryIndendationSpace;
            }

            return marginItem;
        }

        /// <summary>
        /// The binding is one-way only, so this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Chooses the font weight of a disc title list item from its type, so categories and titles stand
 * out over angles.
 */
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ellemex.Recode.Helper
{
    public class DVDItemTypeToFontWeightConverter : IValueConverter
    {
        /// <summary>
        /// Compressable categories are ultra bold, titles bold and angles normal. A multi-angle
        /// title that is not compressable is bold. Anything else, null included, stays normal.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            FontWeight weight = FontWeights.Normal;

            if (value is ICompressableItem)
            {
                if (value is IDvdCategory)
                {
                    weight = FontWeights.UltraBold;
                }
                else if (value is IDvdTitle)
                {
                    weight = FontWeights.Bold;
                }
                else if (value is IDvdAngle)
                {
                    weight = FontWeights.Normal;
                }
            }
            else if(value is IMultiAngleTitle)
            {
                weight = FontWeights.Bold;
            }
            
            return weight;
        }

        /// <summary>
        /// One-way only, so this throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();

        }
    }
}

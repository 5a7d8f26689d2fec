/*
 * Centers an image in a container by giving a top-left margin, from four bound values in this
 * order: container width, container height, image width, image height. For example, 300, 200, 100
 * and 50 give a left margin of (300-100)/2 = 100 and a top margin of (200-50)/2 = 75.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Globalization;


namespace Ellemex.Recode.Views
{
    internal class DropZoneImageMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // A binding that has no value yet gives a zero margin instead of a conversion
                // attempt.
                for (int p = 0; p < values.Length; p++)
                {
                    if (values[p] == DependencyProperty.UnsetValue)
                        return new Thickness(0, 0, 0, 0);
                }

                var totalWidth = System.Convert.ToDouble(values[0]);
                var totalHeight = System.Convert.ToDouble(values[1]);
                var imageWidth = System.Convert.ToDouble(values[2]);
                var imageHeight = System.Convert.ToDouble(values[3]);
                // An image larger than its container in either dimension gets no offset, so the
                // margin is never negative.
                if (totalWidth < imageWidth || totalHeight < imageHeight)
                {
                    return new Thickness(0, 0, 0, 0);
                }

                // The int casts truncate odd halves, so a 101-pixel gap gives a 50-pixel offset.
                return new Thickness((int)((totalWidth - imageWidth) / 2.0), (int)((totalHeight - imageHeight) / 2.0), 0, 0);
            }
            catch
            {
            }
            // This is reached when conversion throws, for example when there are fewer than four
            // values or a value cannot be turned into a double.
            return new Thickness(0, 0, 0, 0);
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

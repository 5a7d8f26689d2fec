/*
 * Builds a numbered heading for a WPF multi-binding: the number is one more than the count of
 * bound Visibility values that are Visible, optionally followed by a string loaded through the
 * converter parameter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ellemex.Recode.Resources;
using System.Globalization;

namespace Ellemex.Recode.Controls
{
    public class CategoryTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string value = string.Empty;
            try
            {
                // Example: values Visible, Collapsed, Visible give 3; if any value is not a
                // Visibility, the cast throws and an empty string is returned.
                int number = values.Where((v) => (Visibility)v == Visibility.Visible).Count() + 1;

                if (parameter != null)
                {
                    value = string.Format("{0}. {1}", number, StringLoader.Load(parameter as String));
                }
                else
                {
                    value = number.ToString();
                }
            }
            catch (Exception)
            {
            }

            return value;     
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
namespace Ellemex.Recode.Converters
{
    /// <summary>
    /// Define an instance of IValueConverter Class named 
    /// <code>IsMultipleValuesToFontStyleConverter</code>, which is used to 
    /// convert the text of textblock to italic or normal.
    /// </summary>
    public class IsMultipleValuesToFontStyleConverter : IValueConverter
    {
        #region IMPLEMENTATION OF IValueConverter
        /// <summary>
        /// Modifies the source data before passing it to the target for display in the UI.
        /// </summary>
        /// <param name="value">The source data being passed to the target.</param>
        /// <param name="targetType">The System.Type of data expected by the target dependency property.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the target dependency property.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is string && (string)value == Resources.StringLoader.Load("idsMultipleValues")) ?
                FontStyles.Italic : FontStyles.Normal;
        }

        /// <summary>
        /// Modifies the target data before passing it to the source object.  This method is called only in TwoWay bindings.
        /// </summary>
        /// <param name="value">The target data being passed to the source.</param>
        /// <param name="targetType">The System.Type of data expected by the source object.</param>
        /// <param name="parameter">An optional parameter to be used in the converter logic.</param>
        /// <param name="culture">The culture of the conversion.</param>
        /// <returns>The value to be passed to the source object.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}

/*
 * Chains several value converters into one so XAML can stack conversions in a single binding.
 * Child converters are declared as XAML content and kept in a private list. Convert feeds each
 * converter's output into the next, in declaration order. ConvertBack walks the same list
 * backwards.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows.Data;
    using System.Windows.Markup;

    #endregion

    /// <summary>
    /// ContentProperty lets converters be written as child elements, and the XAML loader adds them
    /// through the Converters getter.
    /// </summary>
    [ContentProperty("Converters")]
    public class CompositeConverter : IValueConverter
    {
        #region Pvt

        private readonly IList<IValueConverter> converters = new List<IValueConverter>();

        #endregion

        #region Public

        /// <summary>
        /// Collection&lt;T&gt; built over an IList wraps that list rather than copying it. Adds
        /// made through this property, including those from XAML, therefore land in the private
        /// list.
        /// </summary>
        public Collection<IValueConverter> Converters
        {
            get { return new Collection<IValueConverter>(converters); }
        }

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Order matters: with converters A then B, the result is B(A(value)). An empty chain
            // returns the value untouched.
            foreach (var converter in Converters)
            {
                value = converter.Convert(value, targetType, parameter, culture);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Enumerable.Reverse undoes the chain as B.ConvertBack first, then A.ConvertBack,
            // without reordering the stored list.
            foreach (var converter in Converters.Reverse())
            {
                value = converter.ConvertBack(value, targetType, parameter, culture);
            }
            return value;
        }

        #endregion

        #endregion
    }
}

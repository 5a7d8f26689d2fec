/*
 * One-way WPF converter that turns a boolean into an opacity, with true giving full opacity (1.0)
 * and false giving half (0.5).
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Windows.Data;

    #endregion

    internal class BoolToTransparencyConverter : IValueConverter
    {
        #region Public

        #region IValueConverter implementation

        /// <summary>
        /// The value is unboxed directly, so a null or non-bool input throws instead of falling
        /// back to a default.
        /// </summary>
        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)o ? 1.0 : 0.5;
        }

        /// <summary>
        /// Opacity cannot be mapped back to a flag, so reverse binding is rejected.
        /// </summary>
        public object ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        #endregion
    }
}

/*
 * Converts a tree nesting level into a left margin so that deeper items are indented by a fixed
 * step. Level n gives a Thickness whose left side is n × 19, so level 2 gives 38, and the other
 * sides are 0.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Windows;
    using System.Windows.Data;

    #endregion

    public class LevelToIndentConverter : IValueConverter
    {
        #region Consts

        private const double c_IndentSize = 19.0;

        #endregion

        #region IValueConverter implementation

        public object Convert(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, and any other type, including long or null, makes the
            // cast throw.
            return new Thickness(((int)o) * c_IndentSize, 0, 0, 0);
        }

        public object  ConvertBack(object o, Type type, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

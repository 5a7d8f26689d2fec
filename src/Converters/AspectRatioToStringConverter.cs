/*
 * Turns a double aspect ratio into a display label. It picks the closest entry in a fixed table of
 * common ratios that lies within a 1% relative tolerance, and otherwise falls back to the number
 * rounded to at most two decimals. Any input that is not a double yields an empty string, and
 * conversion is one-way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Converters
{
    internal class AspectRatioToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Keys are width divided by height and values are the labels shown; for example 16/9 =
        /// 1.7777777777777777 maps to "16:9".
        /// </summary>
        private static Dictionary<double, string> _table = new Dictionary<double, string>()
        {
            { 1.0, "1:1" },

            { 2.0, "2:1" },
            { 2.35, "2.35:1" },
            { 1.5, "3:2" },
            { 1.3333333333333333, "4:3" },
            { 1.6666666666666667, "5:3" },
            { 1.25, "5:4" },
            { 2.3333333333333335, "7:3" },
            { 1.6, "8:5" },
            { 0.8888888888888888, "8:9" },
            { 1.0909090909090908, "12:11" },
            { 1.5555555555555556, "14:9" },
            { 1.7777777777777777, "16:9" },
            { 1.4545454545454546, "16:11" },
            { 1.0666666666666667, "16:15" },
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (value is double)
                {
                    var ar  = (double)value;
                    // The tolerance is 1% of the input, so for 1.78 it is 0.0178; 16:9 differs by
                    // about 0.0022 and matches. For zero or negative input the tolerance is zero
                    // or negative, so nothing can match and the fallback format is used.
                    var epsilon = ar * 1e-2;
                    string match = null;
                    foreach (var i in _table)
                    {
                        if ( Math.Abs(i.Key - ar) <= epsilon)
                        {
                            match = i.Value;
                            // Narrowing the tolerance to the current distance means a later entry
                            // replaces the match only if it is at least as close, so the nearest
                            // entry wins.
                            epsilon = Math.Abs(i.Key - ar);
                        }
                    }
                    if (match != null)
                    {
                        return match;
                    }
                    // For example, 1.9 has tolerance 0.019 while the nearest keys, 2.0 and 1.7778,
                    // are 0.1 and 0.12 away, so it prints as "1.9" in the current culture's
                    // format.
                    return string.Format("{0:0.##}", ar);
                }
            }
            catch ( Exception )
            {
            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

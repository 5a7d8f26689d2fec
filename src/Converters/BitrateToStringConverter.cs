/*
 * Formats a bit rate in bits per second as localized text in Mbps, kbps or bps, with unit labels
 * loaded through StringLoader. The converter parameter either forces one unit ("mbps", "kbps",
 * "bps") or, as "auto", picks the largest unit whose threshold the value exceeds.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Converters
{
    public class BitrateToStringConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var p = parameter as string;
            if (string.IsNullOrEmpty(p))
            {
                p = "auto";
            }

            // A null value becomes 0, which falls through every branch to the empty result.
            long v = (value == null) ? 0 : System.Convert.ToInt64(value, CultureInfo.CurrentCulture);

            // The thresholds are strict, so exactly 1,000,000 is shown as "1000 kbps"; 2,500,000
            // in auto mode gives "2.5 Mbps".
            if (v > 1000000)
            {
                if (p == "auto" || p == "mbps")
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0:N1} {1}", v / 1000000.0, StringLoader.Load("idsUnit_mbps"));
                }
            }
            if (v > 1000)
            {
                if ( p == "auto" || p == "kbps" )
                {
                    // Integer division truncates, so 1,999 bps shows as "1 kbps".
                    return string.Format(CultureInfo.CurrentCulture, "{0} {1}", v / 1000, StringLoader.Load("idsUnit_kbps"));
                }
            }
            if (v > 0)
            {
                if (p == "auto" || p == "bps")
                {
                    return string.Format(CultureInfo.CurrentCulture, "{0} {1}", v, StringLoader.Load("idsUnit_bps"));
                }
            }
            // Reached for zero or negative rates, or when the forced unit does not fit, e.g.
            // "mbps" with 500,000.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

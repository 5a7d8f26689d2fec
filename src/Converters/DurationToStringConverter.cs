/*
 * Formats a TimeSpan as a clock-style duration string, usable from bindings or directly through
 * the static Convert overloads. Every path ends in Format. It rounds up to whole seconds, writes a
 * day count with a localized day word when there is at least one day, then writes hh:mm:ss or
 * mm:ss using the current culture's time separator. An optional prefix is either the keyword that
 * forces hours to be shown or text placed in front of the result.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Text;
    using System.Windows.Data;
    
    using Ellemex.Recode;
    using Ellemex.Recode.Resources;

    #endregion

    public class DurationToStringConverter : IValueConverter
    {
        #region Pvt

        static string Format(TimeSpan timeSpan, string prefix)
        {
            StringBuilder sb = new StringBuilder();
            CultureInfo ci = CultureInfo.CurrentCulture;

            // Rounding up means 59.2 s becomes 60 s and shows as "01:00", never "00:59".
            timeSpan = TimeSpan.FromSeconds(Math.Ceiling(timeSpan.TotalSeconds));

            // days
            Int32 days = (Int32)timeSpan.TotalDays;
            if (0 < days)
            {
                sb.AppendFormat(ci, "{0} {1} ", days, days == 1 ? StringLoader.Load("idsDay") : StringLoader.Load("idsDays"));
                // Whole days are removed so that Hours below holds only the remainder within the
                // day.
                timeSpan = timeSpan.Subtract(TimeSpan.FromDays(days));
            }

            // hours / minutes
            var prefixAlwaysShowHours = false;
            if (!string.IsNullOrEmpty(prefix))
            {
                prefixAlwaysShowHours = prefix.Equals("AlwaysShowHours", StringComparison.InvariantCultureIgnoreCase);
            }

            // Hours are shown when forced, when the remainder has hours, or when days were
            // written, so "1 day 00:05:00" keeps its hour field. For example, 3725.4 s rounds to
            // 3726 s and gives "01:02:06", while 125 s gives "02:05".
            if (prefixAlwaysShowHours || 0 < timeSpan.Hours || 0 < days)
            {
                sb.AppendFormat(ci, "{0:00}{1}{2:00}{1}{3:00}", timeSpan.Hours, ci.DateTimeFormat.TimeSeparator, timeSpan.Minutes, timeSpan.Seconds);
            }
            else
            {
                sb.AppendFormat(ci, "{0:00}{1}{2:00}", timeSpan.Minutes, ci.DateTimeFormat.TimeSeparator, timeSpan.Seconds);
            }

            // The keyword prefix is consumed as an option and never printed. Any other non-empty
            // prefix is prepended as-is, with no separator added.
            if (sb.Length > 0 && !prefixAlwaysShowHours && !string.IsNullOrEmpty(prefix))
            {
                sb.Insert(0, prefix);
            }

            return sb.ToString();
        }

        public static string Convert(TimeSpan value)
        {
            return Convert(value, null);
        }

        public static string Convert(TimeSpan value, string prefix)
        {
            return Format(value, prefix);
        }

        #endregion

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-TimeSpan value trips the assertion, and the unboxing cast that follows then
            // fails as well.
            Trace.Assert(value is TimeSpan, "Invalid usage of DurationToStringConverter");
			// The binding's ConverterParameter acts as the prefix, and a non-string parameter
			// counts as no prefix.
			return Format((TimeSpan)value, parameter as string);
        }

        public object  ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        
        #endregion
    }
}

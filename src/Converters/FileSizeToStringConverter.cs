/*
 * Turns a byte count into a localized size string such as "1.50 MB". The unit is either chosen
 * automatically or forced by the ConverterParameter naming a DisplayUnit member. The value is
 * converted to Int64, then shifted down by 1024 one step at a time. A fractional double is kept
 * alongside, and the first unit that matches is formatted with two decimals. Parse offers the same
 * automatic formatting to code outside bindings.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Windows.Data;
    
    using Ellemex.Recode;
    using Ellemex.Recode.Resources;
    
    #endregion
    
    public class FileSizeToStringConverter : IValueConverter
    {
        #region Pvt

		/// <summary>
		/// Member names double as the accepted ConverterParameter strings, matched case-sensitively
		/// by Enum.TryParse.
		/// </summary>
		private enum DisplayUnit
		{
			Auto,
			Bytes,
			KB,
			MB,
			GB,
			TB,
			PB
		}

        #endregion

        #region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Int64 size = 0;
			var targetUnit = DisplayUnit.Auto;
			 
			try
			{
				// Only InvalidCastException is caught, and then size stays 0 and the result reads
				// as zero bytes. Other conversion exceptions propagate.
				size = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			catch (InvalidCastException e)
			{
				Trace.TraceInformation(e.Message);
			}

			if (size < 0)
			{
				return string.Empty;
			}

			var paramString = parameter as string;
			DisplayUnit param;
			if (Enum.TryParse(paramString, out param))
			{
				targetUnit = param;
			}

            // The culture supplied by the binding is replaced, so output always follows the
            // current UI culture.
            culture = CultureInfo.CurrentCulture;
			if (targetUnit == DisplayUnit.Bytes || (targetUnit == DisplayUnit.Auto && 0 <= size && size < (1 << 10)))
			{
				return string.Format(culture, "{0} {1}", size, StringLoader.Load("idsUnit_Bytes"));
			}

			// Each step keeps an integer quotient for the Auto range test and a double for
			// display. For example, 1,572,864 bytes gives result1 = 1536, which is too big for KB,
			// then result2 = 1 and fResult2 = 1.5, which prints as "1.50" with the MB unit.
			var result1 = size >> 10;
			var fResult1 = size/ (double)(1 << 10);
			if (targetUnit == DisplayUnit.KB || (targetUnit == DisplayUnit.Auto && 0 < result1 && result1 < (1 << 10)))
			{
				// A forced unit skips the range test. For example, "GB" with 512 bytes reaches
				// this chain and prints "0.00" with the GB unit.
				return string.Format(culture, "{0:F2} {1}", fResult1, StringLoader.Load("idsUnit_KB"));
			}

			var result2 = result1 >> 10;
			var fResult2 = fResult1 / (1 << 10);
			if (targetUnit == DisplayUnit.MB || (targetUnit == DisplayUnit.Auto && 0 < result2 && result2 < (1 << 10)))
			{
				return string.Format(culture, "{0:F2} {1}", fResult2, StringLoader.Load("idsUnit_MB"));
			}

			var result3 = result2 >> 10;
			var fResult3 = fResult2 / (1 << 10);
			if (targetUnit == DisplayUnit.GB || (targetUnit == DisplayUnit.Auto && 0 < result3 && result3 < (1 << 10)))
			{
				return string.Format(culture, "{0:F2} {1}", fResult3, StringLoader.Load("idsUnit_GB"));
			}

			var result4 = result3 >> 10;
			var fResult4 = fResult3 / (1 << 10);
			if (targetUnit == DisplayUnit.TB || (targetUnit == DisplayUnit.Auto && 0 < result4 && result4 < (1 << 10)))
			{
				return string.Format(culture, "{0:F2} {1}", fResult4, StringLoader.Load("idsUnit_TB"));
			}

			var result5 = result4 >> 10;
			var fResult5 = fResult4 / (1 << 10);
			if (targetUnit == DisplayUnit.PB || (targetUnit == DisplayUnit.Auto && 0 < result5 && result5 < (1 << 10)))
			{
				return string.Format(culture, "{0:F2} {1}", fResult5, StringLoader.Load("idsUnit_PB"));
			}

			// This is reached in Auto mode only for sizes of 1024 PB (2^60 bytes) or more, which
			// print as a bare number without a unit.
			return string.Format(culture, "{0}", size);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Uses Auto unit selection and the current culture, and returns an empty string for
		/// negative sizes.
		/// </summary>
		public static string Parse(object value)
		{
			return (string)new FileSizeToStringConverter().Convert(value, null, null, CultureInfo.CurrentCulture);
		}
        #endregion
    }
}

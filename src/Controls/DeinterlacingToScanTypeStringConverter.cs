/*
 * Turns a Deinterlacing value into a localized scan-type label, loading each string by key from
 * StringLoader.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Controls {
    internal class DeinterlacingToScanTypeStringConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value is Deinterlacing) {
                var v = (Deinterlacing)value;
                switch (v) {
                    case Deinterlacing.No_Deinterlace:
                        return StringLoader.Load("idsNotAvailable");

                    case Deinterlacing.Deinterlace:
                        return StringLoader.Load("idsInterlaced");

                    // Any Deinterlacing value other than the two named above yields the
                    // progressive label.
                    default:
                        return StringLoader.Load("idsProgressive");
                }
            }
            // Null, or a value of another type, falls back to the same label as No_Deinterlace.
            return StringLoader.Load("idsNotAvailable");
        }

        /// <summary>
        /// Always throws, so the conversion only works from value to label.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}

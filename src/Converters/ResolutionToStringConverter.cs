/*
 * Formats a Resolution as "W x H" for display, and can tag common PAL and NTSC standard-definition
 * frame sizes. Any non-null ConverterParameter turns the tagging on. The size is then matched
 * against two fixed tables by width and height, and PAL is checked first. A value that is not a
 * Resolution formats as an empty string.
 */
namespace Ellemex.Recode.Converters
{
    #region Usings

    using System;
    using System.Linq;
    using System.Windows.Data;
    
    using Ellemex.Recode;
    using Ellemex.Recode.CommonContracts;

    #endregion

    class ResolutionToStringConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-Resolution value produces "" rather than an exception.
            var res = value as Resolution;
            if (res != null)
            {
                // The parameter's content is ignored, and only its presence enables tagging. For
                // example, 720×576 with any parameter gives "720 x 576 (PAL)", and without a
                // parameter gives "720 x 576".
                if (parameter != null && IsPALResolution(res))
                {
                    return string.Format("{0} x {1} (PAL)", res.Horizontal, res.Vertical);
                }
                if (parameter != null && IsNTSCResolution(res))
                {
                    return string.Format("{0} x {1} (NTSC) ", res.Horizontal, res.Vertical);
                }
                // Sizes outside both tables, such as 1920×1080, get no tag even when a parameter
                // is given.
                return string.Format("{0} x {1}", res.Horizontal, res.Vertical);
            }
            return "";
        }

        public object  ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

        public ResolutionToStringConverter()
        {
        }

        #region Pvt

        /// <summary>
        /// Every PAL entry has height 576 or 288 and every NTSC entry has 480 or 240, so no size
        /// can match both tables.
        /// </summary>
        static readonly Resolution[] _palResolutions = new[] { new Resolution(720, 576), new Resolution(704, 576), new Resolution(352, 576), new Resolution(352, 288) };
        static readonly Resolution[] _ntscResolutions = new[] { new Resolution(720, 480), new Resolution(704, 480), new Resolution(352, 480), new Resolution(352, 240) };

        bool IsPALResolution(Resolution res)
        {
            // Matches by width and height values rather than by instance, so any Resolution with
            // equal dimensions counts.
            return _palResolutions.Any(i => i.Horizontal == res.Horizontal && i.Vertical == res.Vertical);
        }

        bool IsNTSCResolution(Resolution res)
        {
            return _ntscResolutions.Any(i => i.Horizontal == res.Horizontal && i.Vertical == res.Vertical);
        }
        #endregion
    }
}

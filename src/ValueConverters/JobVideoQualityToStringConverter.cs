/*
 * Turns a job view model into a short quality text for display. For constant-quality profiles it
 * shows the encoder's quality value, for other bitrate modes it shows the mode and the formatted
 * bitrate, and when the job writes a DVD it shows the compression ratio. Any missing input yields
 * an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Converters;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Helper;
using Ellemex.Recode.ViewModels;

namespace Ellemex.Recode.ValueConverters
{
    public class JobVideoQualityToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = string.Empty;

            if (value == null)
                return text;

            if (targetType != typeof(string))
                return text;

            MediaContentJobVM jobVM = (value as MediaContentJobVM);

            if (jobVM == null)
                return text;

            // A missing encoder leaves the text empty in both bitrate branches.
            var encoder = jobVM.Encoder != null ? jobVM.Encoder.Default : null;

            if (jobVM.OutputIsDVD == false)
            {
                var bitrateMode = jobVM.CurrentBaseProfileInfo.VideoBitRateModeID.ID;

                switch (bitrateMode)
                {
                    case BitrateMode.CRF:
                        if (encoder != null && encoder.Video.Quality.IsSupported)
                        {
                            // Shows up to two decimals and drops trailing zeros, so 23.0 gives 23
                            // and 23.456 gives 23.46.
                            text = string.Format("{0:0.##}", encoder.Video.Quality.Value);
                        }
                        break;
                    default:
                        if (encoder != null && encoder.Video.Bitrate.IsSupported)
                        {
                            text = bitrateMode.GetLocalizedDescription();
                            text += ", ";
                            var converter = new BitrateToStringConverter();
                            text += (string)converter.Convert(encoder.Video.Bitrate.Value, typeof(string), null, culture);
                        }
                        break;
                }
            }
            else
            {
                if (jobVM.MediaSource is CommonContracts.ICompressableItem)
                {
                    // P0 multiplies by 100 and shows no decimals, so 0.85 displays as 85 percent.
                    // The current culture decides the format, because no format provider is
                    // passed.
                    text = string.Format("{0:P0}", (jobVM.MediaSource as CommonContracts.ICompressableItem).CompressionRatio);
                }
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

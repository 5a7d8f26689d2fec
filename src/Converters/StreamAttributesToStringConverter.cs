/*
 * Summarizes a collection of AudioStreamAttributes into one string for the attribute named by the
 * parameter: "bitrate", "bitratemode", "channels", "samplingrate" or "format", matched
 * case-insensitively. If all streams share a single distinct value it is formatted; otherwise the
 * localized "multiple values" text is shown. Bit rate and sampling rate are formatted by
 * BitrateToStringConverter and SamplingRateToStringConverter. An unknown or non-string parameter,
 * or a value that is not such a collection, gives an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;
using Ellemex.Platform.UXLibrary.Helpers;

namespace Ellemex.Recode.Converters
{
    public class StreamAttributesToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string ret = string.Empty;

            var av = value as IEnumerable<AudioStreamAttributes>;
            if (av != null && parameter is string)
            {
                // Loaded before the switch, so it is fetched even when the parameter matches no
                // case.
                var multipleValues = StringLoader.Load("idsMultipleValues");

                // ToLower uses the current culture.
                switch (((string)parameter).ToLower())
                {
                    case "bitrate":
                    {
                        // In every case an empty collection has zero distinct values and therefore
                        // shows the multiple-values text. Count and FirstOrDefault each enumerate
                        // the query again.
                        var bitrateEnum = av.Select(i => i.BitRate).Distinct();
                        // A single rate greater than 1 is formatted in auto mode, so streams all
                        // at 192000 show "192 kbps"; a single rate of 0 or 1 shows the
                        // not-available text.
                        ret = bitrateEnum.Count() == 1?
                                  (((int) bitrateEnum.FirstOrDefault() > 1) ? (string) new BitrateToStringConverter().Convert(bitrateEnum.FirstOrDefault(), typeof (string), null, CultureInfo.CurrentCulture) : StringLoader.Load("idsNotAvailable")):
                                  multipleValues;
                        break;
                    }

                    case "bitratemode":
                    {
                        var modes = av.Select(i => i.BitRateMode).Distinct();
                        // The one shared mode is shown by its localized description.
                        ret = modes.Count() == 1 ? modes.FirstOrDefault().GetLocalizedDescription() : multipleValues;
                        break;
                    }

                    case "channels":
                    {
                        var channels = av.Select(i => i.Channels).Distinct();
                        ret = channels.Count() == 1 ? channels.FirstOrDefault().GetLocalizedDescription() : multipleValues;
                        break;
                    }

                    case "samplingrate":
                    {
                        var samplingRate = av.Select(i => i.SamplingRate).Distinct();
                        // The single rate goes through SamplingRateToStringConverter with a null
                        // parameter.
                        ret = samplingRate.Count() == 1 ? (string)new SamplingRateToStringConverter().Convert(samplingRate.FirstOrDefault(), typeof(string), null, CultureInfo.CurrentCulture) : multipleValues;
                        break;
                    }

                    case "format":
                    {
                        var encoding = av.Select(i => i.Encoding).Distinct();
                        ret = encoding.Count() == 1 ? encoding.FirstOrDefault().GetLocalizedDescription() : multipleValues;
                        break;
                    }
                }
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

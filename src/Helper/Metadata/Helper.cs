/*
 * Turns metadata property values into display strings and groups the properties into general,
 * video and audio lists. ConvertToString picks a per-property IValueConverter from a fixed table.
 * Failing that, it uses an enum converter for enum values, culture-aware IFormattable formatting,
 * or plain ToString.
 */
using System;
using System.Globalization;
using System.Text;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Properties;
using Ellemex.Recode.Utilities;
using System.Windows.Data;
using System.Collections.Generic;

namespace Ellemex.Recode.Helper.Metadata
{
    public static class Helper
    {
        public static string ConvertToString(object value, Property property)
        {
            // A null value gives an empty string.
            string s = string.Empty;
            if (value != null)
            {
                IValueConverter converter = null;
                // Enum handling applies only when the property has no table converter; an enum
                // whose name is "unknown" in any letter case is shown as empty, so a value named
                // Unknown returns "".
                if (!_propertyValueConverters.TryGetValue(property, out converter) && value is Enum)
                {
                    if (0 == string.Compare("unknown", value.ToString(), true))
                    {
                        return s;
                    }
                    else
                    {
                        converter = _enumToStringConverter;                        
                    }

                }
                if (converter != null)
                {
                    // Converters are called with a string target type, no parameter and the
                    // current culture, and the result is cast to string.
                    s = (string)converter.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
                }
                else
                {
                    // Numbers and dates without a table converter use the current culture's
                    // default format; for example, an int track number 7 becomes "7".
                    if (value is IFormattable)
                    {
                        s = ((IFormattable)value).ToString(null, System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        s = (value is string) ? (string)value : (value.ToString());
                    }
                }               
            }
            return s;
        }

        /// <summary>
        /// Properties of the general section, in the listed order; VideoProperties and
        /// AudioProperties below do the same for their sections.
        /// </summary>
        public static Property[] GeneralProperties =
            new Property[]
            {
                Property.FileName,
                Property.FileSize,
                Property.FileFormat,
                Property.FolderPath,
                Property.LastModified,
                Property.Duration
            };

        public static Property[] VideoProperties =
            new Property[]
            {
                Property.VideoCodec,
                Property.VideoBitRate,
                Property.VideoMaxBitrate,
                Property.VideoBitRateMode,
                Property.Resolution,
                Property.FrameRate,
                Property.ScanType,
                Property.AspectRatio,
                Property.PixelAspectRatio,
            };

        public static Property[] AudioProperties =
            new Property[]
            {
                Property.AudioCodec,
                Property.AudioBitRate,
                Property.AudioMaxBitRate,
                Property.AudioBitRateMode,
                Property.AudioChannels,
                Property.AudioSampleRate,
                Property.Album,
                Property.Artist,
                Property.TrackNumber,
                Property.Genre,
                Property.ProductionYear
            };

        private static EnumToStringConverter _enumToStringConverter = new EnumToStringConverter();

        /// <summary>
        /// Properties missing here fall back to the enum converter or default formatting; each
        /// property gets its own converter instance, and the same converter types serve the video
        /// and audio fields.
        /// </summary>
        private static Dictionary<Property, IValueConverter> _propertyValueConverters =
            new Dictionary<Property, IValueConverter>
            {
                { Property.FileSize, new FileSizeToStringConverter() },
                { Property.LastModified, new DateTimeToStringConverter() },
                { Property.Duration, new DurationToStringConverter() },

                { Property.VideoCodec, new CodecToStringConverter() },
                { Property.Resolution, new ResolutionToStringConverter() },
                { Property.FrameRate, new FramerateToStringConverter() },
                { Property.AspectRatio, new AspectRatioToStringConverter() },
                { Property.PixelAspectRatio, new AspectRatioToStringConverter() },
                { Property.VideoBitRate, new BitrateToStringConverter() },
                { Property.VideoMaxBitrate, new BitrateToStringConverter() },

                { Property.AudioCodec, new CodecToStringConverter() },
                { Property.AudioBitRate, new BitrateToStringConverter() },
                { Property.AudioMaxBitRate, new BitrateToStringConverter() },
                { Property.AudioChannels, new AudioChannelsToStringConverter() },
                { Property.AudioSampleRate, new SamplingRateToStringConverter() }
            };
    }

}

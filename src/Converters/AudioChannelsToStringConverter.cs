/*
 * Shows a number of audio channels (an int or an AudioChannel value) as "Mono", "Stereo", "5.1",
 * "7.1" or "<n> channels", through the audio streams' own PttItem.GetChannelsDisplayString; a value of 0 or below
 * shows the enum's description, or nothing for a plain number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Encoding;

namespace Ellemex.Recode.Converters
{
    public class AudioChannelsToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            int channels = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            if (channels > 0)
            {
                return PttItem.GetChannelsDisplayString(channels);
            }
            return value is Enum ? ((Enum)value).GetLocalizedDescription() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

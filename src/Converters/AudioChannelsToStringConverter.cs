/*
 * Shows a number of audio channels (an int or an AudioChannel value) as "Mono", "Stereo", "5.1",
 * "7.1" or "<n> channels", with the same strings as the audio stream names; a value of 0 or below
 * shows the enum's description, or nothing for a plain number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Resources;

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
            switch (channels)
            {
                case 1:
                    return StringLoader.Load("idsMono");
                case 2:
                    return StringLoader.Load("idsStereoShort");
                case 6:
                    return "5.1";
                case 8:
                    return "7.1";
            }
            if (channels > 0)
            {
                return string.Format(CultureInfo.CurrentCulture, "{0}{1}", channels, StringLoader.Load("idsChannelSuffix"));
            }
            return value is Enum ? ((Enum)value).GetLocalizedDescription() : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

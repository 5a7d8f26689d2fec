/*
 * A one-way WPF converter that yields true when the bound media source has any enabled audio
 * stream among its descendants. When a converter parameter is given, enabled streams with a
 * profile whose bitrate mode is Lossless are not counted.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.JobManager;

namespace Ellemex.Recode.Controls
{
    public class AnyAudioSelectedToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var mediaSource = value as IMediaSource;

            // The parameter's value is never read; any non-null parameter turns on the Lossless
            // exclusion.
            return mediaSource.Descendants()
                .Where(i => i is IAudioStream
                            && i.Enabled
                            && !(i is IAudioStreamWithProfile && parameter != null && ((IAudioStreamWithProfile) i).AudioAttributes.AudioBitRateModeID.ID == Ellemex.Recode.CommonContracts.Encoding.BitrateMode.Lossless))
                .Any();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

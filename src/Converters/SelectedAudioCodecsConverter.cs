using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Converters
{
    /// <summary>
    /// Define an instance of IValueConverter Class named 
    /// <code>SelectedAudioCodecsConverter</code>, which is used to job's AudioFormatID to display codecs.
    /// </summary>
    public class SelectedAudioCodecsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var codecString = string.Empty;

            try
            {
                var iMediaSource = value as IMediaSource;
                if (iMediaSource != null)
                {
                    // there are two parameters: the first one denotes selected audio stream formats and 
                    // the second one denotes stream formats from all transcodecs together
                    // default is the latter 
                    var selected = Enumerable.Empty<string>();
                    if (parameter != null) // if parameter is provided
                    {
                        selected = iMediaSource.Descendants().Where(i => i is IAudioStream && i.Enabled)
                                               .Select(i => ((IAudioStream) i).Format.GetLocalizedDescription())
                                               .Distinct();
                    }
                    else
                    {
                        selected = iMediaSource.Descendants().Where(i => i is IAudioStreamWithProfile && i.Enabled)
                                               .Select(i => ((IAudioStreamWithProfile) i).AudioAttributes.AudioFormatID.ID.GetLocalizedDescription())
                                               .Distinct();
                    }

                    foreach (var s in selected.OrderBy(s => s))
                    {
                        codecString += string.IsNullOrEmpty(codecString) ? s : ", " + s;
                    }
                }
            }
            catch (Exception)
            {
            }

            return !string.IsNullOrEmpty(codecString) ? codecString : StringLoader.Load("idsNotAvailable");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

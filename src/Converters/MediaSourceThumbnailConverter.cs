/*
 * Chooses the image shown for a MediaContentJobVM. Video media info supplies its own thumbnail,
 * and other items are looked up in ThumbnailCache. When neither yields an image, a packaged
 * placeholder is returned, picked by media type and by whether a converter parameter is present.
 * Values that are not MediaContentJobVM give null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.ViewModels;
using Ellemex.Platform.UXLibrary.Converters;
using Ellemex.Platform.UXLibrary.Helpers;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Converters
{
    internal class MediaSourceThumbnailConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage thumb = null;
            var contentVM = value as MediaContentJobVM;
            if (contentVM != null)
            {
                // For video media info the thumbnail is taken as is; ThumbnailCache is not
                // consulted even when that thumbnail is null.
                thumb = (contentVM.MediaInfo as IVideoMediaInfo) != null ? ((IVideoMediaInfo) contentVM.MediaInfo).Thumbnail : ThumbnailCache.GetThumb(contentVM);

                if ( thumb == null )
                {
                    // Music and Audio share the audio images; every other media type gets the
                    // video images.
                    if ( contentVM.Job.MediaType == MediaSourceType.Music || contentVM.Job.MediaType == MediaSourceType.Audio)
                    {
                        // Only the presence of the parameter matters: null selects the placeholder
                        // PNG, and any non-null value selects the other icon.
                        if ( parameter == null )
                        {
                            // A new BitmapImage is built on each call from a pack URI into the
                            // RecodeCore assembly's resources.
                            return new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/audio_placeholder.png"));
                        }
                        else
                        {
                            return new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/Audio Quarter.ico"));
                        }
                    }
                    else
                    {
                        if ( parameter == null )
                        {
                            return new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/video_placeholder.png"));
                        }
                        else
                        {
                            return new BitmapImage(new Uri("pack://application:,,,/RecodeCore;component/Resources/Icons/Icon Video 128.png"));
                        }
                    }
                }
            }
            // Null when the value is not a MediaContentJobVM; otherwise the thumbnail found above.
            return thumb;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}

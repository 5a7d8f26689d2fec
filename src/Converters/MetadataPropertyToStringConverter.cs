/*
 * Maps a metadata Property to its localized label. It looks up a string resource key in a static
 * table and loads that key through StringLoader. Properties missing from the table, and any
 * exception during the lookup or load, produce an empty string, so the binding never fails on this
 * converter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Ellemex.Recode.Helper.Metadata;
using Ellemex.Platform.UXLibrary.Converters;
using Ellemex.Platform.UXLibrary.Helpers;
using Ellemex.Recode.Resources;

namespace Ellemex.Recode.Converters
{
    internal class MetadataPropertyToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Each Property is paired with a string resource key. A Property with no entry here gets
        /// no label, so new properties that should be labelled need an entry.
        /// </summary>
        private static Dictionary<Property, string> _dictionary = new Dictionary<Property, string> {
            {Property.FileName, "idsFileName"},
            {Property.FileSize, "idsFileSize"},
            {Property.FileFormat, "idsFileFormat"},
            {Property.FolderPath, "idsFolderPath"},
            {Property.LastModified, "idsLastModified"},
            {Property.Duration, "idsDurationLabel"},
            {Property.VideoCodec, "idsProfileDescriptionVideo"},
            {Property.VideoBitRate, "idsVideoBitrate"},
            {Property.VideoMaxBitrate, "idsVideoMaxBitrate"},
            {Property.VideoBitRateMode, "idsVideoBitrateMode"},
            {Property.Resolution, "idsResolution"},
            {Property.FrameRate, "idsFrameRate"},
            {Property.ScanType, "idsScanType"},
            {Property.AspectRatio, "idsAspectRatio"},
            {Property.PixelAspectRatio, "idsPixelAspectRatio"},
            {Property.AudioCodec, "idsProfileDescriptionAudio"},
            {Property.AudioBitRate, "idsAudioBitrate"},
            {Property.AudioMaxBitRate, "idsAudioMaxBitrate"},
            {Property.AudioBitRateMode, "idsAudioBitrateMode"},
            {Property.AudioChannels, "idsAudioChannelsX"},
            {Property.AudioSampleRate, "idsSamplingRateLabel"},
            {Property.Album, "idsAlbumLabel"},
            {Property.Artist, "idsArtistLabel"},
            {Property.TrackNumber, "idsTrackNumber"},
            {Property.Genre, "idsGenre"},
            {Property.ProductionYear, "idsProductionYear"},
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string res = string.Empty;
            try
            {
                string key = string.Empty;
                // The unboxing cast throws for a null or non-Property value; the catch below
                // swallows that and the empty default is kept.
                if (_dictionary.TryGetValue((Property)value, out key))
                {
                    // The loaded text is returned unchanged; the key itself is never shown.
                    res = StringLoader.Load(key);
                }
            }
            catch (Exception)
            {
            }
            // Empty when the property had no mapping or when anything above threw.
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

/*
 * Reads and stores file metadata through the shared global metadata provider, keyed by a MediaPath
 * built from the file path, and loads thumbnails through the same helper. The three reading
 * methods are marked synchronized, so as static methods they share one lock on the type and run
 * one at a time. DetermineMediaSourceType calls GetFileMetaData while holding that lock, which
 * works because the monitor is reentrant. Storing is not synchronized. Extension methods read
 * single values from a transcoder item's meta-information dictionary and release that COM
 * dictionary after each read. PropertySets holds the key lists callers pass in, and its All list
 * is built from the General, Audio and Video lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmBasics.MediaLibrary;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.SmmContracts.MediaLibrary;
using Ellemex.Framework.SmmContracts.Thumbnails;
using Ellemex.Recode.Extensions;
using System.Drawing;
using Ellemex.Recode.CommonContracts;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// This helper class offers methods for all aspects regarding metdata
    /// </summary>
    public static class MetadataHelper
    {
        /// <summary>
        /// Determines the media source type of a file using its metadata.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The media source type.</returns>
        /// <exception cref="Framework.Common.Exceptions.NotSupportedMediaFileException">
        /// If invalide path or file is given.
        /// </exception>
        /// <exception cref="Framework.Common.Exceptions.MediaFileNotFoundException">
        /// If file does not exist.
        /// </exception>
        /// <exception cref="SmmException">If only temporaryly not supported services are not available.</exception>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static MediaSourceType DetermineMediaSourceType(string path)
        {
            // Stays Unknown when no metadata comes back, or when its class maps to a kind other
            // than audio or video.
            MediaSourceType msType = MediaSourceType.Unknown;

            // Requests only the class key, which is all the type decision below needs.
            IObjectMetadata metaData = GetFileMetaData(path, MetadataHelper.PropertySets.MediaType);

            if (metaData != null)
            {
                // The class string is mapped to a media kind; only Audio and Video lead to a file
                // type.
                MediaKind mediaKind = Ellemex.Framework.SmmBasics.Helper.UPnPMediaClassToMediaKindConverter.Convert(metaData.GeneralMetadata.GetStringValue(PredefinedPropertyKey.ClassWmp));

                if (mediaKind == MediaKind.Audio)
                {
                    msType = MediaSourceType.AudioFile;
                }
                else if (mediaKind == MediaKind.Video)
                {
                    msType = MediaSourceType.VideoFile;
                }
            }

            return msType;
        }

        /// <summary>
        /// Returns whatever the provider yields for the requested keys. The file's last write time
        /// and the DoNotPerformUpdate flag go with the request, and provider exceptions reach the
        /// caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IObjectMetadata GetFileMetaData(string path, IEnumerable<IPropertyKey> propertiesToRetrieve)
        {
            MediaPath mediaPath = new MediaPath(path);
            return SmmHelper.GetInstance().GlobalMetadataProvider.GetMetadata(
                mediaPath,
                propertiesToRetrieve,
                mediaPath.TryGetLastWriteTimeUtc(),
                GmdsUpdate.DoNotPerformUpdate);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public static IObjectMetadata GetFileMetaDataAndThumbnail(string path, IEnumerable<IPropertyKey> propertiesToRetrieve, out Bitmap thumbnail)
        {
            IObjectMetadata metaData = null;
            // The out bitmap is cleared first, so it stays null when there is no thumbnail stream
            // or decoding fails.
            thumbnail = null;

            MediaPath mediaPath = new MediaPath(path);
			// Metadata is fetched outside the try block, so provider failures propagate, while
			// thumbnail failures below do not.
			metaData = SmmHelper.GetInstance().GlobalMetadataProvider.GetMetadata(
				mediaPath,
				propertiesToRetrieve,
				mediaPath.TryGetLastWriteTimeUtc(),
				GmdsUpdate.DoNotPerformUpdate);

            // Any exception while opening or decoding the thumbnail is swallowed; the caller then
            // gets the metadata with a null thumbnail.
            try
            {
                using (System.IO.Stream stream = SmmHelper.GetInstance().GetThumbnailStream(mediaPath))
                {
                    // A GDI+ Bitmap built from a stream needs that stream for its whole lifetime.
                    // The decoded image is therefore copied into a new Bitmap, which stays usable
                    // after both the stream and the decoded bitmap are disposed.
                    if (stream != null)
                        using (Bitmap decoded = new Bitmap(stream))
                            thumbnail = new Bitmap(decoded);
                }
            }
            catch (Exception)
            {
            }

            return metaData;
        }

        /// <summary>
        /// Stores only the general property container and writes nothing when it is null. Every
        /// exception is swallowed, including one from a null metaData argument, so callers get no
        /// sign of whether the store happened.
        /// </summary>
        public static void StoreFileMetaData(string path, IObjectMetadata metaData)
        {
            try
            {
                IMediaPath mediaPath = new MediaPath(path);
                if (mediaPath != null)
                {
                    IPropertyContainer propertyContainer = metaData.GeneralMetadata;
                    if (propertyContainer != null)
                    {
                        SmmHelper.GetInstance().GlobalMetadataProvider.StoreMetadata(mediaPath, propertyContainer);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Return the last encoder metaInfo as string associated with a key for an encoder
        /// </summary>
        public static string GetMetaInfoStringValue(this NMTTranscoderLib.INMTranscoderItemConfigurator configurator, string key)
        {
            // Returns String.Empty when there is no dictionary. Returns null when the stored value
            // is not a string, because the as cast yields null rather than converting.
            NMCoFoundationLib.INMCFConstStringVariantDictionary dict = configurator.GetItemMetaInformation();
            string value = String.Empty;
            if (dict != null)
            {
                value = dict.GetValue(key) as string;
                System.Runtime.InteropServices.Marshal.ReleaseComObject(dict);
            }

            return value;
        }

        /// <summary>
        /// Return the last encoder metaInfo as long associated with a key for an encoder
        /// </summary>
        public static long GetMetaInfoLongValue(this NMTTranscoderLib.INMTranscoderItemConfigurator configurator, string key)
        {
            // Returns 0 when there is no dictionary, and Convert.ToInt64 also turns a null value
            // into 0. A value that cannot be converted throws, but the finally block still
            // releases the dictionary first.
            NMCoFoundationLib.INMCFConstStringVariantDictionary dict = configurator.GetItemMetaInformation();
            long value = 0;
            if (dict != null)
            {
                try
                {
                    value = Convert.ToInt64(dict.GetValue(key));
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dict);
                }
            }

            return value;
        }

        /// <summary>
        /// Return the last encoder metaInfo as int associated with a key for an encoder
        /// </summary>
        public static int GetMetaInfoIntValue(this NMTTranscoderLib.INMTranscoderItemConfigurator configurator, string key)
        {
            // Follows the same pattern as the long variant: 0 for a missing dictionary or null
            // value, and conversion errors propagate after the release. A value outside the Int32
            // range, such as 3000000000, throws OverflowException.
            NMCoFoundationLib.INMCFConstStringVariantDictionary dict = configurator.GetItemMetaInformation();
            int value = 0;
            if (dict != null)
            {
                try
                {
                    value = Convert.ToInt32(dict.GetValue(key));
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dict);
                }
            }

            return value;
        }

        /// <summary>
        /// Return the last encoder metaInfo as double associated with a key for an encoder
        /// </summary>
        public static double GetMetaInfoDoubleValue(this NMTTranscoderLib.INMTranscoderItemConfigurator configurator, string key)
        {
            NMCoFoundationLib.INMCFConstStringVariantDictionary dict = configurator.GetItemMetaInformation();
            double value = 0;
            if (dict != null)
            {
                try
                {
                    value = Convert.ToDouble(dict.GetValue(key));
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(dict);
                }
            }

            return value;
        }

        #region Nested types

        /// <summary>
        /// <see cref="IPropertyContainer"/>
        /// </summary>
        public static class PropertySets
        {
            /// <summary>
            /// A collection of property keys providing mdia type related information.
            /// </summary>
            public static readonly IEnumerable<IPropertyKey> MediaType = new List<IPropertyKey>()
            {
                PropertyKeyFactory.Create(PredefinedPropertyKey.ClassWmp)
            };

            /// <summary>
            /// A collection of general property keys.
            /// </summary>
            public static readonly IEnumerable<IPropertyKey> General = new List<IPropertyKey>()
            {
                PropertyKeyFactory.Create(PredefinedPropertyKey.PrettyName),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AlbumArtistName),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AlbumTitle),
                PropertyKeyFactory.Create(PredefinedPropertyKey.TrackTitle),
                PropertyKeyFactory.Create(PredefinedPropertyKey.TrackNumber),
                PropertyKeyFactory.Create(PredefinedPropertyKey.Tags),
                PropertyKeyFactory.Create(PredefinedPropertyKey.Comment),
				PropertyKeyFactory.Create(PredefinedPropertyKey.Copyright)
            };

            /// <summary>
            /// A collection of video entries providing propertry keys.
            /// </summary>
            public static readonly IEnumerable<IPropertyKey> Video = new List<IPropertyKey>()
            {
                PropertyKeyFactory.Create(PredefinedPropertyKey.VideoLengthInSeconds),
                PropertyKeyFactory.Create(PredefinedPropertyKey.VideoFramesPerSecond),
                PropertyKeyFactory.Create(PredefinedPropertyKey.VideoBitrate),
                PropertyKeyFactory.Create(PredefinedPropertyKey.VideoFrameWidth)
            };

            /// <summary>
            /// A collection of audio entries providing propertry keys.
            /// </summary>
            public static readonly IEnumerable<IPropertyKey> Audio = new List<IPropertyKey>()
            {
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioLengthInSeconds),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioBitrate),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioSampleRate),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioEqualizationPreset),
                PropertyKeyFactory.Create(PredefinedPropertyKey.GenreName),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannels),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelFrontLeft),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelFrontRight),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelCenter),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelSurroundLeft),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelSurroundRight),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioChannelSubWoofer),
                PropertyKeyFactory.Create(PredefinedPropertyKey.ReleaseDate),
                PropertyKeyFactory.Create(PredefinedPropertyKey.RecordingDate),
                PropertyKeyFactory.Create(PredefinedPropertyKey.AudioCdTrackIndex)
            };

            /// <summary>
            /// A collection which includes all <see cref="IPropertyKey"/>s.
            /// </summary>
            public static readonly IEnumerable<IPropertyKey> All =
              General.Concat(Audio).Concat(Video);
        }

        #endregion
    }
}

/*
 * Builds the description of a single media file. It walks the audio streams under the source's
 * first child, keeping the first non-zero figure for each audio field and merging all codecs. For
 * audio-type file sources it also reads music tags and composes a display title. It sends
 * analytics events at most once per tracked file path, because each reported path is removed from
 * its tracking list. Video details and bit rates come from the first file video stream and its
 * metadata. File system facts come last, ignoring failures, and then the base snapshot of
 * properties is taken.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper.GoogleAnalytics;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.MediaInfo
{
    [UsedImplicitly]
    public class MediaInfoFile : MediaInfo, IVideoMediaInfo
    {
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once StringLiteralTypo
        private const string Album_NumberFormat = @"{0}: {1:D2} ";

        public MediaInfoFile(IMediaSource mediaSource)
            : base(mediaSource)
        {
            // Unlike the Blu-ray variant, each audio field keeps the first non-zero value rather
            // than the maximum. If the first stream reports 0 channels and the second reports 2,
            // the result is 2. Each field is filled separately.
            foreach (var audioStream in MediaSource.FirstChild.ImmediateChildren().Where(a => a is IAudioStream).Select(a => (IAudioStream) a))
            {
                if (AudioChannels == 0)
                {
                    AudioChannels = audioStream.Channels;
                }

                if (AudioSampleRate == 0)
                {
                    AudioSampleRate = audioStream.SampleRate;
                }

                if (AudioBitRate == 0)
                {
                    AudioBitRate = audioStream.BitRate;
                }

                // The peak audio bit rate exists only in the stream metadata of
                // PttFileAudioStream. It is read with the peak-value key when the key is present.
                if (AudioMaxBitRate == 0)
                {
                    if (audioStream is PttFileAudioStream pttFileAudioStream)
                    {
                        var container = pttFileAudioStream.StreamMetaData;

                        if (container != null && container.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_PeakValue)))
                        {
                            AudioMaxBitRate = container.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_PeakValue));
                        }
                    }
                }
                
                // All streams add to the codec text, including streams that filled no numeric
                // field.
                AudioCodec = audioStream.Format.AddAudioCodec(AudioCodec);
            }

            if (MediaSource is PttFileMediaSource fileMediaSource)
            {
                if (fileMediaSource.Thumbnail != null)
                {
                    Thumbnail = BitmapUtils.BitmapToBitmapImage(fileMediaSource.Thumbnail);
                }

                // Music tags and the composed title are read only for audio-type sources. For
                // other sources AudioTitle stays null.
                if (fileMediaSource.SourceType == MediaSourceType.Audio)
                {
                    // Every tag is checked with HasProperty before it is read, so a missing tag
                    // leaves that property at its default.
                    var metaData = fileMediaSource.RetrievedMetaData.GeneralMetadata;
                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Artist)))
                    {
                        Artist =
                            metaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Artist));
                    }

                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_AlbumTitle)))
                    {
                        Album =
                            metaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_AlbumTitle));
                    }

                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Year)))
                    {
                        ProductionYear =
                            metaData.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Year));
                    }

                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Genre)))
                    {
                        Genre =
                            metaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_Genre));
                    }

                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_TrackNumber)))
                    {
                        TrackNumber =
                            metaData.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Music_TrackNumber));
                    }

                    string title = string.Empty;

                    if (metaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Title)))
                    {
                        title = metaData.GetString(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Title));
                    }

                    // The display title is Artist plus " - ", then album and track, then the title
                    // tag. Artist "A", album "B", track 7 and title "C" give "A - B: 07 C". The
                    // album part is skipped unless the track number is above 0.
                    string displayValue = string.Empty;
                    if (!string.IsNullOrEmpty(Artist))
                    {
                        displayValue += Artist + " - ";
                    }

                    if (!string.IsNullOrEmpty(Album) && TrackNumber > 0)
                    {
                        // ReSharper disable once StringLiteralTypo
                        displayValue += string.Format(Album_NumberFormat, Album, TrackNumber);
                    }

                    if (!string.IsNullOrEmpty(title))
                    {
                        displayValue += title;
                    }

                    AudioTitle = displayValue;
                    string audioCodecname = AudioCodec;
                    string filepath = mediaSource.Uri.LocalPath;
                    //Track Convert audio from files
                    if (GAnalyticsStateManager.Instance.ListManagerForAudioFile.ContainsFilePath(filepath))
                    {
                        var eventAction = string.Format("Convert audio from {0}", audioCodecname);
                        GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert audio from", "General", "Global Output Settings screen");
                        GAnalyticsHelper.Instance.TrackEvent("Level 2", eventAction, "Convert audio from",
                                                         "Global Output Settings screen");
                        GAnalyticsStateManager.Instance.ListManagerForAudioFile.RemoveFilePath(filepath);
                    }   
                }
            }

            // Only a PttFileVideoStream supplies video details. Any other video stream type leaves
            // every video property at its default.
            var stream = GetVideoStream() as PttFileVideoStream;
            if (stream != null)
            {
                Resolution = stream.VideoResolution;
                FrameRate = stream.FrameRate;
                AspectRatio = stream.AspectRatio;
                VideoCodec = (string)new CodecToStringConverter().Convert(stream.Codec, null, null, CultureInfo.CurrentCulture);

                if (mediaSource.Uri != null)
                {
                    // The long AVC codec label is shortened to "AVC" only in the analytics text.
                    // VideoCodec itself keeps the full label.
                    string videocodecname = this.VideoCodec.Replace("H.264/MPEG-4 AVC", "AVC"); //To make it look like VCD/SVCD BDAV AVC etc

                    string filepath = mediaSource.Uri.LocalPath;
                    // Because of the else-if, a path is reported as either local or online, never
                    // both. After reporting, the path is removed from its list.
                    if (GAnalyticsStateManager.Instance.ListManagerForLocalFile.ContainsFilePath(filepath)) //Track Convert from local files
                    {
                        var eventAction = string.Format("Convert from video file {0}", videocodecname);
                        GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert from video files", "General",
                                                         "Global Output Settings screen");
                        GAnalyticsHelper.Instance.TrackEvent("Level 2", eventAction, "Convert from video files",
                                                         "Global Output Settings screen");
                        GAnalyticsStateManager.Instance.ListManagerForLocalFile.RemoveFilePath(filepath);
                    }
                    else if (GAnalyticsStateManager.Instance.ListManagerForOnlineFile.ContainsFilePath(filepath)) //Track Convert from online sources
                    {
                        var eventAction = string.Format("Convert from online video {0}", videocodecname);
                        GAnalyticsHelper.Instance.TrackEvent("Level 1", "Convert from online video", "General",
                                                         "Global Output Settings screen");
                        GAnalyticsHelper.Instance.TrackEvent("Level 2", eventAction, "Convert from online video",
                                                         "Global Output Settings screen");
                        GAnalyticsStateManager.Instance.ListManagerForOnlineFile.RemoveFilePath(filepath);
                    }
                }
                ScanType = stream.ScanType;

                // Video bit rates come only from metadata. An absent key leaves the value at 0.
                var streamMetaData = stream.StreamMetaData;
                if (streamMetaData != null)
                {
                    if (streamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_EncodingBitrate)))
                    {
                        VideoBitRate = streamMetaData.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_EncodingBitrate));
                    }

                    if (streamMetaData.HasProperty(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_PeakValue)))
                    {
                        VideoMaxBitRate = streamMetaData.GetInt32(PropertyKeyFactory.Create(PredefinedPropertyKey.PKEY_Video_PeakValue));
                    }
                }
            }

            // FileInfo treats the path as a single file. FileFormat is read last, so an exception
            // earlier in this block leaves it unset along with any later fields.
            try
            {
                var fileName = mediaSource.Uri.LocalPath;

                FileName = Path.GetFileName(fileName);
                FolderPath = Path.GetDirectoryName(fileName);

                var info = new FileInfo(fileName);
                FileSize = info.Length;
                LastModified = info.LastWriteTime;
                FileFormat = Utils.GetShellFileTypeName(FileName);
            }
            catch (Exception)
            {
            }

            // This must come last so the snapshot includes every value set above, including
            // FileFormat and AudioTitle.
            GetPropertyValues();
        }

        public string AudioTitle { get; protected set; }

        public double AspectRatio { get; protected set; }

        public Resolution Resolution { get; private set; }

        public double FrameRate { get; private set; }

        public string VideoCodec { get; protected set; }

        public System.Windows.Media.Imaging.BitmapImage Thumbnail { get; set; }

        private IVideoStream GetVideoStream()
        {
            // Returns the first IVideoStream among the first child's direct children, or null when
            // there is none.
            return MediaSource.FirstChild.ImmediateChildren().Where(a => a is IVideoStream).Select(a => (IVideoStream) a).FirstOrDefault();
        }
        
        public VideoScanType ScanType { get; protected set; }

        public BitrateMode VideoBitRateMode { get; protected set; }

        public int VideoBitRate { get; protected set; }

        public int VideoMaxBitRate { get; protected set; }

        public string Artist { get; protected set; }

        public string Album { get; protected set; }

        public string FileFormat { get; protected set; }
}
}

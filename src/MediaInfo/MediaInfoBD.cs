/*
 * Builds the description of a Blu-ray title. It starts from the source's first child, or that
 * child's own first child when the first child is a multi-angle title. From that node it combines
 * the audio streams, takes video details from the first Blu-ray video stream, and copies a
 * thumbnail from the source when there is one. It then reads folder size and date from the file
 * system, ignoring failures, and finally snapshots all properties through the base class.
 */
using System;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;
using Ellemex.Recode.Converters;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.MediaInfo
{
    [UsedImplicitly]
    public class MediaInfoBD : MediaInfo, IVideoMediaInfo
    {
        public MediaInfoBD(IMediaSource mediaSource)
            : base(mediaSource)
        {
            // A multi-angle title holds its streams one level further down, so it is unwrapped
            // once to reach the node with the streams.
            var bdMediaSource = MediaSource.FirstChild;
            if (bdMediaSource is IMultiAngleTitle)
            {
                bdMediaSource = bdMediaSource.FirstChild;
            }

            if (bdMediaSource != null)
            {
                foreach (var audioStream in bdMediaSource.ImmediateChildren().Where(a => a is IAudioStream).Select(a => (IAudioStream) a))
                {
                    // Each audio figure keeps the largest value seen across all streams. For
                    // streams with 2 and 6 channels the result is 6. The three maxima are tracked
                    // separately, so they may come from different streams.
                    if (AudioChannels < audioStream.Channels)
                    {
                        AudioChannels = audioStream.Channels;
                    }

                    if (AudioSampleRate < audioStream.SampleRate)
                    {
                        AudioSampleRate = audioStream.SampleRate;
                    }

                    if (AudioBitRate < audioStream.BitRate)
                    {
                        AudioBitRate = audioStream.BitRate;
                    }

                    // The codec text built so far is passed back in, so every stream's format is
                    // merged into one AudioCodec value.
                    AudioCodec = audioStream.Format.AddAudioCodec(AudioCodec);
                }

                // The thumbnail comes from the original source, not the unwrapped child, and only
                // when that source is a PttBdMediaSource.
                var bdMediaSource1 = mediaSource as PttBdMediaSource;
                if (bdMediaSource1 != null && bdMediaSource1.Thumbnail != null)
                {
                    Thumbnail = BitmapUtils.BitmapToBitmapImage(bdMediaSource1.Thumbnail);
                }

                // Only the first PttBdVideoStream is used. If there is none, every video property
                // keeps its default.
                var stream =
                    bdMediaSource.ImmediateChildren().Where(a => a is PttBdVideoStream).Select(a => (IVideoStream)a).FirstOrDefault();

                if (stream != null)
                {
                    Resolution = stream.VideoResolution;
                    FrameRate = stream.FrameRate;
                    AspectRatio = stream.AspectRatio;
                    // The codec enum is turned into display text with the same converter the UI
                    // uses, under the current culture.
                    VideoCodec = (string)new CodecToStringConverter().Convert(stream.Codec, null, null, CultureInfo.CurrentCulture);
                    ScanType = stream.ScanType;
                    VideoBitRate = stream.BitRate;
                }
            }

            // The Uri path is treated as a folder, so its size comes from the DirectoryInfo Size
            // helper. Any failure here leaves file name, folder, size and date at their defaults.
            try
            {
                var fileName = mediaSource.Uri.LocalPath;
                FileName = System.IO.Path.GetFileName(fileName);
                FolderPath = System.IO.Path.GetDirectoryName(fileName);
                var info = new System.IO.DirectoryInfo(fileName);
                FileSize = info.Size();
                LastModified = info.LastWriteTime;
            }
            catch (Exception)
            {
            }

            // This must come last so the snapshot contains every value assigned above.
            GetPropertyValues();
        }

        public double AspectRatio { get; protected set; }
        
        public Resolution Resolution { get; private set; }

        public double FrameRate { get; private set; }

        public string VideoCodec { get; protected set; }

        public System.Windows.Media.Imaging.BitmapImage Thumbnail { get; set; }

        public VideoScanType ScanType { get; protected set; }
        
        public BitrateMode VideoBitRateMode { get; protected set; }

        public int VideoBitRate { get; protected set; }

        public int VideoMaxBitRate { get; protected set; }
    }
}

/*
 * Builds the description of a DVD. It creates selection views for the whole disc, menus, extras
 * and main movies. It picks one reference title (the longest title in the first category that has
 * any) and keeps that title's first video and audio stream. Audio figures are copied once from
 * that audio stream, while the codec list is gathered from all main-movie audio. Most video
 * properties are read on demand from the stored video stream and fall back to zero or empty values
 * when there is none. The video codec is always reported as MPEG-2.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;
using Ellemex.Recode.Encoding;
using Ellemex.Recode.Encoding.PTT.MediaSource;
using Ellemex.Recode.Helper;
using Ellemex.Recode.Utilities;

namespace Ellemex.Recode.MediaInfo
{
    [UsedImplicitly]
    public class MediaInfoDvd : MediaInfo, IVideoMediaInfo
    {
        public SelectedSettings EntireDVD { get; private set; }

        public SelectedSettings Menus { get; private set; }

        public SelectedSettings Extras { get; private set; }

        public SelectedSettings MainMovie { get; private set; }

        public MediaInfoDvd(IDvdMediaSource mediaSource) : base(mediaSource)
        {
            // Each SelectedSettings wraps one category. EntireDVD wraps the source itself as an
            // ICompressableItem, which is null if the source is not one.
            Menus = new SelectedSettings(mediaSource?.Menus);
            Extras = new SelectedSettings(mediaSource?.Extras);
            EntireDVD = new SelectedSettings(mediaSource as ICompressableItem);
            MainMovie = new SelectedSettings(mediaSource?.MainMovies);

            if (mediaSource.Thumbnail != null)
            {
                Thumbnail = BitmapUtils.BitmapToBitmapImage(mediaSource.Thumbnail);
            }

            // The reference title drives both the stored video stream and the audio figures below.
            IStreamContainer mainMovie = GetStreamContainerOfLongestTitle();
            if (mainMovie != null)
            {
                // The `as` casts give null when the first stream is not the DVD type, and the
                // property getters then return their fallbacks.
                VideoStream = mainMovie.VideoStreams.FirstOrDefault() as PttDvdVideoStream;
                AudioStream = mainMovie.AudioStreams.FirstOrDefault() as PttDvdAudioStream;

                if (AudioStream != null)
                {
                    // Bit rate, channels and sample rate come from this single stream. They are
                    // not maxima over all streams.
                    AudioBitRate = AudioStream.BitRate;
                    AudioChannels = AudioStream.Channels;
                    AudioSampleRate = AudioStream.SampleRate;
                    if (mediaSource.MainMovies != null)
                    {
                        // Descendants reaches audio streams nested below titles, for example
                        // inside angles. Codecs are gathered only when the reference title had an
                        // audio stream.
                        foreach (var audioStream in mediaSource.MainMovies.Descendants().Where(a => a is IAudioStream).Select(a => (IAudioStream) a))
                        {
                            AudioCodec = audioStream.Format.AddAudioCodec(AudioCodec);
                        }
                    }
                }
            }

            // The DVD path is a folder, so size and date come from DirectoryInfo. FileName is
            // never set here, and a failure leaves these values at their defaults.
            try
            {
                var fileName = mediaSource.Uri.LocalPath;
                FolderPath = System.IO.Path.GetDirectoryName(fileName);
                var info = new System.IO.DirectoryInfo(fileName);
                LastModified = info.LastWriteTime;
                FileSize = info.Size();
            }
            catch (Exception)
            {
            }

            GetPropertyValues();
        }

        public double AspectRatio
        {
            get
            {
                if (VideoStream == null)
                {
                    return 0;
                }

                return VideoStream.AspectRatio;
            }
        }


        public Resolution Resolution
        {
            get
            {
                if (VideoStream == null)
                {
                    return new Resolution(0, 0);
                }

                return VideoStream.VideoResolution;
            }
        }

        public double FrameRate
        {
            get
            {
                if (VideoStream == null)
                {
                    return 0;
                }

                return VideoStream.FrameRate;
            }
        }

        public string VideoCodec
        {
            // Fixed to the MPEG-2 description whatever the stream reports.
            get { return VideoEncoding.MPEG2.GetLocalizedDescription(); }
        }

        /// <summary>
        /// Categories are tried in order: main movies, then menus, then extras. The first category
        /// with any IStreamContainer child decides the result, so menus are used only when main
        /// movies have none. Because the comparison is strictly greater, the earliest of equally
        /// long titles wins: durations 30, 90, 90 select the first 90. A multi-angle winner is
        /// replaced by its first child when that child is a stream container. The result is null if
        /// no category has any container.
        /// </summary>
        private IStreamContainer GetStreamContainerOfLongestTitle()
        {
            // MediaSource is the IDvdMediaSource given to the constructor, so this cast succeeds.
            var dvdMediaSource = MediaSource as IDvdMediaSource;

            var categories = new System.Collections.Generic.List<IDvdCategory>();
            categories.Add(dvdMediaSource.MainMovies);
            categories.Add(dvdMediaSource.Menus);
            categories.Add(dvdMediaSource.Extras);

            foreach (var category in categories)
            {
                if (category != null)
                {
                    IStreamContainer current = null;
                    foreach (var child in category.ImmediateChildren())
                    {
                        var container = child as IStreamContainer;
                        if (container != null)
                        {
                            if ((current == null) || (container.Duration > current.Duration))
                            {
                                current = container;
                            }
                        }
                    }

                    if (current != null)
                    {
                        if (current is IMultiAngleTitle && (current.FirstChild != null) && (current.FirstChild is IStreamContainer))
                        {
                            return ((current.FirstChild) as IStreamContainer);
                        }

                        return current;
                    }
                }
            }

            return null;
        }

        private PttDvdVideoStream VideoStream { get; set; }

        private PttDvdAudioStream AudioStream { get; set; }

        /// <summary>
        /// True only when at least one IDvdMenu exists anywhere below the source and none of them
        /// is enabled. A disc with no menu items returns false.
        /// </summary>
        public bool AreAllMenusDeselected
        {
            get
            {
                var dvdMediaSource = MediaSource as IDvdMediaSource;

                if (dvdMediaSource != null && dvdMediaSource.Menus != null)
                {
                    // The query is lazy and runs twice, once for each Contains call.
                    var result = (dvdMediaSource.Descendants().Where(v => v is IDvdMenu).Select(v => v.Enabled));
                    return result.Contains(false) && !result.Contains(true);
                }

                return false;
            }
        }

        public BitmapImage Thumbnail { get; set; }

        /// <summary>
        /// VideoScanType.Empty marks the absence of a reference video stream.
        /// </summary>
        public VideoScanType ScanType
        {
            get
            {
                if (VideoStream == null)
                {
                    return VideoScanType.Empty;
                }

                return VideoStream.ScanType;
            }
        }

        public BitrateMode VideoBitRateMode { get; protected set; }

        /// <summary>
        /// Reads the bit rate reported by the reference video stream, or 0 when there is none.
        /// </summary>
        public int VideoBitRate
        {
            get
            {
                if (VideoStream == null)
                {
                    return 0;
                }

                return VideoStream.BitRate;
            }
        }

        public int VideoMaxBitRate { get; protected set; }
    }
}

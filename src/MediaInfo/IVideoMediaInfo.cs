/*
 * Adds video properties to IMediaInfo: resolution, frame rate, duration, thumbnail, codec, aspect
 * ratio, scan type and bitrates.
 */
using System;
using System.Windows.Media.Imaging;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Resolution = Ellemex.Recode.CommonContracts.Resolution;

namespace Ellemex.Recode.MediaInfo
{
    public interface IVideoMediaInfo : IMediaInfo
    {
        Resolution Resolution { get; }
        double FrameRate { get; }
        TimeSpan Duration { get; }
        /// <summary>
        /// Thumbnail is the only settable member here, so it can be assigned after the object
        /// exists.
        /// </summary>
        BitmapImage Thumbnail { get; set; }
        string VideoCodec { get; }
        double AspectRatio { get; }
        VideoScanType ScanType { get; }
        BitrateMode VideoBitRateMode { get; }
        int VideoBitRate { get; }
        int VideoMaxBitRate { get; }
    }
}

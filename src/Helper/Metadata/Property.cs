/*
 * Metadata field keys, grouped as file details, duration, video, audio and music tags.
 */
namespace Ellemex.Recode.Helper.Metadata
{
    public enum Property
    {
        /// <summary>
        /// Only FileName is numbered; later members count up from 0, so inserting one renumbers
        /// everything after it.
        /// </summary>
        FileName = 0,
        FileSize,
        FileFormat,
        FolderPath,
        LastModified,

        Duration,

        VideoCodec,
        VideoBitRate,
        VideoMaxBitrate,
        VideoBitRateMode,
        Resolution,
        FrameRate,
        ScanType,
        AspectRatio,
        PixelAspectRatio,

        AudioCodec,
        AudioBitRate,
        AudioMaxBitRate,
        AudioBitRateMode,
        AudioChannels,
        AudioSampleRate,

        Album,
        Artist,
        TrackNumber,
        Genre,
        ProductionYear
    }
}

// A video stream of a title.
using Ellemex.License;

namespace Ellemex.Recode.CommonContracts
{
    public interface IVideoStream : IMediaItem
    {
        string Codec { get; }

        int BitRate { get; }

        double FrameRate { get; }

        /// <summary>
        /// A numeric ratio, unlike the encoder's AspectSelection.
        /// </summary>
        double AspectRatio { get; }

        /// <summary>
        /// Listed values encode the size, so 1920 x 1080 is 19201080.
        /// </summary>
        Resolution VideoResolution { get; }

        VideoScanType ScanType { get; }

        LicenseLimitationId LicenseLimitation { get; }
    }
}

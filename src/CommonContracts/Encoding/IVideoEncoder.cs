// The settings of the video stream of an encoder (implemented by Encoding.PTT.PttVideoEncoder).
namespace Ellemex.Recode.CommonContracts.Encoding
{
    /// <summary>
    /// Every setting here except MaxSubtitleStreamsSupported is an IEncoderProperty with its own
    /// support and restriction data.
    /// </summary>
    public interface IVideoEncoder
    {
        IEncoderProperty<VideoEncoding> Encoding { get; }

        IEncoderProperty<int> Bitrate { get; }

        IEncoderProperty<BitrateMode> BitrateMode { get; }

        IEncoderProperty<double> Quality { get; }

        IEncoderProperty<int> Width { get; }

        IEncoderProperty<int> Height { get; }

        IEncoderProperty<double> Framerate { get; }

        /// <summary>
        /// This is a selection mode, not a numeric ratio, unlike IVideoStream.AspectRatio.
        /// </summary>
        IEncoderProperty<AspectSelection> AspectRatio { get; }

        IEncoderProperty<bool> SquarePixelsOnly { get; }

        IEncoderProperty<EncodingPassValues> EncodingPass { get; }

        IEncoderProperty<Deinterlacing> Deinterlacing { get; }

        IEncoderProperty<VideoSignalType> SignalType { get; }

        IEncoderProperty<ResizingMethod> ResizingMethod { get; }

        /// <summary>
        /// A plain count rather than an IEncoderProperty, so it carries no IsSupported, IsReadOnly
        /// or restriction information.
        /// </summary>
        int MaxSubtitleStreamsSupported { get; }

        /// <summary>
        /// This and the properties below it are all int-valued, switches included. Their accepted
        /// values come from each property's SupportedValues or SupportedRange, which can be checked
        /// with RangeHelpers.IsValueInRange.
        /// </summary>
        IEncoderProperty<int> MaxReferenceFrames { get; }

        IEncoderProperty<int> MaxKeyframeInterval { get; }

        IEncoderProperty<int> UMotionVectors { get; }

        IEncoderProperty<int> Deblocking { get; }

        IEncoderProperty<int> DeblockingStrength { get; }

        IEncoderProperty<int> FourMotionVectorsPM { get; }

        IEncoderProperty<int> BidirectPrediction { get; }

        IEncoderProperty<int> MaxConsBFrames { get; }

        IEncoderProperty<int> Cabac { get; }

        IEncoderProperty<int> WPrediction { get; }

        IEncoderProperty<int> InterlacedEnc { get; }

        IEncoderProperty<int> QuaterPixelPrecision { get; }

        IEncoderProperty<int> GMotionCompensation { get; }

        IEncoderProperty<int> Transform8x8 { get; }

        IEncoderProperty<int> PictureLevel { get; }

        IEncoderProperty<int> MacroblockLevel { get; }
    }
}

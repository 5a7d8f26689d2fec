// The settings of one audio stream of an encoder.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    /// <summary>
    /// Each setting carries its own IsSupported, Restriction and supported values, so what an
    /// encoder accepts is read per setting.
    /// </summary>
    public interface IAudioEncoder
    {
        IEncoderProperty<AudioEncoding> Encoding { get; }

        IEncoderProperty<int> Bitrate { get; }

        IEncoderProperty<BitrateMode> BitrateMode { get; }

        /// <summary>
        /// AudioChannel values for named layouts equal their channel count, for example Stereo = 2
        /// and FiveOne = 6.
        /// </summary>
        IEncoderProperty<AudioChannel> Channels { get; }

        IEncoderProperty<int> SampleRate { get; }

        IEncoderProperty<int> BitsPerSample { get; }

        IEncoderProperty<double> Quality { get; }

        IEncoderProperty<double> Compression { get; }

        IEncoderProperty<double> AmpFactor { get; }

        IEncoderProperty<bool> Passthrough { get; }
    }
}

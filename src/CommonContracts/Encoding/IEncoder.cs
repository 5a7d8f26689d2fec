// An encoder for one output: its general settings and the settings of its video and audio streams.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public interface IEncoder
    {
        string EncoderType { get; }

        IVideoEncoder Video { get; }

        IAudioEncoder FirstAudio { get; }

        IAudioEncoder Audio(int index);

        int MaxAudioStreamsSupported { get; }

        IEncoderProperty<long> TargetSize { get; }

        string DumpSettings(bool extended = true);
    }
}

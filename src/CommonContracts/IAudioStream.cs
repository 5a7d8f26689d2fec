// An audio stream of a title.
using Ellemex.License;
using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.CommonContracts
{
    public interface IAudioStream : IMediaItem
    {
        /// <summary>
        /// Format uses AudioEncoding, the same type as an encoder's audio Encoding setting.
        /// </summary>
        AudioEncoding Format { get; }

        /// <summary>
        /// A plain channel count, not an AudioChannel value.
        /// </summary>
        int Channels { get; }

        int SampleRate { get; }

        int BitRate { get; }

        string Language { get; }

        string TwoLetterLC { get; }

        AudioExtension Extension { get; }

        LicenseLimitationId LicenseLimitation { get; }

        /// <summary>
        /// A separate property from IItem.Index, which can be set.
        /// </summary>
        int InternalIndex { get; }
    }
}

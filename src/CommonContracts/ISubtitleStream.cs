// A subtitle stream of a title.
namespace Ellemex.Recode.CommonContracts
{
    public interface ISubtitleStream : IMediaItem
    {
        string Language { get; }

        string TwoLetterLC { get; }

        SubtitleExtension Extension { get; }

        int InternalIndex { get; }
    }
}

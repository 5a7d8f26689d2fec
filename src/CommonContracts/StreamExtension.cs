// Extension (purpose) of an audio or subtitle stream as reported by the source.
namespace Ellemex.Recode.CommonContracts
{
    public enum AudioExtension
    {
        None = 0,
        Unkown,
        An,
        Normal,
        VisuallyImpaired,
        Director1,
        Director2,
        MP4,
    }

    public enum SubtitleExtension
    {
        Empty = 0,
        NoInfo,
        Template_Or_None,
        NormalCaptions,
        Big,
        Children,
        NormalCaptionsClosed,
        BigCaptionsClosed,
        ChildrenCaptionsClosed,
        Forced,
        NormalCaptionsDirectors,
        BigCaptionsDirectors,
        ChildrenCaptionsDirectors,
    }
}

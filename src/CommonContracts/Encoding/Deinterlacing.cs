// Deinterlacing methods of the video encoder.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    /// <summary>
    /// None is the zero default of an unset field. NotSupported and No_Deinterlace are separate
    /// values from it.
    /// </summary>
    public enum Deinterlacing
    {
        None = 0,
        NotSupported,
        No_Deinterlace,
        AutoDetect,
        Deinterlace,
        Weave,
        Blend,
        Interpolate,
        AdaptiveInterpolate,
        MotionAdaptive,
        CopyFieldsHalfSize,
        ForceFilm,
        AVSoft,
        AVXSmart,
    }
}

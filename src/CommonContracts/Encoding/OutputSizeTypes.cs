// How the output size or quality of a job is chosen.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum OutputSizeTypes
    {
        NotSet = 0,
        Custom,
        Quality,
        BestQuality,
        OriginalSize,
        FitToTarget,
        FitToTargetMedia,
        FitToTargetSizeFileSize,
        TargetSize,
        OsDVDHighQuality,
        SmallSize,
        MediumSize,
        LargeSize,
        VeryLarge,
        Lowest,
        Low,
        Moderate,
        Good,
    }
}

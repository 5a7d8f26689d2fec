// How the output size or quality of a job is chosen. The job lists set FitToTarget; the encoder setup reads it
// under the names FitToTargetMedia and FitToTargetSizeFileSize.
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
        FitToTargetMedia = FitToTarget,
        FitToTargetSizeFileSize = FitToTarget,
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

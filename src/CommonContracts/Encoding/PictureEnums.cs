// Picture settings of the video encoder: aspect ratio selection, frame placement, resizing and signal type.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    /// <summary>
    /// Automatic is the zero value, so an unset field reads as Automatic.
    /// </summary>
    public enum AspectSelection
    {
        Automatic = 0,
        Original,
        KeepOriginal,
        TakeSourceAspectAndPixel,
        Calculate,
        FitAspectRatio,
        Fullscreen,
        Widescreen,
        Stretch,
    }

    /// <summary>
    /// Unknown is the zero default, distinct from the three placements.
    /// </summary>
    public enum FramePlacement
    {
        Unknown = 0,
        Stretch,
        Letterbox,
        PanAndScan,
    }

    public enum ResizingMethod
    {
        NearestNeighbor = 0,
        Bilinear,
        Bicubic,
        Lanczos,
        SimpleBilinear,
        SimpleBicubic,
        SimpleLanczos,
        SuperResolution,
    }

    /// <summary>
    /// Interlaced, TopFieldFirst and BottomFieldFirst are separate values, so a check for
    /// interlacing must test all three.
    /// </summary>
    public enum VideoSignalType
    {
        Unknown = 0,
        Progressive,
        Interlaced,
        TopFieldFirst,
        BottomFieldFirst,
        PassThrough,
    }
}

// Crop settings of a media item: how the crop rectangle is chosen and which aspect ratio it keeps.
namespace Ellemex.Recode.CommonContracts
{
    public enum CropMode
    {
        Deactivated = 0,
        Manual,
    }

    public enum CropAspectRatio
    {
        Source = 0,
        Adaptive,
        Ratio_4_3,
        Ratio_16_9,
        Ratio_16_10,
        Ratio_21_9,
    }
}

// Scan type of a video stream.
namespace Ellemex.Recode.CommonContracts
{
    public enum VideoScanType
    {
        Empty = 0,
        Progressive,
        Interlaced,
    }
}

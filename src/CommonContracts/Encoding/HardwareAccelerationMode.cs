// Hardware acceleration used by the video encoder.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum HardwareAccelerationMode
    {
        NotSet = 0,
        NoneOnly,
        Universal,
        NVIDIA,
        Intel,
        AMD,
        NVDEC,
    }
}

// Audio channel layouts; the named layouts have their channel count as value.
namespace Ellemex.Recode.CommonContracts.Encoding
{
    public enum AudioChannel
    {
        UseLongestTrack = -4,
        Unavailable = -3,
        Automatic = -2,
        Unknown = -1,
        Original = 0,
        Mono = 1,
        Stereo = 2,
        FiveOne = 6,
        SevenOne = 8,
    }
}

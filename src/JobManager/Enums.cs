// Values of the profile settings owned by the job manager, and the program's main view modes. Where a
// member has a numeric meaning, the member's number is it (bit/s, Hz, frames per 1000 s, MB).
using System.ComponentModel;

namespace Ellemex.Recode.JobManager
{
    public enum AudioBitRate
    {
        Unavailable = -1,
        Automatic = 0,
        [Description("32 kbps")] HighE32kBit = 32000,
        [Description("48 kbps")] HighE48kBit = 48000,
        [Description("64 kbps")] BitRate64kBit = 64000,
        [Description("96 kbps")] Bps96000 = 96000,
        [Description("128 kbps")] Bps128000 = 128000,
        [Description("192 kbps")] Bps192000 = 192000,
        [Description("256 kbps")] Bps256000 = 256000,
        [Description("320 kbps")] Bps320000 = 320000,
    }

    public enum AudioSamplingRate
    {
        Unavailable = -1,
        Automatic = 0,
        [Description("44.1 kHz")] Hz44100 = 44100,
        [Description("48 kHz")] Hz48000 = 48000,
    }

    public enum FrameRate
    {
        /// <summary>Each title keeps its own frame rate.</summary>
        NONE = -1,
        Automatic = 0,
        [Description("23.976 fps")] Fps23_976 = 23976,
        [Description("25 fps")] Fps25 = 25000,
        [Description("29.97 fps")] Fps29_97 = 29970,
        [Description("30 fps")] Fps30 = 30000,
    }

    /// <summary>
    /// Target size of the output in MB; Unknown carries a size typed by the user.
    /// </summary>
    public enum OutputFitToTargetSize
    {
        Unknown = -1,
        NotSet = 0,
        [Description("DVD-5 (4.4 GB)")] F44DL401 = 4480,
        [Description("DVD-9 (8.0 GB)")] FitTo9_2GB = 8150,
    }

    /// <summary>
    /// Size in MB at which the output is split; MBRangeLimited carries a size typed by the user.
    /// </summary>
    public enum OutputSplitSize
    {
        MBRangeLimited = -1,
        NotSet = 0,
        [Description("700 MB")] B700M = 700,
        [Description("4 GB")] B4000M = 4000,
    }

    /// <summary>
    /// Device variant a profile's encoder is tuned for.
    /// </summary>
    public enum SubProfile
    {
        None = 0,
        iPod25,
        iPod40,
        SonyPS3,
        SonyPSP,
    }

    /// <summary>
    /// Pages of settings a master profile lets the user edit.
    /// </summary>
    public enum SupportedProfileOptions
    {
        Audio,
        Video,
        Encoder,
    }

    public enum MainViewMode
    {
        Undefined = 0,
        Home,
        VideoTranscodingJobs,
        AudioTranscodingJobs,
        DiscRippingJobs,
        BDDiscRippingJobs,
        DiscPlayback,
        BDPlayback,
        VideoPlayback,
    }
}

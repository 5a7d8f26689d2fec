/*
 * Collects small enums for audio output, file scan results, launch source, target media and
 * content layout, plus internal scan timing constants.
 */
using System.ComponentModel;
using Ellemex.Recode.Helper;

namespace Ellemex.Recode.Helper
{
    public enum AudioOutputMode
    {
        UseWindowsAudioSettings,
        EllemexSurround20,
        AC3SurroundCompatible20,
        EllemexSurround51,
        AC3ProLogic51,
        EllemexSurround71,
        AC3EX71,
        SPDIF,
        Stereo,
        Mono
    };

    /// <summary>
    /// UserAbort separates a cancelled scan from a Failure.
    /// </summary>
    public enum FileScanResult
    {
        Success,
        Failure,
        UserAbort
    };
    
    public enum SourceType
    {
        FromD2D = 0,
        FromKwik,
        FromEllemexLaunch
    };

    /// <summary>
    /// Description holds the display text; member names swap its hyphens for underscores, so
    /// DVD-Video becomes DVD_Video, and Blu-ray becomes Blu_ray.
    /// </summary>
    public enum TargetMediaType
    {
        [Description("VCD")]
        VCD = 0,
        [Description("DVD-Video")]
        DVD_Video,
        [Description("DVD-Mini")]
        DVD_Mini,
        [Description("DVD-Editable")]
        DVD_Editable,
        [Description("AVCHD-DVD")]
        AVCHD_DVD,
        [Description("AVCHD-HardDisc")]
        AVCHD_HardDisc,
        [Description("AVCHD-MemoryStick")]
        AVCHD_MemoryStick,
        [Description("AVCHD-SDCard")]
        AVCHD_SDCard,
        [Description("Blu-ray")]
        Blu_ray,
        [Description("Edit And Export")]
        EditAndExport
    }

    public enum ContentPlacement
    {
        TextOverImage,
        ImageLeftTextRight,
        TextLeftImageRight,
    }
}
namespace Ellemex.Recode.Helper
{   
    /// <summary>
    /// Internal, so only this assembly sees these values; as const they are compiled into each use,
    /// so changing one needs a rebuild of every caller.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// Wait time before a progress dialog showing the import progress
        /// is opened in milliseconds.
        /// </summary>
        public const int scanWaitBeforeProgressDlg = 1000;

        /// <summary>
        /// Interval for progress updates of directory scan.
        /// </summary>
        public const int scanProgressUpdateInterval = 300;
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.IO;
using System.Windows;
using NMDataServicesLib;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.MediaInfo;
using Ellemex.Recode.Helper.Tracers;
using Nfx.Oops;
using NMTTranscoderLib;
namespace Ellemex.Recode.Helper.JobProcessing
{
    [SuppressMessage("Microsoft.Naming", "CA1717:OnlyFlagsEnumsShouldHavePluralNames", Justification = "MAGESY-9732 CR Passed. Enum values are self-explanatory and must not be renamed.")]
    internal enum BurningDiscState
    {
        eDiscOk,                        // The disc is OK.
        eNoDisc,                        // No Disc available.
        eDiscTooSmall,                  // The actual disc is too small.
        eDiscNotEmpty,                  // The disc is formatted according to NLD & NDS, but contains files
        eDiscOkRandomAccessNonEmpty,    // The disc is empty and can be used as RandomAccess media but is NOT formatted based on NLD and NDS.
        eUnusableDisc,                  // The disc is not supported by the recorder.
        eWrongDisc,                     // The disc is of a type that cannot take the compilation.
    }

    public enum FrameDuration
    {
        Invalid = 0,
        Fps23Point976 = 417083,
        Fps24 = 416667,
        Fps25 = 400000,
        Fps50 = 200000,
        Fps29DPoint97 = 333667,
        Fps59DPoint94 = 166833,
    }

    public enum TaskState
    {
        Idle,
        Running,
        Paused,
        Done,
        Failed,
        Aborted,
        DoneWithUnkwownAudioFormat,
        DoneWithUnsupportAudioFormat
    }
}

using System.Management;
using System.Windows;
using System.Windows.Interop;
using System.Linq;
using Ellemex.Recode.CommonContracts.ViewModels;
using NMPlaybackComponentLib;
using Ellemex.Recode.JobManager;
using Ellemex.Recode.CommonContracts.Playback;
using Ellemex.Recode.MediaInfo;
using System.Windows.Controls;

namespace Ellemex.Recode.Helper
{
    /// <summary>
    /// Exposes the presently supported playback modes. 
    /// Video playback supports FILE, DVD and BD playback, audio playback modes are AUDIOCD and FILE playback.
    /// </summary>
    public enum MediaPlayerType 
    {
        Unknown, /* no player model associated to given data */
        AudioCD, /* CD playback */
        DVD,     /* DVD playback */
        BD,      /* BD playback */
        File     /* AVI, M4V playback */
    }
    
    /// <summary>
    /// Implizit playback may be initiated when the launched application presently hosts a different plaback model,
    /// but should exchange its playback model with the new one (take over playback). Each model has some
    /// notion what this means (titles and chapters don't make any sense for some models), but an important
    /// thing is defined by this enum: CanSkipToChanged may indicate that there are new skip to action enums available
    /// from NextSkipAction and PreviousSkipAction.
    /// </summary>
    public enum PlaybackSkipToAction 
    {
        Unknown, CanSkipToChanged, TitleChanged
    }

    /// <summary>
    /// State of the player. Use this state to start, and stop playback, and to test against current playback mode.
    /// </summary>
    public enum MediaPlayerState 
    {
        Stopped, Starting, Playing, Paused, Error
    }

    /// <summary>
    /// Not all possible errors historically occuring "backstage" in the playback engine (from NLD module) are communicated
    /// to the client. This set of errors will be extendable with further versions of the enum.
    /// </summary>
    public enum PlaybackError
    {
        Ok, 
        PlaybackStartFileNotFound, PlaybackStartFileLocked, PlaybackStartAccessDenied, PlaybackStartFileCorrupt,
        PlaybackStartNoAudioDevice,
        PlaybackRunningFileCorrupt, PlaybackRunningFileNotFound,
        GeneralEditingEngineError,
        EditingEngineFileLoadingSuccess, PlaybackRunningInsufficientVideoMemory
    }

    public enum RenderingTargetType { D3DImage, WinHandle, Windowless }
    
    internal enum PathScannerResult { Ok, XPUdfAccessFailure }
}
